using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Drawing.Text;
using BraviTo;

namespace AldaTec
{
	/// <summary>
	/// Drop-down editor for a byte charset property. It lists the names from BraviTo.EkFontCharsets
	/// and writes back the Value of the chosen entry; a cancelled drop-down returns the incoming
	/// value unchanged.
	/// </summary>
	public class CharsetEditor : UITypeEditor
	{
		public CharsetEditor()
		{
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// The DropDown style makes the property grid pass an IWindowsFormsEditorService to
			// EditValue, which the list needs in order to close itself.
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			// Without an editor service no list is shown and the value passes through untouched.
			if (edSvc != null) 
			{
				EkCharsetListBox lv = new EkCharsetListBox(); 
				lv.Columns[0].Text = "Charset"; 
				lv.Columns[0].Width = 140;
				ListView.ListViewItemCollection lvic = lv.Items;
				int count = BraviTo.BraviTo.EkFontCharsets.Length;
				// Items are added in table order, so list index i always corresponds to
				// EkFontCharsets[i]; the preselection and the final lookup both rely on this.
				for(int i=0; i < count; i++)
				{
					lvic.Add(BraviTo.BraviTo.EkFontCharsets[i].Name);
				}
				// Convert.ToByte turns a null value into 0 and throws for numbers outside 0 to
				// 255, for example 300.
				byte bval = Convert.ToByte(value);
				// When no entry matches the current value, nothing is preselected.
				for(int i=0; i < count; i++)
				{
					if (bval == BraviTo.BraviTo.EkFontCharsets[i].Value)
					{
						lv.Items[i].Selected = true;
						lv.Items[i].Focused = true;
					}
				}

				// Must be set before DropDownControl, because the Click and Enter handlers call
				// CloseDropDown through it.
				lv._wfes = edSvc; 
				// DropDownControl blocks until the drop-down closes, so the selection read below
				// is final.
				edSvc.DropDownControl(lv);
 
				int slcnt = lv.SelectedIndices.Count; 
				int selected = -1; 
				if (slcnt > 0) {selected = lv.SelectedIndices[0]; } 
				// Escape is cleared only by a click or Enter. With HoverSelection, moving the
				// mouse alone changes the selection, so closing any other way must discard it.
				if (lv.Escape) {selected = -1; } 

				if (selected > -1)
				{
					// Boxed as byte to match the type the current value was converted to.
					value = (byte)BraviTo.BraviTo.EkFontCharsets[selected].Value; 
				}

			}
			return value;
		}
	}


	/// <summary>
	/// List control hosted by the charset and language editors. Escape starts true and is cleared
	/// only by an explicit choice, so the editor treats every other way of closing as a cancel.
	/// </summary>
	[ToolboxItem(false)] 
	public class EkCharsetListBox : ListView 
	{ 
		public IWindowsFormsEditorService _wfes; 
		public bool Escape; 


		public EkCharsetListBox() 
		{ 
			Escape = true; 
			this.BorderStyle = BorderStyle.None;
			this.FullRowSelect = true;
			// Keeps the preselected entry highlighted while the list does not have focus.
			this.HideSelection = false;
			this.MultiSelect = false;
			// Hovering moves the selection, which is why Escape, not the selection alone, decides
			// whether a value was chosen.
			this.HoverSelection = true;
			this.Width = 165; 
			this.Height = 140; 
			// One column only; the editors set its caption and width through Columns[0] after
			// construction.
			this.Columns.Add("Col1", 140, HorizontalAlignment.Left);
			this.View = View.Details;
			this.KeyPress += new KeyPressEventHandler(ListBox1_KeyPress);
			this.Click += new EventHandler(ListBox1_Click);
		}

		internal void ListBox1_Click(object sender, EventArgs e) 
		{ 
			// Cleared before the drop-down closes so the flag is already false when
			// DropDownControl returns in the editor.
			Escape = false; 
			_wfes.CloseDropDown(); 
		} 
 
		internal void ListBox1_KeyPress(object sender, KeyPressEventArgs e) 
		{ 
			// Enter ('\r') counts as a choice, the same as a click.
			if (e.KeyChar == '\r') 
			{ 
				_wfes.CloseDropDown(); 
				Escape = false; 
			} 
		}
	}

