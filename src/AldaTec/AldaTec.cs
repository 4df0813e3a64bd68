/*
 * Static helpers for the report engine. Substring and search work with 1-based positions and
 * return an empty string or 0 instead of throwing on out-of-range input. Dates travel as braced
 * text, which the Var converters write and then read back at fixed character positions.
 */
using System;
using System.Globalization;
using System.IO;
using BraviTo;

namespace AldaTec
{
	/// <summary>
	/// Pascal-style helpers of the report engine (strings are 1-based, as in their callers)
	/// </summary>
	public sealed class AldaTec
	{
		/// <summary>
		/// An index below 1 counts as 1, and a count that runs past the end is cut to the tail. A
		/// null string, a non-positive count or an index past the end gives an empty string. For
		/// example, Copy("abcdef", 5, 10) returns "ef".
		/// </summary>
		public static string Copy(string s, int index, int count)
		{
			int l = (s != null) ? s.Length : 0;
			if (index < 1)
				index = 1;
			if ((count <= 0) || (index > l))
				return "";
			if (count > l - index + 1)
				count = l - index + 1;
			return s.Substring(index - 1, count);
		}

		/// <summary>
		/// Ordinal search. IndexOf's -1 becomes 0, so 0 means not found, and a null or empty
		/// argument also gives 0.
		/// </summary>
		public static int Pos(string sub, string s)
		{
			if (string.IsNullOrEmpty(sub) || string.IsNullOrEmpty(s))
				return 0;
			return s.IndexOf(sub, StringComparison.Ordinal) + 1;
		}

		public static bool Digit(char ch)
		{
			return (ch >= '0') && (ch <= '9');
		}

		public static bool Letter(char ch)
		{
			return ((ch >= 'A') && (ch <= 'Z')) || ((ch >= 'a') && (ch <= 'z'));
		}

		public static string StringOfChar(char ch, int n)
		{
			return (n > 0) ? new string(ch, n) : "";
		}

		// index is 0-based: callers pass Pos(...) - 1
		public static void StrReplace(ref string s, int index, char ch)
		{
			char[] chars = s.ToCharArray();
			chars[index] = ch;
			s = new string(chars);
		}

		public static bool ZeroOut(string s)
		{
			foreach (char ch in s)
			{
				if (Digit(ch) && (ch != '0'))
					return false;
			}
			return true;
		}

		public static void ProcStr(double value, int width, int decimals, ref string s)
		{
			s = value.ToString("F" + Math.Max(decimals, 0).ToString(), CultureInfo.InvariantCulture).PadLeft(width);
		}

		/// <summary>
		/// Multiplies |n| times and takes the reciprocal for negative n. So ipwr(2, -3) is 1 / 8 =
		/// 0.125, and n = 0 gives 1.
		/// </summary>
		public static double ipwr(double x, int n)
		{
			double Result = 1;
			for (int i = Math.Abs(n); i > 0; i--)
				Result *= x;
			return (n < 0) ? 1 / Result : Result;
		}

		/// <summary>
		/// A count of 0 copies until Read returns 0. Otherwise copying stops after count bytes, or
		/// earlier at the end of src.
		/// </summary>
		public static void CopyStream(Stream src, Stream dst, long count)
		{
			byte[] buf = new byte[65536];
			bool all = (count == 0);
			while (all || (count > 0))
			{
				int n = src.Read(buf, 0, (all || (count > buf.Length)) ? buf.Length : (int)count);
				if (n <= 0)
					break;
				dst.Write(buf, 0, n);
				count -= n;
			}
		}

		public static int rctypes2int(EkRcTypes t)
		{
			return (int)t;
		}

		public static EkRcTypes int2rctypes(int n)
		{
			return (EkRcTypes)n;
		}

		public static int DataType2Int(EkDataType t)
		{
			return (int)t;
		}

		public static bool EkIdentToInt(string text, ref int n, EkIdentMapEntry[] map)
		{
			foreach (EkIdentMapEntry e in map)
			{
				if (string.Compare(e.Name, text, true) == 0)
				{
					n = e.Value;
					return true;
				}
			}
			return false;
		}

		public static bool EkIntToIdent(int n, ref string text, EkIdentMapEntry[] map)
		{
			foreach (EkIdentMapEntry e in map)
			{
				if (e.Value == n)
				{
					text = e.Name;
					return true;
				}
			}
			return false;
		}

		public static object EmptyValue(Type t)
		{
			if ((t == null) || (t == typeof(string)))
				return "";
			if (t == typeof(char))
				return ' ';
			if (t == typeof(DateTime))
				return DateTime.MinValue;
			if (t.IsValueType)
				return Activator.CreateInstance(t);
			return null;
		}

		public static string DateToVarStr(DateTime d)
		{
			return d.ToString("{yyyy-MM-dd}", CultureInfo.InvariantCulture);
		}

		public static string DateTimeToVarStr(DateTime d)
		{
			return d.ToString("{yyyy-MM-dd,HH:mm:ss}", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Reads year, month and day from characters 2-5, 7-8 and 10-11, the layout DateToVarStr
		/// writes. Missing or non-numeric text there throws.
		/// </summary>
		public static DateTime VarStrToDate(string s)
		{
			return new DateTime(Convert.ToInt32(Copy(s, 2, 4)), Convert.ToInt32(Copy(s, 7, 2)), Convert.ToInt32(Copy(s, 10, 2)));
		}

		/// <summary>
		/// The time is added only when the text has at least 20 characters and a comma at
		/// zero-based index 11, as DateTimeToVarStr writes. Hours, minutes and seconds are read at
		/// positions 13, 16 and 19.
		/// </summary>
		public static DateTime VarStrToDateTime(string s)
		{
			DateTime d = VarStrToDate(s);
			if ((s.Length < 20) || (s[11] != ','))
				return d;
			return d.Add(new TimeSpan(Convert.ToInt32(Copy(s, 13, 2)), Convert.ToInt32(Copy(s, 16, 2)), Convert.ToInt32(Copy(s, 19, 2))));
		}
	}
}
