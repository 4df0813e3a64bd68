/*
 * Feeds RTF through the static CyleTecStream calls and through full report runs with an FRTF
 * field, and compares the exact output. Report gives a report with existing fonts, colors and
 * styles, so inserted tables must merge with them and renumber. Other tests cover the par
 * variants, style mode, joining list tables, in-table drops, the body rules for groups, unknown
 * words and binary data, and theme fonts.
 */
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Text;
using AldaTec;
using Xunit;
using S = CyleTecStream.CyleTecStream;

namespace CyleTec.Tests
{
	public class EkStreamTests
	{
		/// <summary>
		/// Source with fonts Arial and Courier New, blue and red, styles Normal and Code, an info
		/// group, and a body using font 1, style 1 and both colors.
		/// </summary>
		const string Src = "{\\rtf1\\ansi\\deff1{\\fonttbl{\\f0\\fswiss Arial;}{\\f1\\fmodern Courier New;}}"
			+ "{\\colortbl ;\\red0\\green0\\blue255;\\red255\\green0\\blue0;}"
			+ "{\\stylesheet{\\s0 Normal;}{\\s1\\f1\\cf1 Code;}}{\\info{\\title t}}\\viewkind4"
			+ "\\pard\\plain\\s1\\f1\\cf2 Hello\\cf1\\b  World\\par }";

		static CyleTecReport.CyleTec Report()
		{
			var r = new CyleTecReport.CyleTec(new Container());
			// The report starts with Arial as f0 and Times New Roman as f1, red as color 1, and
			// Normal and Heading as s0 and s1.
			r.RTFFont = new EkFontStringList { "{\\f0\\fswiss Arial;}", "{\\f1\\froman Times New Roman;}" };
			r.RTFColor = new EkColorStringList { ";", "\\red255\\green0\\blue0;" };
			r.RTFStyle = new ArrayList { "{\\s0 Normal;}", "{\\s1\\b Heading;}" };
			r.RTFListTable = new CyleTecListTable();
			return r;
		}

		static string Insert(CyleTecReport.CyleTec r, string rtf)
		{
			var o = new MemoryStream();
			S.InsertRtfMemo(r, o, ref rtf);
			return Encoding.ASCII.GetString(o.ToArray());
		}

		[Fact]
		public void InsertsTheBodyWithTablesMergedAndRenumbered()
		{
			var r = Report();
			// Arial matches f0 and Courier New is added as f2; blue is added as 2 and red matches
			// 1, so cf2 becomes cf1 and cf1 becomes cf2. The default font 1 maps to 2, so \pard
			// and \plain get \f2, and \s1 becomes the added style s2.
			Assert.Equal("\\pard\\f2\\plain\\f2\\s2\\f2\\cf1 Hello\\cf2\\b  World\\par ", Insert(r, Src));
			Assert.Equal(new object[] { "{\\f0\\fswiss Arial;}", "{\\f1\\froman Times New Roman;}", "{\\f2\\fmodern Courier New;}" }, r.RTFFont.ToArray());
			Assert.Equal(new object[] { ";", "\\red255\\green0\\blue0;", "\\red0\\green0\\blue255;" }, r.RTFColor.ToArray());
			Assert.Equal(new object[] { "{\\s0 Normal;}", "{\\s1\\b Heading;}", "{\\s2\\f2\\cf2 Code;}" }, r.RTFStyle.ToArray());
		}

