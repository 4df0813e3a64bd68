/*
 * Holds the stylesheet entries of an RTF stream and merges entries from another stream into them.
 * Each entry is split into a style number, a kind code, the text after the number and the style
 * name. Add stores entries under their own numbers and tracks the highest one. AddNew reuses an
 * entry found by name or by matching text, or appends the entry under the next free number, and
 * passes each old-to-new pair to the inherited AddRepl. Appended entries keep their old font,
 * color and style references and stay isnew until CorrectNewStyles rewrites those references.
 */
using System;

using AldaTec;

namespace CyleTecStream
{
	public class EKStyleStrings : EKReplTable
	{
		internal EKStyleStr[] FStrings;
		internal int FCount;
		internal int FHighNumber;
		internal EkStream FOwnerEKS;

		public int HighNumber
		{
			get { return FHighNumber; }
		}

		public int Count
		{
			get { return FCount; }
		}


		public EKStyleStrings(EkStream Owner)
		{
			FStrings = null;
			FCount = 0;
			FHighNumber = 0;
			FOwnerEKS = Owner;
		}

		/// <summary>
		/// Splits the leading control word off an entry, returns its digits and sets tp to the
		/// kind: 1 for \s, 2 for \*\cs or \cs, 3 for \*\ds or \ds, 4 for \*\ts or \ts. s keeps what
		/// follows the digits. When no such word leads, s keeps everything after '{' and '0' is
		/// returned. Strings shorter than 6 give '0' and kind 0 and stay unchanged. Example:
		/// '{\s2\ql Heading;}' returns '2' with kind 1 and leaves '\ql Heading;}'.
		/// </summary>
		protected internal string CutNumber(ref string s, ref byte tp)
		{
			string result = "0";
			int el, st;
			int sl = s == null ? 0 : s.Length;

			if (sl < 6)
			{
				result = "0";
				tp = 0;
				return result;
			}


			if ((s[1] == '\\') && (s[2] == 's'))
			{
				el = 4;
				tp = 1;
			}
			else if (AldaTec.AldaTec.Copy(s, 2, 5) == "\\*\\cs" || 
					 AldaTec.AldaTec.Copy(s, 2, 5) == "\\*\\ds" ||
					AldaTec.AldaTec.Copy(s, 2, 5) == "\\*\\ts")
			{
				el = 7;
				// In '{\*\cs5' the kind letter is at index 4; in '{\cs5' it is at index 2, as
				// checked below.
				if (s[4] == 'c') tp = 2;
				if (s[4] == 'd') tp = 3;
				if (s[4] == 't') tp = 4;
			}
			else if (AldaTec.AldaTec.Copy(s, 2, 3) == "\\cs" || 
				AldaTec.AldaTec.Copy(s, 2, 3) == "\\ds" ||
				AldaTec.AldaTec.Copy(s, 2, 3) == "\\ts")
			{
				el = 5;
				if (s[2] == 'c') tp = 2;
				if (s[2] == 'd') tp = 3;
				if (s[2] == 't') tp = 4;
			}
			else
			{
				el = 0;
				result = "0";
				tp = 1;
			}
			if (el > 0)
			{

				// el is the first digit position, counted from 1, and advances past the digit run,
				// so el - st is the digit count.
				st = el;
				while ((el <= sl) && AldaTec.AldaTec.Digit(s[el - 1])) el++;
				result = AldaTec.AldaTec.Copy(s, st, el - st);
          
				s = AldaTec.AldaTec.Copy(s, el, sl);
			}
			else s = AldaTec.AldaTec.Copy(s, 2, sl);

			return result;
		}

