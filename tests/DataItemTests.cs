using System.Data;
using AldaTec;
using Xunit;

namespace CyleTec.Tests
{
	public class DataItemTests
	{
		[Fact]
		public void NavigatesATable()
		{
			var t = new DataTable();
			t.Columns.Add("Name", typeof(string));
			t.Rows.Add("a");
			var item = new EkReportDataItem();
			item.Source = t;
			Assert.Equal("a", item.GetItemByName("Name"));
		}
	}
}
