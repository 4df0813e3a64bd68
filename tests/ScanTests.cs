/*
 * Covers scan blocks and the expression language: each kind of source ReportData accepts, scan
 * options and parts, nesting, repeated table rows, if/elsif/else choices, error messages, double
 * precision, user-defined functions and scan events. With registers one source under alias O,
 * choosing the Add overload from the runtime type. Run, Orders and Balance come from ReportTests,
 * so each result is the body alone and its braces must balance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using EkFunc;
using Xunit;
using static CyleTec.Tests.ReportTests;

namespace CyleTec.Tests
{
	public class ScanTests
	{
		/// <summary>
		/// IDataReader is the final cast, so any other type throws InvalidCastException.
		/// </summary>
		static CyleTecReport.CyleTec With(object source)
		{
			var r = new CyleTecReport.CyleTec(new Container());
			if (source is DataTable)
				r.ReportData.Add((DataTable)source, "O");
			else if (source is DataView)
				r.ReportData.Add((DataView)source, "O");
			else if (source is DataRow[])
				r.ReportData.Add((DataRow[])source, "O");
			else if (source is DataRowView[])
				r.ReportData.Add((DataRowView[])source, "O");
			else if (source is DataRow)
				r.ReportData.Add((DataRow)source, "O");
			else if (source is DataRowView)
				r.ReportData.Add((DataRowView)source, "O");
			else
				r.ReportData.Add((IDataReader)source, "O");
			return r;
		}

		[Fact]
		public void ScansEachSourceKind()
		{
			DataTable t = Orders();
			// The reader is advanced once before it is added, yet the expected text shows both
			// rows being scanned.
			var reader = t.CreateDataReader();
			reader.Read();
			var sources = new object[] { t, t.DefaultView, t.Select(), new DataRowView[] { t.DefaultView[0], t.DefaultView[1] }, reader };
			foreach (object s in sources)
				Assert.Equal("\\lang1033 Tea,\\lang1033 Cake,", Run(With(s), "\\\\scan(O)\\\\\\\\O:Name\\\\,\\\\endscan\\\\"));
			// A single DataRow or DataRowView gives exactly one pass.
			Assert.Equal("\\lang1033 Tea,", Run(With(t.Rows[0]), "\\\\scan(O)\\\\\\\\O:Name\\\\,\\\\endscan\\\\"));
			Assert.Equal("\\lang1033 Tea,", Run(With(t.DefaultView[0]), "\\\\scan(O)\\\\\\\\O:Name\\\\,\\\\endscan\\\\"));
			// An empty row array still writes the body once, with the field left unresolved.
			Assert.Equal("\\\\O:Name\\\\,", Run(With(new DataRow[0]), "\\\\scan(O)\\\\\\\\O:Name\\\\,\\\\endscan\\\\"));
		}

		[Fact]
		public void RunsScanBlocksWithTheirParts()
		{
			var r = With(Orders());
			// The running totals grow per row: SUM gives 2.5 then 6.5, and the CTN and CTS counts
			// give 1 then 2. Lines holding only scan markers leave bare newlines.
			string o = Run(r, "Head\\par\n\\\\scan(O),SUM(O:Price,S),CTN(O:Price,N),CTS(O:Name,C)\\\\\\par\n\\\\O:Name\\\\ \\\\S\\\\ \\\\N\\\\ \\\\C\\\\\\par\n\\\\endscan\\\\\\par\nEnd");
			Assert.Equal("Head\\par\n\n\\lang1033 Tea \\lang1033 2.5 \\lang1033 1 \\lang1033 1\\par\n\n\\lang1033 Cake \\lang1033 6.5 \\lang1033 2 \\lang1033 2\\par\n\nEnd", o);
			// Text before scanentry and after scanfooter is written once, around all rows. The
			// page option puts \page between records, not after the last one.
			o = Run(r, "\\\\scan(O)\\\\[\\\\scanentry\\\\\\\\O:Name\\\\\\\\scanfooter\\\\]\\\\endscan\\\\|\\\\scan(O),page\\\\\\\\O:Name\\\\\\\\endscan\\\\");
			Assert.Equal("[\\lang1033 Tea\\lang1033 Cake]|\\lang1033 Tea\\page \\lang1033 Cake", o);
			r = With(Orders());
			r.ReportData.Add(new DataTable(), "E");
			// noeof writes nothing for the empty E, and once per row for O. NORESET keeps S from
			// the previous scan: 6.5 + 6.5 = 13.
			o = Run(r, "\\\\scan(E),noeof\\\\x\\\\endscan\\\\|\\\\scan(O),noeof\\\\x\\\\endscan\\\\|\\\\scan(O),SUM(O:Price,S)\\\\\\\\endscan\\\\\\\\scan(O),SUM(O:Price,S,NORESET)\\\\\\\\endscan\\\\\\\\S\\\\");
			Assert.Equal("|xx|\\lang1033 13", o);
			// A skipped scan drops any nested scan and the braces inside it, so the output stays
			// balanced.
			Assert.Equal("z", Run(r, "\\\\scan(E),noeof\\\\{\\b \\\\scan(O)\\\\x\\\\endscan\\\\ y}\\\\endscan\\\\z"));
			// scan() with no source loops while the condition holds, printing 0, 1 and 2.
			o = Run(r, "\\\\VAR(I)\\\\\\\\I := 0\\\\\\\\scan(),while(I < 3)\\\\\\\\I\\\\\\\\I := I + 1\\\\\\\\endscan\\\\");
			Assert.Equal("\\lang1033 0\\lang1033 1\\lang1033 2", o);
		}

		[Fact]
		public void NestsScansAndRepeatsTableRows()
		{
			var r = With(Orders());
			DataTable lines = new DataTable();
			lines.Columns.Add("N", typeof(int));
			lines.Rows.Add(1);
			lines.Rows.Add(2);
			r.ReportData.Add(lines, "L");
			// The inner scan restarts from the first line for each outer row.
			Assert.Equal("\\lang1033 Tea(\\lang1033 1\\lang1033 2)\\lang1033 Cake(\\lang1033 1\\lang1033 2)",
				Run(r, "\\\\scan(O)\\\\\\\\O:Name\\\\(\\\\scan(L)\\\\\\\\L:N\\\\\\\\endscan\\\\)\\\\endscan\\\\"));
			string row = "\\trowd\\cellx1000\\intbl \\\\O:Name\\\\\\cell\\row\n";
			// A row placed between scan markers repeats once per record; the blank lines left by
			// the marker lines are removed before comparing.
			Assert.Equal(row.Replace("\\\\O:Name\\\\", "\\lang1033 Tea") + row.Replace("\\\\O:Name\\\\", "\\lang1033 Cake"),
				Run(r, "\\\\scan(O)\\\\\\par\n" + row + "\\\\endscan\\\\\\par\n").Replace("\n\n", "\n").TrimStart('\n'));
			// When a scan opens in the first cell and closes in the last, the whole row from
			// \trowd to \row repeats.
			row = "{\\trowd\\cellx1000\\cellx2000\\intbl \\\\scan(O)\\\\\\\\O:Name\\\\\\cell\\intbl \\\\O:Price\\\\\\\\endscan\\\\\\cell\\row}";
			Assert.Equal("{\\trowd\\cellx1000\\cellx2000\\intbl \\lang1033 Tea\\cell\\intbl \\lang1033 2.5\\cell\\row\\trowd\\cellx1000\\cellx2000\\intbl \\lang1033 Cake\\cell\\intbl \\lang1033 4\\cell\\row}", Run(r, row));
		}

		[Fact]
		public void ChoosesConditionalBlocksAndReportsNesting()
		{
			var r = With(Orders());
			// Tea's 2.5 fails the first test, so elsif (> 2) gives mid; Cake's 4 passes, and the
			// nested if on its name gives high.
			Assert.Equal("\\lang1033 Tea:mid \\lang1033 Cake:high ",
				Run(r, "\\\\scan(O)\\\\\\\\O:Name\\\\:\\\\if(O:Price > 3)\\\\\\\\if(O:Name = \"Cake\")\\\\high\\\\endif\\\\\\\\elsif(O:Price > 2)\\\\mid\\\\else\\\\low\\\\endif\\\\ \\\\endscan\\\\"));
			// A false if skips a nested if and the group braces inside it.
			Assert.Equal("z", Run(r, "\\\\if(1 > 2)\\\\{\\b \\\\if(1 > 0)\\\\x\\\\endif\\\\ y}\\\\endif\\\\z"));
			Assert.Throws<Exception>(() => Run(r, "\\\\if(1 > 0)\\\\x"));
			Assert.Equal("Endif expected, but end of document found", r.LastErrMsg);
			// A stray endif throws, as does an if left open when endscan is reached.
			Assert.Throws<Exception>(() => Run(r, "\\\\endif\\\\"));
			Assert.Throws<Exception>(() => Run(r, "\\\\scan(O)\\\\\\\\if(1 > 0)\\\\\\\\endscan\\\\"));
			// A scan left open fails with its own nesting message.
			Assert.Throws<Exception>(() => Run(r, "\\\\scan(O)\\\\"));
			Assert.Equal("Nesting error - endscan expected, but end of document found", r.LastErrMsg);
		}

		[Fact]
		public void EvaluatesExpressionsAndFunctions()
		{
			var r = With(Orders());
			r.CreateVar("N", 3.5);
			r.CreateVar("B", true);
			r.CreateVar("D", new DateTime(2024, 5, 6), true);
			// (3.5 + 1) * 2 - 4 / 2 = 7. !B is false, but 3.5 % 2 = 1.5 makes the whole condition
			// true. COPY counts from 1, so it gives bcd. SET writes nothing. NEXT, EOF and FIRST
			// move the O cursor between Cake and Tea. DATE([ ]) yields today's date.
			string o = Run(r, "\\\\(N + 1) * 2 - 4 / 2\\\\|\\\\-N\\\\|\\\\!B && N >= 3 || N % 2 = 1.5\\\\|\\\\N <> 3.5\\\\|\\\\UPPER(O:Name)\\\\|\\\\COPY(\"abcdef\", 2, 3)\\\\|"
				+ "\\\\IIF(N > 3, \"big\", \"small\")\\\\|\\\\YEAR(D)\\\\|\\\\SET(N, 7)\\\\\\\\N\\\\|\\\\NEXT(O)\\\\\\\\O:Name\\\\|\\\\EOF(O)\\\\|\\\\FIRST(O)\\\\\\\\O:Name\\\\|\\\\YEAR(DATE([ ]))\\\\");
			Assert.Equal("\\lang1033 7|\\lang1033 -3.5|\\lang1033 True|\\lang1033 False|\\lang1033 TEA|\\lang1033 bcd|\\lang1033 big|\\lang1033 2024|\\lang1033 7|\\lang1033 Cake|\\lang1033 False|\\lang1033 Tea|\\lang1033 " + DateTime.Today.Year, o);
			// Adding a string to a number fails with a type-mismatch message.
			Assert.Throws<Exception>(() => Run(r, "\\\\N + \"a\"\\\\"));
			Assert.StartsWith("Operator/operand type mismatch", r.LastErrMsg);
			Assert.Throws<Exception>(() => Run(r, "\\\\(N + 1\\\\"));
			Assert.Contains("\")\" expected", r.LastErrMsg);
		}

		[Fact]
		public void VarAndSumTakeAVariableThatIsAlreadyResolved()
		{
			var r = With(Orders());
			// Scs is assigned before InitFunctions is called directly, outside any run.
			r.Scs = new CyleTecReport.EkScans(r);
			r.CreateVar("T", 5.0);
			var t = (AldaTec.EkReportVariable)r.VarList["T"];
			string e = "";
			var args = new object[] { t };
			// An argument that already holds the variable object stays that same instance in both
			// calls, and the second call also sets its value to 0.
			r.InitFunctions(-4, args, 1, ref e);
			Assert.Same(t, args[0]);
			args = new object[] { null, t };
			r.InitFunctions(-1, args, 2, ref e);
			Assert.Same(t, args[1]);
			Assert.Equal(0, t.AsFloat);
		}

		[Fact]
		public void KeepsDoublePrecisionInArithmeticAndSums()
		{
			var t = new DataTable();
			t.Columns.Add("V", typeof(double));
			t.Rows.Add(100000.01);
			t.Rows.Add(200000.02);
			t.Rows.Add(0.5);
			// 123456789 + 1 and 2^24 + 1 print exactly only with double arithmetic; the sum is
			// 100000.01 + 200000.02 + 0.5 = 300000.53.
			Assert.Equal("\\lang1033 123456790|\\lang1033 16777217|\\lang1033 300000.53",
				Run(With(t), "\\\\123456789 + 1\\\\|\\\\16777217 * 1\\\\|\\\\scan(O),SUM(O:V,T)\\\\\\\\endscan\\\\\\\\T\\\\"));
			// Values beyond the 32-bit integer range survive. INT truncates toward zero:
			// -3000000000.5 gives -3000000000, not -3000000001.
			Assert.Equal("\\lang1033 30000000.13|\\lang1033 -3000000000|\\lang1033 0.25",
				Run(With(t), "\\\\ROUND(30000000.126, 2)\\\\|\\\\INT(-3000000000.5)\\\\|\\\\FRAC(3000000000.25)\\\\"));
		}

		[Fact]
		public void CallsUserDefinedFunctions()
		{
			var r = With(Orders());
			var list = new EkUDFList();
			var twice = new EkUDF();
			twice.FunctionName = "Twice";
			twice.ArgMinCount = 1;
			twice.ArgMaxCount = 1;
			twice.ResultType = BraviTo.EkUDFResultType.udfrEkReportVariable;
			// The argument arrives as a data field; Tea's double 2.5 doubles to 5, and a value
			// that isn't a double gives -1.
			twice.OnCalculate += (s, e) => ((AldaTec.EkReportVariable)e.UDFResult).AsFloat = ((AldaTec.EkDataField)e.Args[0]).Value is double d ? d * 2 : -1;
			var bold = new EkUDF();
			bold.FunctionName = "Bold";
			bold.ArgMaxCount = 0;
			bold.ResultType = BraviTo.EkUDFResultType.udfrMemoryStream;
			// RTF written to the result stream is inserted into the output at the field.
			bold.OnCalculate += (s, e) => { var b = Encoding.ASCII.GetBytes("{\\rtf1{\\b bold}}"); ((MemoryStream)e.UDFResult).Write(b, 0, b.Length); };
			list.Functions.Add(twice);
			list.Functions.Add(bold);
			r.UDFList = list;
			Assert.Equal("\\lang1033 5|", Run(r, "\\\\Twice(O:Price)\\\\|"));
			Assert.Contains("bold", Run(r, "\\\\Bold()\\\\"));
			// Two arguments exceed ArgMaxCount 1, so the run fails.
			Assert.Throws<Exception>(() => Run(r, "\\\\Twice(1, 2)\\\\"));
			Assert.Contains("more than maximum", r.LastErrMsg);
		}

		[Fact]
		public void FiresScanEvents()
		{
			var r = With(Orders());
			var seen = new List<string>();
			r.OnScanBefore += i => seen.Add("before " + i.Data.Alias);
			r.OnScanRecord += i => seen.Add("record " + i.Data.Position);
			r.OnScanEof += i => seen.Add("eof " + i.Number);
			Run(r, "\\\\scan(O)\\\\x\\\\endscan\\\\");
			// OnScanBefore fires once with the alias, OnScanRecord once per row at zero-based
			// positions, and OnScanEof once, here with Number 1.
			Assert.Equal(new[] { "before O", "record 0", "record 1", "eof 1" }, seen);
		}
	}
}
