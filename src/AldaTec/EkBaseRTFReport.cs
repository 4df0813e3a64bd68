using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Text;
using BraviTo;

namespace AldaTec
{

	/// <summary>
	/// RTF front end of the report: reads the template, compiles its items and writes RTF
	/// </summary>
	[ToolboxItem(false)]
	public class EkBaseRTFReport : EkBaseReport
	{
		internal EkOutTabRec[] FOutTab;
		internal EkColor[] FDocColorTable;
		internal int FDocColorCount;
		internal EkColor[] FColorTable;
		internal EkFontStringList FRTFFont;
		internal EkColorStringList FRTFColor;
		internal ArrayList FRTFStyle;
		internal ArrayList FRTFDocInfo;
		internal CyleTecListTable FRTFListTable;
		internal bool FIsFontTable;
		internal bool FIsColorTable;
		internal bool FIsStyle;
		internal bool FIsDocInfo;
		internal bool FIsListTable;
		internal bool FIsListOverrideTable;
		internal bool FInTable;
		internal int FUnicodeSkipCount;
		internal EkIntStack FUcStack;
		internal bool FTextBeforeKwd;
		internal bool FTextBeforeItem;
		internal int[] FRowScan;
		internal bool FeoGraphicsWmfCompatible;
		internal bool FeoClearMissedFields;
		internal bool FeoDotAsColon;
		internal bool FeoNumericFormatClearZero;
		internal bool FeoKeepFrtfPar;
		internal bool FeoProcessLists;
		internal int FRTFStyleMode;
		internal ushort FLang;
		internal byte FCharset;

		/// <summary>
		/// The 16 standard colours (0x00BBGGRR), indexed by the colour index of an image border
		/// </summary>
		internal static readonly int[] StandardColors = new int[16] {
			0x000000, 0x000080, 0x008000, 0x008080, 0x800000, 0x800080, 0x808000, 0x808080,
			0xC0C0C0, 0x0000FF, 0x00FF00, 0x00FFFF, 0xFF0000, 0xFF00FF, 0xFFFF00, 0xFFFFFF };

		/// <summary>
		/// Windows code pages of the font charsets
		/// </summary>
		internal static readonly int[,] CharsetCodePages = new int[,] {
			{0, 1252}, {77, 10000}, {128, 932}, {129, 949}, {130, 1361}, {134, 936}, {136, 950},
			{161, 1253}, {162, 1254}, {177, 1255}, {178, 1256}, {186, 1257}, {204, 1251}, {222, 874}, {238, 1250}, {255, 437} };

		internal static readonly string[] BalancedGroups = new string[] {
			"\\pict", "\\object", "\\result", "\\fldrslt", "\\nonshppict", "\\shppict", "\\shp" };

		internal static readonly string[] BoundaryWords = new string[] {
			"\\par", "\\cell", "\\row", "\\page", "\\sect", "\\line" };

		public EkBaseRTFReport() : base()
		{
			CommonCreate();
		}

		public EkBaseRTFReport(System.ComponentModel.IContainer Container) : base(Container)
		{
			CommonCreate();
		}

		/// <summary>
		/// Runs after the base constructor's setup, so SetCharset here replaces the write encoding
		/// set there. Charset 1 is not in CharsetCodePages, so the write encoding starts as the
		/// current culture's ANSI code page.
		/// </summary>
		internal void CommonCreate()
		{
			FOutTab = null;
			FUcStack = new EkIntStack();
			FUnicodeSkipCount = 1;
			FColorTable = new EkColor[16];
			for (int i = 0; i < 16; i++)
			{
				FColorTable[i] = new EkColor();
				FColorTable[i].color = (EkColorType)StandardColors[i];
			}
			FLang = EkLangID.wdEnglishUS;
			SetCharset(1);
			FRTFStyleMode = 0;
		}

		public virtual void Destroy()
		{
			Dispose();
		}

		#region quotes
		protected internal override bool LeftQuote(char c)
		{
			return (c == '"') || (c == '\'') || (c == '`') || (c == '~') || (c == '\u201C') || (c == '\u00AB');
		}

		/// <summary>
		/// Typographic quotes close with their partner; the other quotes close with the same
		/// character.
		/// </summary>
		protected internal override bool RightQuote(char lc, char rc)
		{
			switch (lc)
			{
				case '\u201C':
					return rc == '\u201D';
				case '\u00AB':
					return rc == '\u00BB';
				default:
					return LeftQuote(lc) && (rc == lc);
			}
		}

		/// <summary>
		/// True only for a single literal that fills the whole string. The ends must pair up and no
		/// closing quote may appear between them, so "'a'+'b'" is not quoted.
		/// </summary>
		protected internal override bool IsQuoted(string s)
		{
			int l = (s != null) ? s.Length : 0;
			if ((l < 2) || !LeftQuote(s[0]) || !RightQuote(s[0], s[l - 1]))
				return false;
			for (int i = 1; i < l - 1; i++)
			{
				if (RightQuote(s[0], s[i]))
					return false;
			}
			return true;
		}
		#endregion