		/// <summary>
		/// Returns the first index whose text equals s once any \snext and its digits are cut out
		/// of both. A match needs both strings to contain \snext or neither to. So '\ql\snext3
		/// Body;}' matches a stored '\ql\snext7 Body;}'. The kind code is not compared.
		/// </summary>
		protected internal int FindNumber(string s)
		{
			int i, el, st, j, dl;
			int result;
			string ss, schange;

			result = -1;

			schange = s;
			st = AldaTec.AldaTec.Pos("\\snext", schange);
			if (st > 0)
			{
				el = st + 6;
				dl = s.Length;
				while ((el <= dl) && AldaTec.AldaTec.Digit(s[el - 1])) el++;
				// Joins the part before \snext with the part from the first non-digit after it.
				schange = AldaTec.AldaTec.Copy(s,1, st - 1) + AldaTec.AldaTec.Copy(s, el, dl);
			}

			for (i = 0; i <= FCount - 1; i++)
			{
				ss = FStrings[i].text;

				{
					el = AldaTec.AldaTec.Pos("\\snext", ss);
					if (((el > 0) && (st > 0)) || ((el == 0) && (st == 0)))
					{
						if (el > 0)
						{
							j = el + 6;
							dl = ss.Length;
							while ((j <= dl) && AldaTec.AldaTec.Digit(ss[j - 1])) j++;
							ss = AldaTec.AldaTec.Copy(ss, 1, el - 1) + AldaTec.AldaTec.Copy(ss, j, dl);
						}

						if (ss == schange)
						{
							result = i;
							break;
						}

					}
				}

			}

			return result;
		}


		/// <summary>
		/// Rebuilds an entry from a kind prefix, its number and its text. Out-of-range indexes give
		/// '', and unknown kinds give only the text. Kinds 2 and 4 are written with '\*' and kind 3
		/// without it, whichever form was read; kind 0 writes only '{'.
		/// </summary>
		protected internal string GetString(int index)
		{
			string stmp = "";
			string result = "";


			if (index >= 0 && index < FCount)
			{

				switch (FStrings[index].t)
				{
					case 0:
						stmp = "{";
						break;
					
					case 1:
						stmp = "{\\s" + FStrings[index].n.ToString();
						break;

					case 2:
						stmp = "{\\*\\cs" + FStrings[index].n.ToString();
						break;

					case 3:
						stmp = "{\\ds" + FStrings[index].n.ToString();
						break;

					case 4:
						stmp = "{\\*\\ts" + FStrings[index].n.ToString();
						break;
				}

				result = stmp + FStrings[index].text;
			}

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
			// Entry and exit are traced through the owner's PrintRTI, even when the entry is
			// rejected.
			FOwnerEKS.FOwner.PrintRTI("Enter TEKStyleStrings.Add");

			int i;
			byte j;
			string sn, ss, stylename;
			bool result = true;
			int sl = s == null ? 0 : s.Length;

			ss = "";
			// Drops characters with codes 0 to 31, such as line breaks and tabs, before the shape
			// is checked.
			for (i = 1; i <= sl; i++)
			{
				if (s[i - 1] <= 31) continue;
				ss = ss + s[i - 1];
			}
			s = ss;

			ss = "";
			sl = s == null ? 0 : s.Length;

			if (sl < 6)
			{
				result = false;
			}
			else if ((s[0] != '{') || (s[sl - 2] != ';') || (s[sl - 1] != '}'))
			{
				result = false;
			}
			else
			{
				FCount++;
				System.Array.Resize<EKStyleStr>(ref FStrings, FCount);

				j = 0;

				// The name is read after CutNumber, from the remaining text, and is left in it.
				sn = CutNumber(ref s, ref j);
				stylename = GetStyleNameFromString(ref s, false);
				FOwnerEKS.FOwner.PrintRTI("style_name = " + stylename);

				FStrings[FCount - 1].n = Convert.ToUInt32(sn);
				FStrings[FCount - 1].t = j;
				FStrings[FCount - 1].text = s;
				FStrings[FCount - 1].stylename = stylename;
				FStrings[FCount - 1].isnew = false;

				// AddNew continues numbering from the highest number seen here.
				if (FStrings[FCount - 1].n > FHighNumber)
					FHighNumber = (int)FStrings[FCount - 1].n;
			}

			FOwnerEKS.FOwner.PrintRTI("Exit TEKStyleStrings.Add");

			return result;
		}


