/*
 * Merges one RTF document into a report in a single pass: Process reads the whole source into a
 * buffer, GetToken splits it into braces, control words and text, and each token is copied to
 * OutStream, rewritten or dropped. Font, color, style and list tables found in the source are not
 * written; their entries go to the owner's tables, and the old-to-new numbers those return are
 * used to rewrite later references in the body. A nested group's '{' is held back in FPending
 * until its first token shows whether the group is kept, so dropped groups leave no braces behind.
 * The outermost group's own braces are never written, and FWordOpen tracks whether the last output
 * was a control word still needing a delimiter.
 */
using System;
using System.Collections;
using System.IO;
using AldaTec;

namespace CyleTecStream
{
	/// <summary>
	/// Merges an RTF document into the report: its tables join the report's, its body is written to OutStream
	/// </summary>
	public class EkStream : IDisposable
	{
		public EkBaseRTFReport FOwner;
		public Stream OutStream;
		public EKFontStrings FontTable;
		public EKColorStrings ColorTable;
		public EKStyleStrings StyleTable;
		/// <summary>
		/// Output position and delimiter of the last word whose action is amSaveRun with proc 18,
		/// recorded just before it is written; -1 until such a word is seen.
		/// </summary>
		public long FLastParPosition = -1;
		public string FLastParDelimeter;

		internal Stream FSource;
		/// <summary>
		/// Holds the whole source; FLen is its length and FPos the next unread byte.
		/// </summary>
		internal EkGetMem FBuf;
		internal int FPos;
		internal int FLen;
		/// <summary>
		/// Group nesting in the source: 0 outside any group, 1 inside the outermost one.
		/// </summary>
		internal int FDepth;
		/// <summary>
		/// True while a '{' below the outermost level has been read but not written; FGroupStart is
		/// its position and FPendingStar says a \* followed it.
		/// </summary>
		internal bool FPending;
		internal bool FPendingStar;
		internal int FGroupStart;
		/// <summary>
		/// Font number given by the source's default-font word (amSkipRun proc 1); 0 when there is
		/// none.
		/// </summary>
		internal int FDefFont;
		/// <summary>
		/// Map the source's list ids and ls numbers to the report's; ReadLists and
		/// ReadListOverrides fill them and DoChange reads them.
		/// </summary>
		internal EKReplTable FListIdTable;
		internal EKReplTable FLsTable;

		/// <summary>
		/// The last token read by GetToken; FWord keeps its leading backslash, e.g. \cf for \cf12.
		/// When FIsWord is false, FWord, FParam and FDelim still hold an earlier word's values.
		/// </summary>
		internal int FTokStart;
		internal string FWord;
		internal string FParam;
		internal string FDelim;
		internal bool FIsWord;
		/// <summary>
		/// True when the last output was a control word with no delimiter, so text starting with a
		/// letter, digit, '-' or space needs a space first.
		/// </summary>
		internal bool FWordOpen;

		public EkStream(EkBaseRTFReport Owner, Stream Source)
		{
			FOwner = Owner;
			FSource = Source;
			FontTable = new EKFontStrings(this);
			ColorTable = new EKColorStrings(this);
			StyleTable = new EKStyleStrings(this);
			FListIdTable = new EKReplTable();
			FLsTable = new EKReplTable();
		}

		public void Write(string s)
		{
			// One byte per char, keeping only its low 8 bits.
			byte[] b = new byte[s.Length];
			for (int i = 0; i < s.Length; i++)
				b[i] = (byte)s[i];
			OutStream.Write(b, 0, b.Length);
		}

		/// <summary>
		/// Writes s; a control word written without its delimiter gets a space when text follows it
		/// </summary>
		protected internal void Put(string s, bool OpenWord)
		{
			// Such a char would be read as part of the open word, or a space would be taken as its
			// delimiter and lost, so a space ends the word first: after an open \b, writing "z"
			// gives "\b z".
			if (FWordOpen && (s.Length > 0) && (AldaTec.AldaTec.Letter(s[0]) || AldaTec.AldaTec.Digit(s[0]) || (s[0] == ' ') || (s[0] == '-')))
				Write(" ");
			Write(s);
			FWordOpen = OpenWord;
		}

		protected internal void PutRaw(int b, int e)
		{
			// Copies source bytes b to e unchanged and clears FWordOpen, so the next Put adds no
			// space.
			OutStream.Write(FBuf.FMem, b, e - b);
			FWordOpen = false;
		}