		#region properties
		protected internal EkOutTabRec[] OutTab
		{
			get { return FOutTab; }
			set { FOutTab = value; }
		}

		protected internal EkColor[] DocColorTable
		{
			get { return FDocColorTable; }
			set { FDocColorTable = value; }
		}

		protected internal int DocColorCount
		{
			get { return FDocColorCount; }
			set { FDocColorCount = value; }
		}

		protected internal EkColor[] ColorTable
		{
			get { return FColorTable; }
		}

		protected internal int ColorCount
		{
			get { return FColorTable.Length; }
		}

		protected internal EkFontStringList RTFFont
		{
			get { return FRTFFont; }
			set { FRTFFont = value; }
		}

		protected internal EkColorStringList RTFColor
		{
			get { return FRTFColor; }
			set { FRTFColor = value; }
		}

		protected internal ArrayList RTFStyle
		{
			get { return FRTFStyle; }
			set { FRTFStyle = value; }
		}

		protected internal ArrayList RTFDocInfo
		{
			get { return FRTFDocInfo; }
			set { FRTFDocInfo = value; }
		}

		protected internal CyleTecListTable RTFListTable
		{
			get { return FRTFListTable; }
			set { FRTFListTable = value; }
		}

		protected internal bool IsFontTable
		{
			get { return FIsFontTable; }
			set { FIsFontTable = value; }
		}

		protected internal bool IsColorTable
		{
			get { return FIsColorTable; }
			set { FIsColorTable = value; }
		}

		protected internal bool IsStyle
		{
			get { return FIsStyle; }
			set { FIsStyle = value; }
		}

		protected internal bool IsDocInfo
		{
			get { return FIsDocInfo; }
			set { FIsDocInfo = value; }
		}

		protected internal bool IsListTable
		{
			get { return FIsListTable; }
			set { FIsListTable = value; }
		}

		protected internal bool IsListOverrideTable
		{
			get { return FIsListOverrideTable; }
			set { FIsListOverrideTable = value; }
		}

		protected internal bool InTable
		{
			get { return FInTable; }
			set { FInTable = value; }
		}

		protected internal int UnicodeSkipCount
		{
			get { return FUnicodeSkipCount; }
			set { FUnicodeSkipCount = value; }
		}

		protected internal EkIntStack UcStack
		{
			get { return FUcStack; }
		}

		[Browsable(true)]
		public bool eoGraphicsWmfCompatible
		{
			get { return FeoGraphicsWmfCompatible; }
			set { FeoGraphicsWmfCompatible = value; }
		}

		[Browsable(true)]
		public bool eoClearMissedFields
		{
			get { return FeoClearMissedFields; }
			set { FeoClearMissedFields = value; }
		}

		[Browsable(true)]
		public bool eoDotAsColon
		{
			get { return FeoDotAsColon; }
			set { FeoDotAsColon = value; }
		}

		[Browsable(true)]
		public bool eoNumericFormatClearZero
		{
			get { return FeoNumericFormatClearZero; }
			set { FeoNumericFormatClearZero = value; }
		}

		[Browsable(true)]
		public bool eoKeepFrtfPar
		{
			get { return FeoKeepFrtfPar; }
			set { FeoKeepFrtfPar = value; }
		}

		[Browsable(true)]
		public bool eoProcessLists
		{
			get { return FeoProcessLists; }
			set { FeoProcessLists = value; }
		}

		[Browsable(true)]
		public int RTFStyleMode
		{
			get { return FRTFStyleMode; }
			set { FRTFStyleMode = value; }
		}

		[Editor(typeof(LangEditor), typeof(UITypeEditor)), Browsable(true)]
		public ushort Lang
		{
			get { return FLang; }
			set { FLang = value; }
		}

		[Editor(typeof(CharsetEditor), typeof(UITypeEditor)), Browsable(true)]
		public byte Charset
		{
			get { return FCharset; }
			set { SetCharset(value); }
		}

		/// <summary>
		/// Refused while executing, because FWriteEncoding both decodes the template and encodes
		/// the output of a run. A charset missing from CharsetCodePages leaves FWriteCodePage 0 and
		/// falls back to the current culture's ANSI code page.
		/// </summary>
		protected internal void SetCharset(byte Value)
		{
			if (FExecute)
				throw new Exception("Can't set Charset while executing report");
			int cp = 0;
			for (int i = 0; i < CharsetCodePages.GetLength(0); i++)
			{
				if (CharsetCodePages[i, 0] == Value)
					cp = CharsetCodePages[i, 1];
			}
			FWriteEncoding = Encoding.GetEncoding((cp == 0) ? System.Globalization.CultureInfo.CurrentCulture.TextInfo.ANSICodePage : cp);
			FWriteCodePage = cp;
			FCharset = Value;
		}
		#endregion

