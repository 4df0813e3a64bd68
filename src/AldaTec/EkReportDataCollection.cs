using System;
using System.Collections;
using System.Data;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace AldaTec
{
	/// <summary>
	/// Collection of EkReportDataItem elements
	/// </summary>
	/// <seealso cref="EkReportDataItem"/>
	public class EkReportDataCollection : CollectionBase
	{
		/// <summary>
		/// EkReportDataCollection constructor.
		/// </summary>
		public EkReportDataCollection()
		{
		}
	
		/// <summary>
		/// Get the item from the collection by index
		/// </summary>
		/// <param name="index">clollecion index</param>
		internal EkReportDataItem GetItem(int Index)
		{
			return (EkReportDataItem) List[Index];		
		}
		
		/// <summary>
		/// Assign the item at the index
		/// </summary>
		/// <param name="index">clollecion index</param>
		internal void SetItem(int Index, EkReportDataItem Value)
		{
			List[Index] = Value;
		}
		
		/// <summary>
		/// Validate is value not EkReportDataItem type.
		/// </summary>
		/// <param name="Value">Property value</param>
		internal void VerifyType(object Value)
		{
			if (!(Value is EkReportDataItem))
				throw new System.ArgumentException("Invalid Report Data Type - EkReportDataItem item expected");
		}
		
		/// <summary>
		/// Get/set the item from the collection by index
		/// </summary>
		/// <param name="index">collecion index</param>
		[Browsable(false)]
		public EkReportDataItem this[int Index]
		{
			get 
			{
				return GetItem(Index);
			}
			set 
			{
				SetItem(Index, value);
			}
		}
		
		/// <summary>
		/// Called before the insertion the item
		/// </summary>
		/// <param name="index">a zero-based index</param>
		/// <param name="value">Inserted value</param>
		/// <seealso cref="List"/>
		protected override void OnInsert(int Index, object Value)
		{
			// Runs before the item is stored, so the duplicate check sees only the existing items
			// and a throw aborts the insert. The type check must come first, since the "as" cast
			// below yields null for other types.
			base.OnInsert(Index, Value);
			this.VerifyType(Value);
			// Null and empty aliases skip the duplicate check, so any number of items may have no
			// alias.
			this.CheckExceptionExistingName((Value as EkReportDataItem).Alias);
		}

		/// <summary>
		/// Called before the deletion the item
		/// </summary>
		/// <param name="index">a zero-based index</param>
		/// <param name="value">Removed value</param>
		protected override void OnRemove(int Index, object Value)
		{
			base.OnRemove(Index, Value);
		}
	
		/// <summary>
		/// Called by the installation of the item
		/// </summary>
		/// <param name="index">a zero-based index</param>
		/// <param name="oldValue">Старое иначение</param>
		/// <param name="newValue">Новое значение</param>
		protected override void OnSet(int Index, object OldValue, object NewValue)
		{
			base.OnSet(Index, OldValue, NewValue);
			VerifyType(NewValue);
			// Allows replacing an item with one keeping the same alias at the same index. The
			// alias may not match an item at any other index.
			if (FindAlias((NewValue as EkReportDataItem).Alias) != Index)
				this.CheckExceptionExistingName((NewValue as EkReportDataItem).Alias);
		}
        
		/// <summary>
		/// Validation of the value
		/// </summary>
		protected override void OnValidate(object Value)
		{
			base.OnValidate(Value);
			VerifyType(Value);
		}
	
		/// <summary>
		/// Adding new element in collection
		/// </summary>
		/// <param name="value">Property value</param>
		/// <returns>Элемент индекс</returns>
		public int Add(EkReportDataItem Value)
		{
			return List.Add(Value);
		}
		
		/// <summary>
		/// Adding new element in collection
		/// </summary>
		/// <param name="Source">Property Source</param>
		/// <param name="Alias">Property Alias</param>
		/// <returns>Элемент индекс</returns>
		public int Add(DataTable Source, string Alias)
		{
			// Source is set before Alias, so an unsupported source type throws before anything is
			// added. Duplicate aliases are rejected later in OnInsert.
			EkReportDataItem v = new EkReportDataItem();
				v.Source = Source;
				v.Alias = Alias;
				return List.Add(v);
		}
		
		/// <summary>
		/// Adding new element in collection
		/// </summary>
		/// <param name="Source">Property Source</param>
		/// <param name="Alias">Property Alias</param>
		/// <returns>Элемент индекс</returns>
		public int Add(DataView Source, string Alias)
		{
			EkReportDataItem v = new EkReportDataItem();
				v.Source = Source;
				v.Alias = Alias;
				return List.Add(v);
		}
		
		/// <summary>
		/// Добавление нового элемента в коллекцию
		/// </summary>
		/// <param name="source">Property Source</param>
		/// <param name="alias">Property Alias</param>
		/// <returns>Элемент индекс</returns>
		public int Add(DataRow[] Source, string Alias)
		{
			EkReportDataItem v = new EkReportDataItem();
				v.Source = Source;
				v.Alias = Alias;
				return List.Add(v);
		}
		
		/// <summary>
		/// Добавление нового элемента в коллекцию
		/// </summary>
		/// <param name="source">Property Source</param>
		/// <param name="alias">Property Alias</param>
		/// <returns>Элемент индекс</returns>
		public int Add(DataRowView[] Source, string Alias)
		{
			EkReportDataItem v = new EkReportDataItem();
				v.Source = Source;
				v.Alias = Alias;
				return List.Add(v);
		}
		
		/// <summary>
		/// Adding new element in collection
		/// </summary>
		/// <param name="source">Property Source</param>
		/// <param name="alias">Property Alias</param>
		/// <returns>Элемент индекс</returns>
		public int Add(DataRow Source, string Alias)
		{
			EkReportDataItem v = new EkReportDataItem();
				v.Source = Source;
				v.Alias = Alias;
				return List.Add(v);
		}
		
		/// <summary>
		/// Adding new element in collection
		/// </summary>
		/// <param name="Source">Property Source</param>
		/// <param name="Alias">Property Alias</param>
		/// <returns>Элемент индекс</returns>
		public int Add(DataRowView Source, string Alias)
		{
			EkReportDataItem v = new EkReportDataItem();
				v.Source = Source;
				v.Alias = Alias;
				return List.Add(v);
		}
		
		/// <summary>
		/// Adding new element in collection
		/// </summary>
		/// <param name="Source">Property Source</param>
		/// <param name="Alias">Property Alias</param>
		/// <returns>Элемент индекс</returns>
		public int Add(IDataReader Source, string Alias)
		{
			EkReportDataItem v = new EkReportDataItem();
				v.Source = Source;
				v.Alias = Alias;
				return List.Add(v);
		}
		
		/// <summary>
		/// Find index EkReportDataItem in collection
		/// </summary>
		/// <param name="Value">EkReportDataItem instance</param>
		public int IndexOf(EkReportDataItem Value)
		{
			return List.IndexOf(Value);
		}
		
		/// <summary>
		/// Find EkReportDataItem by AliasProperty in collection
		/// </summary>
		/// <param name="Alias">Alias value</param>
		public int FindAlias(string Value)
		{
			// Matching ignores case and returns the first match or -1. A null Value throws here.
			// Stored aliases are already trimmed and upper-cased by SetAlias.
			Value = Value.ToUpper().Trim();
			int i = -1;
			for (int j = 0; j <= this.Count - 1; j++)
			{
				string l = this[j].Alias;
				// Items with a null alias never match.
				if (l != null && string.Compare(Value, l.ToUpper()) == 0)
				{
					i = j;
					break;
				}
			}
			return i;
		}
		
		/// <summary>
		/// Insert element into collection
		/// </summary>
		/// <param name="Index">целочисленный индекс</param>
		/// <param name="Value">EkReportDataItem instance</param> 
		public void Insert(int Index, EkReportDataItem Value)
		{
			List.Insert(Index, Value);
		}
		
		/// <summary>
		/// Remove element from collection
		/// </summary>
		/// <param name="Value">EkReportDataItem instance</param>
		public void Remove(EkReportDataItem Value)
		{
			List.Remove(Value);
		}
		
		public void CheckExceptionExistingName(string Value)
		{
			// A null string compares below "", so both null and "" fail this test and are never
			// treated as duplicates.
			if(string.Compare(Value, "") > 0 && this.FindAlias(Value) > -1)
				throw new Exception("Data alias with name " + Value + " already exists");
		}
	
		/// <summary>
		/// Determine the vector contains EkReportDataItem in collection
		/// </summary>
		/// <param name="Value">EkReportDataItem instance</param>
		public bool Contains(EkReportDataItem Value)
		{
			return List.Contains(Value);
		}
	}
}