	/// <summary>
	/// Same drop-down as CharsetEditor, for a UInt16 language id taken from BraviTo.EkLanguageIDs.
	/// </summary>
	public class LangEditor : UITypeEditor
	{
		public LangEditor()
		{
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			IWindowsFormsEditorService edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (edSvc != null) 
			{
				EkCharsetListBox lv = new EkCharsetListBox(); 
				lv.Columns[0].Text = "Lang"; 
				lv.Columns[0].Width = 140;
				ListView.ListViewItemCollection lvic = lv.Items;
				int count = BraviTo.BraviTo.EkLanguageIDs.Length;
				for(int i=0; i < count; i++)
				{
					lvic.Add(BraviTo.BraviTo.EkLanguageIDs[i].Name);
				}
				// Convert.ToUInt16 throws for negative numbers or values above 65535.
				UInt16 bval = Convert.ToUInt16(value);
				for(int i=0; i < count; i++)
				{
					if (bval == BraviTo.BraviTo.EkLanguageIDs[i].Value)
					{
						lv.Items[i].Selected = true;
						lv.Items[i].Focused = true;
					}
				}

				lv._wfes = edSvc; 
				edSvc.DropDownControl(lv);
 
				int slcnt = lv.SelectedIndices.Count; 
				int selected = -1; 
				if (slcnt > 0) {selected = lv.SelectedIndices[0]; } 
				if (lv.Escape) {selected = -1; } 

				if (selected > -1)
				{
					// Boxed as ushort to match the type the current value was converted to.
					value = (ushort)BraviTo.BraviTo.EkLanguageIDs[selected].Value; 
				}

			}
			return value;
		}
	}


	/// <summary>
	/// Summary description for EkReportVariable.
	/// </summary>
	public class EkReportVariable
	{
		/// <summary>
		/// The value is always kept as text in FValue, tagged with FDataType. Numbers are stored
		/// with '.' as decimal separator whatever the owner's DecimalSeparator is; the typed
		/// accessors convert on the way in and out. GetAsString, the float accessors and the
		/// boolean accessors read settings from the owner, so they need a non-null owner.
		/// </summary>
		internal EkBaseReport FOwnerBaseReport;
		internal string FVarName;
		internal bool FLocal;
		internal string FValue;
		internal EkDataType FDataType;

		/// <summary>
		/// Returns instance of report that owns this report variable
		/// </summary>
		protected internal EkBaseReport OwnerBaseReport
		{
			get { return FOwnerBaseReport; }
		}

		/// <summary>
		/// Marks report variable as visible only inside current report (by default <i>true</i> for the variables derived from parent report) 
		/// </summary>
		[Browsable(false)]
		public bool Local
		{
			get { return FLocal; }
			// Routed through SetLocal, which erases the value when the scope actually changes.
			set {SetLocal(value);}
		}


		/// <summary>
		/// Variable value as string (this value must be careful assigned, so <i>DataType</i> should be set to <i>ekdtString</i> for valid result)
		/// </summary>
		[Browsable(false)]
		public string AsString
		{
			get {return GetAsString();}
			set {SetAsString(value);}
		}
			
		/// <summary>
		/// Variable value as float (this value must be careful assigned, so <i>DataType</i> should be set to <i>ekdtNumber</i> for valid result)
		/// </summary>
		[Browsable(false)]
		public double AsFloat
		{
			get {return GetAsFloat();}
			set {SetAsFloat(value);}
		}
 
		/// <summary>
		/// Variable value as integer (must be used for <i>DataType</i> value equals to <i>ekdtNumber</i>)
		/// </summary>
		[Browsable(false)]
		public long AsInteger
		{
			get {return GetAsInteger();}
			set {SetAsInteger(value);}
		}
		/// <summary>
		/// Variable value as integer (must be used for <i>DataType</i> value equals to <i>ekdtNumber</i>)
		/// </summary>
		[Browsable(false)]
		public int AsInt32
		{
			get {return GetAsInt32();}
			set {SetAsInt32(value);}
		}

		/// <summary>
		/// Variable value as date (must be used for <i>DataType</i> value equals to <i>ekdtDateTime</i>)
		/// </summary>
		[Browsable(false)]
		public DateTime AsDate
		{
			get {return GetAsDate();}
			set {SetAsDate(value);}
		}