		#region writing
		/// <summary>
		/// Converts plain text to RTF
		/// </summary>
		protected internal string txt2rtf(string s)
		{
			var Result = new StringBuilder();
			int l = (s != null) ? s.Length : 0;
			for (int i = 0; i < l; i++)
			{
				char c = s[i];
				switch (c)
				{
					case '\\':
					case '{':
					case '}':
						Result.Append('\\').Append(c);
						break;
					case '\r':
						// CR LF becomes a single \line.
						if ((i + 1 < l) && (s[i + 1] == '\n'))
							i++;
						Result.Append("\\line ");
						break;
					case '\n':
						Result.Append("\\line ");
						break;
					case '\t':
						Result.Append("\\tab ");
						break;
					default:
						// Other control characters are dropped.
						if (c < ' ')
							break;
						if (c < 128)
						{
							Result.Append(c);
							break;
						}
						byte[] b = FWriteEncoding.GetBytes(new string(c, 1));
						if (!UnicodeByDefault && FWriteEncoding.IsSingleByte && (b.Length == 1) && (FWriteEncoding.GetString(b)[0] == c))
							Result.Append("\\'").Append(b[0].ToString("x2"));
						else
							Result.Append("\\u").Append(((short)c).ToString()).Append('?');
						break;
				}
			}
			return Result.ToString();
		}

		/// <summary>
		/// Appends an entry covering the output written since the previous entry. n1 is the
		/// previous n2 (0 for the first entry) and n2 is the current TmpStream position.
		/// </summary>
		protected internal void SaveToOutTable(int id)
		{
			int n = (FOutTab != null) ? FOutTab.Length : 0;
			Array.Resize(ref FOutTab, n + 1);
			FOutTab[n].n1 = (n > 0) ? FOutTab[n - 1].n2 : 0;
			FOutTab[n].n2 = TmpStream.Position;
			FOutTab[n].id = id;
		}

		protected internal void OutRaw()
		{
			string s = "";
			CmReadRawItem(ref s);
			wr(s);
		}

		/// <summary>
		/// Items are written as they are, with no separators, so each must carry its own ';' or
		/// braces.
		/// </summary>
		protected internal void OutList(string name, IList items)
		{
			wr(name);
			foreach (object o in items)
				wr(Convert.ToString(o));
			wr("}");
		}

		protected internal void OutFontTable()
		{
			OutList("{\\fonttbl", RTFFont);
		}

		protected internal void OutColorTable()
		{
			OutList("{\\colortbl", RTFColor);
		}

		protected internal void OutStyle()
		{
			OutList("{\\stylesheet", RTFStyle);
		}

		/// <summary>
		/// Picture lists come first, and the entries read from the template come before the new
		/// ones.
		/// </summary>
		protected internal void OutListTable()
		{
			var l = new ArrayList(RTFListTable.PictList);
			l.AddRange(RTFListTable.PictListNew);
			l.AddRange(RTFListTable.List);
			l.AddRange(RTFListTable.ListNew);
			OutList("{\\*\\listtable", l);
		}

		protected internal void OutListOverrideTable()
		{
			var l = new ArrayList(RTFListTable.ListOverride);
			l.AddRange(RTFListTable.ListOverrideNew);
			OutList("{\\*\\listoverridetable", l);
		}
		#endregion

		#region table items of the CM stream
		protected internal virtual void CmSaveTableItem(int id)
		{
			CmSaveItemInfo(id, 0, Pnt);
			CmSaveItemPos();
		}

		protected internal virtual void CmReadFontTable()
		{
			CmReadItemPos();
		}

		protected internal virtual void CmReadColorTable()
		{
			CmReadItemPos();
		}

		protected internal virtual void CmReadStyleSheet()
		{
			CmReadItemPos();
		}

		protected internal virtual void CmReadDocInfo()
		{
			CmReadItemPos();
		}

		protected internal virtual void CmReadListTable()
		{
			CmReadItemPos();
		}

		protected internal virtual void CmReadListOverrideTable()
		{
			CmReadItemPos();
		}
		#endregion

		#region template scanner
		/// <summary>
		/// 1-based. Positions outside 1..Lent read as '\0', which is no letter, digit or delimiter,
		/// so the scanners stop at the end without bounds checks.
		/// </summary>
		protected internal char TChar(int p)
		{
			return ((p >= 1) && (p <= Lent)) ? (char)PFile[p - 1] : '\0';
		}

