/*
 * Abstract report component that holds a template as bytes with a read position and length,
 * chooses where output goes (a created file, a caller's stream or a temporary stream), and copies
 * number and currency settings from the current culture. Template items are recorded in a Cm
 * stream of integers. Each item is a header (id, template position, skip count), then a payload,
 * then a link written by CmSaveItemPos, with strings kept in a side pool, so every Read method
 * must consume exactly what its Save wrote. Expressions are tokenised, checked, ordered by
 * operator priority and rebuilt as nested call text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using BraviTo;
using EkFunc;

namespace AldaTec
{


	/// <summary>
	/// Every constructor runs CommonCreate, where all fields get their starting values. Subclasses
	/// decide what counts as a quote through LeftQuote, RightQuote and IsQuoted, which SplitArgs
	/// and GetNextExprField consult.
	/// </summary>
	[ToolboxItem(false)]
	public abstract class EkBaseReport : Component, IDisposable
	{
		private System.ComponentModel.Container Components;
		/// <summary>
		/// Format-function table. CheckFormat and CheckUdfFormat index its entries by the format id
		/// (FmtNumber).
		/// </summary>
		internal EkFormats FEkFormats;
		internal int FWriteCodePage;
		/// <summary>
		/// Encoding for every string written by wr and for the byte tests in Letter192_255 and chr.
		/// It starts as Encoding.Default.
		/// </summary>
		internal System.Text.Encoding FWriteEncoding;
		internal EkRules FEkRules;
		internal EkVarList FVarList;
		internal string FTrueValue;
		internal string FFalseValue;
		internal char FDecimalRTerminator;
		internal char FDecimalRSeparator;
		internal EkFunc.EkUDFList FUDFList;
		internal string FInFile;
		internal string FOutFile;
		internal bool FTmLoaded;
		internal EkReportDataCollection FReportData;
		internal bool FExecute;
		internal EventHandler FOnFinished;
		/// <summary>
		/// Template bytes. Flent is how many of them are valid, with -1 meaning no template, and
		/// FPnt is the current position, which ReadFileBody puts at 1.
		/// </summary>
		internal byte[] FPFile;
		internal int FPnt;
		internal int Flent;
		internal int FLastBoundaryPnt;
		internal int FKwdPnt;
		internal int FSzi;
		/// <summary>
		/// Temporary output. FTmpFileName stays empty when the temporary stream is in memory, so
		/// FreeTmpStream deletes a file only when one was created.
		/// </summary>
		internal System.IO.Stream FTmpStream;
		internal string FTmpFileName;
		internal System.IO.Stream FOutStream;
		internal bool FUseStream;
		/// <summary>
		/// Target of wr and wrBlock. It is the caller's stream, a FileStream opened by SetOutf
		/// (then FOutfCreated is true and FreeOutf disposes it), the temporary stream, or null.
		/// </summary>
		internal System.IO.Stream FOutf;
		internal bool FOutfCreated;
		internal int FiifNumber;
		/// <summary>
		/// Cm stream state. FCmPos is the position just after the last link written or read.
		/// FCmLastId is the id of the last item header, -9999 when none (the id CmSaveBegin
		/// writes). FCmLastFpnt is the template position before the last header moved Pnt, and
		/// FCmSkip is the skip count read from that header.
		/// </summary>
		internal int FCmPos;
		internal int FCmLastId;
		internal int FCmLastFpnt;
		internal int FCmSkip;
		internal EkCmArrayList FCmStream;
		/// <summary>
		/// String pool for the Cm stream; items store pool indices instead of text.
		/// </summary>
		internal string[] FCmStrings;
		/// <summary>
		/// Copies of the culture's currency and number settings, taken by GetFormatSettings.
		/// AdjustFormatProvider writes them into a cloned NumberFormatInfo before any formatting.
		/// </summary>
		internal string FCurrencyString;
		internal byte FCurrencyFormat;
		internal byte FNegCurrFormat;
		internal string FThousandSeparator;
		internal string FDecimalSeparator;
		internal byte FCurrencyDecimals;
		internal bool FRTInfo;
		/// <summary>
		/// Trace log opened by StartRTInfo. PrintRTI writes to it only while FRTInfo is true.
		/// </summary>
		internal System.IO.StreamWriter FRTIFile;
		internal bool FUnicodeByDefault;
		protected internal bool Disposed_;

		/// <summary>
		/// True when c opens a quoted run. RightQuote tells whether rc closes a run opened by lc,
		/// so the opening and closing characters may differ.
		/// </summary>
		protected internal abstract bool LeftQuote(char c);

		protected internal abstract bool RightQuote(char lc, char rc);

		protected internal abstract bool IsQuoted(string s);

		/// <summary>
		/// The release steps run whether or not Disposing is true; only the component container
		/// depends on it. VarList.Clear empties the list object itself, so a list assigned from
		/// outside through VarList is also emptied before the reference is dropped.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (Disposing)
			{
				if ((Components != null))
				{
					Components.Dispose();
				}
			}
			FreePFile();
			FCmStrings = null;
			FreeTemplate();
			if (VarList != null)
				VarList.Clear();
			FVarList = null;
			FReportData = null;
			base.Dispose(Disposing);
		}

		/// <summary>
		/// Encodes ch with FWriteEncoding and tests whether the first byte lies in 192..255, so
		/// which characters pass depends on the write encoding. GetNextExprField uses this to let
		/// such characters start and continue names.
		/// </summary>
		protected internal bool Letter192_255(char ch)
		{
			var s = new string(ch, 1);
			byte m = FWriteEncoding.GetBytes(s)[0];
			if ((m > 191) && (m <= 255))
				return true;
			return false;
		}

		/// <summary>
		/// Reverse of the byte test above: decodes one byte with FWriteEncoding and returns the
		/// first character of the result.
		/// </summary>
		protected internal char chr(byte n)
		{
			byte[] a = null;
			System.Array.Resize(ref a, 1);
			a[0] = n;
			return FWriteEncoding.GetString(a)[0];
		}

		protected internal byte[] PFile
		{
			get
			{
				return FPFile;
			}
		}

		/// <summary>
		/// Current position in PFile. IncPnt moves it, and FileEof reports true once it passes
		/// Lent.
		/// </summary>
		protected internal int Pnt
		{
			get
			{
				return FPnt;
			}
			set
			{
				FPnt = value;
			}
		}

		/// <summary>
		/// Count of valid bytes in PFile, -1 while nothing is loaded. SetTemplateBuffer takes it
		/// from its Size argument, which may be smaller than the buffer.
		/// </summary>
		protected internal int Lent
		{
			get
			{
				return Flent;
			}
			set
			{
				Flent = value;
			}
		}

		protected internal int LastBoundaryPnt
		{
			get
			{
				return FLastBoundaryPnt;
			}
			set
			{
				FLastBoundaryPnt = value;
			}
		}

		protected internal int KwdPnt
		{
			get
			{
				return FKwdPnt;
			}
			set
			{
				FKwdPnt = value;
			}
		}

		protected internal int Szi
		{
			get
			{
				return FSzi;
			}
		}

		protected internal bool UseStream
		{
			get
			{
				return FUseStream;
			}
			set
			{
				FUseStream = value;
			}
		}

		/// <summary>
		/// Set by SetTemplateBuffer and cleared by FreeTemplate or by any change of InFile. While
		/// it is true, ReadFileBody keeps the bytes already loaded.
		/// </summary>
		protected internal bool TmLoaded
		{
			get
			{
				return FTmLoaded;
			}
		}

		protected internal bool IsExecute
		{
			get
			{
				return FExecute;
			}
			set
			{
				FExecute = value;
			}
		}


		/// <summary>
		/// The caller's stream, used as output when UseStream is true. SetOutf rewinds it, and
		/// CreateTmpStream keeps temporary data in memory when it is a MemoryStream.
		/// </summary>
		protected internal System.IO.Stream OutputUserStream
		{
			get
			{
				return FOutStream;
			}
			set
			{
				FOutStream = value;
			}
		}
		protected internal System.IO.Stream TmpStream
		{
			get
			{
				return FTmpStream;
			}
		}
		protected internal System.IO.Stream Outf
		{
			get
			{
				return FOutf;
			}
		}
		protected internal bool OutfCreated
		{
			get
			{
				return FOutfCreated;
			}
		}
		protected internal int CmLastId
		{
			get
			{
				return FCmLastId;
			}
		}
		protected internal int CmLastPnt
		{
			get
			{
				return FCmLastFpnt;
			}
		}
		protected internal int CmSkip
		{
			get
			{
				return FCmSkip;
			}
		}
		protected internal int CmPos
		{
			get
			{
				return FCmPos;
			}
		}
		protected internal EkCmArrayList CmStream
		{
			get
			{
				return FCmStream;
			}
		}

		[Browsable(false)]
		public EkReportDataCollection ReportData
		{
			get
			{
				return FReportData;
			}
		}


		[Browsable(false)]
		public EkVarList VarList
		{
			get
			{
				return FVarList;
			}

			set
			{
				SetVarList(value);
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public char DecimalRTerminator
		{
			get
			{
				return FDecimalRTerminator;
			}
			set
			{
				FDecimalRTerminator = value;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public char DecimalRSeparator
		{
			get
			{
				return FDecimalRSeparator;
			}
			set
			{
				FDecimalRSeparator = value;
			}
		}
		/// <summary>
		/// These settings are hidden from the designer and from designer serialization. Their
		/// values therefore come from the culture at each construction unless code sets them.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string CurrencyString
		{
			get
			{
				return FCurrencyString;
			}
			set
			{
				FCurrencyString = value;
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public byte CurrencyFormat
		{
			get
			{
				return FCurrencyFormat;
			}
			set
			{
				FCurrencyFormat = value;
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public byte NegCurrFormat
		{
			get
			{
				return FNegCurrFormat;
			}
			set
			{
				FNegCurrFormat = value;
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ThousandSeparator
		{
			get
			{
				return FThousandSeparator;
			}
			set
			{
				FThousandSeparator = value;
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string DecimalSeparator
		{
			get
			{
				return FDecimalSeparator;
			}
			set
			{
				FDecimalSeparator = value;
			}
		}
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public byte CurrencyDecimals
		{
			get
			{
				return FCurrencyDecimals;
			}
			set
			{
				FCurrencyDecimals = value;
			}
		}

		/// <summary>
		/// Setting a different name clears TmLoaded, so the next ReadFileBody reads the new file.
		/// The comparison is case-sensitive.
		/// </summary>
		[Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor)), Browsable(true)]
		public string InFile
		{
			get
			{
				return FInFile;
			}
			set
			{
				SetInFile(value);
			}
		}

		[Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor)), Browsable(true)]
		public string OutFile
		{
			get
			{
				return FOutFile;
			}
			set
			{
				SetOutFile(value);
			}
		}

		/// <summary>
		/// Text that CreateVar(string, bool) stores for true; FalseValue plays the same part for
		/// false.
		/// </summary>
		[Browsable(true)]
		public string TrueValue
		{
			get
			{
				return FTrueValue;
			}
			set
			{
				SetTrueValue(value);
			}
		}

		[Browsable(true)]
		public string FalseValue
		{
			get
			{
				return FFalseValue;
			}
			set
			{
				SetFalseValue(value);
			}
		}

		[Browsable(true)]
		public EkFunc.EkUDFList UDFList
		{
			get
			{
				return FUDFList;
			}
			set
			{
				SetUDFList(value);
			}
		}

		public bool UnicodeByDefault
		{
			get
			{
				return FUnicodeByDefault;
			}
			set
			{
				FUnicodeByDefault = value;
			}
		}

		/// <summary>
		/// An equal value returns early. Any other change while the report runs throws, because
		/// function numbers already resolved by GetUDFNumber index into this list.
		/// </summary>
		protected internal void SetUDFList(EkFunc.EkUDFList Value)
		{
			if (object.Equals(Value, FUDFList))
				return;

			if (FExecute)
				throw new Exception("Can't set UDFList while executing report");

			FUDFList = Value;
		}

		private void InitializeComponent()
		{
			this.Components = new System.ComponentModel.Container();
		}
		/// <summary>
		/// Copies values from the current thread culture at the time of the call; later culture
		/// changes do not reach these fields. The currency patterns are stored as the numbers that
		/// AddCurrencySymbol and AddNegCurrencySymbol switch on.
		/// </summary>
		internal void GetFormatSettings()
		{
			NumberFormatInfo NFInfo = (NumberFormatInfo)(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone());
			FCurrencyString = NFInfo.CurrencySymbol;
			FCurrencyFormat = (byte)NFInfo.CurrencyPositivePattern;
			FNegCurrFormat = (byte)NFInfo.CurrencyNegativePattern;
			FThousandSeparator = NFInfo.NumberGroupSeparator;
			FDecimalSeparator = NFInfo.NumberDecimalSeparator;
			FCurrencyDecimals = (byte)NFInfo.CurrencyDecimalDigits;
		}

		/// <summary>
		/// The event holds a single handler. Add replaces the current one instead of combining, and
		/// remove clears it only when the given handler is the one stored.
		/// </summary>
		public event EventHandler OnFinished 
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				set_OnFinished(value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				if ((Delegate)get_OnFinished() != (Delegate)value) return;
				set_OnFinished(null);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public EventHandler get_OnFinished()
		{
			return FOnFinished;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void set_OnFinished(EventHandler Value)
		{
			SetOnFinished(Value);
		}

		/// <summary>
		/// Puts the component into its idle state: no template (FPnt 0, Flent -1), no output or Cm
		/// streams, FCmLastId at -9999, and fresh data, format, rule and variable collections. The
		/// variable list gets this report as OwnerBaseReport, and the number settings come from
		/// GetFormatSettings.
		/// </summary>
		internal void CommonCreate()
		{
			FPFile = null;
			FExecute = false;
			FTmLoaded = false;
			FPnt = 0;
			Flent = -1;
			FLastBoundaryPnt = -1;
			FKwdPnt = -1;
			FSzi = 4;
			FInFile = "";
			FOutFile = "";
			FTmpStream = null;
			FTmpFileName = "";
			FOutStream = null;
			FUseStream = false;
			FOutf = null;
			FOutfCreated = false;
			FiifNumber = 0;
			FCmPos = 0;
			FCmLastId = -9999;
			FCmLastFpnt = 0;
			FCmSkip = 0;
			FCmStream = null;
			FCmStrings = null;
			FReportData = new EkReportDataCollection();
			FEkFormats = new EkFormats();
			FEkRules = new EkRules();
			FVarList = new EkVarList();
			FVarList.OwnerBaseReport = this;
			FTrueValue = "True";
			FFalseValue = "False";
			FDecimalRTerminator = '=';
			FDecimalRSeparator = '-';
			FUDFList = null;
			GetFormatSettings();
			FWriteCodePage = 0;
			FWriteEncoding = System.Text.Encoding.Default;
			FRTIFile = null;
			FRTInfo = false;
			FUnicodeByDefault = false;

		}


		public EkBaseReport()
		{
			InitializeComponent();
			CommonCreate();
		}

		/// <summary>
		/// Adds the component to Container before initialising; a null Container throws
		/// NullReferenceException.
		/// </summary>
		public EkBaseReport(System.ComponentModel.IContainer Container)
		{

			Container.Add(this);
			InitializeComponent();
			CommonCreate();
		}

		/// <summary>
		/// Starts FileName through the shell with the open verb. Returns the new process id, 0 when
		/// Start reports that no process was started, or the native error code of a Win32Exception.
		/// Other exceptions propagate.
		/// </summary>
		public virtual int ShellOpenFile(string FileName, ProcessWindowStyle ShowCmd)
		{
			Process p = new Process();
			p.StartInfo.FileName = FileName;
			var ProcessInfo = p.StartInfo;
			ProcessInfo.UseShellExecute = true;
			ProcessInfo.WindowStyle = ShowCmd;
			ProcessInfo.Verb = "open";
			int result;

			try
			{
				result = p.Start() ? p.Id : 0;
			}
			catch (Win32Exception e)
			{
				result = e.NativeErrorCode;
			}

			p.Dispose();
			return result;
		}

		/// <summary>
		/// Path.GetTempFileName creates an empty file and returns its name; CreateTmpStream then
		/// opens it with FileMode.Create.
		/// </summary>
		public virtual string CreateTmpFileName()
		{
			return Path.GetTempFileName();
		}

		public void DeleteFile(string FileName)
		{
			File.Delete(FileName);
		}

		/// <summary>
		/// Does nothing unless a template is loaded. Errors from FreePFile are swallowed, then Pnt
		/// returns to 1 and Lent to -1 so FileEof reports true.
		/// </summary>
		public void FreeTemplate()
		{
			if (!FTmLoaded)
				return;
			try
			{
				FreePFile();
			}
			catch
			{
			}
			FTmLoaded = false;
			FPnt = 1;
			Flent = -1;
		}

		/// <summary>
		/// Buffer is cloned before the running check, so the caller may reuse its array, and a null
		/// Buffer throws NullReferenceException. Size becomes Lent and may be smaller than the
		/// array. InFile is cleared directly rather than through SetInFile, which keeps TmLoaded
		/// true so ReadFileBody uses this buffer.
		/// </summary>
		public void SetTemplateBuffer(byte[] Buffer, int Size)
		{
			Buffer = (byte[])Buffer.Clone();
			if (FExecute)
				throw new Exception("Can't set template while executing the report");
			FPFile = Buffer;
			Flent = Size;
			FTmLoaded = true;
			FInFile = "";
		}

		/// <summary>
		/// Overwrites a NumberFormatInfo with the report's separators; currency amounts also use
		/// DecimalSeparator and ThousandSeparator. The symbol and currency patterns change only
		/// when AdjustCurrencyFormat is true. Callers pass a clone, which is writable and leaves
		/// the thread's culture untouched.
		/// </summary>
		internal void AdjustFormatProvider(NumberFormatInfo AFormat, bool AdjustCurrencyFormat)
		{
			if (string.Compare(AFormat.CurrencyDecimalSeparator, DecimalSeparator) != 0)
				AFormat.CurrencyDecimalSeparator = DecimalSeparator;
			if (string.Compare(AFormat.CurrencyGroupSeparator, ThousandSeparator) != 0)
				AFormat.CurrencyGroupSeparator = ThousandSeparator;
			if (string.Compare(AFormat.NumberDecimalSeparator, DecimalSeparator) != 0)
				AFormat.NumberDecimalSeparator = DecimalSeparator;
			if (string.Compare(AFormat.NumberGroupSeparator, ThousandSeparator) != 0)
				AFormat.NumberGroupSeparator = ThousandSeparator;
			if (!AdjustCurrencyFormat)
				return;
			if (string.Compare(AFormat.CurrencySymbol, CurrencyString) != 0)
				AFormat.CurrencySymbol = CurrencyString;
			if (AFormat.CurrencyPositivePattern != CurrencyFormat)
				AFormat.CurrencyPositivePattern = CurrencyFormat;
			if (AFormat.CurrencyNegativePattern != NegCurrFormat)
				AFormat.CurrencyNegativePattern = NegCurrFormat;
		}

		/// <summary>
		/// Formats with the current culture adjusted to the report's number and currency settings.
		/// </summary>
		internal uint FormatBuf(ref StringBuilder Buffer, string Format, uint FmtLen, params string[] Args)
		{
			NumberFormatInfo NumFormat = (NumberFormatInfo)(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone());
			AdjustFormatProvider(NumFormat, true);

			return FormatBuf(ref Buffer, Format, FmtLen, Args, NumFormat);
		}

		internal uint FormatBuf(ref StringBuilder Buffer, string Format, uint FmtLen, string[] Args, System.IFormatProvider Provider)
		{
			uint I = 1;
			uint J = 0;
			uint SLen = ((Format != null) ? (uint)Format.Length : 0);

			var ToFormat = new StringBuilder();


			while (I <= SLen)
			{
				if (Format[(int)(I - 1)] == '%')
				{
					++I;
					if (I > SLen)
						break;
					if (Format[(int)(I - 1)] == '%')
					{
						Buffer.Append(Format[(int)(I - 1)]);
						++I;
						continue;
					}

					// Every item starts as "{0," because the selected argument is passed alone to
					// AppendFormat; J alone decides which argument that is.
					ToFormat.Length = 0;
					ToFormat.Append("{0,");
					if (Format[(int)(I - 1)] == '-')
					{
						ToFormat.Append('-');
						++I;
					}
					// A '*' takes the width from the next argument. Otherwise digits are copied,
					// stopping before the last character so a type letter remains.
					if (Format[(int)(I - 1)] == '*')
					{
						ToFormat.Append(Args[J]);
						++J;
						++I;
					}
					else
						while ((I < SLen) && (char.IsDigit(Format[(int)(I - 1)])))
						{
							ToFormat.Append(Format[(int)(I - 1)]);
							++I;
						}
					if (I > SLen)
						throw new FormatException("Invalid format string: " + Format);
					// A ':' turns the digits read so far into an argument index, so "%2:s" formats
					// Args[2]. The width is then read again after the colon.
					if (Format[(int)(I - 1)] == ':')
					{
						++I;
						if (ToFormat.Length > 3)
						{
							J = (uint)Int32.Parse(ToFormat.ToString(3, ToFormat.Length - 3));
							ToFormat.Length = 3;
						}
						else
							J = 0;
						if (Format[(int)(I - 1)] == '-')
						{
							ToFormat.Append('-');
							++I;
						}
						if (Format[(int)(I - 1)] == '*')
						{
							ToFormat.Append(Args[J]);
							++J;
							++I;
						}
						else
							while ((I < SLen) && Char.IsDigit(Format[(int)(I - 1)]))
							{
								ToFormat.Append(Format[(int)(I - 1)]);
								++I;
							}
					}
					// With no width, the item is cut back to "{0" so that no alignment part is
					// emitted.
					if (ToFormat.Length == 3)
						ToFormat.Length = 2;
					if (I > SLen)
						throw new FormatException("Invalid format string: " + Format);
					uint F;
					int P;
					// For a precision given as digits, F holds their start and P their count, and
					// they are copied after the type letter. A '*' takes the precision from an
					// argument instead, marked by P = -1 and appended as a number.
					if (Format[(int)(I - 1)] == '.')
					{
						++I;
						if (Format[(int)(I - 1)] == '*')
						{
							F = Convert.ToUInt32(Args[J]);
							P = -1;
							++J;
							++I;
						}
						else
						{
							F = I - 1;
							for (; (I < SLen) && Char.IsDigit(Format[(int)(I - 1)]); ++I)
							{
							}
							P = (int)(I - F) - 1;
						}
					}
					else
					{
						F = 0;
						P = 0;
					}
					ToFormat.Append(':');
					// Type letters map to .NET standard formats: d and u become d, m becomes c
					// (currency), p and x become X, e f g n stay unchanged, and s adds no letter.
					// Any other letter throws FormatException.
					switch (Format[(int)(I - 1)])
					{
						case 'd':
						case 'D':
						case 'u':
						case 'U':
							ToFormat.Append('d');
							break;
						case 'e':
						case 'E':
						case 'f':
						case 'F':
						case 'g':
						case 'G':
						case 'n':
						case 'N':
							ToFormat.Append(Format[(int)(I - 1)]);
							break;
						case 'm':
						case 'M':
							ToFormat.Append('c');
							break;
						case 'p':
						case 'P':
							ToFormat.Append('X');
							break;
						case 's':
						case 'S':
							break;
						case 'x':
						case 'X':
							ToFormat.Append('X');
							break;
						default:
							throw new FormatException("Invalid format string: " + Format);
					}
					if (P > 0)
						ToFormat.Append(Format, (int)F, P);
					else if (P < 0)
						ToFormat.Append(F);

					ToFormat.Append('}');
					Buffer.AppendFormat(Provider, ToFormat.ToString(), Args[J]);
					++J;
				}
				else
					Buffer.Append(Format[(int)(I - 1)]);
				++I;
			}
			return (uint)Buffer.Length;
		}

		internal void FmtStr(ref string Result, string Format, params string[] Args)
		{
			var Buffer = new StringBuilder(((Format != null) ? Format.Length : 0) << 1);
			FormatBuf(ref Buffer, Format, (uint)((Format != null) ? Format.Length : 0), Args);
			Result = Buffer.ToString();
		}

		internal string Format(string Format, params string[] Args)
		{
			string Result = "";
			FmtStr(ref Result, Format, Args);
			return Result;
		}

		/// <summary>
		/// Pattern numbers follow NumberFormatInfo.CurrencyPositivePattern: 0 puts the symbol
		/// first, 1 last, 2 first with a space, 3 last with a space. For example, "1.50" with "$"
		/// and pattern 3 gives "1.50 $". Any other value gives an empty string.
		/// </summary>
		internal string AddCurrencySymbol(string Value, string CurrSymbol, byte CurrFormat)
		{
			string result = "";
			switch (CurrFormat)
			{
				case 2:
					result = Format("%s %s", CurrSymbol, Value);
					break;

				case 1:
					result = Format("%s%s", Value, CurrSymbol);
					break;

				case 0:
					result = Format("%s%s", CurrSymbol, Value);
					break;

				case 3:
					result = Format("%s %s", Value, CurrSymbol);
					break;
			}
			return result;
		}

		/// <summary>
		/// Symbol and pattern come from the provider's NumberFormatInfo, or from the report's own
		/// settings when the provider is null or returns none.
		/// </summary>
		internal string AddCurrencySymbol(string Value, IFormatProvider Provider)
		{
			NumberFormatInfo Format;
			Format = Provider == null ? null : (NumberFormatInfo)Provider.GetFormat(typeof(NumberFormatInfo));

			if (Format != null)
				return AddCurrencySymbol(Value, Format.CurrencySymbol, (byte)Format.CurrencyPositivePattern);
			else
				return AddCurrencySymbol(Value, CurrencyString, CurrencyFormat);
		}

		/// <summary>
		/// Value is expected without a minus sign. Cases 0..15 follow
		/// NumberFormatInfo.CurrencyNegativePattern in placing the sign, brackets and spaces around
		/// the symbol; for example, pattern 1 turns "5.00" and "$" into "-$5.00". Other values give
		/// an empty string.
		/// </summary>
		internal string AddNegCurrencySymbol(string Value, string CurrSymbol, byte CurrFormat)
		{
			string result = "";
			switch (CurrFormat)
			{
				case 0:
					result = Format("(%s%s)", CurrSymbol, Value);
					break;

				case 1:
					result = Format("-%s%s", CurrSymbol, Value);
					break;

				case 2:
					result = Format("%s-%s", CurrSymbol, Value);
					break;

				case 3:
					result = Format("%s%s-", CurrSymbol, Value);
					break;

				case 4:
					result = Format("(%s%s)", Value, CurrSymbol);
					break;

				case 5:
					result = Format("-%s%s", Value, CurrSymbol);
					break;

				case 6:
					result = Format("%s-%s", Value, CurrSymbol);
					break;

				case 7:
					result = Format("%s%s-", Value, CurrSymbol);
					break;

				case 8:
					result = Format("-%s %s", Value, CurrSymbol);
					break;

				case 9:
					result = Format("-%s %s", CurrSymbol, Value);
					break;

				case 10:
					result = Format("%s %s-", Value, CurrSymbol);
					break;

				case 11:
					result = Format("%s %s-", CurrSymbol, Value);
					break;

				case 12:
					result = Format("%s -%s", CurrSymbol, Value);
					break;

				case 13:
					result = Format("%s- %s", Value, CurrSymbol);
					break;

				case 14:
					result = Format("(%s %s)", CurrSymbol, Value);
					break;

				case 15:
					result = Format("(%s %s)", Value, CurrSymbol);
					break;
			}

			return result;
		}

		internal string AddNegCurrencySymbol(string Value, IFormatProvider Provider)
		{
			NumberFormatInfo Format;
			Format = Provider == null ? null : (NumberFormatInfo)Provider.GetFormat(typeof(NumberFormatInfo));

			if (Format != null)
				return AddNegCurrencySymbol(Value, Format.CurrencySymbol, (byte)Format.CurrencyNegativePattern);
			else
				return AddNegCurrencySymbol(Value, CurrencyString, NegCurrFormat);
		}

		internal string AdjustCommaInFormat(string Format)
		{
			string Result = Format;
			byte Cnt = 0;
			byte CommCnt = 0;
			bool CommKept = false;
			bool Precede = true;
			int I = 0, CommPos = 0;
			for (int J = 1; J <= ((Format != null) ? Format.Length : 0); ++J)
			{
				char Ch = Format[J - 1];
				switch (Ch)
				{
					case '"':
					case '\'':
						while (true)
						{
							++J;
							if ((J <= ((Format != null) ? Format.Length : 0)) && (Format[J - 1] != Ch))
								continue;
							break;
						}
						break;
					case '%':
						Result = Result.Insert(J - I - 1, "\\");
						--I;
						break;
					case ',':
						CommPos = J;
						++CommCnt;
						if ((!Precede) || (CommKept) || (J == 1) || ((Format[J - 1 - 1] != '0') && (Format[J - 1 - 1] != '#')) || ((J == (Format != null ? Format.Length : 0)) || ((Format[J + 1 - 1] != '0') && (Format[J + 1 - 1] != '#'))))
						{
							Result = Result.Remove(J - I - 1, 1);
							++I;
						}
						else
							CommKept = true;
						break;
					case '.':
						Precede = false;
						break;
					default:
						if ((Ch == 'E') || (Ch == 'e'))
							Cnt = 1;
						break;
				}
			}
			// When commas were present but none was kept and there is no exponent, grouping is
			// restored. For example, "0.00," loses its comma and becomes "#,0.00". A format not
			// starting with '0' or '#' gets "#,#" at the last comma's position instead.
			if ((CommCnt > 0) && !(CommKept || (Cnt > 0)))
				if ((Result[0] == '0') || (Result[0] == '#'))
					Result = "#," + Result;
				else
					Result = Result.Insert(CommPos - 1, "#,#");
			return Result;
		}

		protected internal void SetVarList(EkVarList Value)
		{
			FVarList = Value;
		}

		protected internal void SetTrueValue(string Value)
		{
			if (string.Compare(Value, FTrueValue) == 0)
				return;
			FTrueValue = Value;
		}

		protected internal void SetFalseValue(string Value)
		{
			if ((string.Compare(Value, FFalseValue) == 0))
				return;
			FFalseValue = Value;
		}

		/// <summary>
		/// Any change of name, including a change of case only, marks the template as not loaded.
		/// </summary>
		protected internal void SetInFile(string Value)
		{
			if ((string.Compare(Value, FInFile) == 0))
				return;
			FTmLoaded = false;
			FInFile = Value;
		}

		protected internal void SetOutFile(string Value)
		{
			if ((string.Compare(Value, FOutFile) == 0))
				return;
			FOutFile = Value;
		}

		protected internal void SetOnFinished(EventHandler Value)
		{
			FOnFinished = Value;
		}

		/// <summary>
		/// Appends s to the pool, growing the array by one each time, and returns its 0-based
		/// index; the first string stored gets 0.
		/// </summary>
		protected internal int CmStoreString(ref string s)
		{
			int iIndex = ((FCmStrings != null) ? FCmStrings.Length : 0) - 1 + 1;
			System.Array.Resize(ref FCmStrings, iIndex + 1);
			FCmStrings[iIndex] = s;
			return iIndex;
		}

		/// <summary>
		/// Indices outside the pool, including -1, give an empty string.
		/// </summary>
		protected internal string CmGetString(int n)
		{
			int iIndex = ((FCmStrings != null) ? FCmStrings.Length : 0) - 1;

			if (((n > -1) && (n <= iIndex)))
			{
				return FCmStrings[n];
			}
			else
			{
				return "";
			}
		}
		/// <summary>
		/// Writes an item header of three ints: id, template position and SkipPositions + 1.
		/// Callers pass the number of payload ints they write next (3 for scan items, 11 for
		/// CmSaveField). The extra one covers the link CmSaveItemPos appends, so the stored count
		/// spans everything after the header.
		/// </summary>
		protected internal void CmSaveItemInfo(int id, int SkipPositions, int cmfpnt)
		{
			EkCmArrayList f = FCmStream;
			f.Write(id);
			FCmLastId = id;
			++SkipPositions;
			f.Write(cmfpnt);
			f.Write(SkipPositions);
		}

		/// <summary>
		/// Reads a header written by CmSaveItemInfo. The current Pnt is kept in FCmLastFpnt before
		/// Pnt jumps to the stored template position. The payload is left for the matching Read
		/// method, which must finish with CmReadItemPos.
		/// </summary>
		protected internal void CmReadItemInfo()
		{
			EkCmArrayList f = FCmStream;
			FCmLastId = (int)f.Read();
			FCmLastFpnt = Pnt;
			int m = (int)f.Read();
			FCmSkip = (int)f.Read();
			Pnt = m;
		}

		/// <summary>
		/// Ends an item with a link holding the previous FCmPos, then records the position after
		/// it. Each link therefore points at the end of the item before it, and 0 for the first
		/// item.
		/// </summary>
		protected internal void CmSaveItemPos()
		{
			FCmStream.Write(FCmPos);
			FCmPos = FCmStream.Position;
		}

		/// <summary>
		/// Reads an item's link into FCmPos, leaving the stream at the next header.
		/// </summary>
		protected internal void CmReadItemPos()
		{
			FCmPos = (int)FCmStream.Read();
		}

		/// <summary>
		/// The begin and end markers (ids -9999 and -10000) carry no payload, only the header and
		/// the link.
		/// </summary>
		protected internal void CmSaveBegin()
		{
			CmSaveItemInfo(-9999, 0, Pnt);
			CmSaveItemPos();
		}

		protected internal void CmSaveEnd()
		{
			CmSaveItemInfo(-10000, 0, Pnt);
			CmSaveItemPos();
		}

		/// <summary>
		/// Consecutive bloc items merge. When the last item written was a bloc item (-5), which has
		/// no payload, its template position sits three ints before the current position. That
		/// value is overwritten with the current Pnt and the position moved past the skip count and
		/// link again, so no new item is added.
		/// </summary>
		protected internal virtual void CmSaveBlocItem()
		{
			if ((CmLastId == -5))
			{
				EkCmArrayList f = CmStream;

				f.Position = CmStream.Position - 3;
				f.Write(Pnt);
				f.Position = f.Position + 2;
				return;
			}

			CmSaveItemInfo(-5, 0, Pnt);
			CmSaveItemPos();
		}

		/// <summary>
		/// Bloc, balanced-bloc, table and expression-end items have no payload, so reading one only
		/// consumes the link.
		/// </summary>
		protected internal virtual void CmReadBlocItem()
		{
			CmReadItemPos();
		}

		protected internal virtual void CmSaveBalancedBlocItem()
		{
			CmSaveItemInfo(-10, 0, Pnt);
			CmSaveItemPos();
		}

		protected internal virtual void CmReadBalancedBlocItem()
		{
			CmReadItemPos();
		}

		protected internal virtual void CmSaveTableBegin()
		{
			CmSaveItemInfo(-6, 0, Pnt);
			CmSaveItemPos();
		}

		protected internal virtual void CmReadTableBegin()
		{
			CmReadItemPos();
		}

		protected internal virtual void CmSaveTableEnd()
		{
			CmSaveItemInfo(-7, 0, Pnt);
			CmSaveItemPos();
		}

		protected internal virtual void CmReadTableEnd()
		{
			CmReadItemPos();
		}

		/// <summary>
		/// The payload is a single pool index for s.
		/// </summary>
		protected internal virtual void CmSaveRawItem(ref string s)
		{
			CmSaveItemInfo(-16, 1, Pnt);
			CmStream.Write(CmStoreString(ref s));
			CmSaveItemPos();
		}

		/// <summary>
		/// Expects the header to have been consumed by CmReadItemInfo; reads the pool index, then
		/// the link.
		/// </summary>
		protected internal virtual void CmReadRawItem(ref string s)
		{
			int l = (int)CmStream.Read();
			s = CmGetString(l);
			CmReadItemPos();
		}
		/// <summary>
		/// Payload of three ints: the pool indices of OutStr and SPar, then n. The scan-while,
		/// scan-entry, scan-footer, end-scan and end-if items use the same layout under ids -21,
		/// -11, -12, -4 and -24.
		/// </summary>
		protected internal virtual void CmSaveScanItem(ref string OutStr, ref string SPar, int n)
		{
			CmSaveItemInfo(-3, 3, Pnt);
			EkCmArrayList f = CmStream;
			int l = CmStoreString(ref OutStr);
			f.Write(l);
			int m = CmStoreString(ref SPar);
			f.Write(m);
			f.Write(n);
			CmSaveItemPos();
		}

		/// <summary>
		/// Reads the three payload ints in the order they were written; n is returned as ushort.
		/// </summary>
		protected internal virtual void CmReadScanItem(ref string OutStr, ref string SPar, ref ushort n)
		{
			EkCmArrayList f = CmStream;
			int l = (int)f.Read();
			OutStr = CmGetString(l);
			int m = (int)f.Read();
			SPar = CmGetString(m);
			n = (ushort)f.Read();
			CmReadItemPos();
		}

		protected internal virtual void CmSaveScanWhileItem(ref string OutStr, ref string SPar, int n)
		{
			CmSaveItemInfo(-21, 3, Pnt);
			EkCmArrayList f = CmStream;
			int l = CmStoreString(ref OutStr);
			f.Write(l);
			int m = CmStoreString(ref SPar);
			f.Write(m);
			f.Write(n);
			CmSaveItemPos();
		}

		protected internal virtual void CmReadScanWhileItem(ref string OutStr, ref string SPar, ref ushort n)
		{
			EkCmArrayList f = CmStream;
			int l = (int)f.Read();
			OutStr = CmGetString(l);
			int m = (int)f.Read();
			SPar = CmGetString(m);
			n = (ushort)f.Read();
			CmReadItemPos();
		}

		/// <summary>
		/// Same layout as a scan item, plus a fourth int that is 1 when elseflag is set and 0
		/// otherwise.
		/// </summary>
		protected internal virtual void CmSaveIfItem(ref string OutStr, ref string SPar, int n, bool elseflag)
		{
			CmSaveItemInfo(-23, 4, Pnt);
			EkCmArrayList f = CmStream;
			int l = CmStoreString(ref OutStr);
			f.Write(l);
			int m = CmStoreString(ref SPar);
			f.Write(m);
			f.Write(n);
			int i = 0;
			if (elseflag)
				i = 1;
			f.Write(i);
			CmSaveItemPos();
		}

		/// <summary>
		/// elseflag is true only for a stored 1.
		/// </summary>
		protected internal virtual void CmReadIfItem(ref string OutStr, ref string SPar, ref ushort n, ref bool elseflag)
		{
			EkCmArrayList f = CmStream;
			int l = (int)f.Read();
			OutStr = CmGetString(l);
			int m = (int)f.Read();
			SPar = CmGetString(m);
			n = (ushort)f.Read();
			elseflag = ((int)f.Read() == 1);
			CmReadItemPos();
		}

		protected internal virtual void CmSaveScanEntryItem(ref string OutStr, ref string SPar, int n)
		{
			CmSaveItemInfo(-11, 3, Pnt);
			EkCmArrayList f = CmStream;
			int l = CmStoreString(ref OutStr);
			f.Write(l);
			int m = CmStoreString(ref SPar);
			f.Write(m);
			f.Write(n);
			CmSaveItemPos();
		}

		protected internal virtual void CmReadScanEntryItem(ref string OutStr, ref string SPar, ref ushort n)
		{
			EkCmArrayList f = CmStream;
			int l = (int)f.Read();
			OutStr = CmGetString(l);
			int m = (int)f.Read();
			SPar = CmGetString(m);
			n = (ushort)f.Read();
			CmReadItemPos();
		}

		protected internal virtual void CmSaveScanFooterItem(ref string OutStr, ref string SPar, int n)
		{
			CmSaveItemInfo(-12, 3, Pnt);
			EkCmArrayList f = CmStream;
			int l = CmStoreString(ref OutStr);
			f.Write(l);
			int m = CmStoreString(ref SPar);
			f.Write(m);
			f.Write(n);
			CmSaveItemPos();
		}

		protected internal virtual void CmReadScanFooterItem(ref string OutStr, ref string SPar, ref ushort n)
		{
			EkCmArrayList f = CmStream;
			int l = (int)f.Read();
			OutStr = CmGetString(l);
			int m = (int)f.Read();
			SPar = CmGetString(m);
			n = (ushort)f.Read();
			CmReadItemPos();
		}

		protected internal virtual void CmSaveEndScanItem(ref string OutStr, ref string SPar, int n)
		{
			CmSaveItemInfo(-4, 3, Pnt);
			EkCmArrayList f = CmStream;
			int l = CmStoreString(ref OutStr);
			f.Write(l);
			int m = CmStoreString(ref SPar);
			f.Write(m);
			f.Write(n);
			CmSaveItemPos();
		}

		protected internal virtual void CmReadEndScanItem(ref string OutStr, ref string SPar, ref ushort n)
		{
			EkCmArrayList f = CmStream;
			int l = (int)f.Read();
			OutStr = CmGetString(l);
			int m = (int)f.Read();
			SPar = CmGetString(m);
			n = (ushort)f.Read();
			CmReadItemPos();
		}
		protected internal virtual void CmSaveEndIfItem(ref string OutStr, ref string SPar, int n)
		{
			CmSaveItemInfo(-24, 3, Pnt);
			EkCmArrayList f = CmStream;
			int l = CmStoreString(ref OutStr);
			f.Write(l);
			int m = CmStoreString(ref SPar);
			f.Write(m);
			f.Write(n);
			CmSaveItemPos();
		}

		protected internal virtual void CmReadEndIfItem(ref string OutStr, ref string SPar, ref ushort n)
		{
			EkCmArrayList f = CmStream;
			int l = (int)f.Read();
			OutStr = CmGetString(l);
			int m = (int)f.Read();
			SPar = CmGetString(m);
			n = (ushort)f.Read();
			CmReadItemPos();
		}

		/// <summary>
		/// The payload is the single int n; CmSaveScanFirstItem uses the same shape under id -26.
		/// </summary>
		protected internal virtual void CmSaveScanSkipItem(int n)
		{
			CmSaveItemInfo(-22, 1, Pnt);
			CmStream.Write(n);
			CmSaveItemPos();
		}

		protected internal virtual void CmReadScanSkipItem(ref ushort n)
		{
			n = (ushort)CmStream.Read();
			CmReadItemPos();
		}

		protected internal virtual void CmSaveScanFirstItem(ushort n)
		{
			CmSaveItemInfo(-26, 1, Pnt);
			CmStream.Write(n);
			CmSaveItemPos();
		}

		protected internal virtual void CmReadScanFirstItem(ref ushort n)
		{
			n = (ushort)CmStream.Read();
			CmReadItemPos();
		}

		/// <summary>
		/// Writes a field item with eleven payload ints: pool indices of stestf, Dalias, Field and
		/// sout; FmtNumber; two format ints; then ftype, NField, DefinedType and Defined as 1 or 0.
		/// The format pair depends on FmtNumber: precision and decimals for 0-4, 7 and 8; the image
		/// format or date-format pool index plus a 0 for 5 and 9; two zeros for 6, 10 and 11.
		/// CmReadField and CmUpdateField rely on this fixed layout.
		/// </summary>
		protected internal virtual void CmSaveField(int id, EkRowContent FieldContent)
		{
			PrintRTI("CmSaveField id = " + id.ToString() + " Pnt = " + Pnt.ToString() +
				" FieldContent.fmt.FmtNumber = " + FieldContent.fmt.FmtNumber.ToString());
			CmSaveItemInfo(id, 11, Pnt);
			EkCmArrayList f = CmStream;
			int stestft = CmStoreString(ref FieldContent.stestf);
			f.Write(stestft);
			int dalias = CmStoreString(ref FieldContent.Dalias);
			f.Write(dalias);
			int field = CmStoreString(ref FieldContent.Field);
			f.Write(field);
			int sout = CmStoreString(ref FieldContent.sout);
			f.Write(sout);
			int iempty = 0;
			f.Write(FieldContent.fmt.FmtNumber);
			switch (FieldContent.fmt.FmtNumber)
			{
				case 0:
				case 1:
				case 2:
				case 3:
				case 4:
				case 7:
				case 8:
					f.Write(FieldContent.fmt.Precision);
					f.Write(FieldContent.fmt.Decimals);
					break;

				case 5:
					f.Write(FieldContent.fmt.ImgFmt);
					f.Write(iempty);
					break;

				case 9:
					f.Write(FieldContent.fmt.NDtStr);
					f.Write(iempty);
					break;

				case 6:
				case 10:
				case 11:
					f.Write(iempty);
					f.Write(iempty);
					break;
			}

			f.Write(AldaTec.rctypes2int(FieldContent.ftype));
			f.Write(FieldContent.NField);
			f.Write(AldaTec.rctypes2int(FieldContent.DefinedType));
			int definedint = 0;
			if (FieldContent.Defined)
				definedint = 1;
			f.Write(definedint);
			PrintRTI("CmSaveField Position = " + CmStream.Position.ToString());
			CmSaveItemPos();
		}

		/// <summary>
		/// Rewrites the last three payload ints of a field item in place; call it with the stream
		/// at the item's header. CmReadItemInfo reads the header and moves Pnt. The position then
		/// skips eight ints (four pool indices, FmtNumber, the format pair and ftype), and NField,
		/// DefinedType and Defined are overwritten before the link is read.
		/// </summary>
		protected internal virtual void CmUpdateField(int n, EkRcTypes tp, bool defined)
		{
			CmReadItemInfo();
			CmStream.Position = CmStream.Position + (4 * 2);
			CmStream.Write(n);
			CmStream.Write(AldaTec.rctypes2int(tp));
			int definedint = 0;
			if (defined)
				definedint = 1;
			CmStream.Write(definedint);
			CmReadItemPos();
		}

		/// <summary>
		/// Reads in the order CmSaveField wrote. The values go into a new EkRowContent, which
		/// replaces FieldContent only after every read has succeeded.
		/// </summary>
		protected internal virtual void CmReadField(ref EkRowContent FieldContent)
		{

			EkCmArrayList f = CmStream;
			var fc = new EkRowContent();
			int stestft = (int)f.Read();
			fc.stestf = CmGetString(stestft);
			int dalias = (int)f.Read();
			fc.Dalias = CmGetString(dalias);
			int field = (int)f.Read();
			fc.Field = CmGetString(field);
			int sout = (int)f.Read();
			fc.sout = CmGetString(sout);
			int fmtnumber = (int)f.Read();
			fc.fmt.FmtNumber = fmtnumber;
			switch (fmtnumber)
			{
				case 0:
				case 1:
				case 2:
				case 3:
				case 4:
				case 7:
				case 8:
					fc.fmt.Precision = (int)f.Read();
					fc.fmt.Decimals = (int)f.Read();
					break;

				case 5:
					fc.fmt.ImgFmt = (int)f.Read();
					int iempty = (int)f.Read();
					break;

				case 9:
					fc.fmt.NDtStr = (int)f.Read();
					iempty = (int)f.Read();
					break;

				case 6:
				case 10:
				case 11:
					iempty = (int)f.Read();
					iempty = (int)f.Read();
					break;
			}

			int iftype = (int)f.Read();
			fc.ftype = AldaTec.int2rctypes(iftype);
			fc.NField = (int)f.Read();
			int iDefinedType = (int)f.Read();
			fc.DefinedType = AldaTec.int2rctypes(iDefinedType);
			fc.Defined = ((int)f.Read() == 1);
			FieldContent = fc;
			PrintRTI("CmReadField Position = " + CmStream.Position.ToString());
			CmReadItemPos();
		}

		/// <summary>
		/// Writes the field block of CmSaveField, then InDocument and IsManage as 1 or 0, then
		/// ScanNum. The header announces fourteen payload ints, and the format pair is written for
		/// format numbers 0-5 and 7-9.
		/// </summary>
		protected internal virtual void CmSaveExprBeginItem(EkRowContent FieldContent, bool InDocument, bool IsManage, int ScanNum)
		{
			CmSaveItemInfo(-13, 14, Pnt);
			EkCmArrayList f = CmStream;
			int stestft = CmStoreString(ref FieldContent.stestf);
			f.Write(stestft);
			int dalias = CmStoreString(ref FieldContent.Dalias);
			f.Write(dalias);
			int field = CmStoreString(ref FieldContent.Field);
			f.Write(field);
			int sout = CmStoreString(ref FieldContent.sout);
			f.Write(sout);
			int iempty = 0;
			f.Write(FieldContent.fmt.FmtNumber);
			switch (FieldContent.fmt.FmtNumber)
			{
				case 0:
				case 1:
				case 2:
				case 3:
				case 4:
				case 7:
				case 8:
					f.Write(FieldContent.fmt.Precision);
					f.Write(FieldContent.fmt.Decimals);
					break;

				case 5:
					f.Write(FieldContent.fmt.ImgFmt);
					f.Write(iempty);
					break;

				case 9:
					f.Write(FieldContent.fmt.NDtStr);
					f.Write(iempty);
					break;
			}

			f.Write(AldaTec.rctypes2int(FieldContent.ftype));
			f.Write(FieldContent.NField);
			f.Write(AldaTec.rctypes2int(FieldContent.DefinedType));
			int definedint = 0;
			if (FieldContent.Defined)
				definedint = 1;
			f.Write(definedint);
			int indoc = 0;
			if (InDocument)
				indoc = 1;
			f.Write(indoc);
			int manage = 0;
			if (IsManage)
				manage = 1;
			f.Write(manage);
			f.Write(ScanNum);
			CmSaveItemPos();
		}

		/// <summary>
		/// Mirrors CmSaveExprBeginItem field by field; ScanNum comes back as ushort.
		/// </summary>
		protected internal virtual void CmReadExprBeginItem(ref EkRowContent FieldContent, ref bool InDocument, ref bool IsManage, ref ushort ScanNum)
		{
			EkCmArrayList f = CmStream;

			var fc = new EkRowContent();
			int stestft = (int)f.Read();
			fc.stestf = CmGetString(stestft);
			int dalias = (int)f.Read();
			fc.Dalias = CmGetString(dalias);
			int field = (int)f.Read();
			fc.Field = CmGetString(field);
			int sout = (int)f.Read();
			fc.sout = CmGetString(sout);
			int fmtnumber = (int)f.Read();
			fc.fmt.FmtNumber = fmtnumber;
			switch (fmtnumber)
			{
				case 0:
				case 1:
				case 2:
				case 3:
				case 4:
				case 7:
				case 8:
					fc.fmt.Precision = (int)f.Read();
					fc.fmt.Decimals = (int)f.Read();
					break;

				case 5:
					fc.fmt.ImgFmt = (int)f.Read();
					int iempty = (int)f.Read();
					break;

				case 9:
					fc.fmt.NDtStr = (int)f.Read();
					iempty = (int)f.Read();
					break;
			}

			int iftype = (int)f.Read();
			fc.ftype = AldaTec.int2rctypes(iftype);
			fc.NField = (int)f.Read();
			int iDefinedType = (int)f.Read();
			fc.DefinedType = AldaTec.int2rctypes(iDefinedType);
			fc.Defined = ((int)f.Read() == 1);
			InDocument = ((int)f.Read() == 1);
			IsManage = ((int)f.Read() == 1);
			ScanNum = (ushort)f.Read();
			FieldContent = fc;
			CmReadItemPos();
		}

		protected internal virtual void CmSaveExprEndItem()
		{
			CmSaveItemInfo(-14, 0, Pnt);
			CmSaveItemPos();
		}

		protected internal virtual void CmReadExprEndItem()
		{
			CmReadItemPos();
		}
		/// <summary>
		/// Payload of five ints in this order: udfnumber, parcount, iifnumber, argnumber,
		/// mainudfnumber. CmReadExecuteUDFItem returns them in the same order.
		/// </summary>
		protected internal virtual void CmSaveExecuteUDFItem(int udfnumber, int parcount, int  iifnumber, int argnumber, int mainudfnumber)
		{
			CmSaveItemInfo(-15, 5, Pnt);
			CmStream.Write(udfnumber);
			CmStream.Write(parcount);
			CmStream.Write(iifnumber);
			CmStream.Write(argnumber);
			CmStream.Write(mainudfnumber);
			CmSaveItemPos();
		}

		protected internal virtual void CmReadExecuteUDFItem(out int udfnumber, out int parcount, out int iifnumber, out int argnumber, out int mainudfnumber)
		{
			EkCmArrayList f = CmStream;

			udfnumber = (int)f.Read();
			parcount = (int)f.Read();
			iifnumber = (int)f.Read();
			argnumber = (int)f.Read();
			mainudfnumber = (int)f.Read();

			CmReadItemPos();
		}

		protected internal void SetOutfToNil()
		{
			FOutf = null;
		}

		protected internal void SetOutfToTmp()
		{
			FOutf = FTmpStream;
		}

		/// <summary>
		/// A caller's stream is rewound to position 0 and written over. Otherwise OutFile is
		/// created or truncated, and FOutfCreated is set so FreeOutf knows to dispose it.
		/// </summary>
		protected internal void SetOutf()
		{
			if (UseStream)
			{
				OutputUserStream.Seek(0, SeekOrigin.Begin);
				FOutf = OutputUserStream;
			}
			else
			{
				FOutf = new FileStream(OutFile, FileMode.Create);
				FOutfCreated = true;
			}
		}

		/// <summary>
		/// Disposes only a FileStream that SetOutf created. A caller's stream stays open and, when
		/// it is still the target, is left at position 0.
		/// </summary>
		protected internal void FreeOutf()
		{
			if ((!UseStream))
			{
				if ((FOutfCreated))
				{
					if ((FOutf != null))
					{
						FOutf.Dispose();
						FOutf = null;
						FOutfCreated = false;
					}
				}
			}
			else
			{
				if ((object.Equals(FOutf, OutputUserStream)))
				{
					FOutf.Seek(0, SeekOrigin.Begin);
				}
			}
		}

		/// <summary>
		/// Creates a fresh Cm stream with an empty string pool. FCmLastId at -9999 keeps the first
		/// CmSaveBlocItem from merging into an earlier item.
		/// </summary>
		protected internal void CreateCmStream()
		{
			FCmStream = new EkCmArrayList();
			FCmStrings = null;
			FCmPos = 0;
			FCmLastId = -9999;
		}

		protected internal void FreeCmStream()
		{
			if ((FCmStream != null))
			{
				FCmStream.Free();
				FCmStream = null;
			}
			FCmStrings = null;
			FCmPos = 0;
			FCmLastId = -9999;
		}

		/// <summary>
		/// Rewinds for a replay pass. The stream's content and the string pool are kept, while the
		/// position and last-item state are reset.
		/// </summary>
		protected internal void SeekToBeginCmStream()
		{
			FCmStream.Position = 0;
			FCmLastId = -9999;
			FCmLastFpnt = 0;
			FCmPos = 0;
		}

		/// <summary>
		/// Temporary data goes to memory when the caller's output is a MemoryStream. Otherwise it
		/// goes to a temporary file whose name is kept so it can be deleted.
		/// </summary>
		protected internal void CreateTmpStream()
		{
			FTmpStream = null;
			FTmpFileName = "";
			if ((FUseStream) && (OutputUserStream is MemoryStream))
			{
				FTmpStream = new MemoryStream();
			}
			else
			{
				FTmpFileName = CreateTmpFileName();
				FTmpStream = new FileStream(FTmpFileName, FileMode.Create);
			}
		}

		/// <summary>
		/// The stream is disposed before the file is deleted, because an open file cannot be
		/// removed.
		/// </summary>
		protected internal void FreeTmpStream()
		{
			if ((FTmpStream != null))
			{
				FTmpStream.Dispose();
				FTmpStream = null;
			}

			if ((!string.IsNullOrEmpty(FTmpFileName)))
			{
				DeleteFile(FTmpFileName);
			}
		}

		protected internal void ResetIifNumber()
		{
			FiifNumber = 0;
		}

		protected internal int GetNextIifNumber()
		{
			++FiifNumber;
			return FiifNumber;
		}

		/// <summary>
		/// Maps a data reference to a column index. A name found by ReportData.FindAlias gives that
		/// index. Otherwise a one-character name that string.Compare (culture-sensitive) places
		/// between "A" and "Z" gives its code minus 65, so "C" gives 2. Empty and other text give
		/// -1.
		/// </summary>
		protected internal virtual int CtoN(string c)
		{
			int Result;
			int n;

			int L = (c != null) ? c.Length : 0;
			if (L == 0)
			{
				return -1;
			}

			n = ReportData.FindAlias(c);
			if ((n > -1))
			{
				Result = n;
			}
			else
			{
				if (((L != 1) || (string.Compare(c, "A") < 0) || (string.Compare(c, "Z") > 0)))
				{
					Result = -1;
				}
				else
				{
					Result = c[0] - 65;
				}
			}

			return Result;
		}

		/// <summary>
		/// Splits s at commas outside brackets and quoted runs and appends the pieces to List
		/// without clearing it; pieces keep their inner spaces and quotes. A comma is added after
		/// the trimmed text so the last piece is flushed like the others: "a, f(b,c)" gives "a" and
		/// " f(b,c)". Null or blank input adds nothing and returns true.
		/// </summary>
		protected internal bool SplitArgs(string s, ref ArrayList List)
		{
			bool Result;
			int I, Cnt, L;
			string S;
			bool QMode;
			char Qt;

			Result = true;
			if (s == null)
				return Result;
			s = s.Trim();
			L = (s != null) ? s.Length : 0;
			if (L == 0)
				return Result;
			s = s + ",";
			L = (s != null) ? s.Length : 0;
			S = "";
			Cnt = 0;
			QMode = false;
			Qt = ' ';
			for (I = 1; I <= L; ++I)
			{
				char CI = s[I - 1];
				if ((!QMode && LeftQuote(CI)))
				{
					QMode = true;
					Qt = CI;
					S = S + CI;
				}
				else
				{
					if ((QMode && !RightQuote(Qt, CI)))
					{
						S = S + CI;
					}
					else
					{
						if ((QMode && RightQuote(Qt, CI)))
						{
							QMode = false;
							S = S + CI;
						}
						else
						{
							if ((CI == '('))
								++Cnt;
							if ((CI == ')'))
							{
								--Cnt;
								// An unmatched ')' stops the split: the piece built so far is
								// added and false is returned.
								if (Cnt < 0)
								{
									Result = false;
									List.Add(S);
									break;
								}
							}
							if (((CI == ',') && (Cnt == 0)))
							{
								List.Add(S);
								S = "";
							}
							else
							{
								S = S + CI;
							}
						}
					}
				}
			}
			// Brackets still open at the end also return false, with the unfinished piece added. A
			// quote that never closes absorbs the added comma, so its piece is not added at all.
			if (Cnt > 0)
			{
				Result = false;
				List.Add(S);
			}
			return Result;
		}

		/// <summary>
		/// Recognises a format-function wrapper NAME(expr) or NAME(expr, spec). The name before '('
		/// must be letters and the text must end with ')'; the name is upper-cased and looked up by
		/// Name in EkBaseFormatsArr. Without a match, the default EkFieldFormat(0, 18, 2, 0, 0) is
		/// returned and s is left alone. With a match, s becomes the inner expression and the
		/// argument count is checked against the entry's ArgMin and ArgMax, throwing when outside
		/// them.
		/// </summary>
		protected internal EkFieldFormat CheckFormat(ref string s)
		{
			EkFieldFormat Result;
			int I, L, FNum;

			Result = new EkFieldFormat(0, 18, 2, 0, 0);

			L = s != null ? s.Length : 0;
			if (L == 0)
				return Result;

			for (I = 1; (I < L) && (AldaTec.Letter(s[I - 1])); I++)
			{
			}

			if ((s[I - 1] != '(') || (I >= L - 1))
				return Result;
			if (s[L - 1] != ')')
				return Result;

			int FPar1 = I;
			int FPar2 = L;

			string FName = s.Substring(0, FPar1 - 1).ToUpper();

			for (FNum = 0; FNum < FEkFormats.EkBaseFormatsArr.Length; FNum++)
			{
				if ((string.Compare(FName, FEkFormats.EkBaseFormatsArr[FNum].Name) == 0))
				{
					Result.FmtNumber = FEkFormats.EkBaseFormatsArr[FNum].Id;
					break;
				}
			}

			if (Result.FmtNumber == 0)
				return Result;

			bool GotSecondParam = false;
			string FFormat;
			ArrayList ArgList = new ArrayList();
			try
			{

				if ((!SplitArgs(AldaTec.Copy(s, FPar1 + 1, FPar2 - FPar1 - 1), ref ArgList)))
				{
					throw new Exception("Wrong number of brackets in format function " + s);
				}

				FPar1 = ArgList.Count;

				if ((FPar1 < FEkFormats.EkBaseFormatsArr[Result.FmtNumber].ArgMin))
				{
					throw new Exception("Illegal format function use: " + s + " - number of arguments is less than minimum required");
				}

				if ((FPar1 > FEkFormats.EkBaseFormatsArr[Result.FmtNumber].ArgMax))
				{
					throw new Exception("Illegal format function use: " + s + " - number of arguments is more than maximum allowed");
				}

				s = ArgList[0] as string;
				if ((FPar1 == 2))
				{
					GotSecondParam = true;
					FFormat = ArgList[1] as string;
				}
				else
					FFormat = "";
			}
			finally
			{
				ArgList = null;
			}

			int Prec = 0;
			string S;
			string DecStr;
			int Dec = 0;


			// For float formats and format 5, the spec may hold only digits, spaces and ':'
			// characters that are not at either end. "10:2" gives Prec 10 and Dec 2, while a spec
			// with no colon, such as "3", sets Dec alone.
			if (((FEkFormats.EkBaseFormatsArr[Result.FmtNumber].IsFloat) || (Result.FmtNumber == 5)))
			{
				if (GotSecondParam)
				{
					for (I = 1; I <= FFormat.Length; I++)
					{
						if ((!AldaTec.Digit(FFormat[I - 1])) && (FFormat[I - 1] != ' '))
						{
							if (((FFormat[I - 1] != ':') || (I <= 1) || (I >= FFormat.Length)))
							{
								throw new Exception("Illegal use of format function " + s + " - cannot understand argument " + FFormat);
							}
						}
					}
					if (AldaTec.Pos(":", FFormat) > 1)
					{
						S = AldaTec.Copy(FFormat, 1, AldaTec.Pos(":", FFormat) - 1);
						Prec = Convert.ToInt32(S);
						DecStr = AldaTec.Copy(FFormat, AldaTec.Pos(":", FFormat) + 1, FFormat.Length);
						Dec = Convert.ToInt32(DecStr);
					}
					else
						Dec = Convert.ToInt32(FFormat);
				}
			}
			// With a spec, Dec replaces the default decimals, and Prec replaces the precision only
			// when positive. Without a spec, format 4 falls back to CurrencyDecimals. Format 5
			// stores Prec, or Dec when there is no positive precision, as ImgFmt. Format 9 keeps
			// the raw spec in the string pool and records its index in NDtStr.
			switch (Result.FmtNumber)
			{
				case 0:
				case 1:
				case 2:
				case 3:
				case 7:
				case 8:
					{
						if (GotSecondParam)
						{
							Result.Decimals = Dec;
						}
						if ((GotSecondParam) && (Prec > 0))
						{
							Result.Precision = Prec;
						}
						break;
					}

				case 4:
					{
						if (!GotSecondParam)
						{
							Result.Decimals = CurrencyDecimals;
						}
						else
						{
							Result.Decimals = Dec;
						}
						if ((GotSecondParam) && (Prec > 0))
						{
							Result.Precision = Prec;
						}
						break;
					}

				case 5:
					{
						Result.ImgFmt = 0;
						if ((GotSecondParam))
						{
							Result.ImgFmt = Dec;
						}
						if ((GotSecondParam) && (Prec > 0))
						{
							Result.ImgFmt = Prec;
						}
						break;
					}

				case 9:
					{
						Result.NDtStr = CmStoreString(ref FFormat);
						break;
					}
			}


			return Result;
		}

		/// <summary>
		/// Reads the braced date literal at fixed positions (year 2-5, month 7-8, day 10-11) and
		/// renders it in the current culture's short date form. An invalid date throws.
		/// </summary>
		protected internal string DateConstToStr(string s)
		{

			int year = Convert.ToInt32(AldaTec.Copy(s, 2, 4));
			int month = Convert.ToInt32(AldaTec.Copy(s, 7, 2));
			int day = Convert.ToInt32(AldaTec.Copy(s, 10, 2));
			var dt = new DateTime(year, month, day);
			return dt.ToShortDateString();
		}

		/// <summary>
		/// Reads one operator from the trimmed ex; the trim is written back through ref.
		/// Two-character operators are tried first, so "&lt;=" is not read as "&lt;". With Unary
		/// set, '+' and '-' come back as "u+" and "u-". For example, "&lt;=5" gives nextop "&lt;="
		/// and tail "5". When nothing matches, it returns false with nextop empty and tail equal to
		/// ex.
		/// </summary>
		protected internal bool GetNextExprOperation(ref string ex, ref string nextop, ref string tail, bool Unary)
		{
			bool Result = false;

			ex = ex.Trim();
			int iLen = (ex != null) ? ex.Length : 0;
			nextop = "";
			tail = ex;
			if ((iLen < 1))
				return Result;
			if ((iLen > 1))
			{
				string tmps = AldaTec.Copy(ex, 1, 2);
				if (string.Compare(tmps, ":=") == 0 || string.Compare(tmps, "&&") == 0 || string.Compare(tmps, "||") == 0
					|| string.Compare(tmps, "<=") == 0 || string.Compare(tmps, ">=") == 0 || string.Compare(tmps, "<>") == 0
					|| string.Compare(tmps, "!=") == 0)
				{
					nextop = tmps;
					tail = "";
					if ((iLen > 2))
					{
						tail = AldaTec.Copy(ex, 3, iLen - 2);
					}
					Result = true;
					return Result;
				}
			}
			char ch = ex[0];
			switch (ch)
			{
				case '!':
				case '%':
				case '(':
				case ')':
				case '*':
				case '+':
				case '-':
				case '/':
				case '<':
				case '=':
				case '>':
				{
					nextop = ch.ToString();
					tail = "";
					if ((iLen > 1))
					{
						tail = AldaTec.Copy(ex, 2, (iLen - 1));
					}
					if ((Unary))
					{
						if ((ch == '+') || (ch == '-'))
						{
							nextop = "u" + nextop;
						}
					}
					Result = true;
					break;
				}
			}
			return Result;
		}

		/// <summary>
		/// Reads one operand from the trimmed ex and returns its kind: 5 braced date, 4 TRUE or
		/// FALSE, 2 number, 3 quoted text, 0 plain name (also a name before ":="), 1 function call,
		/// -2 alias:field (or alias.field rewritten with ':' when DotAsColon), -1 alias.field. It
		/// returns -13 when nothing matched but the text starts with '(', '-', '+' or '!', so the
		/// caller reads an operator, and -5 otherwise.
		/// </summary>
		protected internal int GetNextExprField(ref string ex, ref string nextfield, ref string tail, bool DotAsColon)
		{
			int Result;

			Result = -5;
			ex = ex.Trim();
			int iLen = (ex != null) ? ex.Length : 0;
			nextfield = "";
			tail = ex;
			// Text starting with a character that can only begin an operator or close a bracket is
			// left whole in tail, and -5 is returned.
			if (((iLen < 1) || (ex[0] == ')') || (ex[0] == ':') || (ex[0] == '<') || (ex[0] == '>') || (ex[0] == '=') || (ex[0] == '*') || (ex[0] == '/') || (ex[0] == '%')))
			{
				tail = ex;
			}
			else
			{
				// Date literal: '{', four digits, '-', two digits, '-', two digits and '}' at
				// indices 0 to 11.
				if (((iLen >= 12) && (ex[0] == '{') && (ex[11] == '}') && (AldaTec.Digit(ex[1])) && (AldaTec.Digit(ex[2])) && (AldaTec.Digit(ex[3])) && (AldaTec.Digit(ex[4])) && (ex[5] == '-') && (AldaTec.Digit(ex[6])) && (AldaTec.Digit(ex[7])) && (ex[8] == '-') && (AldaTec.Digit(ex[9])) && (AldaTec.Digit(ex[10]))))
				{
					Result = 5;
					nextfield = AldaTec.Copy(ex, 1, 12);
					tail = "";
					if ((iLen > 12))
					{
						tail = AldaTec.Copy(ex, 13, (iLen - 12));
					}
				}
				else
				{
					// Case-insensitive prefix test. The literal is returned upper-cased, and the
					// remaining characters go to tail.
					if (((iLen >= 4) && (string.Compare(AldaTec.Copy(ex, 1, 4).ToUpper(), "TRUE") == 0)))
					{
						Result = 4;
						nextfield = "TRUE";
						tail = "";
						if ((iLen > 4))
						{
							tail = AldaTec.Copy(ex, 5, (iLen - 4));
						}
					}
					else
					{
						if (((iLen >= 5) && (string.Compare(AldaTec.Copy(ex, 1, 5).ToUpper(), "FALSE") == 0)))
						{
							Result = 4;
							nextfield = "FALSE";
							tail = "";
							if ((iLen > 5))
							{
								tail = AldaTec.Copy(ex, 6, (iLen - 5));
							}
						}
						else
						{
							
							// Number scan over pairs of previous (p) and current (o) characters:
							// digits, one '.', then an 'E' or 'e' followed by an optional sign and
							// digits, with a leading '+', '-' or '.' allowed. The first character
							// that does not fit ends the number; if the character before it is not
							// a digit, the text is not numeric. For example, "12.5*x" gives
							// nextfield "12.5" and tail "*x".
							int I = 1;
							bool AfterPoint = false;
							bool ExpDigits = false;
							bool InExponent = false;
							bool Signed = false;
							bool Numeral = true;
							bool HasTail = false;
							char o = ex[0];
							char p;

							if (o == '.' || o == '+' || o == '-' || AldaTec.Digit(o))
							{
								for (int j = 2; j <= iLen; ++j)
								{
									p = o;
									o = ex[j - 1];
									I = j;

									if (!InExponent)
									{
										if (((AldaTec.Digit(p) || j == 2) && !AfterPoint && (AldaTec.Digit(o) || o == '.' || o == 'E' || o == 'e')) || ((AldaTec.Digit(p) || j == 2) && AfterPoint && (AldaTec.Digit(o) || o == 'E' || o == 'e')))
											continue;
										if (p == '.' && !AfterPoint && AldaTec.Digit(o))
										{
											AfterPoint = true;
											continue;
										}
										if ((p == 'E' || p == 'e') && (AldaTec.Digit(o) || o == '+' || o == '-'))
										{
											InExponent = true;
											continue;
										}
										if (!AldaTec.Digit(p))
										{
											Numeral = false;
										}
										HasTail = true;
										break;
									}

									if (AldaTec.Digit(p) && (AldaTec.Digit(o)))
									{
										ExpDigits = true;
									}
									else
									{
										if ((!ExpDigits) && (!Signed))
										{
											if ((p == '+') || (p == '-'))
											{
												if ((AldaTec.Digit(o)))
												{
													Signed = true;
													continue;
												}
											}
										}
										if (!AldaTec.Digit(p))
										{
											Numeral = false;
										}
										HasTail = true;
										break;
									}
								}
								// A run that reaches the end must end in a digit, so "5." or a
								// lone "-" is not a number.
								if (!HasTail && !AldaTec.Digit(o))
								{
									Numeral = false;
								}
								if ((Numeral))
								{
									if ((HasTail))
									{

										nextfield = AldaTec.Copy(ex, 1, I - 1);
										tail = AldaTec.Copy(ex, I, iLen - I + 1);
									}
									else
									{

										nextfield = ex;
										tail = "";
									}
									Result = 2;
									return Result;
								}
							}

							// Quoted operand: the scan ends at the character RightQuote accepts
							// for the opening quote, and nextfield keeps both quotes. An unclosed
							// quote falls through to the name checks.
							if ((iLen > 1) && LeftQuote(ex[0]))
							{

								bool QMode = false;
								char Qt = ' ';

								for (int j = 1; j <= iLen; ++j)
								{
									o = ex[j - 1];
									if ((!QMode && LeftQuote(o)))
									{
										QMode = true;
										Qt = o;
										continue;
									}
									else
									{
										if ((!QMode) || RightQuote(Qt, o))
										{
											if ((QMode && RightQuote(Qt, o)))
											{
												QMode = false;
												nextfield = AldaTec.Copy(ex, 1, j);
												tail = "";
												if (j >= iLen)
													break;
												tail = AldaTec.Copy(ex, j + 1, (iLen - j));
												break;
											}
										}
									}
								}
								if (!QMode)
								{
									Result = 3;
									return Result;
								}
							}
							// Name scan: starts with a letter, a 192..255 character or '_', and
							// continues through those, digits and spaces. Single is cleared when a
							// space precedes the stopping character. A name followed by '(', ':'
							// or '.' is handled further down.
							p = ex[0];
							o = p;
							I = 1;
							bool Single = true;
							HasTail = false;
							if ((AldaTec.Letter(p) || Letter192_255(p) || p == '_'))
							{

								for (int j = 2; j <= iLen; ++j)
								{
									p = o;
									o = ex[j - 1];
									I = j;
									if (!AldaTec.Letter(o) && !Letter192_255(o) && o != '_' && o != ' ' && !AldaTec.Digit(o))
									{
										if (p == ' ')
											Single = false;
										HasTail = true;
										break;
									}
								}
								if (!HasTail && o == ' ')
								{
									Single = false;
								}
								if ((Single) && o != '(' && o != ':' && o != '.')
								{
									if ((HasTail))
									{
										nextfield = AldaTec.Copy(ex, 1, I - 1);
										tail = AldaTec.Copy(ex, I, iLen - I + 1);
									}
									else
									{
										nextfield = ex;
										tail = "";
									}
									Result = 0;
									return Result;
								}
								// Function call: a name directly followed by '(' runs to the
								// matching ')', counting brackets outside quoted runs, and
								// nextfield holds the whole call. Unbalanced brackets fall
								// through.
								if ((HasTail) && (o == '(') && iLen > I)
								{
									if ((AldaTec.Letter(p) || (Letter192_255(p)) || (p == '_') || (AldaTec.Digit(p))))
									{
										bool IsCorrect = true;
										int BrCount = 1;
										bool QMode = false;
										char Qt = ' ';
										++I;
										for (int j = I; j <= iLen; ++j)
										{
											o = ex[j - 1];
											I = j;
											if (!QMode && (LeftQuote(o)))
											{
												QMode = true;
												Qt = o;
												continue;
											}
											else
											{
												if ((!QMode) || (RightQuote(Qt, o)))
												{
													if ((QMode) && (RightQuote(Qt, o)))
													{
														QMode = false;
														continue;
													}
													else
													{
														if ((o == '('))
															++BrCount;
														if ((o == ')'))
															--BrCount;
														if ((BrCount == 0))
															break;
													}
												}
											}
										}
										if ((BrCount > 0))
											IsCorrect = false;
										if ((IsCorrect))
										{
											nextfield = AldaTec.Copy(ex, 1, I);
											tail = "";
											if ((I < iLen))
											{
												tail = AldaTec.Copy(ex, I + 1, iLen - I);
											}
											Result = 1;
											return Result;
										}
									}
								}
								// Alias and field: a name character must follow the ':' or '.'.
								// For example, "db.name+1" gives nextfield "db.name", tail "+1"
								// and -1, or "db:name" and -2 when DotAsColon is set; only the
								// first '.' is replaced.
								if ((HasTail))
								{
									if (((o == ':') || (o == '.')))
									{
										if (AldaTec.Letter(p) || Letter192_255(p) || p == '_' || AldaTec.Digit(p))
										{
											char tch = o;
											if ((iLen > I))
												o = ex[I];
											if ((iLen > I))
											{
												if (AldaTec.Letter(o) || Letter192_255(o) || o == '_' || (AldaTec.Digit(o)))
												{
													bool IsCorrect = false;
													++I;
													HasTail = false;
													for (int j = I; j <= iLen; ++j)
													{
														o = ex[j - 1];
														I = j;
														if ((AldaTec.Letter(o) || Letter192_255(o) || o == '_' || (AldaTec.Digit(o)) || o == ' '))
														{
															IsCorrect = true;
														}
														else
														{
															HasTail = true;
															break;
														}
													}
													if (!IsCorrect)
													{
														if (ex[0] == '(' || ex[0] == '-' || ex[0] == '+' || ex[0] == '!')
														{
															Result = -13;
														}
														return Result;
													}
													tail = "";
													if (HasTail)
													{
														nextfield = AldaTec.Copy(ex, 1, I - 1);
														tail = AldaTec.Copy(ex, I, iLen - I + 1);
													}
													else
													{
														nextfield = AldaTec.Copy(ex, 1, I);
														if (I < iLen)
														{
															tail = AldaTec.Copy(ex, I + 1, iLen - I);
														}
													}
													if ((tch == ':'))
													{
														Result = -2;
													}
													else
													{
														Result = -1;
													}
													if (DotAsColon && tch == '.')
													{
														Result = -2;
														int m = AldaTec.Pos(".", nextfield);
														char[] tmpValue = nextfield.ToCharArray();
														tmpValue[m - 1] = ':';
														nextfield = new string(tmpValue);
													}


													return Result;

												}
											}
											// A name followed by ':' or '.' and then '=' is an
											// assignment target. The name alone is returned as a
											// plain operand (0), and the rest, starting with the
											// separator, stays in tail.
											if ((iLen > I + 1))
											{
												if ((o == '='))
												{
													nextfield = AldaTec.Copy(ex, 1, I - 1);
													tail = AldaTec.Copy(ex, I, iLen - I + 1);
													Result = 0;
													return Result;
												}
											}
											// Alias with a numeric column, such as "A:(3)": only
											// digits may stand between the brackets. nextfield is
											// the whole text, and the code follows the ':' or '.'
											// rule above.
											if ((iLen > I + 1))
											{
												if ((o == '('))
												{
													bool IsCorrect = false;
													I = I + 2;
													for (int j = I; j <= iLen; ++j)
													{
														o = ex[j - 1];
														I = j;
														if (!AldaTec.Digit(o))
															break;
														IsCorrect = true;
													}
													if ((o != ')'))
														IsCorrect = false;
													if ((IsCorrect))
													{
														nextfield = AldaTec.Copy(ex, 1, I);
														tail = "";
														if ((I < iLen))
														{
															tail = AldaTec.Copy(ex, I + 1, iLen - I);
														}
														if ((tch == ':'))
														{
															Result = -2;
														}
														else
														{
															Result = -1;
														}
														if (DotAsColon && (tch == '.'))
														{
															Result = -2;
															int m = AldaTec.Pos(".", nextfield);
															char[] tmpValue = nextfield.ToCharArray();
															tmpValue[m - 1] = ':';
															nextfield = new string(tmpValue);
														}


														return Result;

													}
												}
											}
										}
									}
								}
							}
							if (ex[0] == '(' || ex[0] == '-' || ex[0] == '+' || ex[0] == '!')
							{
								Result = -13;
							}
						}
					}
				}
			}
			return Result;
		}

		/// <summary>
		/// Turns an infix expression into nested call text. Tokens come alternately from
		/// GetNextExprField and GetNextExprOperation, with each neighbouring pair checked, and a
		/// priority stack then builds postfix order. The postfix list is folded: each operator is
		/// mapped to a number through FEkRules.EkMathIDs, that number to a name through EkSysIDs,
		/// and its ArgsNeed operands are popped into "name(...)". Syntax errors throw an Exception
		/// that quotes the expression.
		/// </summary>
		protected internal string ConvertExpression(ref string ex, bool DotAsColon)
		{
			string Result;
			int I, M, FNum, FldType;
			string fNext;
			string ExPart, SBuf, tmps, tmpOp, tmpOp1, ExErrBeg;
			var ExPartOpr = new EkExpression();
			var ExPartFld = new EkExpression();
			EkOperand TmpOpr = new EkOperand();
			var OprOprStack = new EkOperationStack();
			var FldOprStack = new EkOperationStack();
			bool IsField, PrevIsField, Unary, TheEnd;

			try
			{
				ExPart = "";
				I = 0;
				fNext = "";
				tmpOp = " ";
				tmpOp1 = " ";
				tmps = "";
				SBuf = "";
				PrevIsField = false;
				IsField = true;
				Unary = true;

				// The first token must be an operand, or, after -13, one of "u+", "u-", "!" or
				// "(". Unary starts true, so a leading sign reads as unary.
				FldType = GetNextExprField(ref ex, ref fNext, ref tmps, DotAsColon);
				if (FldType == -5)
				{
					 throw new Exception("Cannot process an expression: " + ex);
				}

				if (FldType == -13)
				{
					IsField = false;
					if ((GetNextExprOperation(ref ex, ref tmpOp, ref tmps, Unary)) == false)
					{
						throw new Exception("Cannot process an expression: " + ex);
					}
				}

				if ((!IsField) && (string.Compare(tmpOp, "u+") != 0) && (string.Compare(tmpOp, "u-") != 0) && (string.Compare(tmpOp, "!") != 0) && (string.Compare(tmpOp, "(") != 0))
				{
					throw new Exception("Cannot process an expression: " + ex);
				}

				ExErrBeg = " error at the beginning ";
				TheEnd = false;
				do
				{
					// Two operands in a row, or an operand right after ")", throw.
					if (IsField)
					{
						if (PrevIsField)
						{
							throw new Exception("Cannot process an expression: " + ex + ExErrBeg + ExPart + " operation expected");
						}
						if (string.Compare(tmpOp, ")") == 0)
						{
							throw new Exception("Cannot process an expression: " + ex + ExErrBeg + ExPart + " operation expected");
						}
						ExPart += fNext;
						ExPartOpr.Add(fNext, true, 0, false, false, false, 0, FldType);
						Unary = false;
					}
					else
					{
						// Checks an operation against the previous one (tmpOp1). After an operand,
						// "!" and "(" are rejected. After * / % + -, no binary operator, "!" or
						// ")" may follow. After "&&" or "||" only "!" or "(" may follow; after a
						// comparison or ":=" only "(", "u+" or "u-"; after a unary sign only "(";
						// after "!" only "!" or "("; after "(" only a unary sign, "!" or "(".
						// After ")", none of those four may follow.
						if (PrevIsField)
						{
							if (string.Compare(tmpOp, "!") == 0 || string.Compare(tmpOp, "(") == 0)
							{
								throw new Exception("Cannot process an expression: " + ex + ExErrBeg + ExPart + " \"" + tmpOp + "\" not expected");
							}
						}
						else
						{
							if ((tmpOp1[0] == '*') || (tmpOp1[0] == '/') || (tmpOp1[0] == '%') || (tmpOp1[0] == '+') || (tmpOp1[0] == '-'))
							{
								if ((string.Compare(tmpOp, "&&") == 0 || string.Compare(tmpOp, "||") == 0 || string.Compare(tmpOp, "<=") == 0 || string.Compare(tmpOp, "=>") == 0 || string.Compare(tmpOp, ">=") == 0 || string.Compare(tmpOp, "<>") == 0 || string.Compare(tmpOp, "!=") == 0 || string.Compare(tmpOp, ":=") == 0 || (tmpOp[0] == '*') || (tmpOp[0] == '/') || (tmpOp[0] == '%') || (tmpOp[0] == '=') || (tmpOp[0] == '<') || (tmpOp[0] == '>') || (tmpOp[0] == '!') || (tmpOp[0] == '+') || (tmpOp[0] == '-') || string.Compare(tmpOp, ")") == 0))
								{
									throw new Exception("Cannot process an expression: " + ex + ExErrBeg + ExPart + " \"" + tmpOp + "\" not expected");
								}
							}
							if (string.Compare(tmpOp1, "&&") == 0 || string.Compare(tmpOp1, "||") == 0)
							{
								if ((string.Compare(tmpOp, "!") != 0) && (string.Compare(tmpOp, "(") != 0))
								{
									throw new Exception("Cannot process an expression: " + ex + ExErrBeg + ExPart + " \"" + tmpOp + "\" not expected");
								}

							}

							if ((string.Compare(tmpOp1, "<") == 0) || (string.Compare(tmpOp1, ">") == 0) || (string.Compare(tmpOp1, "=") == 0) || (string.Compare(tmpOp1, "<=") == 0) || (string.Compare(tmpOp1, ">=") == 0) || (string.Compare(tmpOp1, "=>") == 0) || (string.Compare(tmpOp1, "<>") == 0) || (string.Compare(tmpOp1, "!=") == 0) || (string.Compare(tmpOp1, ":=") == 0))
							{
								if ((string.Compare(tmpOp, "(") != 0) && (string.Compare(tmpOp, "u+") != 0) && (string.Compare(tmpOp, "u-") != 0))
								{
									throw new Exception("Cannot process an expression: " + ex + ExErrBeg + ExPart + " \"" + tmpOp + "\" not expected");

								}
							}
							if ((string.Compare(tmpOp1, "u+") == 0) || (string.Compare(tmpOp1, "u-") == 0))
							{
								if ((string.Compare(tmpOp, "(") != 0))
								{
									throw new Exception("Cannot process an expression: " + ex + ExErrBeg + ExPart + " \"" + tmpOp + "\" not expected");
								}
							}
							if ((string.Compare(tmpOp1, "!") == 0))
							{
								if ((string.Compare(tmpOp, "!") != 0) && (string.Compare(tmpOp, "(") != 0))
								{
									throw new Exception("Cannot process an expression: " + ex + ExErrBeg + ExPart + " \"" + tmpOp + "\" not expected");
								}
							}
							if ((string.Compare(tmpOp1, "(") == 0))
							{
								if ((string.Compare(tmpOp, "u+") != 0) && (string.Compare(tmpOp, "u-") != 0) && (string.Compare(tmpOp, "!") != 0) && (string.Compare(tmpOp, "(") != 0))
								{
									throw new Exception("Cannot process an expression: " + ex + ExErrBeg + ExPart + " \"" + tmpOp + "\" not expected");
								}
							}
							if ((string.Compare(tmpOp1, ")") == 0))
							{
								if ((string.Compare(tmpOp, "u+") == 0) || (string.Compare(tmpOp, "u-") == 0) || (string.Compare(tmpOp, "!") == 0) || (string.Compare(tmpOp, "(") == 0))
								{
									throw new Exception("Cannot process an expression: " + ex + ExErrBeg + ExPart + " \"" + tmpOp + "\" not expected");
								}
							}
						}

						// ArgsNeed is the operand count and Priority orders the stack: unary signs
						// and "!" 8, * / % 7, + - 6, comparisons 5, = <> != 4, && || 3, := 2, ")"
						// 1, "(" 0. Unary is set again after the one-character binary operators
						// and "(", so a sign following them reads as unary.
						Unary = false;
						TmpOpr.Text = tmpOp;
						TmpOpr.IsOperand = false;
						TmpOpr.ArgsNeed = 0;
						TmpOpr.ReqBoolArg = false;
						TmpOpr.AllowBoolArg = false;
						TmpOpr.RetBoolRes = false;
						TmpOpr.Priority = 0;
						TmpOpr.Fldnum = 0;

						if ((string.Compare(tmpOp, "&&") == 0))
						{
							TmpOpr.ArgsNeed = 2;
							TmpOpr.ReqBoolArg = true;
							TmpOpr.AllowBoolArg = true;
							TmpOpr.RetBoolRes = true;
							TmpOpr.Priority = 3;
						}

						if ((string.Compare(tmpOp, "||") == 0))
						{
							TmpOpr.ArgsNeed = 2;
							TmpOpr.ReqBoolArg = true;
							TmpOpr.AllowBoolArg = true;
							TmpOpr.RetBoolRes = true;
							TmpOpr.Priority = 3;
						}

						if ((string.Compare(tmpOp, "<=") == 0))
						{
							TmpOpr.ArgsNeed = 2;
							TmpOpr.ReqBoolArg = false;
							TmpOpr.AllowBoolArg = false;
							TmpOpr.RetBoolRes = true;
							TmpOpr.Priority = 5;
						}

						if ((string.Compare(tmpOp, "=>") == 0) || (string.Compare(tmpOp, ">=") == 0))
						{
							TmpOpr.ArgsNeed = 2;
							TmpOpr.ReqBoolArg = false;
							TmpOpr.AllowBoolArg = false;
							TmpOpr.RetBoolRes = true;
							TmpOpr.Priority = 5;
						}

						if ((string.Compare(tmpOp, "<>") == 0) || (string.Compare(tmpOp, "!=") == 0))
						{
							TmpOpr.ArgsNeed = 2;
							TmpOpr.ReqBoolArg = false;
							TmpOpr.AllowBoolArg = true;
							TmpOpr.RetBoolRes = true;
							TmpOpr.Priority = 4;
						}

						if ((string.Compare(tmpOp, ":=") == 0))
						{
							TmpOpr.ArgsNeed = 2;
							TmpOpr.ReqBoolArg = false;
							TmpOpr.AllowBoolArg = true;
							TmpOpr.RetBoolRes = false;
							TmpOpr.Priority = 2;
						}

						if ((string.Compare(tmpOp, "u-") == 0) || (string.Compare(tmpOp, "u+") == 0))
						{
							TmpOpr.ArgsNeed = 1;
							TmpOpr.ReqBoolArg = false;
							TmpOpr.AllowBoolArg = false;
							TmpOpr.RetBoolRes = false;
							TmpOpr.Priority = 8;
						}

						if ((tmpOp.Length == 1))
						{
							switch (tmpOp[0])
							{
								case '!':
								{
									TmpOpr.ArgsNeed = 1;
									TmpOpr.ReqBoolArg = true;
									TmpOpr.AllowBoolArg = true;
									TmpOpr.RetBoolRes = true;
									TmpOpr.Priority = 8;
									break;
								}

								case '%':
								case '*':
								case '/':
								{
									TmpOpr.ArgsNeed = 2;
									TmpOpr.ReqBoolArg = false;
									TmpOpr.AllowBoolArg = false;
									TmpOpr.RetBoolRes = false;
									TmpOpr.Priority = 7;
									Unary = true;
									break;
								}

								case '+':
								case '-':
								{
									TmpOpr.ArgsNeed = 2;
									TmpOpr.ReqBoolArg = false;
									TmpOpr.AllowBoolArg = false;
									TmpOpr.RetBoolRes = false;
									TmpOpr.Priority = 6;
									Unary = true;
									break;
								}

								case '(':
								{
									TmpOpr.ReqBoolArg = false;
									TmpOpr.AllowBoolArg = false;
									TmpOpr.RetBoolRes = false;
									TmpOpr.Priority = 0;
									++I;
									Unary = true;
									break;
								}

								case ')':
								{
									TmpOpr.ReqBoolArg = false;
									TmpOpr.AllowBoolArg = false;
									TmpOpr.RetBoolRes = false;
									TmpOpr.Priority = 1;
									--I;
									if (I < 0)
									{
										throw new Exception("Cannot process an expression: " + ex + " - number of \")\" is more than number of \"(\" brackets");

									}
									break;
								}

								case '>':
								{
									TmpOpr.ArgsNeed = 2;
									TmpOpr.ReqBoolArg = false;
									TmpOpr.AllowBoolArg = false;
									TmpOpr.RetBoolRes = true;
									TmpOpr.Priority = 5;
									Unary = true;
									break;
								}

								case '<':
								{
									TmpOpr.ArgsNeed = 2;
									TmpOpr.ReqBoolArg = false;
									TmpOpr.AllowBoolArg = false;
									TmpOpr.RetBoolRes = true;
									TmpOpr.Priority = 5;
									Unary = true;
									break;
								}

								case '=':
								{
									TmpOpr.ArgsNeed = 2;
									TmpOpr.ReqBoolArg = false;
									TmpOpr.AllowBoolArg = true;
									TmpOpr.RetBoolRes = true;
									TmpOpr.Priority = 4;
									Unary = true;
									break;
								}
							}
						}

						ExPartOpr.Add(TmpOpr);

					}

					ExErrBeg = " error after ";
					// The rest of the text chooses the next reader: an operator character means an
					// operation, with tmpOp1 keeping the previous one for the checks above, and
					// anything else means an operand. An empty rest ends the loop.
					if ((tmps.Length > 0))
					{
						SBuf = tmps;
						PrevIsField = IsField;
						switch (tmps[0])
						{
							case '(':
							case ')':
							case '*':
							case '+':
							case '-':
							case '/':
							case '<':
							case '=':
							case '>':
							case '%':
							case '!':
							case '&':
							case '|':
							case ':':
							{
								tmpOp1 = tmpOp;
								if ((!GetNextExprOperation(ref SBuf, ref tmpOp, ref tmps, Unary)))
								{
									throw new Exception("Cannot process an expression: " + ex + ExErrBeg + ExPart);
								}
								IsField = false;
								break;
							}
							default:
							{
								FldType = GetNextExprField(ref SBuf, ref fNext, ref tmps, DotAsColon);
								if (FldType == -5)
								{
									throw new Exception("Cannot process an expression: " + ex + ExErrBeg + ExPart);
								}
								IsField = true;
								break;
							}
						}
					}
					else
					{
						TheEnd = true;
					}
				}
				while (!TheEnd);

				if (I > 0)
				{

					throw new Exception("Cannot process an expression: " + ex + " \")\" expected");
				}
				// An expression may end only with an operand or with ")".
				if (!IsField)
				{
					if ((IsField) || (string.Compare(tmpOp, ")") != 0))
					{

						throw new Exception("Unexpected end of expression: " + ex);
					}
				}

				// Postfix conversion: operands go straight to ExPartFld, and a ")" directly over
				// "(" removes the pair. An operator whose priority does not exceed the top's first
				// moves every operator of equal or higher priority to the output, then drops an
				// exposed "(", and is pushed unless it is ")". Any other operator is pushed. Equal
				// priorities leave left to right, so "a-b-c" becomes a b - c -.
				for (I = 0; I <= ExPartOpr.Count - 1; I++)
				{

					TmpOpr = ExPartOpr.get_Operand(I);
					if ((TmpOpr.IsOperand))
					{
						ExPartFld.Add(TmpOpr);
					}
					else
					{
						if ((FldOprStack.Count > 0) && (string.Compare(TmpOpr.Text, ")") == 0) && (string.Compare(FldOprStack.get_Operation(FldOprStack.Count - 1).Text, "(") == 0))
						{
							FldOprStack.Pop();
						}
						else
						{
							if (((TmpOpr.Priority != 0) && ((FldOprStack.Count > 0) && (TmpOpr.Priority <= FldOprStack.get_Operation(FldOprStack.Count - 1).Priority))) && FldOprStack.Count != 0)
							{
								while ((FldOprStack.Count > 0) && (FldOprStack.get_Operation(FldOprStack.Count - 1).Priority >= TmpOpr.Priority))
								{
									ExPartFld.Add(FldOprStack.Pop());
								}
								if ((FldOprStack.Count > 0) && (string.Compare(FldOprStack.get_Operation(FldOprStack.Count - 1).Text, "(") == 0))
								{
									FldOprStack.Pop();
								}
								if ((string.Compare(TmpOpr.Text, ")") != 0))
								{
									FldOprStack.Push(TmpOpr);
								}
							}
							else
							{
								FldOprStack.Push(TmpOpr);
							}
						}
					}
				}
				while (FldOprStack.Count > 0)
				{
					ExPartFld.Add(FldOprStack.Pop());
				}
				// The postfix list must end with an operator, so a lone operand such as "x" throws
				// here.
				if (ExPartFld.get_Operand(ExPartFld.Count - 1).IsOperand)
				{

					throw new Exception("Operation or function name missed in expression: " + ex + ", operand: " + ExPartFld.get_Operand(ExPartFld.Count - 1).Text);
				}

				ExPart = "";
				M = 0;
				tmps = "";
				// Folding: operands are pushed, and an operator pops ArgsNeed operands, top first,
				// so the right operand is written first. For example, "a-b" becomes N(b,a), where
				// N is the name EkSysIDs gives for the number of "-". The call text is pushed back
				// as an operand, and the last item left is the result.
				for (I = 0; I <= ExPartFld.Count - 1; I++)
				{
					if ((ExPartFld.get_Operand(I).IsOperand))
					{
						OprOprStack.Push(ExPartFld.get_Operand(I));
					}
					else
					{
						AldaTec.EkIdentToInt(ExPartFld.get_Operand(I).Text, ref M, FEkRules.EkMathIDs);
						AldaTec.EkIntToIdent(M, ref tmps, FEkRules.EkSysIDs);
						ExPart = ExPart + tmps + "(";
						for (FNum = 1; FNum <= ExPartFld.get_Operand(I).ArgsNeed; FNum++)
						{
							ExPart = ExPart + OprOprStack.Pop().Text;
							if (FNum < ExPartFld.get_Operand(I).ArgsNeed)
							{
								ExPart = ExPart + ",";
							}
						}
						ExPart = ExPart + ")";
						TmpOpr.Text = ExPart;
						TmpOpr.IsOperand = true;
						TmpOpr.ArgsNeed = 0;
						TmpOpr.ReqBoolArg = false;
						TmpOpr.AllowBoolArg = false;
						TmpOpr.RetBoolRes = false;
						TmpOpr.Priority = 0;
						TmpOpr.Fldnum = 0;
						OprOprStack.Push(TmpOpr);
						ExPart = "";
					}
				}

				ExPart = OprOprStack.Pop().Text;
				Result = ExPart;
			}
			finally
			{
				FldOprStack.Free();
				OprOprStack.Free();
				ExPartOpr.Free();
				ExPartFld.Free();
			}
			return Result;
		}

		/// <summary>
		/// Puts Pnt at 1 and returns at once when a template is already loaded. Otherwise it reads
		/// the whole file into PFile, and Lent becomes the number of bytes read.
		/// FileShare.ReadWrite lets a file that another process has open for writing still be read.
		/// A missing file, an IOException or a short read throws an Exception naming the file.
		/// </summary>
		protected internal void ReadFileBody()
		{
			int len = 0;
			FPnt = 1;
			if (FTmLoaded)
				return;

			var fi = new FileInfo(FInFile);

			if (!File.Exists(FInFile))
			{
				throw new Exception("Can't read file " + FInFile);
			}

			int TSize = (int)fi.Length;
			System.Array.Resize(ref FPFile, TSize);
			try
			{
				using (System.IO.FileStream InStr = fi.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					len = InStr.Read(FPFile, 0, TSize);
				Flent = len;
			}
			catch (System.IO.IOException Err)
			{
				throw new Exception("Can't read report template from file: " + FInFile + " Error: " + Err.Message);
			}
			if ((len < TSize))
			{
				throw new Exception("Can't read report template from file: " + FInFile);


			}
		}

		protected internal void FreePFile()
		{
			System.Array.Resize(ref FPFile, 0);
			FPFile = null;
		}

		/// <summary>
		/// Encodes s with FWriteEncoding and writes it to Outf; null or empty text writes nothing.
		/// Outf must have been set by SetOutf or SetOutfToTmp.
		/// </summary>
		protected internal void wr(string s)
		{
			int iLen = (s != null) ? s.Length : 0;
			if ((iLen == 0))
				return;

			var Msg = FWriteEncoding.GetBytes(s);
			FOutf.Write(Msg, 0, Msg.Length);
		}

		protected internal void wrBlock(byte[] Arb, int index, int ln)
		{
			FOutf.Write(Arb, index, ln);
		}

		/// <summary>
		/// True once Pnt is past Lent; with Lent at -1, it is true for every Pnt from 0 up.
		/// </summary>
		protected internal bool FileEof()
		{
			return FPnt > Flent;
		}

		public EkReportVariable VarByName(string VarName)
		{
			return (EkReportVariable)VarList[VarName];
		}

		public void ClearVars()
		{
			VarList.Clear();
		}

		/// <summary>
		/// The trimmed name is the key, and a duplicate throws. Each variable stores its value as
		/// text together with a data type.
		/// </summary>
		public void CreateVar(string Name, string Value)
		{
			string tmps = Name.Trim();
			if ((VarList.ContainsKey(tmps)))
			{

				throw new Exception("Can't add report variable " + Name + " - variable already exists");
			}

			VarList.Add(tmps, new EkReportVariable(this, tmps, Value, EkDataType.ekdtString));
		}

		/// <summary>
		/// Formats with the culture clone carrying the report's separators (general format, no
		/// grouping), then swaps the decimal separator for '.'. With DecimalSeparator ",", 1234.5
		/// becomes "1234,5" and is stored as "1234.5".
		/// </summary>
		public void CreateVar(string Name, double Value)
		{
			string tmps = Name.Trim();
			if ((VarList.ContainsKey(tmps)))
			{

				throw new Exception("Can't add report variable " + Name + " - variable already exists");
			}

			NumberFormatInfo NumFormat = (NumberFormatInfo)(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone());
			AdjustFormatProvider(NumFormat, false);
			string Vs = Convert.ToString(Value, NumFormat);
			if ((string.Compare(DecimalSeparator, ".") != 0))
			{
				int p = AldaTec.Pos(DecimalSeparator, Vs);
				if (p > 0)
				{
					char[] vChars = Vs.ToCharArray();
					vChars[p - 1] = '.';
					Vs = new string(vChars);
				}
			}

			VarList.Add(tmps, new EkReportVariable(this, tmps, Vs, EkDataType.ekdtNumber));
		}

		/// <summary>
		/// Stored in the braced text form {yyyy-MM-dd} or {yyyy-MM-dd,HH:mm:ss}, which
		/// AldaTec.VarStrToDate and VarStrToDateTime read back.
		/// </summary>
		public void CreateVar(string Name, DateTime Value, bool IgnoreTime)
		{
			string tmps = Name.Trim();
			if ((VarList.ContainsKey(tmps)))
			{

				throw new Exception("Can't add report variable " + Name + " - variable already exists");
			}

			if ((IgnoreTime))
			{
				VarList.Add(tmps, new EkReportVariable(this, tmps, AldaTec.DateToVarStr(Value), EkDataType.ekdtDateTime));
			}
			else
			{
				VarList.Add(tmps, new EkReportVariable(this, tmps, AldaTec.DateTimeToVarStr(Value), EkDataType.ekdtDateTime));
			}
		}

		/// <summary>
		/// The value stored is the current TrueValue or FalseValue text.
		/// </summary>
		public void CreateVar(string Name, bool Value)
		{
			string tmps = Name.Trim();
			if ((VarList.ContainsKey(tmps)))
			{

				throw new Exception("Can't add report variable " + Name + " - variable already exists");
			}

			if ((Value))
			{
				VarList.Add(tmps, new EkReportVariable(this, tmps, FTrueValue, EkDataType.ekdtBoolean));
			}
			else
			{
				VarList.Add(tmps, new EkReportVariable(this, tmps, FFalseValue, EkDataType.ekdtBoolean));
			}
		}

		/// <summary>
		/// When the lookup gives no EkReportVariable, it throws instead of ignoring the name.
		/// </summary>
		public void FreeVar(string Name)
		{
			var tmpv = VarList[Name] as EkReportVariable;
			if (tmpv == null)
			{
				throw new Exception("Can't delete variable " + Name + " - variable doesn't exists");
			}
			else
			{
				VarList.Remove(Name);
			}
		}

		/// <summary>
		/// Closes any running log first; the StreamWriter creates or overwrites FileName.
		/// </summary>
		public void StartRTInfo(string FileName)
		{
			StopRTInfo();
			FRTIFile = new System.IO.StreamWriter(FileName);
			FRTInfo = true;
		}

		public void StopRTInfo()
		{
			FRTInfo = false;
			if (FRTIFile != null)
			{
				FRTIFile.Close();
			}
			FRTIFile = null;
		}

		public void PrintRTI(string s)
		{
			if ((!FRTInfo))
				return;
			FRTIFile.WriteLine(s);
		}

		/// <summary>
		/// Resolves a function name to a number. A user function found in UDFList gives its index,
		/// 0 or more. Otherwise the trimmed, upper-cased name is matched against the built-in
		/// table. Success there requires a negative id, the form GetArgMinCount maps into that
		/// table, and udfnumber stays 0 when nothing matches.
		/// </summary>
		protected internal bool GetUDFNumber(string s, out int udfnumber)
		{
			bool Result = false;
			udfnumber = -1;
			if ((UDFList != null) && (UDFList.Count > 0))
			{
				udfnumber = UDFList.FindFunction(s);
				if ((udfnumber > -1))
				{
					Result = true;
					return Result;
				}
			}
			udfnumber = 0;
			s = s.ToUpper().Trim();
			foreach (EKBaseFunctionIDs elt in FEkRules.EkBaseFunctionsArr)
			{
				if ((string.Compare(s, elt.Name) == 0))
				{
					udfnumber = elt.Id;
					break;
				}
			}

			if ((udfnumber < 0))
				Result = true;
			return Result;
		}

		/// <summary>
		/// A number of 0 or more indexes UDFList.Functions. A negative built-in id -k reads entry
		/// k-1 of EkBaseFunctionsArr, so id -1 is entry 0. Without a UDFList, a non-negative number
		/// gives 0.
		/// </summary>
		protected internal int GetArgMinCount(int udfnumber)
		{
			int Result = 0;
			if ((UDFList != null) && udfnumber > -1)
			{
				Result = UDFList.Functions[udfnumber].ArgMinCount;
			}
			if ((udfnumber < 0))
			{
				Result = FEkRules.EkBaseFunctionsArr[-udfnumber - 1].ArgMin;
			}
			return Result;
		}

		protected internal int GetArgMaxCount(int udfnumber)
		{
			int Result = 0;
			if ((UDFList != null) && (udfnumber > -1))
			{
				Result = UDFList.Functions[udfnumber].ArgMaxCount;
			}
			if ((udfnumber < 0))
			{
				Result = FEkRules.EkBaseFunctionsArr[-udfnumber - 1].ArgMax;
			}
			return Result;
		}

		/// <summary>
		/// Built-in ids are found by scanning for a matching Id. The result is udfrNil when nothing
		/// matches, or when UDFList is null for a non-negative number.
		/// </summary>
		protected internal EkUDFResultType GetUDFResultType(int udfnumber)
		{
			EkUDFResultType Result = EkUDFResultType.udfrNil;
			if ((udfnumber < 0))
			{
				foreach (EKBaseFunctionIDs elt in FEkRules.EkBaseFunctionsArr)
				{
					if ((elt.Id == udfnumber))
					{
						Result = elt.ResultType;
						break;
					}
				}
			}
			if ((UDFList != null) && (udfnumber > -1))
			{
				Result = UDFList.Functions[udfnumber].ResultType;
			}
			return Result;
		}

		protected internal bool ResultTypeInFormatsArgType(ref EkUDFResultType[] ArrayToCheck, EkUDFResultType Element)
		{
			bool Result = false;
			foreach (EkUDFResultType elt in ArrayToCheck)
			{
				if ((elt == Element))
				{
					Result = true;
					break;
				}
			}

			return Result;
		}

		/// <summary>
		/// True when no format is applied (FmtNumber 0) or the function's result type is in the
		/// format's ArgType list. A non-negative number without a UDFList gives false.
		/// </summary>
		protected internal bool CheckUdfFormat(ref int udfnumber, ref EkFieldFormat infmtvar)
		{
			bool Result;
			EkUDFResultType restype, udfrestype;
			Result = false;
			restype = EkUDFResultType.udfrNil;
			if ((udfnumber < 0))
			{
				foreach (EKBaseFunctionIDs elt in FEkRules.EkBaseFunctionsArr)
				{
					if ((elt.Id == udfnumber))
					{
						restype = elt.ResultType;
						break;
					}
				}
				if ((infmtvar.FmtNumber > 0) && (!ResultTypeInFormatsArgType(ref FEkFormats.EkBaseFormatsArr[infmtvar.FmtNumber].ArgType, restype)))
				{
					Result = false;
				}
				else
				{
					Result = true;
				}
			}
			if ((UDFList != null) && (udfnumber > -1))
			{
				udfrestype = UDFList.Functions[udfnumber].ResultType;
				if ((infmtvar.FmtNumber > 0) && !ResultTypeInFormatsArgType(ref FEkFormats.EkBaseFormatsArr[infmtvar.FmtNumber].ArgType, udfrestype))
				{
					Result = false;
				}
				else
				{
					Result = true;
				}
			}
			return Result;
		}

		/// <summary>
		/// Splits fname at its first '(' into an upper-cased, trimmed name and the arguments before
		/// the final ')'; other text returns false. Text already wrapped in brackets skips this
		/// step and keeps an empty name. When GetUDFNumber resolves the name, the arguments are
		/// appended to udfargs and their count checked against the function's minimum and maximum.
		/// It throws when the count is out of range or the brackets do not balance.
		/// </summary>
		protected internal bool ProcessUDFName(string fname, ArrayList udfargs, out int udfnumber)
		{
			bool Result = false;
			int l, ArgCount, FPar1, FPar2;
			string tmps, fname1;

			tmps = fname;
			l = (tmps != null) ? tmps.Length : 0;
			FPar1 = 1;
			fname1 = "";
			FPar2 = l;
			udfnumber = 0;

			if ((l <= 2) || (tmps[0] != '(') || (tmps[l - 1] != ')'))
			{
				while ((FPar1 < l) && (tmps[FPar1 - 1] != '('))
					++FPar1;
				if (tmps[FPar1 - 1] != '(' || FPar1 >= l || tmps[l - 1] != ')')
					return Result;

				fname1 = AldaTec.Copy(tmps, 1, FPar1 - 1).ToUpper().Trim();
			}

			if ((GetUDFNumber(fname1, out udfnumber)))
			{
				if ((!SplitArgs(AldaTec.Copy(tmps, FPar1 + 1, FPar2 - FPar1 - 1), ref udfargs)))
				{
					throw new Exception("Wrong number of brackets in function " + tmps);
				}

				ArgCount = udfargs.Count;

				if ((ArgCount < GetArgMinCount(udfnumber)))
				{
					throw new Exception("Illegal function use: " + tmps + " - number of arguments is less than minimum required");
				}

				if ((ArgCount > GetArgMaxCount(udfnumber)))
				{
					throw new Exception("Illegal function use: " + tmps + " - number of arguments is more than maximum allowed");
				}
				Result = true;
			}
			return Result;
		}


		/// <summary>
		/// Builds a culture clone with the report's separators and currency settings, then calls
		/// the provider overload.
		/// </summary>
		protected internal string FloatToStrF(double Value, EkFloatFormat Format, int Precision, int Digits)
		{
			var NumFormat = (NumberFormatInfo)(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone());
			AdjustFormatProvider(NumFormat, true);

			return FloatToStrF(Value, Format, Precision, Digits, NumFormat);

		}

		/// <summary>
		/// Formats by kind, precision (significant digits) and digit count. ffExponent builds
		/// "0.&lt;Precision-1 zeros&gt;E+&lt;Digits zeros&gt;" with at least one exponent digit.
		/// Otherwise Da, the absolute base-10 logarithm of |Value|, decides. When Da reaches
		/// Precision, the value is written as "0.###E-0" and returned unchanged.
		/// </summary>
		protected internal string FloatToStrF(double Value, EkFloatFormat Format, int Precision, int Digits, IFormatProvider Provider)
		{
			string Result;
			string Mask;
			double Da;

			bool TrimTail = true;
			int TmpDigits = Digits;

			if ((Format == EkFloatFormat.ffExponent))
			{
				if ((Digits <= 0))
				{
					Digits = 1;
				}

				Mask = "0." + AldaTec.StringOfChar('0', Precision - 1) + "E+" + AldaTec.StringOfChar('0', Digits);
			}
			else
			{
				if ((Value == 0))
				{
					Da = 0;
				}
				else
				{
					Da = Math.Abs(Math.Log10(Math.Abs(Value)));
				}
				if ((Da >= (double)Precision))
				{
					Mask = "0." + AldaTec.StringOfChar('#', Precision - 1) + "E-0";
				}
				else
				{
					// TmpDigits = Precision - trunc(Da) - 1 decimals remain. ffGeneral uses
					// optional '#' places, other kinds use zeros capped at Digits, and ffNumber
					// and ffCurrency add grouping. For 1234.5 with ffNumber, Precision 15 and
					// Digits 2: Da is about 3.09, TmpDigits goes from 11 to 2, the mask is
					// "#,0.00", and the result is "1,234.50".
					TrimTail = false;
					TmpDigits = (int)((long)Precision - Math.Truncate(Da) - 1);
					if ((Format == EkFloatFormat.ffGeneral))
					{
						Mask = AldaTec.StringOfChar('#', TmpDigits);
						Digits = TmpDigits;
					}
					else
					{
						if ((Digits < TmpDigits))
						{
							TmpDigits = Digits;
						}
						Mask = AldaTec.StringOfChar('0', TmpDigits);
					}
					if ((Format == EkFloatFormat.ffNumber) || (Format == EkFloatFormat.ffCurrency))
					{
						Mask = "#,0." + Mask;
					}
					else
					{
						Mask = "0." + Mask;
					}
				}
			}

			// A negative currency value is formatted without its sign; AddNegCurrencySymbol adds
			// the sign together with the symbol below.
			if ((!TrimTail) && (Value < 0) && (Format == EkFloatFormat.ffCurrency))
			{
				Result = (-Value).ToString(Mask, Provider);
			}
			else
			{
				Result = Value.ToString(Mask, Provider);
			}

			if ((TrimTail))
				return Result;
			// Requested digits beyond the significant places are padded with zeros. For 1234.4
			// with ffNumber, Precision 4 and Digits 2, TmpDigits is 0, the value formats as
			// "1,234", and DecimalSeparator plus "00" is appended.
			if ((Digits > TmpDigits))
			{
				if ((TmpDigits == 0))
				{
					Result = Result + DecimalSeparator + AldaTec.StringOfChar('0', Digits - TmpDigits);
				}
				else
				{
					Result = Result + AldaTec.StringOfChar('0', Digits - TmpDigits);
				}
			}
			if ((Format == EkFloatFormat.ffCurrency))
			{
				if ((Value >= 0))
				{
					Result = AddCurrencySymbol(Result, Provider);
				}
				else
				{
					Result = AddNegCurrencySymbol(Result, Provider);
				}
			}
			return Result;
		}


		protected internal string FormatFloat(string Format, double Value)
		{
			var NumFormat = (NumberFormatInfo)(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone());
			AdjustFormatProvider(NumFormat, false);

			return FormatFloat(Format, Value, NumFormat);

		}
		/// <summary>
		/// AdjustCommaInFormat runs first, so a format such as "0.00," formats with grouping as
		/// "#,0.00".
		/// </summary>
		protected internal string FormatFloat(string Format, double Value, IFormatProvider Provider)
		{
			Format = AdjustCommaInFormat(Format);
			return Value.ToString( Format , Provider);
		}

		protected internal void IncPnt(int delta)
		{
			FPnt += delta;
		}

	}
}
