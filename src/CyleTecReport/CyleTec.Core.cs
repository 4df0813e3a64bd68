/*
 * A report component that holds scan event handlers, the current scan set and result flags, and
 * declares GDI and GDI+ calls for enhanced metafiles. ExecReport creates a fresh EkScans before
 * fields are placed, and InitFunctions reads that scan state to decide when aggregate variables
 * reset. Other helpers convert function arguments into typed report variables, classify column
 * types, and turn a row's alias and field text into a data source column index.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using AldaTec;
using BraviTo;
using System.Runtime.InteropServices;

namespace CyleTecReport
{
	[ToolboxItem(true)]
	public partial class CyleTec : AldaTec.EkBaseRTFReport
	{
		internal EkOnScanBefore FOnScanBefore;
		internal EkOnScanRecord FOnScanRecord;
		internal EkOnScanEof FOnScanEof;
		internal EkOnImageFormat FOnImageFormat;
		/// <summary>
		/// Replaced by ExecReport on every run; InitFunctions reads its ScLevel and
		/// CurrentScanInfo, so it must be set before aggregate functions are prepared.
		/// </summary>
		internal EkScans FScs;
		internal bool FManageResult;
		internal bool FExecuteSuccessful;
		internal string FLastErrMsg;

		[DllImport("gdi32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
		internal static extern uint GetEnhMetaFileBits(IntPtr Handle, uint Size, [Out] params byte[] Data);

		/// <summary>
		/// This overload takes a raw pointer, so IntPtr.Zero can be passed to get the required
		/// buffer size before the byte-array overload is called.
		/// </summary>
		[DllImport("gdi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		internal static extern uint GetEnhMetaFileBits(IntPtr Handle, uint Size, IntPtr Data);

		[DllImport("gdi32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
		internal static extern IntPtr CloseEnhMetaFile(IntPtr hdc);

		[DllImport("gdi32.dll")]
		internal static extern bool DeleteEnhMetaFile(IntPtr hemf);

		[DllImport("gdi32.dll")]
		internal static unsafe extern IntPtr CreateEnhMetaFile(IntPtr hdcRef, string lpFileName, void* p, string lpDescription);

		/// <summary>
		/// Converts an enhanced metafile handle into Windows metafile bytes in the given buffer,
		/// using the chosen mapping mode and flags.
		/// </summary>
		[DllImport("gdiplus.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		internal static extern uint GdipEmfToWmfBits(IntPtr _hEmf, uint _bufferSize, byte[] _buffer, uint _mappingMode, EmfToWmfBitsFlags _flags);

		/// <summary>
		/// Puts the result flags and error message back to their starting values.
		/// </summary>
		internal void CommonCreate()
		{
			FExecuteSuccessful = false;
			FLastErrMsg = "";
			FManageResult = false;
		}

		protected internal EkScans Scs
		{
			get
			{
				return FScs;
			}
			set
			{
				FScs = value;
			}
		}

		protected internal bool ManageResult
		{
			get
			{
				return FManageResult;
			}
			set
			{
				FManageResult = value;
			}
		}

		/// <summary>
		/// Copies Arg into v as type dt. A variable is read through its matching As accessor, and a
		/// data field through its source's current item at ColumnIndex. Any other Arg, or
		/// ekdtUnknown, leaves v unchanged.
		/// </summary>
		protected internal void UDFArg2Var(object Arg, EkReportVariable v, EkDataType dt)
		{
			object V;
			if (Arg is EkReportVariable)
			{
				switch (dt)
				{
				case EkDataType.ekdtDateTime:
					v.AsDateTime = (Arg as EkReportVariable).AsDateTime;
					break;
				case EkDataType.ekdtBoolean:
					v.AsBoolean = (Arg as EkReportVariable).AsBoolean;
					break;
				case EkDataType.ekdtNumber:
					v.AsFloat = (Arg as EkReportVariable).AsFloat;
					break;
				case EkDataType.ekdtString:
					v.AsString = (Arg as EkReportVariable).AsString;
					break;
				}
			}
			else if (Arg is EkDataField)
			{
				V = (Arg as EkDataField).Source.GetItemByIndex((Arg as EkDataField).ColumnIndex);
				switch (dt)
				{
				case EkDataType.ekdtDateTime:
					v.AsDateTime = Convert.ToDateTime(V);
					break;
				case EkDataType.ekdtBoolean:
					v.AsBoolean = Convert.ToBoolean(V);
					break;
				case EkDataType.ekdtNumber:
				{
					Type T = (Arg as EkDataField).Source.GetColumnType((Arg as EkDataField).ColumnIndex);
					// Integer columns are stored as AsInteger and the rest as AsFloat. For
					// example, Int32 value 7 becomes integer 7, and Decimal 2.5 becomes float 2.5.
					// A UInt64 above Int64.MaxValue makes Convert.ToInt64 throw OverflowException.
					if (T == typeof(byte) || T == typeof(sbyte) || T == typeof(Int16) || T == typeof(Int32) || T == typeof(Int64) || T == typeof(UInt16) || T == typeof(UInt32) || T == typeof(UInt64))
					{
						v.AsInteger = Convert.ToInt64(V);
					}
					else
					{
						v.AsFloat = Convert.ToDouble(V);
					}
					break;
				}
				case EkDataType.ekdtString:
					v.AsString = Convert.ToString(V);
					break;
				}
			}
		}

		/// <summary>
		/// Any column type not listed, such as byte arrays, stays ekdtUnknown.
		/// </summary>
		protected internal EkDataType FieldType2VarType(EkDataField DataField)
		{
			EkDataType Rval = EkDataType.ekdtUnknown;
			Type T = DataField.Source.GetColumnType(DataField.ColumnIndex);
			if (T == typeof(String) || T == typeof(Char))
			{
				Rval = EkDataType.ekdtString;
			}
			else if (T == typeof(byte) || T == typeof(sbyte) || T == typeof(Decimal) || T == typeof(Double) || T == typeof(Int16) || T == typeof(Int32) || T == typeof(Int64) || T == typeof(UInt16) || T == typeof(UInt32) || T == typeof(UInt64) || T == typeof(Single))
			{
				Rval = EkDataType.ekdtNumber;
			}
			else if (T == typeof(Boolean))
			{
				Rval = EkDataType.ekdtBoolean;
			}
			else if (T == typeof(DateTime))
			{
				Rval = EkDataType.ekdtDateTime;
			}
			return Rval;
		}

		/// <summary>
		/// The order matters here: a new scan set and reset IIF numbering must be in place before
		/// PutField runs.
		/// </summary>
		protected internal void ExecReport()
		{
			IsExecute = true;
			Scs = new EkScans(this);
			ResetIifNumber();
			PutField();
		}

		/// <summary>
		/// R starts as a simple item with NField -1 and becomes rcdata only when the alias maps to
		/// a loaded data source and the field resolves to a column.
		/// </summary>
		protected internal void DefineFieldNumber(ref EkRowContent R)
		{
			R.NField = -1;
			R.DefinedType = EkRcTypes.rcsimple;
			int Max = ReportData.Count - 1;
			int n = CtoN(R.Dalias);
			if (n > -1 && n <= Max)
			{
				int MaxField = ReportData[n].ColumnsCount() - 1;
				int l = (R.Field != null ? R.Field.Length : 0);
				// A parenthesised field is a numeric column index rather than a column name. Its
				// extracted text must be all digits and no larger than the last column index.
				if (l > 2 && R.Field[0] == '(' && R.Field[l - 1] == ')')
				{
					string S = AldaTec.AldaTec.Copy(R.Field, 2, l - 2);
					bool OK = true;
					foreach (char C in S)
					{
						if (!AldaTec.AldaTec.Digit(C))
						{
							OK = false;
						}
					}
					if (OK && Convert.ToInt32(S) <= MaxField)
					{
						R.NField = Convert.ToInt32(S);
						R.DefinedType = EkRcTypes.rcdata;
					}
				}
				else
				{
					// Otherwise the field is looked up by column name, and a name that is not
					// found leaves R simple.
					int F = ReportData[n].IndexOf(R.Field);
					if (F > -1)
					{
						R.NField = F;
						R.DefinedType = EkRcTypes.rcdata;
					}
				}
			}
		}

		protected internal void InitFunctions(int udfnumber, object[] Args, int ArgCount, ref string ishexpr)
		{
			int j;
			string S;
			string DataName;
			bool doReset;
			switch (udfnumber)
			{
				// The VAR function checks every argument before it creates any variable, so a bad
				// call adds nothing to VarList. Each valid name is then replaced by its VarList
				// entry, and missing names are created with an empty string.
				case -4:
					j = 0;
					while (j <= ArgCount - 1)
					{
						if ((!(Args[j] is string)) && (!(Args[j] is EkReportVariable)))
						{
							throw new Exception("Illegal function use: " + ishexpr + " - VAR function may be used only with variable identifiers");
						}
						if (Args[j] is string && (Args[j] as string).Trim().Length == 0)
						{
							throw new Exception("Illegal function use: " + ishexpr + " - VAR function may be used only with variable identifiers");
						}
						if ((Args[j] is EkReportVariable) && ((Args[j] as EkReportVariable).Local || (Args[j] as EkReportVariable).Name.Trim().Length == 0))
						{
							throw new Exception("Illegal function use: " + ishexpr + " - VAR function may be used only with variable identifiers");
						}
						j++;
					}
					j = 0;
					while (j <= ArgCount - 1)
					{
						S = (Args[j] is EkReportVariable) ? (Args[j] as EkReportVariable).Name : Args[j] as string;
						if (!VarList.ContainsKey(S))
						{
							CreateVar(S, "");
						}
						Args[j] = VarList[S];
						j++;
					}
					break;
				// For AVG, CNT and SUM the second argument names the accumulator variable, which
				// is created as 0.0 if absent and then substituted into Args.
				case (int)EFunctions.vcAVG:
				case (int)EFunctions.vcCNT:
				case (int)EFunctions.vcSUM:
					if (Args[1] is string)
					{
						DataName = (Args[1] as string).Trim();
						if (DataName.Length == 0)
						{
							throw new Exception("Illegal function use: " + ishexpr + " - SUM CTN CTS functions may be used only with second argument as a variable");
						}
					}
					S = (Args[1] is EkReportVariable) ? (Args[1] as EkReportVariable).Name : Args[1] as string;
					if (!(VarList.ContainsKey(S)))
					{
						CreateVar(S, 0.0);
					}
					Args[1] = VarList[S];
					doReset = true;
					// A third argument of NORESET, trimmed and compared in upper case, stops the
					// accumulator from resetting.
					if (ArgCount == 3 && Args[2] is string && String.Compare((Args[2] as string).Trim().ToUpper(), "NORESET") == 0)
					{
						doReset = false;
					}
					if (doReset)
					{
						// The reset to 0 happens outside any scan or on the first pass of the
						// current scan.
						if (Scs.ScLevel == 0 || Scs.CurrentScanInfo.FirstPass)
						{
							(Args[1] as EkReportVariable).AsInteger = 0;
						}
					}
					break;
				// These function numbers need no preparation, and any number not listed also falls
				// through unchanged.
				case -38:
				case -37:
				case -36:
				case -35:
				case -34:
				case -33:
					break;
			}
		}

		/// <summary>
		/// Returns the trimmed name from Args[0]. It throws an exception carrying ErrMsg if the
		/// argument is neither a variable nor a string, is a local variable, or is blank.
		/// </summary>
		protected internal string GetCheckDataNameFromArg(string ErrMsg, object[] Args)
		{
			string Rval = "";
			if (!(Args[0] is EkReportVariable || Args[0] is String))
			{
				throw new Exception(ErrMsg);
			}
			if (Args[0] is EkReportVariable)
			{
				string ss = (Args[0] as EkReportVariable).Name.Trim();
				if ((Args[0] as EkReportVariable).Local || (ss != null ? ss.Length : 0) == 0)
				{
					throw new Exception(ErrMsg);
				}
				Rval = ss;
			}
			else
			{
				string ss = (Args[0] as String).Trim();
				if ((ss != null ? ss.Length : 0) == 0)
				{
					throw new Exception(ErrMsg);
				}
				Rval = ss;
			}
			return Rval;
		}
	}
}
