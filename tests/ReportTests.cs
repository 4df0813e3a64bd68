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
		internal static string Run(CyleTecReport.CyleTec r, string template)
		{
			byte[] b = Encoding.GetEncoding(1252).GetBytes(template);
			r.SetTemplateBuffer(b, b.Length);
			var ms = new MemoryStream();
			r.ExecuteStream(ms);
			return Encoding.GetEncoding(1252).GetString(ms.ToArray());
		}

		internal static CyleTecReport.CyleTec NewReport()
		{
			var r = new CyleTecReport.CyleTec(new Container());
			var t = new DataTable();
			t.Columns.Add("Name", typeof(string));
			t.Columns.Add("Price", typeof(double));
			t.Rows.Add("Tea", 2.5);
			t.Rows.Add("Cake", 4);
			r.ReportData.Add(t, "A");
			return r;
		}

		[Fact]
		public void FillsFields()
		{
			var r = NewReport();
			string o = Run(r, "{\\rtf1\\ansi{\\fonttbl{\\f0 Arial;}}\\f0 Item: \\\\A:Name\\\\ \\\\A.Price\\\\\\par}");
			File.WriteAllText("/tmp/o1.rtf", o);
			Assert.Contains("Tea", o);
		}
	}
}
