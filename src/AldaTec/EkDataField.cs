using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using BraviTo;

namespace AldaTec
{
	/// <summary>
	/// Класс EkDataField представляет Данные которые определены в объекте 
	/// источника данных EkReportDataItem        
	/// </summary>
	/// <seealso cref="EkReportDataItem"/>
	public class EkDataField
	{
		/// <summary>
		/// EkDataField constructor.
		/// </summary> 
		public EkDataField()
		{
			FSource = null;
			// -1 marks an unset column. Source stays null until assigned, so reading Value before
			// that throws NullReferenceException.
			FColumnIndex = -1;
		}
		
		/// <summary>
		/// Get the data to the EkDataField object from the EkReportDataItem object.
		/// </summary>
		/// <returns>Returns a data from the corresponded EkReportDataItem object by column index.</returns>
		/// <seealso cref="EkReportDataItem"/>
		protected internal object GetValue()
		{
			return Source.GetItemByIndex(ColumnIndex);
		}
		
		/// <summary>
		/// Data Source of the EkDataField object.
		/// <seealso cref="EkReportDataItem.GetItemByIndex"/>
		/// </summary>
		[Browsable(false)]
		public EkReportDataItem Source
		{
			get { return FSource; }
			set { FSource = value; }
		}
		
		/// <summary>
		/// Column index of the data in the source of data.
		/// </summary>
		[Browsable(false)]
		public int ColumnIndex
		{
			get { return FColumnIndex; }
			set { FColumnIndex = value; }
		}
		
		/// <summary>
		/// Data value of the corresponding EkDataField object.
		/// </summary>
		[Browsable(false)]
		public object Value
		{
			get { return GetValue(); }
		}
		
		/// <summary>
		/// Does nothing.
		/// </summary>
		public void Free()
		{
		}
		
		internal EkReportDataItem FSource;
		internal int FColumnIndex;
	}
}