		/// <summary>
		/// Variable value as date+time (must be used for <i>DataType</i> value equals to <i>ekdtDateTime</i>)
		/// </summary>
		[Browsable(false)]
		public DateTime AsDateTime
		{
			get {return GetAsDateTime();}
			set {SetAsDateTime(value);}
		}

		/// <summary>
		/// Variable value as boolean
		/// </summary>
		[Browsable(false)]
		public bool AsBoolean
		{
			get {return GetAsBoolean();}
			set {SetAsBoolean(value);}
		}

		/// <summary>
		/// Name of report variable
		/// </summary>
		[Browsable(false)]
		public string Name
		{
			get {return FVarName;}
		}

		/// <summary>
		/// Value of report variable as string
		/// </summary>
		[Browsable(false)]
		public string Value
		{
			get {return FValue;}
		}
	
		/// <summary>
		/// Data type of report variable
		/// </summary>
		[Browsable(false)]
		public EkDataType DataType
		{
			get {return GetDataType();}
			set {SetDataType(value);}
		}

		/// <summary>
		/// Data type name of report variable
		/// </summary>
		[Browsable(false)]
		public string DataTypeText
		{
			get {return GetDataTypeText();}
		}

		/// <summary>
		/// Returns data type of report variable as number
		/// </summary>
		[Browsable(false)]
		public int DataTypeNumber
		{
			get {return GetDataTypeNumber();}
		}


		/// <summary>
		/// Creates a new instance of EkReportVariable with VarOwner as owner
		/// </summary>
		/// <param name="VarOwner">Owner of report variable</param>
		public EkReportVariable(EkBaseReport VarOwner)
		{
			FOwnerBaseReport = VarOwner;
			FVarName = "";
			// A variable without an owner starts local, one with an owner starts global.
			FLocal = (VarOwner == null);
			FValue = "";
			FDataType = EkDataType.ekdtUnknown;
		}

		/// <summary>
		/// Creates a new instance of EkReportVariable with VarOwner as owner, Name as variable name, Value as value and DataType as value data type
		/// </summary>
		/// <param name="VarOwner">Owner of report variable</param>
		/// <param name="Name">Name of report variable</param>
		/// <param name="Value">Value of report variable as string</param>
		/// <param name="DataType">Data type of report variable value</param>
		public EkReportVariable(EkBaseReport VarOwner, string Name, string Value, EkDataType DataType)
		{
			FOwnerBaseReport = VarOwner;
			FVarName = Name;
			FLocal = (VarOwner == null);
			FValue = Value;
			FDataType = DataType;
		}

		/// <summary>
		/// Creates a new instance of EkReportVariable without owner
		/// </summary>
		public EkReportVariable()
		{
		}

		/// <summary>
		/// Returns data type of report variable
		/// </summary>
		internal EkDataType GetDataType()
		{
			return FDataType;
		}

		/// <summary>
		/// Returns data type name of report variable
		/// </summary>
		internal string GetDataTypeText()
		{
			// Any enum value not listed below reports as "Unknown".
			string Result = "Unknown";
			switch (this.DataType)
			{
					
				case EkDataType.ekdtUnknown: Result="Unknown"; break;
				case EkDataType.ekdtString: Result="String"; break;
				case EkDataType.ekdtNumber: Result="Number"; break;
				case EkDataType.ekdtBoolean: Result="Boolean"; break;
				case EkDataType.ekdtDateTime: Result="DateTime"; break;
			}
			return Result;
		}

		/// <summary>
		/// Returns data type number of report variable
		/// </summary>
		internal int GetDataTypeNumber()
		{
			return AldaTec.DataType2Int(this.DataType);
		}

		/// <summary>
		/// Assign a data type specifier to the report variable
		/// </summary>
		/// <param name="Value"></param>
		internal void SetDataType(EkDataType Value)
		{
			FDataType=Value;
		}

