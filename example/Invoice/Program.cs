/*
 * Fills an RTF invoice template found beside the program with a three-row line table and named
 * values, writing the result to the single command-line path. Returns 0 on success, 1 with the
 * report's last error message when execution throws, and 2 on wrong usage.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;

namespace Invoice
{
	/// <summary>
	/// Fills the invoice template shipped beside the program from an in-memory table
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: Invoice <output.rtf>");
				return 2;
			}

			var lines = new DataTable("Lines");
			lines.Columns.Add("Item", typeof(string));
			lines.Columns.Add("Quantity", typeof(int));
			lines.Columns.Add("Price", typeof(double));
			// Amount is computed by the DataTable from its expression, so rows never supply it;
			// the first row gives 3 × 4.5 = 13.5.
			lines.Columns.Add("Amount", typeof(double), "Quantity * Price");
			lines.Rows.Add("Green tea, 100 g", 3, 4.5);
			lines.Rows.Add("Teapot", 1, 39.9);
			lines.Rows.Add("Cups, set of six", 2, 24.0);

			var report = new CyleTecReport.CyleTec(new Container());
			report.ReportData.Add(lines, "Lines");
			report.CreateVar("Number", "2026-0042");
			report.CreateVar("Customer", "Ann Smith");
			report.CreateVar("Address", "12 High Street, Leeds");
			report.CreateVar("Invoice_date", new DateTime(2026, 12, 10), true);
			// The template resolves against the program's base directory, not the current working
			// directory.
			report.InFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "invoice.rtf");
			report.OutFile = args[0];
			try
			{
				report.Execute();
			}
			catch (Exception)
			{
				Console.Error.WriteLine(report.LastErrMsg);
				return 1;
			}
			Console.WriteLine("Report written to " + args[0]);
			return 0;
		}
	}
}
