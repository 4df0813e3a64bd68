/*
 * Runs whole reports from RTF templates and checks the text written for fields, variables,
 * literals, format functions, hyperlinks, separators, code pages, the run-time trace and table
 * rows. Run wraps a body in a fixed header, executes to a stream, asserts that the header is
 * copied unchanged and that braces balance, and returns only the generated body. ScanTests reuses
 * Run, Balance, Orders and NewReport through a static using. Tests that depend on culture swap the
 * thread culture and restore it in finally.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using Xunit;

namespace CyleTec.Tests
{
	public class ReportTests
	{
		/// <summary>
		/// Run strips exactly this prefix from the output, so it must match what the report copies
		/// through.
		/// </summary>
		internal const string Head = "{\\rtf1\\ansi{\\fonttbl{\\f0 Arial;}}{\\colortbl;\\red255\\green0\\blue0;}\\f0 ";

		internal static string Run(CyleTecReport.CyleTec r, string body)
		{
			// The closing brace added here is the last character Run strips back off.
			byte[] b = Encoding.ASCII.GetBytes(Head + body + "}");
			r.SetTemplateBuffer(b, b.Length);
			var ms = new MemoryStream();
			r.ExecuteStream(ms);
			string o = Encoding.ASCII.GetString(ms.ToArray());
			Assert.StartsWith("{\\rtf1\\ansi{\\fonttbl{\\f0 Arial;}}{\\colortbl;\\red255\\green0\\blue0;}\\f0 ", o);
			Assert.Equal(0, Balance(o));
			// Drops the header and the final brace so assertions compare only the text generated
			// from the body.
			return o.Substring(Head.Length, o.Length - Head.Length - 1);
		}

		/// <summary>
		/// Returns the net count of unescaped braces, which is zero when every opened group is
		/// closed. A backslash skips the character after it, so escaped braces and backslashes
		/// don't count: {\b x}\{ gives +1, -1, then the skipped brace, for 0.
		/// </summary>
		internal static int Balance(string s)
		{
			int n = 0;
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\')
					i++;
				else if (s[i] == '{')
					n++;
				else if (s[i] == '}')
					n--;
			}
			return n;
		}

		/// <summary>
		/// Two rows: Tea 2.5 1.25 and Cake 4 0. Because the third column name contains a space,
		/// templates write it in brackets.
		/// </summary>
		internal static DataTable Orders()
		{
			var t = new DataTable();
			t.Columns.Add("Name", typeof(string));
			t.Columns.Add("Price", typeof(double));
			t.Columns.Add("Unit price", typeof(decimal));
			t.Rows.Add("Tea", 2.5, 1.25m);
			t.Rows.Add("Cake", 4, 0m);
			return t;
		}

		internal static CyleTecReport.CyleTec NewReport()
		{
			var r = new CyleTecReport.CyleTec(new Container());
			r.ReportData.Add(Orders(), "Orders");
			return r;
		}

		[Fact]
		public void GeneratesAReportFileFromATemplateFile()
		{
			var r = NewReport();
			r.CreateVar("Who", "Ann {x}");
			r.CreateVar("N", 3.5);
			// The flag decides the output: true prints D as a short date, and false prints DT with
			// its time, as the expected text built below shows.
			r.CreateVar("D", new DateTime(2024, 5, 6), true);
			r.CreateVar("DT", new DateTime(2024, 5, 6, 7, 8, 9), false);
			r.CreateVar("B", true);
			string inFile = Path.GetTempFileName(), outFile = Path.GetTempFileName();
			// The expected text shows that Orders.Price and Orders:(1) both give the Price value
			// 2.5, so the column index is zero-based. Every field value is preceded by \lang1033,
			// and braces inside a string value are escaped.
			File.WriteAllText(inFile, "{\\rtf1\\ansi{\\fonttbl{\\f0 Arial;}}{\\stylesheet{\\s1 heading;}}{\\info{\\title t}}\\f0 "
				+ "\\\\Orders:Name\\\\|\\\\Orders.Price\\\\|\\\\A:Name\\\\|\\\\Orders:(1)\\\\|\\\\FNUM(Orders:[Unit price],2)\\\\|"
				+ "\\\\Who\\\\|\\\\N\\\\|\\\\D\\\\|\\\\DT\\\\|\\\\B\\\\|\\\\\"q s\"\\\\|\\\\'a'\\\\|\\\\~t~\\\\|\\\\12\\\\|\\\\TRUE\\\\|\\\\\\{2020-01-02\\}\\\\|"
				+ "\\\\FEXP(N,3:1)\\\\|\\\\FFIX(N,1)\\\\|\\\\FNUM(N,2)\\\\|\\\\FCUR(N)\\\\|\\\\FDTM(D,\"yyyy\")\\\\|\\\\FBOOL(B)\\\\|"
				+ "\\\\FLNK(\"http://x.y|Site\")\\\\|\\\\\\b Orders:Name\\\\ end\\par}");
			r.InFile = inFile;
			r.OutFile = outFile;
			// Execute reads InFile and writes OutFile, unlike ExecuteStream, which takes a
			// template buffer.
			r.Execute();
			string o = File.ReadAllText(outFile);
			string expect = "\\lang1033 Tea|\\lang1033 2.5|\\lang1033 Tea|\\lang1033 2.5|\\lang1033 1.25|"
				+ "\\lang1033 Ann \\{x\\}|\\lang1033 3.5|\\lang1033 " + new DateTime(2024, 5, 6).ToShortDateString() + "|\\lang1033 " + new DateTime(2024, 5, 6, 7, 8, 9)
				+ "|\\lang1033 True|\\lang1033 q s|\\lang1033 a|\\lang1033 t|\\lang1033 12|\\lang1033 True|\\lang1033 " + new DateTime(2020, 1, 2).ToShortDateString() + "|";
			// The stylesheet and info groups are copied through, with an author entry inserted at
			// the start of info.
			Assert.Contains("{\\stylesheet{\\s1 heading;}}{\\info{\\author This file was created with evaluation version", o);
			Assert.Contains(expect, o);
			// These come from FEXP(N,3:1), FFIX(N,1) and FNUM(N,2) applied to 3.5.
			Assert.Contains("|\\lang1033 3.50E+0|\\lang1033 3.5|\\lang1033 3.50|", o);
			// FLNK splits its argument at | into the link target and the shown text. In the last
			// field the \b before the name ends up after the value.
			Assert.Contains("|\\lang1033 2024|\\lang1033 True|{\\field{\\*\\fldinst {\\lang1033 HYPERLINK \"http://x.y\" }}{\\fldrslt \\lang1033 Site}}|\\lang1033 Tea\\b  end\\par}", o);
			Assert.Equal(0, Balance(o));
		}

		[Fact]
		public void GeneratesToAStreamFromATemplateInMemory()
		{
			var r = NewReport();
			// Only the field gets a \lang prefix; literal template text is copied as it is.
			Assert.Equal("Tea \\lang1033 Cake", Run(r, "Tea \\\\FFIX(\"Cake\")\\\\").Replace("\\lang1033 Tea", "Tea"));
			// Once the template is freed, another run throws. Calling Dispose twice must not
			// throw.
			r.FreeTemplate();
			Assert.ThrowsAny<Exception>(() => r.ExecuteStream(new MemoryStream()));
			r.Dispose();
			r.Dispose();
		}

		[Fact]
		public void ReportsResultsAndErrors()
		{
			var r = NewReport();
			int finished = 0;
			r.OnFinished += (s, e) => finished++;
			// An unknown variable, an unknown column and a lone \\b are all left verbatim with
			// their delimiters, and the run still counts as successful.
			Assert.Equal("\\\\Nope\\\\ \\\\Orders:Nope\\\\ a\\\\b\\par x", Run(r, "\\\\Nope\\\\ \\\\Orders:Nope\\\\ a\\\\b\\par x"));
			Assert.True(r.ExecuteSuccessful);
			Assert.Equal(1, finished);
			r.eoClearMissedFields = true;
			// With this option, unknown fields are written as nothing.
			Assert.Equal("|", Run(r, "\\\\Nope\\\\|\\\\Orders:Nope\\\\"));

			byte[] b = Encoding.ASCII.GetBytes("plain text");
			r.SetTemplateBuffer(b, b.Length);
			// A template that isn't RTF throws, sets ExecuteSuccessful and LastErrMsg, and still
			// raises OnFinished, so the count reaches 2.
			Assert.Throws<Exception>(() => r.ExecuteStream(new MemoryStream()));
			Assert.False(r.ExecuteSuccessful);
			Assert.Equal("Template is not RTF file.", r.LastErrMsg);
			Assert.Equal(2, finished);
		}

		[Fact]
		public void AppliesTheWritingOptions()
		{
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// de-DE gives a comma as the culture's decimal separator.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				var r = NewReport();
				r.CreateVar("S", "caf\u00e9 \u0416");
				r.CreateVar("N", 3.5);
				r.CreateVar("Z", 0.0);
				r.CreateVar("B", false);
				r.Lang = 1049;
				r.Charset = 204;
				r.FalseValue = "no";
				// FFIX uses the culture's comma, while FFIXR uses DecimalRSeparator, which is '-'
				// unless it is set.
				Assert.Equal("\\lang1049 caf\\u233? \\'c6|\\lang1049 no|\\lang1049 3,50|\\lang1049 3-50|\\lang1049 0,00",
					Run(r, "\\\\S\\\\|\\\\FBOOL(B)\\\\|\\\\FFIX(N,2)\\\\|\\\\FFIXR(N,2)\\\\|\\\\FFIX(Z,2)\\\\"));
				r.Charset = 0;
				r.DecimalRSeparator = '/';
				r.eoNumericFormatClearZero = true;
				Assert.Equal("\\lang1049 caf\\'e9 \\u1046?|\\lang1049 3/5|\\lang1049 4=|\\lang1049 ",
					Run(r, "\\\\S\\\\|\\\\FFIXR(N,1)\\\\|\\\\FNUMR(4,0)\\\\|\\\\FFIX(Z,2)\\\\"));
				r.UnicodeByDefault = true;
				Assert.Equal("\\lang1049 caf\\u233? \\u1046?", Run(r, "\\\\S\\\\"));
			}
			finally
			{
				// Restores the culture even after a failure, so other tests are unaffected.
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void WritesAHyperlinkOfADataFieldAndTheItemsAfterIt()
		{
			var t = new DataTable();
			t.Columns.Add("Url", typeof(string));
			// A field value can use the same target|text form as a FLNK literal.
			t.Rows.Add("http://example.org/x|Example");
			var r = NewReport();
			r.ReportData.Add(t, "L");
			Assert.Equal("{\\field{\\*\\fldinst {\\lang1033 HYPERLINK \"http://example.org/x\" }}{\\fldrslt \\lang1033 Example}}|\\lang1033 Tea",
				Run(r, "\\\\FLNK(L:Url)\\\\|\\\\Orders:Name\\\\"));
		}

		[Fact]
		public void ReadsNumbersWithTheReportsSeparatorsAndTemplateTextInTheCulturesCodePage()
		{
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
			try
			{
				var r = NewReport();
				r.CreateVar("N", 1234.5);
				r.CreateVar("City", "Z\u00fcrich");
				// A \' escape in a template literal is read in the culture's code page, so it
				// compares equal to the same character in a variable and is written back
				// unchanged.
				Assert.Equal("\\lang1033 Caf\\'e9|yes", Run(r, "\\\\\"Caf\\'e9\"\\\\|\\\\if(City = \"Z\\'fcrich\")\\\\yes\\\\endif\\\\"));
				r.DecimalSeparator = ",";
				r.ThousandSeparator = ".";
				// FNUM groups thousands, FFIX doesn't, and plain arithmetic output also uses the
				// comma: 1234.5 + 1 = 1235,5.
				Assert.Equal("\\lang1033 1.234,50|\\lang1033 1234,500|\\lang1033 1234-50|\\lang1033 1235,5",
					Run(r, "\\\\FNUM(1234.5,2)\\\\|\\\\FFIX(1234.5,3)\\\\|\\\\FFIXR(1234.5,2)\\\\|\\\\N + 1\\\\"));
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void WritesNumbersWithTheReportsDecimalPointWhereTheCultureWritesAComma()
		{
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				var t = new DataTable();
				t.Columns.Add("P", typeof(double));
				t.Columns.Add("D", typeof(decimal));
				t.Rows.Add(1234.5, 2.25m);
				var r = NewReport();
				r.ReportData.Add(t, "A");
				r.DecimalSeparator = ".";
				r.ThousandSeparator = ",";
				r.CreateVar("VNum", 3.5);
				// The report's '.' applies to expressions and format functions even under de-DE,
				// but a bare double field A:P is still written with the culture's comma. FCUR
				// appends the currency sign as a code-page escape.
				Assert.Equal("\\lang1033 2.5|\\lang1033 7|\\lang1033 3.50|\\lang1033 1,234.50|\\lang1033 1235.5|\\lang1033 2.250|\\lang1033 1,234.50 \\'80|\\lang1033 1234,5",
					Run(r, "\\\\1.5 + 1\\\\|\\\\VNum * 2\\\\|\\\\FNUM(VNum,2)\\\\|\\\\FNUM(A:P,2)\\\\|\\\\A:P + 1\\\\|\\\\FFIX(A:D,3)\\\\|\\\\FCUR(A:P)\\\\|\\\\A:P\\\\"));
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void FormatsNegativeCurrencyAndFormatFloatPatterns()
		{
			var r = NewReport();
			r.CreateVar("N", -3.5);
			r.CurrencyString = "$";
			r.DecimalSeparator = ".";
			r.ThousandSeparator = ",";
			string o = "";
			// Each pattern needs its own run; the outputs are joined so one assertion checks all
			// three.
			foreach (byte pattern in new byte[] { 12, 13, 14 })
			{
				r.NegCurrFormat = pattern;
				o += Run(r, "\\\\FCUR(N)\\\\|");
			}
			Assert.Equal("\\lang1033 $ -3.50|\\lang1033 3.50- $|\\lang1033 ($ 3.50)|", o);
			// The percent pattern does not multiply by 100 here (12.5 stays 12.5%), a trailing
			// comma groups thousands, and single-quoted text is copied literally.
			Assert.Equal("\\lang1033 12.5%|\\lang1033 5,000|\\lang1033 5 a,b",
				Run(r, "\\\\FORMATFLOAT(\"0.0%\", 12.5)\\\\|\\\\FORMATFLOAT(\"0,\", 5000)\\\\|\\\\FORMATFLOAT(\"0 'a,b'\", 5)\\\\"));
		}

		[Fact]
		public void ReadsItemsWrittenInADoubleByteCodePage()
		{
			// A scan template with {0} standing for an item encoded in the template's code page;
			// each row prints its item and whether it equals that literal.
			string scan = "\\pard\\f0 \\\\scan(L)\\\\\\\\L:Item\\\\=\\\\if(L:Item = \"{0}\")\\\\yes\\\\else\\\\no\\\\endif\\\\;\\\\endscan\\\\\\par\n";
			string head = "{\\rtf1\\ansi\\ansicpg936\\deff0{\\fonttbl{\\f0\\fnil\\fcharset134 \\'cb\\'ce\\'cc\\'e5;}}\n";
			Assert.Equal(head + "\\pard\\f0 \\lang1033 Tea=no;\\lang1033 \\u20013?\\u25991?=yes;\\par\n{\\uc2 [\\lang1033 \\u20013?x]}\\par}",
				Fill(134, head + string.Format(scan, "\\'d6\\'d0\\'ce\\'c4") + "{\\uc2 [\\\\\"\\u20013\\'d6\\'d0x\"\\\\]}\\par}", "Tea", "\u4e2d\u6587"));
			head = "{\\rtf1\\ansi\\ansicpg932\\deff0{\\fonttbl{\\f0\\fnil\\fcharset128 MS Mincho;}}\n";
			// A character above 32767 is written as a signed 16-bit value: 0xFF71 = 65393, and
			// 65393 - 65536 = -143. Here the two single escapes in the literal read as two such
			// characters.
			Assert.Equal(head + "\\pard\\f0 \\lang1033 Tea=no;\\lang1033 \\u26085?\\u26412?=yes;\\lang1033 \\u-143?=no;\\par\n\\lang1033 \\u-143?\\u-143?x\\par}",
				Fill(128, head + string.Format(scan, "\\'93\\'fa\\'96\\'7b") + "\\\\\"\\'b1\\'b1\" + \"x\"\\\\\\par}", "Tea", "\u65e5\u672c", "\uff71"));
		}

		/// <summary>
		/// Returns the whole output, because these templates carry their own header rather than
		/// Head.
		/// </summary>
		static string Fill(byte charset, string template, params string[] items)
		{
			var t = new DataTable();
			t.Columns.Add("Item", typeof(string));
			foreach (string item in items)
				t.Rows.Add(item);
			var r = NewReport();
			r.ReportData.Add(t, "L");
			r.Charset = charset;
			byte[] b = Encoding.ASCII.GetBytes(template);
			r.SetTemplateBuffer(b, b.Length);
			var ms = new MemoryStream();
			r.ExecuteStream(ms);
			return Encoding.ASCII.GetString(ms.ToArray());
		}

		[Fact]
		public void WritesTheRunTimeTrace()
		{
			var r = NewReport();
			string trace = Path.GetTempFileName();
			// Starting the trace makes the run log a compile section, each field text and a stop
			// marker.
			r.StartRTInfo(trace);
			Run(r, "\\\\Orders:Name\\\\");
			string t = File.ReadAllText(trace);
			Assert.Contains("--------- Compile template ---------", t);
			Assert.Contains("testf=Orders:Name", t);
			Assert.Contains("[Stop RTI]", t);
			// Starting again on the same path starts that file over, so after switching to another
			// file the first one begins with the PrintRTI text.
			r.StartRTInfo(trace);
			r.PrintRTI("first");
			r.StartRTInfo(Path.GetTempFileName());
			Assert.StartsWith("first", File.ReadAllText(trace));
		}

		[Fact]
		public void FillsTableRows()
		{
			var r = NewReport();
			// Fields inside table cells are filled in place, and the row markup is copied
			// unchanged.
			string row = "{\\trowd\\cellx1000\\cellx2000\\intbl \\\\Orders:Name\\\\\\cell\\intbl \\\\FNUM(Orders:Price,1)\\\\\\cell\\row}";
			Assert.Equal("{\\trowd\\cellx1000\\cellx2000\\intbl \\lang1033 Tea\\cell\\intbl \\lang1033 2.5\\cell\\row}", Run(r, row));
		}
	}
}