		/// <summary>
		/// Returns report variable value as string - this value must be careful verified, are <i>DataType</i> property must be set to <i>ekdtString</i>
		/// </summary>
		/// <returns></returns>
		protected internal String GetAsString()
		{
			String Result = FValue;
			String Sep = OwnerBaseReport.DecimalSeparator;
			// For numbers, the first '.' of the stored text is replaced by the first character of
			// the report's separator, e.g. "12.5" with separator "," reads as "12,5". The text is
			// left as is when the separator is ".".
			switch (DataType)
			{
				case EkDataType.ekdtNumber: 
					if (String.Compare(Sep, ".") != 0)
					{
						// Pos is used as 1-based here: a result above 0 means found, and Dp-1 is
						// the character index.
						int Dp = AldaTec.Pos(".", Result);
						if (Dp>0)
						{
							char[] s_chararray = Result.ToCharArray();
							s_chararray[Dp-1]=Sep[0];
							Result = new String(s_chararray);
						}
					}
					break;
				case EkDataType.ekdtDateTime:
					// Date texts shorter than 12 characters are returned as stored. A ',' at index
					// 11 selects the date+time parser, otherwise the date-only parser; both
					// results are formatted with the current culture.
					if (((Result!=null)?Result.Length:0)>=12)
					{
						if (Result[11]==',')
						{
							DateTime VarDT = AldaTec.VarStrToDateTime(Result);
							Result = VarDT.ToString();
						}
						else
						{
							DateTime VarD = AldaTec.VarStrToDate(Result);
							Result = VarD.ToShortDateString();
						}
					}
					break;
			}
			return Result;
		}

		/// <summary>
		/// Assign a report variable value as string
		/// </summary>
		/// <param name="Value"></param>
		protected internal void SetAsString(String Value)
		{
			// Every setter overwrites FDataType. A caller wanting another type must assign
			// DataType after the value, as OutUDF does for numeric and boolean literals.
			FValue = Value;
			FDataType = EkDataType.ekdtString;
		}
						
		/// <summary>
		/// Returns report variable value as float - this value must be careful verified, are <i>DataType</i> property must be set to <i>ekdtNumber</i>
		/// </summary>
		/// <returns></returns>
		protected internal double GetAsFloat()
		{
			string Tmps = FValue;
			string Sep = OwnerBaseReport.DecimalSeparator;
			string trimmedString = Tmps.Trim();
			// A blank or whitespace-only value reads as 0 instead of failing to parse.
			if (((trimmedString!=null)?trimmedString.Length:0) == 0)
			{
				Tmps = "0";
			}

			// The stored '.' is turned into the report's separator so the text matches the number
			// format the owner configures below.
			if (String.Compare(Sep, ".") != 0)
			{
				int Dp = AldaTec.Pos(".", Tmps);
				if (Dp>0)
				{
					char[] s_chararray = Tmps.ToCharArray();
					s_chararray[Dp-1]=Sep[0];
					Tmps = new String(s_chararray);
				}
			}
			// Cloned so AdjustFormatProvider changes a private writable copy and never the culture
			// object shared by the thread.
			var NumFormat = (System.Globalization.NumberFormatInfo)(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone());
			OwnerBaseReport.AdjustFormatProvider(NumFormat, false);
			// Throws FormatException when the text is not a number under that format.
			return Convert.ToDouble(Tmps, NumFormat);
		}

		/// <summary>
		/// Assign a report variable value as float
		/// </summary>
		/// <param name="Value"></param>
		protected internal void SetAsFloat(double Value)
		{
			var NumFormat = (System.Globalization.NumberFormatInfo)(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone());
			OwnerBaseReport.AdjustFormatProvider(NumFormat, false);
			// Formatting through decimal avoids exponent notation, e.g. 1E-05 is stored as
			// "0.00001". new decimal(double) throws OverflowException for NaN, infinities and
			// magnitudes beyond decimal's range, and keeps at most 15 significant digits.
			string Result = Convert.ToString(new decimal(Value), NumFormat);
			String Sep = OwnerBaseReport.DecimalSeparator;
			// The first occurrence of the report's separator is turned back into '.', e.g. "3,25"
			// is stored as "3.25", keeping the stored form independent of the report settings.
			if (String.Compare(Sep, ".") != 0)
			{
				int Dp = AldaTec.Pos(Sep, Result);
				if (Dp>0)
				{
					char[] s_chararray = Result.ToCharArray();
					s_chararray[Dp-1]='.';
					Result = new String(s_chararray);
				}
			}

			FValue = Result;
			FDataType = EkDataType.ekdtNumber;
		}

