/*
 * Describes a user-defined report function: its name must be a valid identifier and pass the owner
 * collection's name check, and its argument count range stays ordered. It also holds a result type
 * and a single OnCalculate handler. EkUDFEventArgs carries the call's arguments and receives the
 * result that goes into the template.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BraviTo;

namespace EkFunc
{
	#region class EkUDFEventArgs
	public class EkUDFEventArgs : EventArgs
	{
		public object[] Args;
		public int ArgCount;
		/// <summary>
		/// this receives result of udf call to convert it to string and put to template
		/// </summary>
		public object UDFResult;
	}
	#endregion
	#region class EkUDF
	[Serializable, ToolboxItem(false), DesignTimeVisible(false)]
	public class EkUDF : Component
	{
		internal EkUDFOnCalculate FOnCalculate;
		/// <summary>
		/// Set the field OnCalculate
		/// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
		public void set_OnCalculate(EkUDFOnCalculate Value)
		{
			FOnCalculate = Value;
		}
		/// <summary>
		/// Get the field OnCalculate
		/// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
		public EkUDFOnCalculate get_OnCalculate()
		{
			return FOnCalculate;
		}
		/// <summary>
		/// Delegate to OnCalculate
		/// </summary>
		public event EkUDFOnCalculate OnCalculate
		{
            [MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				// Adding replaces the stored handler; removing clears it only for the same
				// delegate.
				set_OnCalculate(value);
			}
            [MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				if (get_OnCalculate() == value)
				{
                    set_OnCalculate(null);
				}
			}
		}

		internal EkUDFCollection FOwnerCollection;
		[Browsable(false)]
		public EkUDFCollection OwnerCollection
		{
			get
			{
				return FOwnerCollection;
			}
		}

		internal string FName;
		[Browsable(true)]
		public string FunctionName
		{
			set
			{
				SetName(value);
			}
			get
			{
				return FName;
			}
		}
		/// <summary>
		/// Letters and underscore are accepted anywhere and digits anywhere but the first position,
		/// so "_a1" passes while "1a" and "a-b" fail. An empty string passes because the loop never
		/// runs.
		/// </summary>
		protected internal bool CheckName(string s)
		{
			// check for C++ compiler identificator
			bool Result = true;
            char c;           
            for (int iter = 0; iter < s.Length; iter++)       
            {                        
                c = s[iter];
				//'0'..'9', 'a'..'z', '_', 'A'..'Z'
				if ((c.CompareTo('A') < 0) || (c.CompareTo('Z') > 0))
				{
					if ((c.CompareTo('a') < 0) || (c.CompareTo('z') > 0))
					{
						if (c != '_')
						{
							if ((c.CompareTo('0') < 0) || (c.CompareTo('9') > 0) || (iter <= 0))
							{
								Result = false;
								break;
							}
						}
					}
				}
            }
            return Result;
		}
		protected internal void SetName(string Value)
		{
			// The name is trimmed first, so a null value throws here. An unchanged name returns
			// before the owner collection's name check and the identifier test.
			Value = Value.Trim();
			if (string.Compare(FName, Value) == 0)
				return;
			if (FOwnerCollection != null)
				FOwnerCollection.CheckExceptionExistingName(Value);
			// Only non-empty names are validated, so an empty name is accepted.
			if (string.Compare(Value, "") > 0)
			{
				if (!CheckName(Value))
					throw new Exception("Illegal function name " + Value);
			}
			FName = Value;
			if (FOwnerCollection != null && FOwnerCollection.EkUDFList.DesignerForm != null)
				FOwnerCollection.EkUDFList.DesignerForm.SelectedChanged(FOwnerCollection.IndexOf(this));
		}

		internal ushort FArgMinCount;
		[Browsable(true)]
		public ushort ArgMinCount
		{
			get
			{
				return FArgMinCount;
			}
			set
			{
				SetArgMinCount(value);
			}
		}
		protected internal void SetArgMinCount(ushort Value)
		{
			if (FArgMinCount == Value)
				return;
			FArgMinCount = Value;
			// Raising the minimum above the maximum pulls the maximum up; for example, max 2 with
			// min set to 5 gives max 5.
			if (FArgMaxCount < FArgMinCount)
				FArgMaxCount = FArgMinCount;
		}

		internal ushort FArgMaxCount;
		[Browsable(true)]
		public ushort ArgMaxCount
		{
			get
			{
				return FArgMaxCount;
			}
			set
			{
				SetArgMaxCount(value);
			}
		}
		protected internal void SetArgMaxCount(ushort Value)
		{
			if (FArgMaxCount == Value)
				return;
			FArgMaxCount = Value;
			// Lowering the maximum below the minimum pulls the minimum down; for example, min 3
			// with max set to 1 gives min 1.
			if (FArgMinCount > FArgMaxCount)
				FArgMinCount = FArgMaxCount;
		}

		internal BraviTo.EkUDFResultType FResultType;
		[Browsable(true)]
		public BraviTo.EkUDFResultType ResultType
		{
			get
			{
				return FResultType;
			}
			set
			{
				FResultType = value;
			}
		}

		public EkUDF()
		{
			FOnCalculate = null;
			FOwnerCollection = null;
			FArgMinCount = 0;
			FArgMaxCount = 0;
			FResultType = BraviTo.EkUDFResultType.udfrEkReportVariable;
		}

		public EkUDF(EkUDFCollection OwnerCollection_)
		{
			FOnCalculate = null;
			FOwnerCollection = OwnerCollection_;
			FArgMinCount = 0;
			FArgMaxCount = 0;
			FResultType = BraviTo.EkUDFResultType.udfrEkReportVariable;
		}
	}
	#endregion
}
