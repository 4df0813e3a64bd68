/*
 * Keeps an ordered list of color table entries and maps old entry numbers to new ones. Each entry
 * is a string that must end in ';'. Add appends every valid entry as it is. AddNew reuses the
 * index of an identical entry or appends a new one, then passes the old number and that index to
 * the inherited AddRepl.
 */
using System;
using EkFunc;
using AldaTec;
using BraviTo;
using CyleTecReport;

namespace CyleTecStream
{
	public class EKColorStrings : EKReplTable
	{
		internal string[] FStrings;
		internal int FCount;
		internal EkStream FOwnerEKS;

		public int Count
		{
			get	{ return FCount; 	}
		}

		public EKColorStrings(EkStream Owner)
		{
			FStrings = null;
			FCount = 0;
			FOwnerEKS = Owner;
		}


		/// <summary>
		/// Linear search for an exact match; returns -1 if none.
		/// </summary>
		protected internal int FindNumber(string s)
		{
			int result = -1;
			for (int i = 0; i <= FCount - 1; i++)
			{

				if (FStrings[i] == s)
				{
					result = i;
					break;
				}
			}

			return result;

		}


		/// <summary>
		/// Out-of-range indexes give '' rather than throwing.
		/// </summary>
		protected internal string GetString(int index)
		{
			string result = "";
			if (index >= 0 && index < FCount)
			{
				result = FStrings[index];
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
			bool result = true;
			int sl = s == null ? 0 : s.Length;

			if (sl < 1)
			{
				result = false;
				return result;
			}

			if (s[sl - 1] != ';')
			{
				result = false;
				return result;
			}

			FCount++;
			System.Array.Resize<string>(ref FStrings, FCount);

			FStrings[FCount - 1] = s;

			return result;
		}


		public bool AddNew(int oldnumber, string s)
		{
			bool result = true;

			int sl = s == null ? 0 : s.Length;

			if (sl < 1)
			{
				result = false;
				return result;
			}

			if (s[sl - 1] != ';')
			{
				result = false;
				return result;
			}


			// Example: with two entries, a copy of entry 1 maps oldnumber to 1, while an unseen
			// string becomes entry 2.
			int foundnumber = FindNumber(s);
			int newnumber;

			if (foundnumber == -1)
			{
				FCount++;
				System.Array.Resize<string>(ref FStrings, FCount);
				FStrings[FCount - 1] = s;
				newnumber = FCount - 1;
			}
			else
				newnumber = foundnumber;

			AddRepl(oldnumber, newnumber);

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