		/// <summary>
		/// Returns report variable value as integer - this value must be careful verified, are <i>DataType</i> property must be set to <i>ekdtNumber</i>
		/// </summary>
		/// <returns></returns>
		protected internal  long GetAsInteger()
		{
			string Tmps = FValue;
			string trimmedString = Tmps.Trim();
			// Blank reads as 0. The text is parsed as a plain integer with the current culture, so
			// a stored "2.5" throws FormatException and anything beyond the long range throws
			// OverflowException.
			if (((trimmedString!=null)?trimmedString.Length:0) == 0)
			{
				Tmps = "0";
			}
			return Convert.ToInt64(Tmps);
		}

		/// <summary>
		/// Assign a report variable value as integer
		/// </summary>
		protected internal void SetAsInteger(long Value)
		{
			FValue = Convert.ToString(Value);
			FDataType = EkDataType.ekdtNumber;
		}

		/// <summary>
		/// Returns report variable value as integer (32) - this value must be careful verified, are <i>DataType</i> property must be set to <i>ekdtNumber</i>
		/// </summary>
		/// <returns></returns>
		protected internal  int GetAsInt32()
		{
			string Tmps = FValue;
			string trimmedString = Tmps.Trim();
			if (((trimmedString!=null)?trimmedString.Length:0) == 0)
			{
				Tmps = "0";
			}
			// Same rules as GetAsInteger with the int range: "3000000000" throws
			// OverflowException.
			return Convert.ToInt32(Tmps);
		}

		/// <summary>
		/// Assign a report variable value as integer (32)
		/// </summary>
		protected internal void SetAsInt32(int Value)
		{
			FValue = Convert.ToString(Value);
			FDataType = EkDataType.ekdtNumber;
		}



		/// <summary>
		/// Returns report variable value as date - this value must be careful verified, are <i>DataType</i> property must be set to <i>ekdtDateTime</i>
		/// </summary>
		/// <returns></returns>
		protected internal DateTime GetAsDate()
		{
			return AldaTec.VarStrToDate(FValue);
		}

		/// <summary>
		/// Assign a report variable value as date - this value must be careful verified, are <i>DataType</i> property must be set to <i>ekdtDateTime</i>
		/// </summary>
		protected internal void SetAsDate(DateTime Value)
		{
			FValue = AldaTec.DateToVarStr(Value);
			FDataType = EkDataType.ekdtDateTime;
		}


		/// <summary>
		/// Returns report variable value as date+time - this value must be careful verified, are <i>DataType</i> property must be set to <i>ekdtDateTime</i>
		/// </summary>
		/// <returns></returns>
		protected internal DateTime GetAsDateTime()
		{
			return AldaTec.VarStrToDateTime(FValue);
		}

		/// <summary>
		/// Assign a report variable value as date+time - this value must be careful verified, are <i>DataType</i> property must be set to <i>ekdtDateTime</i>
		/// </summary>
		protected internal void SetAsDateTime(DateTime Value)
		{
			FValue = AldaTec.DateTimeToVarStr(Value);
			FDataType = EkDataType.ekdtDateTime;
		}

		/// <summary>
		/// Returns report variable value as boolean - this value must be careful verified, are <i>DataType</i> property must be set to <i>ekdtBoolean</i>
		/// </summary>
		/// <returns></returns>
		protected internal bool GetAsBoolean()
		{
			String S = FValue;		
			bool Result = false;
			// True when the text equals the owner's FTrueValue exactly (case-sensitive) or is
			// "true" in any letter case; every other text, including FFalseValue, reads as false.
			if ((String.Compare(S, OwnerBaseReport.FTrueValue) == 0) || (String.Compare(S.ToUpper(), "TRUE") == 0))
				{Result = true;}

			return Result;
		}

		/// <summary>
		/// Assign a report variable value as boolean - this value must be careful verified, are <i>DataType</i> property must be set to <i>ekdtBoolean</i>
		/// </summary>
		protected internal void SetAsBoolean(bool Value)
		{
			EkBaseReport br = OwnerBaseReport;
			String S = (Value==false)?br.FFalseValue:br.FTrueValue;
			// If the owner's true and false texts are equal, storing them would make both values
			// read back alike, so the fixed "True"/"False" is stored instead; GetAsBoolean still
			// recognises "True" through its case-insensitive check.
			if (String.Compare(br.FTrueValue, br.FFalseValue) == 0)
			{
				S = (Value==false)?"False":"True";
			}
			FValue = S;
			FDataType = EkDataType.ekdtBoolean;
		}