		/// <summary>
		/// Reads the control word at p (a back slash and letters, with its numeric parameter);
		/// returns the word with its back slash and leaves p after it and its delimiting space (and the data of \bin)
		/// </summary>
		protected internal string ReadControlWord(ref int p, out string param)
		{
			int b = p;
			p++;
			while (AldaTec.Letter(TChar(p)))
				p++;
			string word = Encoding.ASCII.GetString(PFile, b - 1, p - b);
			int n = p;
			// A '-' belongs to the parameter only when a digit follows it.
			if ((TChar(p) == '-') && AldaTec.Digit(TChar(p + 1)))
				p++;
			while (AldaTec.Digit(TChar(p)))
				p++;
			param = Encoding.ASCII.GetString(PFile, n - 1, p - n);
			// One space delimits the word and is consumed with it.
			if (TChar(p) == ' ')
				p++;
			// \binN is followed by N raw bytes. Skipping them keeps binary data from being scanned
			// as RTF.
			if ((word == "\\bin") && (param.Length > 0))
				p += Convert.ToInt32(param);
			return word;
		}

		/// <summary>
		/// True when a group that begins with \* (an ignorable destination) stands at p
		/// </summary>
		protected internal bool IgnorableGroup(int p)
		{
			return (TChar(p) == '{') && (TChar(p + 1) == '\\') && (TChar(p + 2) == '*');
		}

		/// <summary>
		/// Moves p over one control word, ignorable group, control symbol or character; returns the control word or ""
		/// </summary>
		protected internal string StepOver(ref int p)
		{
			string param;
			if ((TChar(p) == '\\') && AldaTec.Letter(TChar(p + 1)))
				return ReadControlWord(ref p, out param);
			// An ignorable group is passed whole. A control symbol takes two characters, so after
			// \' the two hex digits are then stepped over as ordinary characters.
			if (IgnorableGroup(p))
				p = GroupEnd(p);
			else
				p += (TChar(p) == '\\') ? 2 : 1;
			return "";
		}

		/// <summary>
		/// Returns the position just after the group that begins at p
		/// </summary>
		protected internal int GroupEnd(int p)
		{
			int level = 0;
			while (p <= Lent)
			{
				char c = TChar(p);
				// Escaped braces and the data of control words, \bin included, do not change the
				// nesting.
				if (c == '\\')
				{
					if (AldaTec.Letter(TChar(p + 1)))
					{
						string param;
						ReadControlWord(ref p, out param);
						continue;
					}
					p += 2;
					continue;
				}
				if (c == '{')
					level++;
				if (c == '}')
				{
					level--;
					if (level == 0)
						return p + 1;
				}
				p++;
			}
			// An unclosed group returns a position past Lent.
			return p;
		}

		protected internal string TString(int b, int e)
		{
			// b is inclusive and e exclusive, both 1-based.
			return (e > b) ? FWriteEncoding.GetString(PFile, b - 1, e - b) : "";
		}

		/// <summary>
		/// Returns the top-level groups inside the outer braces of s, each with its braces; an
		/// escaped character is skipped whole. "{\fonttbl{\f0 A;}{\f1 B;}}" gives "{\f0 A;}" and
		/// "{\f1 B;}".
		/// </summary>
		protected internal static ArrayList SubGroups(string s)
		{
			var Result = new ArrayList();
			int level = 0, b = 0;
			for (int i = 1; i < s.Length - 1; i++)
			{
				char c = s[i];
				if (c == '\\')
				{
					i++;
					continue;
				}
				if (c == '{')
				{
					if (level == 0)
						b = i;
					level++;
				}
				if ((c == '}') && (level > 0))
				{
					level--;
					if (level == 0)
						Result.Add(s.Substring(b, i - b + 1));
				}
			}
			return Result;
		}

		/// <summary>
		/// The fonts of a font table group as "{\fN...;}" strings
		/// </summary>
		protected internal static ArrayList FontStrings(string g)
		{
			g = g.Replace("\r", "").Replace("\n", "");
			ArrayList Result = SubGroups(g);
			// A font table may list its fonts without inner groups. Then each ';'-ended entry
			// after \fonttbl (8 characters) is wrapped in braces.
			if (Result.Count == 0)
			{
				int p = g.IndexOf("\\fonttbl") + 8;
				foreach (string f in g.Substring(p, g.Length - p - 1).Split(';'))
				{
					if (f.Trim().Length > 0)
						Result.Add("{" + f.Trim() + ";}");
				}
			}
			return Result;
		}

		/// <summary>
		/// The entries of a colour table group without their ';' (the first, auto colour, is "")
		/// </summary>
		protected internal static string[] ColorStrings(string g)
		{
			g = g.Replace("\r", "").Replace("\n", "");
			int p = g.IndexOf("\\colortbl") + 9;
			string[] Result = g.Substring(p, g.Length - p - 1).Split(';');
			// Splitting leaves one piece after the last ';' (the text before the closing brace),
			// which is dropped. "{\colortbl;\red255\green0\blue0;}" gives "" and
			// "\red255\green0\blue0".
			Array.Resize(ref Result, Result.Length - 1);
			for (int i = 0; i < Result.Length; i++)
				Result[i] = Result[i].Trim();
			return Result;
		}