		protected internal string Str(int b, int e)
		{
			char[] c = new char[e - b];
			for (int i = b; i < e; i++)
				c[i - b] = FBuf[i];
			return new string(c);
		}

		protected internal char Ch(int p)
		{
			// Past the end this gives '\0', which is neither letter nor digit, so the lookahead
			// loops in GetToken stop there.
			return (p < FLen) ? FBuf[p] : '\0';
		}

		/// <summary>
		/// Reads the next token at FPos; a control word leaves its name in FWord, its number in FParam and its space in FDelim
		/// </summary>
		protected internal EKkwType GetToken()
		{
			FTokStart = FPos;
			FIsWord = false;
			if (FPos >= FLen)
				return EKkwType.kwNone;
			char c = FBuf[FPos++];
			if (c == '{')
				return EKkwType.kwOpen;
			if (c == '}')
				return EKkwType.kwClose;
			if (c != '\\')
				return EKkwType.kwChar;
			c = Ch(FPos);
			if (AldaTec.AldaTec.Letter(c))
			{
				while (AldaTec.AldaTec.Letter(Ch(FPos)))
					FPos++;
				FWord = Str(FTokStart, FPos);
				int b = FPos;
				if ((Ch(FPos) == '-') && AldaTec.AldaTec.Digit(Ch(FPos + 1)))
					FPos++;
				while (AldaTec.AldaTec.Digit(Ch(FPos)))
					FPos++;
				FParam = Str(b, FPos);
				FDelim = "";
				if (Ch(FPos) == ' ')
				{
					FDelim = " ";
					FPos++;
				}
				FIsWord = true;
				return EKkwType.kwKeyWord;
			}
			// Control symbol: the backslash and one char, clamped at the end; \'hh takes two more,
			// so \'e9 spans four bytes, and \{ is a kwKeyChar.
			FPos = Math.Min(FPos + 1, FLen);
			if (c == '*')
				return EKkwType.kwKeyDest;
			if (c == '\'')
			{
				FPos = Math.Min(FPos + 2, FLen);
				return EKkwType.kwHexChar;
			}
			return EKkwType.kwKeyChar;
		}

		/// <summary>
		/// Position just after the '}' that closes the group FPos is in
		/// </summary>
		protected internal int GroupEnd()
		{
			// Counts braces from FPos at level 1 and returns FLen when the group never closes;
			// \binN skips N bytes so braces in binary data don't count. GetToken overwrites the
			// token fields and only FPos is restored, so callers must read those fields first.
			int save = FPos, level = 1, e = FLen;
			EKkwType t;
			while ((t = GetToken()) != EKkwType.kwNone)
			{
				if (t == EKkwType.kwOpen)
					level++;
				else if ((t == EKkwType.kwClose) && (--level == 0))
				{
					e = FPos;
					break;
				}
				else if ((t == EKkwType.kwKeyWord) && (FWord == "\\bin") && (FParam.Length > 0))
					FPos = Math.Min(FPos + Convert.ToInt32(FParam), FLen);
			}
			FPos = save;
			return e;
		}

		protected internal static int FindKeyword(string w)
		{
			// Binary search by ordinal comparison: kwtable must be sorted ordinally by n, and its
			// names are matched against FWord, backslash included.
			TEKkwAction[] t = CyleTecStream.kwtable;
			int l = 0, h = t.Length - 1;
			while (l <= h)
			{
				int m = (l + h) / 2;
				int c = string.CompareOrdinal(t[m].n, w);
				if (c == 0)
					return m;
				if (c < 0)
					l = m + 1;
				else
					h = m - 1;
			}
			return -1;
		}

		protected internal void Flush()
		{
			// The held '{', with \* if one followed, is written only once a token shows the group
			// is kept.
			if (FPending)
				Put(FPendingStar ? "{\\*" : "{", false);
			FPending = false;
		}

		protected internal void Copy()
		{
			Flush();
			// Writes the token's source text unchanged; a word with no delimiter leaves the output
			// open.
			Put(Str(FTokStart, FPos), FIsWord && (FDelim.Length == 0));
		}