		[Fact]
		public void TheFourStaticCallsInsertAndTheParVariantsBlankTheLastPar()
		{
			string rtf = "{\\rtf1\\ansi{\\fonttbl{\\f0 Arial;}}a\\par b\\par }", mark = "a\\par b";
			var o = new MemoryStream();
			S.InsertRtfMemo(Report(), o, ref rtf);
			Assert.Equal(mark + "\\par ", Encoding.ASCII.GetString(o.ToArray()));

			o = new MemoryStream();
			S.InsertRtfMemoPar(Report(), o, ref rtf);
			// The par variants write five CRs, the four bytes of the last \par and its space, and
			// leave the stream positioned at its end.
			Assert.Equal(mark + "\r\r\r\r\r", Encoding.ASCII.GetString(o.ToArray()));
			Assert.Equal(o.Length, o.Position);

			Stream src = new MemoryStream(Encoding.ASCII.GetBytes(rtf));
			// Starting the source stream at position 3 still gives the same output.
			src.Position = 3;
			o = new MemoryStream();
			S.InsertRtfMemoStream(Report(), o, ref src);
			Assert.Equal(mark + "\\par ", Encoding.ASCII.GetString(o.ToArray()));

			o = new MemoryStream();
			S.InsertRtfMemoStreamPar(Report(), o, ref src);
			Assert.Equal(mark + "\r\r\r\r\r", Encoding.ASCII.GetString(o.ToArray()));
		}

		[Theory]
		[InlineData(1, "\\s1 x", 2)]
		[InlineData(0, "\\s2 x", 3)]
		public void StyleModeOneMapsASameNamedStyleOntoTheReports(int mode, string body, int count)
		{
			var r = Report();
			r.RTFStyleMode = mode;
			Assert.Equal(body, Insert(r, "{\\rtf1{\\stylesheet{\\s5\\i Heading;}}\\s5 x}"));
			Assert.Equal(count, r.RTFStyle.Count);
		}

		const string ListBody = "\\ls3\\ilvl0 a\\par\\ls1 b";
		const string Lists = "{\\rtf1{\\*\\listtable{\\list\\listtemplateid200{\\listlevel\\levelnfc23;}\\listid100}"
			+ "{\\list\\listtemplateid5{\\listlevel\\levelnfc4;}\\listid55}}"
			+ "{\\*\\listoverridetable{\\listoverride\\listid100\\listoverridecount0\\ls3}{\\listoverride\\listid55\\listoverridecount0\\ls1}}"
			+ ListBody + "}";

		static CyleTecReport.CyleTec ListReport()
		{
			var r = Report();
			string l = "{\\list\\listtemplateid200{\\listlevel\\levelnfc0;}\\listid100}", o = "{\\listoverride\\listid100\\listoverridecount0\\ls1}";
			string l2 = "{\\list\\listtemplateid5{\\listlevel\\levelnfc23;}\\listid55}", o2 = "{\\listoverride\\listid55\\listoverridecount0\\ls7}";
			r.RTFListTable.AddListString(false, l, "200", "100", "", EkBaseRTFReport.ListCompareString(l));
			r.RTFListTable.AddListString(false, l2, "5", "55", "", EkBaseRTFReport.ListCompareString(l2));
			r.RTFListTable.AddListOverrideString(false, o, "100", "1", EkBaseRTFReport.ListCompareString(o));
			r.RTFListTable.AddListOverrideString(false, o2, "55", "7", EkBaseRTFReport.ListCompareString(o2));
			return r;
		}

		[Fact]
		public void ProcessListsJoinsTheListTablesWithNewIdsOnClash()
		{
			var r = ListReport();
			r.eoProcessLists = true;
			// The first inserted list equals the report's listid55 entry, so 100 maps to 55 and
			// ls3 to ls7. The second list clashes on id 55 and template 5 and gets 101 and 201,
			// and its ls1 clashes and becomes ls8.
			Assert.Equal("\\ls7\\ilvl0 a\\par\\ls8 b", Insert(r, Lists));
			var t = r.RTFListTable;
			Assert.Equal(new[] { "{\\list\\listtemplateid201{\\listlevel\\levelnfc4;}\\listid101}" }, t.ListNew.ToArray());
			Assert.Equal(new[] { "{\\listoverride\\listid101\\listoverridecount0\\ls8}" }, t.ListOverrideNew.ToArray());
			Assert.Equal("101", ((CyleTecListOverrideObject)t.ListOverrideNewObj[0]).ListID);
		}