		/// <summary>
		/// Assigns a local or global scope to the report variable
		/// </summary>
		/// <param name="Value"></param>
		protected internal void SetLocal(bool Value)
		{
			// Only a real change of scope clears the value and resets the type to unknown. Callers
			// therefore set Local before assigning a value, never after.
			if (FLocal!=Value)
			{
				FLocal=Value; 
				this.FValue=""; 
				this.FDataType=EkDataType.ekdtUnknown; 
			}
		}

		/// <summary>
		/// Changes report variable name to NewVarName
		/// </summary>
		public void ChangeVarName(String NewVarName)
		{
			// Only the stored name changes; an EkVarList entry keeps the key it was added under.
			this.FVarName = NewVarName;
		}

	}

	/// <summary>
	/// Hashtable with case-insensitive string keys: keys are upper-cased on add, remove, lookup and
	/// assignment. Add, Remove, ContainsKey and the getter require string keys; the setter also
	/// accepts other keys and stores them unchanged. Adding "Total" while "TOTAL" is present throws
	/// ArgumentException, while assigning through the indexer overwrites.
	/// </summary>
	public class EkVarList : Hashtable 
	{
		internal EkBaseReport FOwnerBaseReport;

		[Browsable(false)]
		public EkBaseReport OwnerBaseReport
		{
			get { return FOwnerBaseReport; }
			set { FOwnerBaseReport = value; }
		}

		public override void Clear()
		{
			base.Clear();
		}

		public override void Add(Object Key, Object Value)
		{
			base.Add((Key as string).ToUpper(), Value);
		}

		public override void Remove(Object Key)
		{
			base.Remove((Key as string).ToUpper());
		}

		public override bool ContainsKey(Object Key)
		{
			return base.ContainsKey((Key as string).ToUpper());
		}

		public override object this[object key]
		{
			get { return base[(key as string).ToUpper()]; }
			set { base[(key is string) ? (key as string).ToUpper() : key] = value; }
		}
	}


	/// <summary>
	/// For internal use only
	/// </summary>
	public struct EkOperand
	{
		/// <summary>
		/// Plain data record for one expression element; EkExpression.Add rejects ReqBoolArg
		/// without AllowBoolArg.
		/// </summary>
		public string Text;
		public bool IsOperand;
		public int ArgsNeed;
		public bool ReqBoolArg;
		public bool AllowBoolArg;
		public bool RetBoolRes;
		public int Priority;
		public int Fldnum;

		public EkOperand ( string Text, bool IsOperand, int ArgsNeed, bool ReqBoolArg, bool AllowBoolArg, bool RetBoolRes, 
			int Priority, int Fldnum)
		{
			this.Text = Text;
			this.IsOperand = IsOperand;
			this.ArgsNeed = ArgsNeed;
			this.ReqBoolArg = ReqBoolArg;
			this.AllowBoolArg = AllowBoolArg;
			this.RetBoolRes = RetBoolRes;
			this.Priority = Priority;
			this.Fldnum = Fldnum;
		}
	}

	/// <summary>
	/// For internal use only
	/// </summary>
	public class EkOperationStack : IDisposable
	{
		/// <summary>
		/// FExpression stays null until the first Push, and its length can exceed the number of
		/// items, so Count is the only valid size.
		/// </summary>
		internal EkOperand[] FExpression;
		internal int FCount;
		protected internal bool Disposed_;

		/// <summary>
		/// Returns number of inner operands && operations
		/// </summary>
		[Browsable(false)]
		public int Count
		{
			get { return FCount;}
		}

		/// <summary>
		/// Creates instance of the EkOperationStack
		/// </summary>
		public EkOperationStack()
		{
			FCount = 0;
			Disposed_ = false;
		}

		/// <summary>
		/// For internal use only
		/// </summary>
		internal EkOperand GetOperation(int index)
		{
			// Valid indexes run from 0 to Count-1; anything else throws with the index in the
			// message.
			if ((index>=0) && (index<FCount))
			{
				return FExpression[index];
			}
			else
			{
				throw new Exception("EkOperationStack GetOperation "+Convert.ToString(index)+" - invalid index of operation");
			}
		}

		/// <summary>
		/// For internal use only
		/// </summary>
		public void Dispose()
		{
			FExpression = null;
			Disposed_ = true;
		}
		