		protected internal void WriteChanged(int n)
		{
			Flush();
			// Same word and delimiter with a new number: \cf1 mapped to 2 becomes \cf2.
			Put(FWord + n.ToString() + FDelim, FDelim.Length == 0);
		}

		public void Process()
		{
			// The source is read from its current position to its end; GetBuffer can be longer
			// than the data, so only FLen bytes are taken.
			MemoryStream ms = new MemoryStream();
			FSource.CopyTo(ms);
			FLen = (int)ms.Length;
			FBuf = new EkGetMem(FLen);
			Buffer.BlockCopy(ms.GetBuffer(), 0, FBuf.FMem, 0, FLen);
			FPos = 0;
			FDepth = 0;
			FDefFont = 0;

			EKkwType t;
			while ((t = GetToken()) != EKkwType.kwNone)
			{
				switch (t)
				{
					case EKkwType.kwOpen:
						Flush();
						// The outermost '{' is counted but not written; a nested one is held back
						// as pending.
						if (FDepth++ > 0)
						{
							FPending = true;
							FPendingStar = false;
							FGroupStart = FTokStart;
						}
						break;
					case EKkwType.kwClose:
						Flush();
						// Only closes below the outermost level are written; the outermost one
						// ends the loop, and bytes after it are never read.
						if (--FDepth > 0)
							Put("}", false);
						break;
					case EKkwType.kwKeyDest:
						// A \* right after a pending '{' joins it, so a dropped destination drops
						// its star too; anywhere else it is copied.
						if (FPending && !FPendingStar)
							FPendingStar = true;
						else
							Copy();
						break;
					case EKkwType.kwKeyWord:
						DoKeyword();
						break;
					default:
						Copy();
						break;
				}
				if (FDepth == 0 && t == EKkwType.kwClose)
					break;
			}
			Flush();
			// what the report writes next must not run into a control word
			if (FWordOpen)
			{
				// Position FLastParPosition + 4 means only that recorded four-byte word, e.g.
				// \par, was written after it, so this space becomes its delimiter.
				if (OutStream.Position == FLastParPosition + 4)
					FLastParDelimeter = " ";
				Write(" ");
			}

			if (StyleTable.Count > 0)
				StyleTable.CorrectNewStyles();
		}

		protected internal void DoKeyword()
		{
			int i = FindKeyword(FWord);
			if (i < 0)
			{
				if (FPending && FPendingStar)
					DoBlock(EKkwActionMethod.amSkipBlock, 0);
				else
					Copy();
				return;
			}
			TEKkwAction a = CyleTecStream.kwtable[i];
			int n = 0;
			// hasNum is false both when there is no number and when it is too large for int; the
			// word is then copied as it stands.
			bool hasNum = (FParam.Length > 0) && int.TryParse(FParam, out n);
			switch (a.a)
			{
				case EKkwActionMethod.amSkip:
					// The word is dropped; if it opens a \* group, the whole group goes.
					if (FPending && FPendingStar)
						DoBlock(EKkwActionMethod.amSkipBlock, 0);
					break;
				case EKkwActionMethod.amSave:
					Copy();
					break;
				case EKkwActionMethod.amSkipInTable:
					if (!FOwner.InTable)
						Copy();
					break;
				case EKkwActionMethod.amSkipRun:
					// Words with this action are never written; proc 1 only records the default
					// font.
					if ((a.proc == 1) && hasNum)
						FDefFont = n;
					break;
				case EKkwActionMethod.amSaveRun:
					if (a.proc == 18)
					{
						// The pending brace is written first so the recorded position is where the
						// word itself starts.
						Flush();
						FLastParPosition = OutStream.Position;
						FLastParDelimeter = FDelim;
						Copy();
					}
					else
					{
						Copy();
						// Proc 3 with N: the next N bytes are copied raw, so \bin3 followed by
						// "}{x" passes those three bytes without reading them as braces.
						if ((a.proc == 3) && hasNum)
						{
							int e = Math.Min(FPos + n, FLen);
							PutRaw(FPos, e);
							FPos = e;
						}
					}
					break;
				case EKkwActionMethod.amSaveChange:
					DoChange(a.proc, hasNum, n);
					break;
				default:
					// Any other action treats the word as standing for its group.
					DoBlock(a.a, a.proc);
					break;
			}
		}