		/// <summary>
		/// The {\listname ...} group of a list group, "" when it has none
		/// </summary>
		protected internal static string ListName(string l)
		{
			string Result = "";
			foreach (string g in SubGroups(l))
			{
				// When a list holds more than one \listname group, the last one wins.
				if (g.StartsWith("{\\listname"))
					Result = g;
			}
			return Result;
		}

		/// <summary>
		/// Matches only an occurrence of word followed by digits (with an optional '-') and then no
		/// letter. Others, such as "\ls" in "\lsdlocked0", are skipped. Returns "" when none
		/// matches.
		/// </summary>
		protected internal static string WordParam(string s, string word)
		{
			int i = 0;
			while ((i = s.IndexOf(word, i, StringComparison.Ordinal)) >= 0)
			{
				i += word.Length;
				int b = i;
				if ((i < s.Length) && (s[i] == '-'))
					i++;
				while ((i < s.Length) && AldaTec.Digit(s[i]))
					i++;
				if ((i > b) && ((i >= s.Length) || !AldaTec.Letter(s[i])))
					return s.Substring(b, i - b);
			}
			return "";
		}

		/// <summary>
		/// A list or list override group without its ids, to find equal lists
		/// </summary>
		protected internal static string ListCompareString(string s)
		{
			// Removes \listtemplateid, \listid and \ls with their numbers and one space. Lists
			// that differ only in these ids then give the same string.
			return System.Text.RegularExpressions.Regex.Replace(s, "\\\\(listtemplateid|listid|ls)-?[0-9]+ ?", "");
		}

		protected internal void ReadHeaderGroup(string word, string s)
		{
			switch (word)
			{
				case "\\fonttbl":
					IsFontTable = true;
					RTFFont.AddRange(FontStrings(s));
					// Each header table is recorded in the CM stream under its own negative id;
					// Pnt is already past the group.
					CmSaveTableItem(-17);
					break;
				case "\\colortbl":
					IsColorTable = true;
					string[] colors = ColorStrings(s);
					DocColorCount = colors.Length;
					DocColorTable = new EkColor[DocColorCount];
					for (int i = 0; i < DocColorCount; i++)
					{
						string c = colors[i];
						RTFColor.Add(c + ";");
						DocColorTable[i] = new EkColor();
						// The first entry, the auto colour, is empty and keeps the defaults. Every
						// other entry needs \red, \green and \blue values of 0-255, or
						// Convert.ToByte throws.
						if (c.Length > 0)
						{
							DocColorTable[i].r = Convert.ToByte(WordParam(c, "\\red"));
							DocColorTable[i].g = Convert.ToByte(WordParam(c, "\\green"));
							DocColorTable[i].b = Convert.ToByte(WordParam(c, "\\blue"));
						}
					}
					CmSaveTableItem(-18);
					break;
				case "\\stylesheet":
					IsStyle = true;
					RTFStyle.AddRange(SubGroups(s));
					CmSaveTableItem(-19);
					break;
				case "\\info":
					IsDocInfo = true;
					RTFDocInfo.AddRange(SubGroups(s));
					CmSaveTableItem(-20);
					break;
				case "\\listtable":
					IsListTable = true;
					foreach (string l in SubGroups(s))
					{
						string tid = WordParam(l, "\\listtemplateid");
						// l[6] is the character after "{\list". A letter there means another word,
						// such as \listpicture, and the group is kept unparsed in PictList. A list
						// without \listtemplateid gets "-1".
						if (l.StartsWith("{\\list") && !AldaTec.Letter(l[6]))
							RTFListTable.AddListString(false, l, (tid.Length > 0) ? tid : "-1", WordParam(l, "\\listid"), ListName(l), ListCompareString(l));
						else
							RTFListTable.PictList.Add(l);
					}
					CmSaveTableItem(-28);
					break;
				case "\\listoverridetable":
					IsListOverrideTable = true;
					foreach (string l in SubGroups(s))
						RTFListTable.AddListOverrideString(false, l, WordParam(l, "\\listid"), WordParam(l, "\\ls"), ListCompareString(l));
					CmSaveTableItem(-29);
					break;
			}
		}

		protected internal bool IsBoundary(string word)
		{
			return Array.IndexOf(BoundaryWords, word) >= 0;
		}

		/// <summary>
		/// Length of a typed back slash at p (\\ or \'5c), 0 when there is none
		/// </summary>
		protected internal int TypedSlash(int p)
		{
			if ((TChar(p) == '\\') && (TChar(p + 1) == '\\'))
				return 2;
			if ((TChar(p) == '\\') && (TChar(p + 1) == '\'') && (TChar(p + 2) == '5') && ((TChar(p + 3) == 'c') || (TChar(p + 3) == 'C')))
				return 4;
			return 0;
		}