		public virtual void Destroy()
		{
			// Destroy calls Dispose at most once; Dispose itself only drops the array.
			if (!Disposed_)
			{
				Dispose();
			}
		}

		/// <summary>
		/// Puts MOperand to internal stack
		/// </summary>
		public void Push(EkOperand MOperand)
		{
			// Grows by exactly one slot per push, copying the array each time.
			Array.Resize<EkOperand>(ref FExpression, FCount+1);
			FExpression[FCount] = MOperand;
			FCount++;
		}

		/// <summary>
		/// Returns last operation from internal stack
		/// </summary>
		public EkOperand Pop()
		{
			EkOperand Result;
			// Popping an empty stack throws from GetOperation before FCount changes.
			Result = GetOperation(FCount-1);
			FCount--;
			// The array keeps one slot beyond the new Count, e.g. three items popped to two leave
			// length 3.
			Array.Resize<EkOperand>(ref FExpression, FCount+1);
			return Result;
		}
		
		/// <summary>
		/// Returns operand at current index (index starts from 0)
		/// </summary>
		public EkOperand get_Operation(int index)
		{
			return GetOperation(index);
		}
		
		/// <summary>
		/// <b>Obsolete</b>
		/// <p>This method does not in use further. Use <i>Dispose</i> method instead.</p>
		/// </summary>
		public void Free()
		{
			if (this != null)
			{
				if (this != null)
				{
					Dispose();
				}
			}
		}
	}

	/// <summary>
	/// For internal use only
	/// </summary>
	public class EkExpression : IDisposable 
	{
		/// <summary>
		/// Same storage rules as EkOperationStack: Count, not the array length, is the number of
		/// operands.
		/// </summary>
		internal EkOperand[] FExpression;
		internal int FCount;
		protected internal bool Disposed_;

		/// <summary>
		/// Returns number of inner operands && operations
		/// </summary>
		[Browsable(false)]
		public int Count
		{
			get { return FCount;}
		}

		/// <summary>
		/// Creates instance of the EkExpression
		/// </summary>
		public EkExpression()
		{
			FCount = 0;
			Disposed_ = false;
		}

		/// <summary>
		/// For internal use only
		/// </summary>
		internal  EkOperand GetOperand(int index)
		{
			if ((index>=0) && (index<FCount))
			{
				return FExpression[index];
			}
			else
			{
				throw new Exception("EkExpression GetOperand "+Convert.ToString(index)+" - invalid index of operand");
			}
		}
		
		/// <summary>
		/// For internal use only
		/// </summary>
		public void Dispose()
		{
			FExpression = null;
			Disposed_ = true;
		}
		
		public virtual  void Destroy()
		{
			if (!Disposed_)
			{
				Dispose();
			}
		}

		/// <summary>
		/// Adds new operand to the internal operands/operations list
		/// </summary>
		public void Add(String MText, bool MIsOperand, int MArgsNeed, bool MReqBoolArg, bool MAllowBoolArg, bool MRetBoolRes, 
			int MPriority, int MFldnum)
		{
			// The array grows before the check, so a rejected operand leaves one unused slot while
			// Count stays unchanged.
			Array.Resize<EkOperand>(ref FExpression, FCount+1);
			// An operand that requires a boolean argument must also allow one.
			if (MReqBoolArg && !MAllowBoolArg)
			{
				throw new Exception("EkExpression Add  - cannot set AllowBoolArg to false when ReqBoolArg is true");
			}
			EkOperand o = new EkOperand(MText, MIsOperand, MArgsNeed, MReqBoolArg, MAllowBoolArg, MRetBoolRes, MPriority, MFldnum);
			FExpression[FCount] = o;
			FCount++;
		}

		/// <summary>
		/// Adds new operand to the internal operands/operations list
		/// </summary>
		public void Add(EkOperand MOperand)
		{
			{
				Array.Resize<EkOperand>(ref FExpression, FCount+1);
				// Same rule as the other overload.
				if (MOperand.ReqBoolArg && !MOperand.AllowBoolArg)
				{
					throw new Exception("EkExpression Add  - cannot set AllowBoolArg to false when ReqBoolArg is true");
				}
				FExpression[FCount] = MOperand;
				FCount++;
			}
		}

		/// <summary>
		/// Returns operand at current index (index starts from 0)
		/// </summary>
		public EkOperand get_Operand(int index)
		{
			return GetOperand(index);
		}