		/// <summary>
		/// Merges one entry from another stream; it is cleaned and checked like Add. The name is
		/// read from the full entry before CutNumber. If that name belongs to an existing style and
		/// the owner's RTFStyleMode is 1, nothing is stored, and the old number is mapped to that
		/// style's number when they differ. Otherwise a clashing name is cut from the text, and the
		/// entry is matched by content or appended.
		/// </summary>
		public bool AddNew(string s)
		{
			FOwnerEKS.FOwner.PrintRTI("Enter TEKStyleStrings.AddNew");

			EKStyleStr stmp = new EKStyleStr();

			int i, i2, st;
			byte j2;
			int foundnumber, oldnumber;
			string sn, ss, stylename;
			bool b;
			bool result = true;
			int sl = s == null ? 0 : s.Length;

			ss = "";
			for (i = 1; i <= sl; i++)
			{
				if (s[i - 1] <= 31) continue;
				ss = ss + s[i - 1];
			}
			s = ss;

			ss = "";
			sl = s.Length;

			if (sl < 6)
			{
				result = false;
				return result;
			}

			if ((s[0] != '{') || (s[sl - 2] != ';') || (s[sl - 1] != '}'))
			{
				result = false;
				return result;
			}

			stylename = GetStyleNameFromString(ref s, false);

			foundnumber = FindNumberByStyleName(stylename);

			if ((stylename.Length > 0)&&(FOwnerEKS.FOwner.RTFStyleMode==1)&&(foundnumber>-1))
			{
				FOwnerEKS.FOwner.PrintRTI("RTFStyleMode = 1 foundnumber = " + Convert.ToString(foundnumber));	
				
				j2 = 0;
				sn = CutNumber(ref s, ref j2);

				stmp.n = Convert.ToUInt32(sn);

				oldnumber = (int)stmp.n;

				if (oldnumber != FStrings[foundnumber].n)
					AddRepl(oldnumber, (int)FStrings[foundnumber].n);

				FOwnerEKS.FOwner.PrintRTI("RTFStyleMode = 1 AddRepl " + Convert.ToString(oldnumber) + ", " + Convert.ToString(FStrings[foundnumber].n));
			}
			else
			{
				if (foundnumber>-1)
				{
					FOwnerEKS.FOwner.PrintRTI("Before style name delete: " + s);	
					// Example: '{\s5\ql Heading;}' becomes '{\s5\ql ;}', and the entry is stored
					// with an empty name.
					stylename = GetStyleNameFromString(ref s, true);
					stylename = "";
					FOwnerEKS.FOwner.PrintRTI("After style name delete: " + s);	
				}

				j2 = 0;
				sn = CutNumber(ref s, ref j2);
				sl = s.Length;

				stmp.n = Convert.ToUInt32(sn);
				stmp.t = j2;
				stmp.text = s;
				stmp.stylename = stylename;
				stmp.isnew = true;

				b = false;
				foundnumber = -1;
				st = AldaTec.AldaTec.Pos("\\snext", s);

				// Content matching is tried only when the entry refers to no other style: it has
				// no \sbasedon or \slink, and \snext is either absent or names the entry's own old
				// number, as '\snext5' does for style 5.
				if ((AldaTec.AldaTec.Pos("\\sbasedon", s) == 0) && (AldaTec.AldaTec.Pos("\\slink", s) == 0))
				{
					if (st == 0)
						b = true;
					else
					{
						i = st + 6;
						i2 = i;
						while ((i <= sl) && AldaTec.AldaTec.Digit(s[i - 1])) i++;
						if (sn == AldaTec.AldaTec.Copy(s, i2, i - i2)) b = true;
					}
				}

				oldnumber = (int)stmp.n;
				if (b)
				{
					foundnumber = FindNumber(stmp.text);
				}

				// Unmatched entries are appended one above the highest number and flagged isnew;
				// matched ones map to the existing number.
				if (foundnumber == -1)
				{
					FCount++;
					System.Array.Resize<EKStyleStr>(ref FStrings, FCount);

					FHighNumber++;
					stmp.n = (uint)FHighNumber;

					FStrings[FCount - 1] = stmp;
				}
				else
					stmp.n = FStrings[foundnumber].n;

				AddRepl(oldnumber, (int)stmp.n);
			}

			FOwnerEKS.FOwner.PrintRTI("Exit TEKStyleStrings.AddNew");
			return result;
		}