		/// <summary>
		/// Looks for the partner of the typed back slash at p before the next boundary; returns its position or 0
		/// </summary>
		protected internal int FindItemEnd(int p)
		{
			// Starts after the opening slash, so that slash is not taken as its own partner.
			p += TypedSlash(p);
			while (p <= Lent)
			{
				if (TypedSlash(p) > 0)
					return p;
				string w = StepOver(ref p);
				// An item never spans a boundary word or binary data. Returning 0 makes the
				// opening slash plain text.
				if (IsBoundary(w) || (w == "\\bin"))
					return 0;
			}
			return 0;
		}

		/// <summary>
		/// A table row at p whose first item is a scan and whose last is its endscan repeats as a whole:
		/// returns the scan's start, end, the endscan's start, end, and the two closing back slashes, or null
		/// </summary>
		protected internal int[] RowScan(int p)
		{
			var items = new ArrayList();
			while (p <= Lent)
			{
				if (TypedSlash(p) > 0)
				{
					int e = FindItemEnd(p);
					if (e == 0)
					{
						// An unpaired slash is skipped and the scan goes on to the \row.
						p += TypedSlash(p);
						continue;
					}
					string text = "", rtf = "";
					CutRtString(TString(p + TypedSlash(p), e), ref text, ref rtf);
					// The item text is taken after CutRtString, so RTF codes inside cannot hide
					// "SCAN(". It is upper-cased so case does not matter.
					items.Add(new object[] { p, e, text.ToUpper() });
					p = e + TypedSlash(e);
					continue;
				}
				if (StepOver(ref p) == "\\row")
					break;
			}
			if (items.Count < 2)
				return null;
			object[] first = (object[])items[0], last = (object[])items[items.Count - 1];
			if (!((string)first[2]).StartsWith("SCAN(") || !((string)last[2]).StartsWith("ENDSCAN"))
				return null;
			int e1 = (int)first[1], e2 = (int)last[1];
			// Indices: [0] is the scan's opening slash and [1] the position past its closing
			// slash. [2] is the endscan's opening slash and [3] the position past its closing
			// slash. [4] and [5] are the two closing slashes.
			return new int[] { (int)first[0], e1 + TypedSlash(e1), (int)last[0], e2 + TypedSlash(e2), e1, e2 };
		}