		/// <summary>
		/// <b>Obsolete</b>
		/// <p>This method does not in use further. Use <i>Dispose</i> method instead.</p>
		/// </summary>
		public void Free()
		{
			if (this != null)
			{
				if (this != null)
				{
					Dispose();
				}
			}
		}
	}

	/// <summary>
	/// For internal use only
	/// </summary>
	public struct EkRowContent
	{
		/// <summary>
		/// Field description filled by the Cm reader; a default instance has null strings and
		/// Defined false.
		/// </summary>
		public string stestf;
		public string Dalias;
		public string Field;
		public string sout;
		public int NField;
		public EkFieldFormat fmt;
		public EkRcTypes ftype;
		public EkRcTypes DefinedType;
		public bool Defined;

		public EkRowContent(string stestf, string Dalias, string Field, string sout, int NField, EkFieldFormat fmt, EkRcTypes ftype, EkRcTypes DefinedType, bool Defined)
		{
			this.stestf = stestf;
			this.Dalias = Dalias;
			this.Field = Field;
			this.sout = sout;
			this.NField = NField;
			this.fmt = fmt;
			this.ftype = ftype;
			this.DefinedType = DefinedType;
			this.Defined = Defined;
		}
	}

	/// <summary>
	/// For internal use only
	/// </summary>
	public class EkCmArrayList
	{
		/// <summary>
		/// Array of longs with a read/write cursor. Write appends when Position equals the length,
		/// overwrites when it is smaller, and throws when it is larger; e.g. with three values,
		/// Position 3 appends a fourth and Position 1 replaces the second.
		/// </summary>
		internal long[] FArray;
		internal int FPosition;

		/// <summary>
		/// Gets or sets position of inner operations/operands array
		/// </summary>
		[Browsable(false)]
		public int Position
		{
			get {return FPosition;}
			set {FPosition = value;}
		}
		
		/// <summary>
		/// For internal use only
		/// </summary>
		public EkCmArrayList()
		{
			FArray = null;
			FPosition = 0;
		}
		
		/// <summary>
		/// <b>Obsolete</b>
		/// <p>This method does not in use further.</p>
		/// </summary>
		public void Free()
		{
			FArray = null;
		}

		/// <summary>
		/// Writes new value to internal array at current position
		/// </summary>
		public void Write(long value)
		{
			int LenF = (FArray != null) ? FArray.Length : 0;
			if (FPosition == LenF)
			{
				Array.Resize<long>(ref FArray, FPosition + 1);
				FArray[FPosition] = value;
				FPosition++;
			}
			else
			{
				if (FPosition >= LenF)
				{
					throw new Exception("EkCmArrayList - position index is more than items count");
				}
				else
				{
					FArray[FPosition] = value;
					FPosition++;
				}
			}
		}

		/// <summary>
		/// Reads value at current position
		/// </summary>
		public long Read()
		{
			// No bounds check of its own: reading at or past the written values, or before any
			// Write, fails on the array access.
			long Result = FArray[FPosition];
			FPosition++;
			return Result;
		}
	}

	/// <summary>
	/// For internal use only
	/// </summary>
	public class EkIntStack
	{
		/// <summary>
		/// Int stack whose array grows one slot at a time and never shrinks on Pop; Clear replaces
		/// it with an empty array.
		/// </summary>
		internal int[] FArray;
		internal int FCount;
		protected internal bool Disposed_;

		public EkIntStack()
		{
			FCount = 0;
			Disposed_ = false;
			FArray = new int[0];
		}

		public void Dispose()
		{
			FArray = null;
			Disposed_ = true;
		}

		public void Clear()
		{
			FArray = null;
			FArray = new int[0];
			FCount = 0;
		}

		public void Push(int i)
		{
			FCount++;
			if (FArray.Length<FCount)
			{
				Array.Resize<int>(ref FArray, FCount);
			}
			FArray[FCount-1]=i;
		}

		public int Pop()
		{
			int Result;
			// An empty stack pops 0 instead of throwing, so callers that need to tell 0 from empty
			// must check Count first.
			if (FCount>0)
			{
				Result=FArray[FCount-1];
				FCount--;
			}
			else
			{
				Result = 0;
			}
			return Result;
		}

		public Int32 Count
		{
			get { return FCount;}
		}
	}
}