		protected internal void DoChange(int proc, bool hasNum, int n)
		{
			// Rewrites the number of a word that refers to a table entry; each return drops the
			// word.
			bool lists = FOwner.eoProcessLists;
			switch (proc)
			{
				case 6:
				case 15:
					if (hasNum) n = FontTable.Old2New(n);
					break;
				case 7:
				case 8:
				case 13:
				case 17:
					if ((proc == 17) && FOwner.InTable)
						return;
					if (hasNum) n = ColorTable.Old2New(n);
					break;
				case 9:
				case 10:
				case 11:
				case 19:
					if (hasNum) n = StyleTable.Old2New(n);
					break;
				case 12:
				case 16:
					Flush();
					// The word is followed by \f and the mapped default font, and its own number
					// is not written: \pard with default font 1 mapped to 2 gives \pard\f2.
					Put(FWord + "\\f" + FontTable.Old2New(FDefFont).ToString() + FDelim, FDelim.Length == 0);
					return;
				case 14:
					if (FOwner.InTable)
						return;
					break;
				case 23:
					if (!lists)
						return;
					if (hasNum) n = FLsTable.Old2New(n);
					break;
				case 24:
					if (!lists)
						return;
					break;
			}
			// Other procs keep their number.
			if (hasNum)
				WriteChanged(n);
			else
				Copy();
		}

		/// <summary>
		/// A keyword that stands for its whole group: the group when the keyword opens it, else the rest of the group
		/// </summary>
		protected internal void DoBlock(EKkwActionMethod am, int proc)
		{
			// When the group's '{' is still held back, the keyword is its first token: the span
			// starts at that '{' and runs past the '}', which is consumed here, so FDepth is
			// lowered for it. Otherwise the span stops before the '}', which the main loop then
			// reads and writes.
			bool whole = FPending;
			int b = whole ? FGroupStart : FTokStart;
			int e = GroupEnd();
			if (!whole)
				e--;
			else
				FDepth--;
			FPending = false;
			// Partial spans are wrapped in braces so the table readers always get a whole group.
			string g = (whole ? "" : "{") + Str(b, e) + (whole ? "" : "}");
			FPos = e;
			// Any action without a case here, amSkipBlock included, writes nothing, so the span is
			// dropped from the body.
			switch (am)
			{
				case EKkwActionMethod.amSaveBlock:
					// Written byte for byte, with no renumbering: {\pict\f1 0a} keeps its \f1.
					PutRaw(b, e);
					break;
				case EKkwActionMethod.amReadBlockRun:
					if (proc == 2)
						ReadFonts(g);
					else if (proc == 4)
						ReadColors(g);
					else if (proc == 5)
						foreach (string st in EkBaseRTFReport.SubGroups(g))
							StyleTable.AddNew(st);
					break;
				case EKkwActionMethod.amProcessListTable:
					if (FOwner.eoProcessLists)
						ReadLists(NewFonts(g));
					break;
				case EKkwActionMethod.amProcessListOverrideTable:
					if (FOwner.eoProcessLists)
						ReadListOverrides(NewFonts(g));
					break;
			}
		}

		protected internal void ReadFonts(string g)
		{
			foreach (string f in EkBaseRTFReport.FontStrings(g))
				FontTable.AddNew(f);
		}

		protected internal void ReadColors(string g)
		{
			string[] colors = EkBaseRTFReport.ColorStrings(g);
			for (int i = 0; i < colors.Length; i++)
				ColorTable.AddNew(i, colors[i] + ";");
		}

		protected internal static string ReplaceParam(string s, string word, string oldValue, string newValue)
		{
			// Replaces every word+oldValue not followed by a digit: with \listid and 1, \listid1
			// changes but \listid10 does not.
			return System.Text.RegularExpressions.Regex.Replace(s, System.Text.RegularExpressions.Regex.Escape(word + oldValue) + "(?![0-9])", word + newValue);
		}

		/// <summary>
		/// s with each \fN turned into the report's number of that font
		/// </summary>
		protected internal string NewFonts(string s)
		{
			// Only \f followed by digits matches, so \fi-360 and \fs24 are left alone; \f1 becomes
			// \f plus the report's number for source font 1.
			return System.Text.RegularExpressions.Regex.Replace(s, "\\\\f([0-9]+)", m => "\\f" + FontTable.Old2New(ToInt(m.Groups[1].Value)).ToString());
		}