		/// <summary>
		/// Scans the template from Pnt, saving blocks, tables and rows; returns the raw text of the next item
		/// </summary>
		protected internal string GetNextReportField()
		{
			// Pnt at or before 1 means a new pass over the template.
			if (Pnt <= 1)
			{
				FTextBeforeKwd = false;
				FRowScan = null;
			}
			while (Pnt <= Lent)
			{
				int p = Pnt;
				char c = TChar(p);
				if (c == '{')
				{
					int q = p + 1;
					string word = "";
					string param;
					// A header or balanced group may start with \* and may have spaces or line
					// breaks before its word.
					if ((TChar(q) == '\\') && (TChar(q + 1) == '*'))
						q += 2;
					while ((TChar(q) == '\r') || (TChar(q) == '\n') || (TChar(q) == ' '))
						q++;
					if ((TChar(q) == '\\') && AldaTec.Letter(TChar(q + 1)))
						word = ReadControlWord(ref q, out param);
					bool header = (word == "\\fonttbl") || (word == "\\colortbl") || (word == "\\stylesheet") || (word == "\\info") || (word == "\\listtable") || (word == "\\listoverridetable");
					// Header tables are parsed and recorded. Pictures, objects, field results,
					// shapes and ignorable groups are copied as one block, so no items are
					// searched for inside them.
					bool balanced = !header && (IgnorableGroup(p) || (Array.IndexOf(BalancedGroups, word) >= 0));
					if (header || balanced)
					{
						// The text block before the group is closed first, so the CM stream keeps
						// template order.
						CmSaveBlocItem();
						int e = GroupEnd(p);
						// Pnt moves past the group before the table item is saved, because
						// CmSaveTableItem records Pnt.
						Pnt = e;
						if (header)
							ReadHeaderGroup(word, TString(p, e));
						else
							CmSaveBalancedBlocItem();
						continue;
					}
					UcStack.Push(UnicodeSkipCount);
					Pnt = p + 1;
					continue;
				}
				if (c == '}')
				{
					if (UcStack.Count > 0)
						UnicodeSkipCount = UcStack.Pop();
					Pnt = p + 1;
					continue;
				}
				// The scan and endscan of a repeated row were already returned whole, at \trowd
				// and at \row. Reaching their text again skips it and leaves an empty raw item in
				// its place.
				if ((FRowScan != null) && ((p == FRowScan[0]) || (p == FRowScan[2])))
				{
					CmSaveBlocItem();
					Pnt = (p == FRowScan[0]) ? FRowScan[1] : FRowScan[3];
					string none = "";
					CmSaveRawItem(ref none);
					continue;
				}
				if (TypedSlash(p) > 0)
				{
					int e = FindItemEnd(p);
					if (e == 0)
					{
						// A typed slash without a partner is plain text.
						Pnt = p + TypedSlash(p);
						FTextBeforeKwd = true;
						continue;
					}
					CmSaveBlocItem();
					KwdPnt = p;
					string Result = TString(p + TypedSlash(p), e);
					Pnt = e + TypedSlash(e);
					// FTextBeforeItem tells KillPar whether text stood before this item in its
					// paragraph. Any later item in the paragraph counts as preceded.
					bool before = FTextBeforeKwd;
					FTextBeforeKwd = true;
					FTextBeforeItem = before;
					return Result;
				}
				if ((c == '\\') && AldaTec.Letter(TChar(p + 1)))
				{
					string param;
					int q = p;
					string word = ReadControlWord(ref q, out param);
					if ((word == "\\uc") && (param.Length > 0))
						UnicodeSkipCount = Convert.ToInt32(param);
					if ((word == "\\u") && (param.Length > 0))
						FTextBeforeKwd = true;
					// When the row at \trowd repeats as a whole, its scan item is returned without
					// moving Pnt. The next call then meets \trowd again, now with FRowScan set,
					// and saves the table begin.
					if ((word == "\\trowd") && (FRowScan == null) && ((FRowScan = RowScan(p)) != null))
					{
						CmSaveBlocItem();
						KwdPnt = p;
						FTextBeforeItem = true;
						return TString(FRowScan[0] + TypedSlash(FRowScan[0]), FRowScan[4]);
					}
					if (word == "\\trowd")
					{
						CmSaveBlocItem();
						CmSaveTableBegin();
					}
					Pnt = q;
					if (IsBoundary(word))
					{
						// LastBoundaryPnt is the position just past the last boundary word; the
						// count of preceding text starts again there.
						LastBoundaryPnt = q;
						FTextBeforeKwd = false;
					}
					if (word == "\\row")
					{
						CmSaveBlocItem();
						CmSaveTableEnd();
						// The \row that ends the repeated row returns the endscan item, with
						// KwdPnt set just past \row.
						if ((FRowScan != null) && (FRowScan[2] < q))
						{
							string Result = TString(FRowScan[2] + TypedSlash(FRowScan[2]), FRowScan[5]);
							FRowScan = null;
							KwdPnt = q;
							FTextBeforeItem = true;
							return Result;
						}
					}
					continue;
				}
				if (c == '\\')
				{
					// \'hh takes four characters; other control symbols take two.
					if (TChar(p + 1) == '\'')
						Pnt = p + 4;
					else
						Pnt = p + 2;
					// \* and an escaped line break do not count as visible text.
					if ((TChar(p + 1) != '*') && (TChar(p + 1) != '\r') && (TChar(p + 1) != '\n'))
						FTextBeforeKwd = true;
					continue;
				}
				// Raw line breaks are not RTF content.
				if ((c != '\r') && (c != '\n'))
					FTextBeforeKwd = true;
				Pnt = p + 1;
			}
			// At the end the last text block is closed, and "" means there are no more items.
			CmSaveBlocItem();
			return "";
		}

		/// <summary>
		/// Removes the paragraph end after a block keyword that stands alone in its paragraph;
		/// returns the RTF control text between the keyword and that paragraph end
		/// </summary>
		protected internal string KillPar()
		{
			// Only an item that opens its paragraph may take the paragraph end away.
			if (FTextBeforeItem)
				return "";
			var Result = new StringBuilder();
			int p = Pnt;
			while (p <= Lent)
			{
				char c = TChar(p);
				if ((c == '\r') || (c == '\n'))
				{
					p++;
					continue;
				}
				if (IgnorableGroup(p))
				{
					int e = GroupEnd(p);
					Result.Append(TString(p, e));
					p = e;
					continue;
				}
				if ((c == '{') || (c == '}'))
				{
					Result.Append(c);
					p++;
					continue;
				}
				if ((c == '\\') && AldaTec.Letter(TChar(p + 1)))
				{
					string param;
					int q = p;
					string word = ReadControlWord(ref q, out param);
					if (word == "\\par")
					{
						Pnt = q;
						LastBoundaryPnt = q;
						FTextBeforeKwd = false;
						return Result.ToString();
					}
					if (IsBoundary(word) || (word == "\\bin") || (word == "\\trowd") || ((word == "\\u") && (param.Length > 0)))
						return "";
					// Formatting words between the keyword and \par are collected, so they survive
					// the removal of the \par.
					Result.Append(word).Append(param).Append(' ');
					p = q;
					continue;
				}
				return "";
			}
			return "";
		}