		[Fact]
		public void WithoutProcessListsTheListsAreDropped()
		{
			var r = ListReport();
			// Without eoProcessLists the list tables add nothing, and the \ls and \ilvl words are
			// dropped.
			Assert.Equal("a\\par b", Insert(r, Lists));
			Assert.Empty(r.RTFListTable.ListNew);
			Assert.Empty(r.RTFListTable.ListOverrideNew);
		}

		[Fact]
		public void InTableDropsTheTableControlWords()
		{
			string rtf = "{\\rtf1\\trowd\\trgaph70\\cellx1000\\clcbpat1\\cellx2000\\pard\\intbl A\\cell B\\cell\\row\\pard C}";
			var r = Report();
			// Outside a table, the table words pass and \pard gets \f0; with InTable set they are
			// dropped, so "A\cell B" becomes "AB".
			Assert.Equal("\\trowd\\trgaph70\\cellx1000\\clcbpat1\\cellx2000\\pard\\f0\\intbl A\\cell B\\cell\\row\\pard\\f0 C", Insert(r, rtf));
			r.InTable = true;
			Assert.Equal("\\pard\\f0 AB\\pard\\f0 C", Insert(r, rtf));
		}

		[Fact]
		public void BodyRulesForGroupsUnknownWordsAndBinaryData()
		{
			string rtf = "{\\rtf1{\\fonttbl{\\f1\\fmodern Courier New;}}{\\*\\generator x;}{\\*\\unknownx {\\f1 y}}{\\*\\bkmkstart m}\\newword3 "
				+ "{\\pict\\f1 0a}{\\header h}\\bin3 }{x{\\f1\\u1046?\\'e9\\{}\\b\\insrsid7 z\\deflang1033\\ansicpg1251 }";
			// The font table maps f1 to f2; \*\generator, the unknown starred group and \header
			// are dropped, while \*\bkmkstart and the unknown \newword3 are kept. \pict is kept
			// verbatim with \f1, \bin3 passes "}{x" raw, and \insrsid7 is dropped, so the open \b
			// gets a space before z.
			Assert.Equal("{\\*\\bkmkstart m}\\newword3 {\\pict\\f1 0a}\\bin3 }{x{\\f2\\u1046?\\'e9\\{}\\b z", Insert(Report(), rtf));
		}

		static string Frtf(CyleTecReport.CyleTec r, string template, string memo)
		{
			var t = new System.Data.DataTable();
			t.Columns.Add("Memo", typeof(string));
			t.Rows.Add(memo);
			r.ReportData.Add(t, "A");
			byte[] b = Encoding.ASCII.GetBytes(template);
			r.SetTemplateBuffer(b, b.Length);
			var o = new MemoryStream();
			r.ExecuteStream(o);
			return Encoding.ASCII.GetString(o.ToArray());
		}

		const string BulletMemo = "{\\rtf1{\\fonttbl{\\f0 Times;}{\\f1 Symbol;}}{\\*\\listtable{\\list\\listtemplateid7{\\listlevel\\levelnfc23{\\levelnumbers;}\\f1\\fi-360}\\listid9}}"
			+ "{\\*\\listoverridetable{\\listoverride\\listid9\\listoverridecount0\\ls1}}\\pard\\ls1\\f1 a\\par}";

		[Fact]
		public void JoinedListLevelsPointAtTheRenumberedFonts()
		{
			var r = new CyleTecReport.CyleTec(new Container());
			r.eoProcessLists = true;
			string o = Frtf(r, "{\\rtf1\\ansi{\\fonttbl{\\f0 Arial;}{\\f1 Courier;}}\\f0 x\\\\FRTF(A:Memo)\\\\y}", BulletMemo);
			// Times and Symbol join as f2 and f3, and both the list level's \f1 and the body's \f1
			// become \f3.
			Assert.Contains("{\\fonttbl{\\f0 Arial;}{\\f1 Courier;}{\\f2 Times;}{\\f3 Symbol;}}{\\*\\listtable{\\list\\listtemplateid7{\\listlevel\\levelnfc23{\\levelnumbers;}\\f3\\fi-360}\\listid9}}", o);
			Assert.Contains("\\ls1\\f3 a", o);
		}