		/// <summary>
		/// Rewrites the references in each isnew entry to the numbers given by Old2New. \fN goes
		/// through the owner's FontTable and \cfN through its ColorTable. The \snext, \sbasedon and
		/// \slink found by Pos go through this table. It then clears isnew, so a second call
		/// changes nothing. FStrings must hold an entry, since it is null until the first one is
		/// stored.
		/// </summary>
		public void CorrectNewStyles()
		{
			int i, el, st, j;
			string ss;
			int dl, newnumber, oldnumber;

			int ml = FStrings.Length;
			for (i = 0; i < ml; i++)
			{

				if (FStrings[i].isnew )
				{
					ss = FStrings[i].text;

					// font replace
					el = 1;
					// The bound is rechecked on each pass because a replacement can change the
					// length. Requiring a digit after '\f' skips words such as \fs. Example with 3
					// mapped to 12: '\f3\b' becomes '\f12\b', and the scan moves past the new
					// digits without matching them.
					while (el <= ss.Length - 2)
					{
						if ((ss[el - 1] == '\\') && (ss[el] == 'f') && AldaTec.AldaTec.Digit(ss[el + 1]))
						{
							st = el + 2;
							j = st;
							dl = ss.Length;

							while ((st <= dl) && AldaTec.AldaTec.Digit(ss[st - 1])) st++;
							
							oldnumber = Convert.ToInt32(AldaTec.AldaTec.Copy(ss, j, st - j));
							newnumber = FOwnerEKS.FontTable.Old2New(oldnumber);

							ss = AldaTec.AldaTec.Copy(ss, 1, el - 1) + "\\f" + newnumber.ToString().Trim() + AldaTec.AldaTec.Copy(ss, st, dl);
						}
						el++;
					}

					// color replace
					el = 1;
					while (el <= ss.Length - 3)
					{
						// A digit after '\cf', as in '\cf2', marks a color reference; the font
						// pass above never takes it, since there the backslash precedes 'c'.
						if ((ss[el - 1] == '\\') && (ss[el] == 'c') && (ss[el + 1] == 'f') && (AldaTec.AldaTec.Digit(ss[el + 3 - 1])))
						{
							st = el + 3;
							j = st;
							dl = ss.Length;

							while ((st <= dl) && AldaTec.AldaTec.Digit(ss[st - 1])) st++;
							
							oldnumber = Convert.ToInt32(AldaTec.AldaTec.Copy(ss, j, st - j));
							newnumber = FOwnerEKS.ColorTable.Old2New(oldnumber);

							ss = AldaTec.AldaTec.Copy(ss, 1, el - 1) + "\\cf" + newnumber.ToString().Trim() + AldaTec.AldaTec.Copy(ss, st, dl);
						}
						el++;
					}

					// "snext"
					el = AldaTec.AldaTec.Pos("\\snext", ss);
					if (el > 0)
					{
						// 6 is the length of '\snext', so st is the first digit; \sbasedon uses 9
						// below.
						st = el + 6;
						j = st;
						dl = ss.Length;

						while ((st <= dl) && AldaTec.AldaTec.Digit(ss[st - 1])) st++;
						
						oldnumber = Convert.ToInt32(AldaTec.AldaTec.Copy(ss, j, st - j));
						newnumber = Old2New(oldnumber);

						ss = AldaTec.AldaTec.Copy(ss, 1, el - 1) + "\\snext" + newnumber.ToString().Trim() + AldaTec.AldaTec.Copy(ss, st, dl);
					}
               


					el = AldaTec.AldaTec.Pos("\\sbasedon", ss);

					if (el > 0)
					{
						st = el + 9;
						j = st;
						dl = ss.Length;

						while ((st <= dl) && AldaTec.AldaTec.Digit(ss[st - 1])) st++;
						
						oldnumber = Convert.ToInt32(AldaTec.AldaTec.Copy(ss, j, st - j));
						newnumber = Old2New(oldnumber);

						ss = AldaTec.AldaTec.Copy(ss, 1, el - 1) + "\\sbasedon" + newnumber.ToString().Trim() + AldaTec.AldaTec.Copy(ss, st, dl);
					}



					// "\\slink"

					el = AldaTec.AldaTec.Pos("\\slink", ss);
               
					if (el > 0)
					{
						st = el + 6;
						j = st;
						dl = ss.Length;

						while ((st <= dl) && AldaTec.AldaTec.Digit(ss[st - 1])) st++;
						
						oldnumber = Convert.ToInt32(AldaTec.AldaTec.Copy(ss, j, st - j));
						newnumber = Old2New(oldnumber);

						ss = AldaTec.AldaTec.Copy(ss, 1, el - 1) + "\\slink" + newnumber.ToString().Trim() + AldaTec.AldaTec.Copy(ss, st, dl);
					}


					FStrings[i].text = ss;
					FStrings[i].isnew = false;
				}
			}

		}


