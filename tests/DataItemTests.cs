/*
 * Checks EkReportDataItem over a DataTable, empty DataRow and DataRowView arrays, and a
 * forward-only data reader, and checks the alias rule of EkReportDataCollection.
 */
using System;
using System.Data;
using AldaTec;
using Xunit;

namespace CyleTec.Tests
{
	public class DataItemTests
	{
		[Fact]
		public void NavigatesATableAndShowsEmptyValuesPastTheEnd()
		{
			var item = new EkReportDataItem();
			item.Source = ReportTests.Orders();
			item.Last();
			Assert.Equal("Cake", item.GetItemByName("Name"));
			// Past the end, reads give "" for text and 0.0 at index 1.
			item.Next();
			Assert.True(item.Eof());
			Assert.Equal("", item.GetItemByName("Name"));
			Assert.Equal(0.0, item.GetItemByIndex(1));
			// Two Prior steps from past the end land on Tea, with Bof reported.
			item.Prior();
			item.Prior();
			Assert.True(item.Bof());
			Assert.Equal("Tea", item.GetItemByIndex(0));
			// A value that is not a data source is refused with Exception.
			Assert.Throws<Exception>(() => item.Source = "not a data source");
			var data = new EkReportDataCollection();
			data.Add(ReportTests.Orders(), "A");
			data.Add(ReportTests.Orders(), "B");
			// Replacing an item with one under the same alias is allowed, but the alias " a" is
			// refused.
			data[1] = new EkReportDataItem { Alias = "B" };
			Assert.Throws<Exception>(() => data[1] = new EkReportDataItem { Alias = " a" });
		}

		[Fact]
		public void AnEmptyRowArrayShowsEmptyValues()
		{
			foreach (object source in new object[] { new DataRow[0], new DataRowView[0] })
			{
				var item = new EkReportDataItem();
				item.Source = source;
				Assert.True(item.Eof());
				Assert.Equal("", item.GetItemByName("Name"));
				Assert.Equal("", item.GetItemByIndex(0));
			}
		}

		[Fact]
		public void ReadsADataReaderForwardOnly()
		{
			var item = new EkReportDataItem();
			var reader = ReportTests.Orders().CreateDataReader();
			// The reader is advanced once before use; the lowercase "name" still finds Name.
			reader.Read();
			item.Source = reader;
			Assert.Equal("Tea", item.GetItemByName("name"));
			item.Next();
			Assert.Equal(4.0, item.GetItemByIndex(1));
			item.Next();
			Assert.True(item.Eof());
			// A forward-only reader cannot go back to its first row.
			Assert.Throws<Exception>(() => item.First());
		}
	}
}
