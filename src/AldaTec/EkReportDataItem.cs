/*
 * Wraps one tabular data source behind a cursor, so report code can read columns of the current
 * record whatever ADO.NET type holds the data. SetSource records the source's shape as a
 * SourceType code from 0 to 6 and resets Position; every read, type, count and navigation method
 * then switches on that code. Tables, views and row arrays use Position as a row index, a single
 * row or row view is one record at Position 0, and an IDataReader moves forward only, with its end
 * taken from its last Read result. Reads past the end return an empty value for the column's type
 * instead of touching the source.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.ComponentModel.Design;
using BraviTo;

namespace AldaTec
{
	/// <summary>
	/// For data source storing
	/// </summary>
	public class EkReportDataItem
	{
		/// <summary>
		/// FSourceType codes: 0 DataTable, 1 DataView, 2 DataRow[], 3 DataRowView[], 4 DataRow, 5
		/// DataRowView, 6 IDataReader, -1 none.
		/// </summary>
		internal Object FSource;
		internal int FPosition;
		internal String FAlias;
		internal int FSourceType;
		/// <summary>
		/// Starts true, so a reader counts as being on a record until Next calls Read and gets
		/// false.
		/// </summary>
		internal bool FLastReadResult;

		/// <summary>
		/// Returns current data source, should be valid instance of the DataRow[], DataRowView[], DataTable, DataView, DataRow and DataRowView,IDataReader
		/// </summary>
		[Browsable(false)]
		public Object Source
		{
			get { return FSource;}
			// Goes through SetSource, which resets Position to 0 and throws for null or
			// unsupported types.
			set { SetSource(value); }
		}

		/// <summary>
		/// Gets or sets current record number in the data source
		/// </summary>
		[Browsable(false)]
		public int Position
		{
			get { return FPosition;}
			set { FPosition = value; }
		}


		/// <summary>
		/// Returns alias of current data source
		/// </summary>
		[Browsable(false)]
		public String Alias
		{
			get { return FAlias;}
			// Goes through SetAlias, which stores the value trimmed and upper-cased.
			set { SetAlias(value); }
		}

		/// <summary>
		/// Defines type of data source
		/// </summary>
		[Browsable(false)]
		public int SourceType
		{
			get { return FSourceType;}
		}


		/// <summary>
		/// While SourceType is -1, the column readers return null, -1 or 0, and Eof is false.
		/// </summary>
		public EkReportDataItem()
		{
			FSource = null;
			FPosition = 0;
			FAlias = "";
			FSourceType = -1;
			FLastReadResult = true;
		}

		protected internal void SetSource(Object Value)
		{
			// Type and position are reset before the checks, so a rejected value leaves SourceType
			// at -1 and Position at 0 while FSource keeps the previous object. The checks are
			// separate ifs, not else-ifs, so a value passing more than one test ends with the
			// later code.
			FSourceType = -1;
			FPosition = 0;
			if (Value is DataTable)
			{
				FSource = Value;
				FSourceType = 0; 
			}

			if (Value is DataView)
			{
				FSource = Value;
				FSourceType = 1; 
			}

			if (Value is DataRow[])
			{
				FSource = Value;
				FSourceType = 2; 
			}

			if (Value is DataRowView[])
			{
				FSource = Value;
				FSourceType = 3; 
			}

			if (Value is DataRow)
			{
				FSource = Value;
				FSourceType = 4; 
			}

			if (Value is DataRowView)
			{
				FSource = Value;
				FSourceType = 5; 
			}

			if (Value is IDataReader)
			{
				FSource = Value;
				FSourceType = 6;
			}

			if (FSourceType==-1)
			{
				if (Value != null)
				{
					throw new Exception(Value.GetType().ToString()+" is not a valid type for ReportData");
				}
				else
				{
					throw new Exception("Null is not a valid type for ReportData");
				}
			}
		}

		protected internal void SetAlias(String Value)
		{
			if (String.Compare(FAlias, Value) != 0)
			{
				// The comparison uses the raw value and is case-sensitive, but the stored alias is
				// trimmed and upper-cased: " orders " is stored as "ORDERS".
				FAlias = (Value.Trim()).ToUpper(); 
			}
		}

		public Object GetItemByName(String ColumnName)
		{
			Object Result = null;
			// Past the last record no row is read. The result comes from AldaTec.EmptyValue for
			// the column's type, which GetColumnType looks up from the schema.
			if (Eof())
			{
				Result = AldaTec.EmptyValue(GetColumnType(ColumnName));
			}
			else
			{
				switch (SourceType)
				{
					case 0:
						Result = (Source as DataTable).Rows[Position][ColumnName];
						break;

					case 1:
						Result = (Source as DataView)[Position][ColumnName];
						break;

					case 2:
						Result = (Source as DataRow[])[Position][ColumnName];
						break;

					case 3:
						Result = (Source as DataRowView[])[Position][ColumnName];
						break;

					// Single-row sources ignore Position, because Eof already rules out any
					// Position above 0.
					case 4:
						Result = (Source as DataRow)[ColumnName];
						break;

					case 5:
						Result = (Source as DataRowView)[ColumnName];
						break;

					// The reader is read at its current record; Position is not used to index it.
					case 6:
						Result = (Source as IDataReader)[ColumnName];
						break;

				}
			}
			return Result;
		}
			
		public Object GetItemByIndex(int Index)
		{
			Object Result = null;
			// Same end-of-data fallback as GetItemByName, keyed by column ordinal.
			if (Eof()) 
			{
				Result = AldaTec.EmptyValue(GetColumnType(Index));
			}
			else
			{
				switch (SourceType)
				{
					case 0:
						Result = (Source as DataTable).Rows[Position][Index];
						break;
					case 1:
						Result = (Source as DataView)[Position][Index];
						break;
					case 2:
						Result = (Source as DataRow[])[Position][Index];
						break;
					case 3:
						Result = (Source as DataRowView[])[Position][Index];
						break;
					case 4:
						Result = (Source as DataRow)[Index];
						break;
					case 5:
						Result = (Source as DataRowView)[Index];
						break;
					case 6:
						Result = (Source as IDataReader)[Index];
						break;
				}
			}
			return Result;
		}

		public Type GetColumnType(String ColumnName)
		{
			Type Result = null;
			switch (SourceType)
			{
				case 0:
					Result = (Source as DataTable).Columns[ColumnName].DataType;
					break;
				case 1:
					Result = (Source as DataView).Table.Columns[ColumnName].DataType;
					break;
				case 2:
					// An empty row array has no table to ask, so the type is null.
					Result = (Source as DataRow[]).Length > 0 ? (Source as DataRow[])[0].Table.Columns[ColumnName].DataType : null;
					break;
				case 3:
					Result = (Source as DataRowView[]).Length > 0 ? (Source as DataRowView[])[0].DataView.Table.Columns[ColumnName].DataType : null;
					break;
				case 4:
					Result = (Source as DataRow).Table.Columns[ColumnName].DataType;
					break;
				case 5:
					Result = (Source as DataRowView).DataView.Table.Columns[ColumnName].DataType;
					break;
				case 6:
					IDataReader ds = (Source as IDataReader);
					int cnt = ds.FieldCount;
					// Reader fields are matched by name with both sides upper-cased, so case is
					// ignored. An unknown name leaves the result null.
					for (int cntr = 0, cnt_ = (cnt - 1); (cntr <= cnt_); cntr++)
					{
						if (String.Compare(ds.GetName(cntr).ToUpper(), ColumnName.ToUpper()) == 0)
						{
							Result = ds.GetFieldType(cntr);
							break;
						}
					}
					break;
			}
			return Result;
		}

		public Type GetColumnType(int Index)
		{
			Type Result = null;
			switch (SourceType)
			{
				case 0:
					Result = (Source as DataTable).Columns[Index].DataType;
					break;
				case 1:
					Result = (Source as DataView).Table.Columns[Index].DataType;
					break;
				case 2:
					Result = (Source as DataRow[]).Length > 0 ? (Source as DataRow[])[0].Table.Columns[Index].DataType : null;
					break;
				case 3:
					Result = (Source as DataRowView[]).Length > 0 ? (Source as DataRowView[])[0].DataView.Table.Columns[Index].DataType : null;
					break;
				case 4:
					Result = (Source as DataRow).Table.Columns[Index].DataType;
					break;
				case 5:
					Result = (Source as DataRowView).DataView.Table.Columns[Index].DataType;
					break;
				case 6:
					Result = (Source as IDataReader).GetFieldType(Index);
					break;
			}
			return Result;
		}

		public bool Bof()
		{
			// True only at Position 0. It does not look at the source, so an empty source is both
			// Bof and Eof.
			return (Position==0);
		}

		public bool Eof()
		{
			bool Result = false;
			switch (SourceType)
			{
				// The end is reached once Position equals the row count: a 3-row table is at end
				// when Position is 3, and an empty table is at end at once.
				case 0: 
					Result = (Position>=(Source as DataTable).Rows.Count); 
					break;
				case 1: 
					Result = (Position>=(Source as DataView).Count); 
					break;
				case 2: 
					int rowCount = ((Source as DataRow[])!=null)?(Source as DataRow[]).Length:0;  
					Result = (Position>=rowCount); 
					break;
				case 3: 
					int rowViewCount = ((Source as DataRowView[])!=null)?(Source as DataRowView[]).Length:0; 
					Result = (Position>=rowViewCount); 
					break;
				// A single row is one record: Position 0 is on it, and any larger Position is past
				// it.
				case 4: 
					Result = (Position>0); 
					break;
				case 5: 
					Result = (Position>0); 
					break;
				case 6: 
					// A reader's end comes from its last Read result, not from Position.
					Result = !FLastReadResult; 
					break;
			}
			return Result;
		}

		public int IndexOf(String ColumnName)
		{
			int Result = -1;
			switch (SourceType)
			{
				case 0:
					Result = (Source as DataTable).Columns.IndexOf(ColumnName);
					break;
				case 1:
					Result = (Source as DataView).Table.Columns.IndexOf(ColumnName);
					break;
				case 2:
					// Returns -1 for an empty row array, and for readers when no field name
					// matches, ignoring case.
					Result = (Source as DataRow[]).Length > 0 ? (Source as DataRow[])[0].Table.Columns.IndexOf(ColumnName) : -1;
					break;
				case 3:
					Result = (Source as DataRowView[]).Length > 0 ? (Source as DataRowView[])[0].DataView.Table.Columns.IndexOf(ColumnName) : -1;
					break;
				case 4:
					Result = (Source as DataRow).Table.Columns.IndexOf(ColumnName);
					break;
				case 5:
					Result = (Source as DataRowView).DataView.Table.Columns.IndexOf(ColumnName);
					break;
				case 6:
					IDataReader ds = (Source as IDataReader);
					int cnt = ds.FieldCount;
					for (int cntr = 0, cnt_ = (cnt - 1); (cntr <= cnt_); cntr++)
					{
						if (String.Compare(ds.GetName(cntr).ToUpper(), ColumnName.ToUpper()) == 0)
						{
							Result = cntr;
							break;
						}
					}
					break;
			}
			return Result;  
		}

		public int ColumnsCount()
		{
			int Result = 0;
			switch (SourceType)
			{
				case 0: 
					Result = (Source as DataTable).Columns.Count; 
					break;
				case 1: 
					Result = (Source as DataView).Table.Columns.Count; 
					break;
				case 2: 
					Result = (Source as DataRow[]).Length > 0 ? (Source as DataRow[])[0].Table.Columns.Count : 0; 
					break;
				case 3: 
					Result = (Source as DataRowView[]).Length > 0 ? (Source as DataRowView[])[0].DataView.Table.Columns.Count : 0; 
					break;
				case 4: 
					Result = (Source as DataRow).Table.Columns.Count; 
					break;
				case 5: 
					Result = (Source as DataRowView).DataView.Table.Columns.Count; 
					break;
				case 6: 
					Result = (Source as IDataReader).FieldCount; 
					break;
			}
			return Result;
		}

		public void First()
		{
			// Readers move forward only, so rewinding throws instead of resetting Position.
			if (SourceType == 6)
			{
				throw new Exception("EkReportDataItem \""+Alias.Trim()+"\" with IDataReader source type does not support First method.");
			}
			else
			{
				Position = 0;
			}
		}

		public void Next()
		{
			// Does nothing once Eof is true. For a reader, Position only counts records passed,
			// and the Read result decides whether Eof is now true.
			if (!Eof())
				{
				Position += 1;
				if (SourceType == 6)
				{
					FLastReadResult = (Source as IDataReader).Read();
				}
			}
		}

		public void Prior()
		{
			if (SourceType == 6)
			{
				throw new Exception("EkReportDataItem \""+Alias.Trim()+"\" with IDataReader source type does not support Prior method.");
			}
			else
			{
				// Stops at the first record instead of going negative.
				if (Position > 0)
				{
					Position -= 1;
				}
			}
		}

		public void Last()
		{
			switch (SourceType)
			{
				case 0: 
					// Position becomes count - 1, so an empty source gives -1, which the clamp
					// below turns into 0.
					Position = (Source as DataTable).Rows.Count - 1; 
					break;
				case 1: 
					Position = (Source as DataView).Count - 1; 
					break;
				case 2: 
					int rowCount = ((Source as DataRow[])!=null)?(Source as DataRow[]).Length:0;  
					Position = rowCount - 1; 
					break;
				case 3: 
					int rowViewCount = ((Source as DataRowView[])!=null)?(Source as DataRowView[]).Length:0;  
					Position = rowViewCount - 1; 
					break;
				case 4: 
					Position = 0; 
					break;
				case 5: 
					Position = 0; 
					break;
				case 6: 
					throw new Exception("EkReportDataItem \""+Alias.Trim()+"\" with IDataReader source type does not support Last method."); 
			}
			if (Position<0)
			{
				Position=0;
			}
		}

		public void Free()
		{
		}
	}
}