		/// <summary>
		/// Trims s and returns the first entry with exactly that name, or -1 when the name is
		/// empty.
		/// </summary>
		protected internal int FindNumberByStyleName(string s)
		{
			int i;
			int result = - 1;

			s = s.Trim();

			if (s != "")
				for (i = 0; i <= FCount - 1; i++ )
				{
					if (s == FStrings[i].stylename)
					{
						result = i;
						break;
					}
				}

			return result;
		}


		/// <summary>
		/// Reads the style name, the text between the space after the last control word and the
		/// closing ';}'. With DeleteNameFromStyle it also cuts that name from s. The scan runs
		/// leftward and stops at the first backslash that starts a control word; '\\' pairs and
		/// '\'' escapes are skipped, so they may occur in the name. il keeps the leftmost space
		/// passed, so names of several words stay whole. Example: '{\s2\ql Heading 1;}' stops at
		/// '\ql', with il at 8, and returns 'Heading 1'. If no space follows the control word, the
		/// result is ''.
		/// </summary>
		protected internal string GetStyleNameFromString(ref string s, bool DeleteNameFromStyle)
		{
			string result;
			int sl = s.Length;

			int i, il, ip;

			il = 0;
			ip = 0;


			if (sl < 6)
			{
				result = "";
				return result;
			}

			if ((s[sl - 1 - 1] != ';') || (s[sl - 1] != '}'))
			{
				result = "";
				return result;
			}

			for (i = sl - 1; i >= 1; i = i-1)
			{
				if (s[i - 1] == ' ')
				{
					il = i;
				}

				if ((s[i - 1] == '\\') && ((i == 1) || (s[i - 1 - 1] != '\\')) && (s[i + 1 - 1] != '\\') && (s[i + 1 - 1] != '\''))
				{
					ip = i;
					break;
				}

			}

			result = "";

			if ((ip > 0) && (il > 0))
			{
				result = AldaTec.AldaTec.Copy(s, il + 1, sl - il - 2).Trim();
			}


			if ((ip > 0) && (il > 0))
			{
				if (DeleteNameFromStyle)
				{
					s = AldaTec.AldaTec.Copy(s, 1, il) + ";}";
				}
			}


			return result;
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