		[Fact]
		public void ATemplateListWithoutTemplateIdTakesInsertedLists()
		{
			var r = new CyleTecReport.CyleTec(new Container());
			r.eoProcessLists = true;
			string o = Frtf(r, "{\\rtf1\\ansi{\\fonttbl{\\f0 Arial;}}{\\*\\listtable{\\list{\\listlevel\\levelnfc0;}\\listid5}}"
				+ "{\\*\\listoverridetable{\\listoverride\\listid5\\listoverridecount0\\ls1}}\\f0 x\\\\FRTF(A:Memo)\\\\y}", BulletMemo);
			Assert.Contains("{\\*\\listtable{\\list{\\listlevel\\levelnfc0;}\\listid5}{\\list\\listtemplateid7{", o);
			// The inserted list follows the template's one; its ls1 clashes and becomes ls2, and
			// the memo's fonts map to f1 and f2.
			Assert.Contains("{\\listoverride\\listid9\\listoverridecount0\\ls2}}\\f0 x\\pard\\f1\\ls2\\f2 a", o);
		}

		[Fact]
		public void ThemeFontsOfTheTemplateStayAndThoseInsertedAreRenumbered()
		{
			// A theme font in the template stays with its number; inserted theme fonts f31507 and
			// f31500 are renumbered to f2 and f1.
			Assert.Equal("{\\rtf1\\ansi{\\fonttbl{\\f0\\fswiss Arial;}{\\flominor\\f31506\\fswiss Calibri;}}\\f31506 xmy}",
				Frtf(new CyleTecReport.CyleTec(new Container()), "{\\rtf1\\ansi{\\fonttbl{\\f0\\fswiss Arial;}{\\flominor\\f31506\\fswiss Calibri;}}\\f31506 x\\\\FRTF(A:Memo)\\\\y}", "{\\rtf1 m}"));
			Assert.Equal("{\\rtf1\\ansi{\\fonttbl{\\f0\\fswiss Arial;}{\\flomajor\\f1\\froman Times New Roman;}{\\flominor\\f2\\fswiss Calibri;}}\\f0 x\\loch\\f2 m\\f1 ny}",
				Frtf(new CyleTecReport.CyleTec(new Container()), "{\\rtf1\\ansi{\\fonttbl{\\f0\\fswiss Arial;}}\\f0 x\\\\FRTF(A:Memo)\\\\y}",
				"{\\rtf1{\\fonttbl{\\f0\\fswiss Arial;}{\\flomajor\\f31500\\froman Times New Roman;}{\\flominor\\f31507\\fswiss Calibri;}}\\loch\\f31507 m\\f31500 n}"));
		}

		[Theory]
		[InlineData(false, "x{\\f1\\cf2 M\\cf1 R}\r\r\r\r\ry}")]
		[InlineData(true, "x{\\f1\\cf2 M\\cf1 R}\\par y}")]
		public void FrtfInsertsTheFieldsRtfIntoTheReport(bool keepPar, string body)
		{
			var r = new CyleTecReport.CyleTec(new Container());
			r.eoKeepFrtfPar = keepPar;
			Assert.Equal("{\\rtf1\\ansi{\\fonttbl{\\f0 Arial;}{\\f1 Courier;}}{\\colortbl;\\red255\\green0\\blue0;\\red0\\green0\\blue255;}\\f0 " + body,
				Frtf(r, "{\\rtf1\\ansi{\\fonttbl{\\f0 Arial;}}{\\colortbl;\\red255\\green0\\blue0;}\\f0 x\\\\FRTF(A:Memo)\\\\y}",
				"{\\rtf1{\\fonttbl{\\f0 Courier;}}{\\colortbl;\\red0\\green0\\blue255;\\red255\\green0\\blue0;}{\\f0\\cf1 M\\cf2 R}\\par}"));
		}
	}
}