		protected internal static int ToInt(string s)
		{
			// Gives 0 for empty or unparsable text, such as a missing \listtemplateid.
			int n;
			int.TryParse(s, out n);
			return n;
		}

		protected internal void ReadLists(string g)
		{
			CyleTecListTable lt = FOwner.RTFListTable;
			foreach (string l in EkBaseRTFReport.SubGroups(g.Replace("\r", "").Replace("\n", "")))
			{
				// Groups other than a \list entry, including ones whose word only starts with
				// \list, are kept in PictListNew, each text at most once.
				if (!l.StartsWith("{\\list") || AldaTec.AldaTec.Letter(l[6]))
				{
					if (!lt.PictList.Contains(l) && !lt.PictListNew.Contains(l))
						lt.PictListNew.Add(l);
					continue;
				}
				string cmp = EkBaseRTFReport.ListCompareString(l);
				string id = EkBaseRTFReport.WordParam(l, "\\listid"), tid = EkBaseRTFReport.WordParam(l, "\\listtemplateid");
				CyleTecListObject found = null;
				// A list with the same compare string as one the report holds, old or new, is not
				// added; its id maps to that list's id.
				foreach (CyleTecListObject o in lt.ListObj)
					if ((found == null) && (o.StrForCompare == cmp)) found = o;
				foreach (CyleTecListObject o in lt.ListNewObj)
					if ((found == null) && (o.StrForCompare == cmp)) found = o;
				if (found != null)
				{
					FListIdTable.AddRepl(ToInt(id), ToInt(found.ListID));
					continue;
				}
				string s = l, nid = id, ntid = tid;
				// Ids are renumbered only when the report already uses them; the template id is
				// checked only if present, and "-1" is stored when there is none.
				if (lt.ExistsListID(ToInt(id)))
					s = ReplaceParam(s, "\\listid", id, nid = lt.GetNewListID().ToString());
				if ((tid.Length > 0) && lt.ExistsListTemplateID(ToInt(tid)))
					s = ReplaceParam(s, "\\listtemplateid", tid, ntid = lt.GetNewListTemplateID().ToString());
				lt.AddListString(true, s, ntid.Length > 0 ? ntid : "-1", nid, EkBaseRTFReport.ListName(l), cmp);
				// Each added source list id is mapped, to itself when it was not renumbered.
				FListIdTable.AddRepl(ToInt(id), ToInt(nid));
			}
		}

		protected internal void ReadListOverrides(string g)
		{
			CyleTecListTable lt = FOwner.RTFListTable;
			foreach (string l in EkBaseRTFReport.SubGroups(g.Replace("\r", "").Replace("\n", "")))
			{
				string id = EkBaseRTFReport.WordParam(l, "\\listid"), lsid = EkBaseRTFReport.WordParam(l, "\\ls");
				// The list id is mapped first, so the override is compared against the report's
				// overrides in terms of the report's lists.
				string nid = FListIdTable.Old2New(ToInt(id)).ToString();
				string s = ReplaceParam(l, "\\listid", id, nid);
				string cmp = EkBaseRTFReport.ListCompareString(s);
				CyleTecListOverrideObject found = null;
				bool clash = false;
				// Both old and new overrides are searched; clash is set by any override with the
				// same ls number.
				foreach (ArrayList a in new ArrayList[] { lt.ListOverrideObj, lt.ListOverrideNewObj })
					foreach (CyleTecListOverrideObject o in a)
					{
						if ((found == null) && (o.ListID == nid) && (o.StrForCompare == cmp)) found = o;
						if (o.LsID == lsid) clash = true;
					}
				if (found != null)
				{
					// A matching override is reused through its ls number, and nothing is added.
					FLsTable.AddRepl(ToInt(lsid), ToInt(found.LsID));
					continue;
				}
				string nls = lsid;
				if (clash)
					s = ReplaceParam(s, "\\ls", lsid, nls = lt.GetNewLsID().ToString());
				lt.AddListOverrideString(true, s, nid, nls, cmp);
				FLsTable.AddRepl(ToInt(lsid), ToInt(nls));
			}
		}

		public void Dispose()
		{
			// FBuf is null when Process never ran.
			FontTable.Dispose();
			ColorTable.Dispose();
			StyleTable.Dispose();
			FListIdTable.Dispose();
			FLsTable.Dispose();
			if (FBuf != null)
				FBuf.Dispose();
		}
	}
}
