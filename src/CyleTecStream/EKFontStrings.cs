/*
 * Keeps RTF font table entries, each parsed into a font number, an optional theme prefix and the
 * remaining text, and rebuilds them as strings. Add stores entries under their own numbers and
 * tracks the highest one. AddNew matches on theme plus text, numbers unseen fonts one above that
 * highest, and passes the old-to-new pair to the inherited AddRepl.
 */
using System;
using System.Collections;

using AldaTec;

namespace CyleTecStream
{
	
	public class EKFontStrings : EKReplTable
	{
		internal EKFontStr[] FStrings;
		internal int FCount;
		internal int FHighNumber;
		internal EkStream FOwnerEKS;

		public int Count
		{
			get	{ return FCount; 	}
		}


		public int HighNumber
		{
			get	{ return FHighNumber;	}
		}


		public EKFontStrings(EkStream Owner)
		{
			FStrings = null;
			FCount = 0;
			FHighNumber = 0;
			FOwnerEKS = Owner;
		}

		
		protected internal int FindNumber(string s)
		{
			int i;
			int result;

			result = -1;

			for (i = 0; i <= FCount - 1; i++)
			{

				// Font numbers are ignored, so entries that differ only in number match.
				if (FStrings[i].theme + FStrings[i].text == s)
				{
					result = i;
					break;
				}
			}
			return result;
		}


		protected internal string GetString(int index)
		{
			string result;
			if (index >= 0 && index < FCount)
				result = "{" + FStrings[index].theme + "\\f" + FStrings[index].n.ToString() + FStrings[index].text;
			else
				result = "";
			return result;

		}


		public string get_strings(int index)
		{
			return GetString(index);
		}

		public string this[int index]
		{
			get { return GetString(index); }
		}


		public bool Add(string s)
		{
			bool result = true;
			int sl = s == null ? 0 : s.Length;

			if (sl < 6)
			{
				result = false;
				return result;
			}

			// th is the length of a theme prefix before the real '\f'. It is 0 when s[3] is not a
			// letter, and negative, so rejected, when no later '\f' exists.
			int th = AldaTec.AldaTec.Letter(s[3]) ? s.IndexOf("\\f", 3) - 1 : 0;

			if ((s[0] != '{') || (s[1] != '\\') || (s[2] != 'f') || (s[sl - 1] != '}') || (th < 0) || !AldaTec.AldaTec.Digit(s[th + 3]))
			{
				result = false;
				return result;
			}

			FCount++;
			System.Array.Resize<EKFontStr>(ref FStrings, FCount);


			// Positions count from 1 here. Tracing '{\f5 Name;}': th is 0 and srcind stops at 5,
			// so the number is '5', text is ' Name;}' and theme is empty; GetString rebuilds the
			// same string.
			int srcind = 4 + th;
			while ((srcind <= sl) && AldaTec.AldaTec.Digit(s[srcind - 1])) srcind++;

			string srcStr = AldaTec.AldaTec.Copy(s, 4 + th, srcind - 4 - th);

			FStrings[FCount - 1].n = Convert.ToUInt32(srcStr);

			FStrings[FCount - 1].text = AldaTec.AldaTec.Copy(s, srcind, sl);
			FStrings[FCount - 1].theme = AldaTec.AldaTec.Copy(s, 2, th);

			if (FStrings[FCount - 1].n > FHighNumber)
				FHighNumber = (int)FStrings[FCount - 1].n;

			return result;
		}


		public bool AddNew(string s)
		{
			bool result = true;
			int srcind, foundnumber;
			EKFontStr stmp;
			string srcStr;
			int sl = s == null ? 0 : s.Length;

			if (sl < 6)
			{
				result = false;
				return result;
			}

			int th = AldaTec.AldaTec.Letter(s[3]) ? s.IndexOf("\\f", 3) - 1 : 0;

			if ((s[0] != '{') || (s[1] != '\\') || (s[2] != 'f') || (s[sl - 1] != '}') || (th < 0) || !AldaTec.AldaTec.Digit(s[th + 3]))
			{
				result = false;
				return result;
			}


			srcind = 4 + th;
			while ((srcind <= sl) && AldaTec.AldaTec.Digit(s[srcind - 1])) srcind++;

			srcStr = AldaTec.AldaTec.Copy(s, 4 + th, srcind - 4 - th);

			stmp.n = Convert.ToUInt32(srcStr);

			stmp.text = AldaTec.AldaTec.Copy(s, srcind, sl);
			stmp.theme = AldaTec.AldaTec.Copy(s, 2, th);


			// Keeps the incoming number before stmp.n is overwritten.
			int oldnumber = (int)stmp.n;

			foundnumber = FindNumber(stmp.theme + stmp.text);

			if (foundnumber == -1)
			{
				FCount++;
				System.Array.Resize<EKFontStr>(ref FStrings, FCount);

				// Unseen fonts get the number one above the highest stored so far.
				FHighNumber++;
				stmp.n = (uint)FHighNumber;

            FStrings[FCount - 1] = stmp;
			}
			else
				stmp.n = FStrings[foundnumber].n;



			AddRepl(oldnumber, (int)stmp.n);

			return result;
		}


		public void AddFromList(ArrayList LS)
		{
			for (int i = 0; i < LS.Count; i++)
			{
				// Non-strings become null and are rejected; the results of Add are ignored.
				Add(LS[i] as string);
			}
		}

		public override void Dispose()
		{
			if (Disposed_) return;
			
			base.Dispose();
			FStrings = null;
			Disposed_ = true;
		}

	}



}