		/// <summary>
		/// Splits the raw text of an item into its plain text and the RTF control words and groups in it
		/// </summary>
		protected internal void CutRtString(string raw, ref string itemText, ref string rtfOut)
		{
			var txt = new StringBuilder();
			var rtf = new StringBuilder();
			int l = (raw != null) ? raw.Length : 0;
			bool QMode = false, BMode = false;
			char Qt = ' ';
			int skip = 0;
			int i = 0;
			while (i < l)
			{
				char c = raw[i];
				char ch = '\0';
				if ((c == '\r') || (c == '\n'))
				{
					i++;
					continue;
				}
				// An ignorable group goes to rtfOut whole; an unclosed one runs to the end of raw.
				if ((c == '{') && (i + 2 < l) && (raw[i + 1] == '\\') && (raw[i + 2] == '*'))
				{
					int level = 0, j = i;
					for (; j < l; j++)
					{
						if (raw[j] == '\\')
						{
							j++;
							continue;
						}
						if (raw[j] == '{')
							level++;
						if ((raw[j] == '}') && (--level == 0))
							break;
					}
					rtf.Append(raw, i, Math.Min(j + 1, l) - i);
					i = j + 1;
					continue;
				}
				if ((c == '{') || (c == '}'))
				{
					rtf.Append(c);
					i++;
					continue;
				}
				if (c == '\\')
				{
					char n = (i + 1 < l) ? raw[i + 1] : '\0';
					if (AldaTec.Letter(n))
					{
						int j = i + 1;
						while ((j < l) && AldaTec.Letter(raw[j]))
							j++;
						string word = raw.Substring(i, j - i);
						int b = j;
						if ((j < l) && (raw[j] == '-'))
							j++;
						while ((j < l) && AldaTec.Digit(raw[j]))
							j++;
						string param = raw.Substring(b, j - b);
						if ((j < l) && (raw[j] == ' '))
							j++;
						i = j;
						switch (word)
						{
							case "\\u":
								if (param.Length == 0)
									goto default;
								int u = Convert.ToInt32(param);
								ch = (char)(u < 0 ? u + 65536 : u);
								// The next UnicodeSkipCount fallback characters, plain or \'hh,
								// are dropped.
								skip = UnicodeSkipCount;
								break;
							case "\\lquote":
								ch = '\u2018';
								break;
							case "\\rquote":
								ch = '\u2019';
								break;
							case "\\ldblquote":
								ch = '\u201C';
								break;
							case "\\rdblquote":
								ch = '\u201D';
								break;
							case "\\tab":
								ch = ' ';
								break;
							default:
								// Other control words go to rtfOut with their parameter and a
								// delimiting space.
								rtf.Append(word).Append(param).Append(' ');
								continue;
						}
					}
					else if (n == '\'')
					{
						byte[] a = { Convert.ToByte(raw.Substring(i + 2, 2), 16) };
						i += 4;
						if (skip > 0)
						{
							skip--;
							continue;
						}
						// A lead byte followed by another \'hh is joined with it when the pair
						// decodes to one character in the write encoding, as in double-byte code
						// pages.
						if ((i + 3 < l) && (raw[i] == '\\') && (raw[i + 1] == '\''))
						{
							byte[] pair = { a[0], Convert.ToByte(raw.Substring(i + 2, 2), 16) };
							if (FWriteEncoding.GetCharCount(pair) == 1)
							{
								a = pair;
								i += 4;
							}
						}
						ch = FWriteEncoding.GetString(a)[0];
					}
					else
					{
						i += 2;
						// \\, \{ and \} give the character itself and \~ gives a space. Other
						// control symbols, such as \- and \_, are dropped.
						if ((n == '\\') || (n == '{') || (n == '}'))
							ch = n;
						else if (n == '~')
							ch = ' ';
						else
							continue;
					}
				}
				else
				{
					i++;
					if (skip > 0)
					{
						skip--;
						continue;
					}
					ch = c;
				}
				// Spaces are removed except inside quotes and [...]. Quote marks stay in the text
				// but the square brackets do not, and no quote opens inside brackets.
				if (!QMode && !BMode && LeftQuote(ch))
				{
					QMode = true;
					Qt = ch;
				}
				else if (QMode && RightQuote(Qt, ch))
					QMode = false;
				else if (!QMode && !BMode && (ch == '['))
				{
					BMode = true;
					continue;
				}
				else if (BMode && (ch == ']'))
				{
					BMode = false;
					continue;
				}
				if ((ch == ' ') && !QMode && !BMode)
					continue;
				txt.Append(ch);
			}
			itemText = txt.ToString();
			rtfOut = rtf.ToString();
		}
		#endregion
	}
}
