/*
 * Keeps an owner-aware list of user-defined function objects for one function list. Each insertion
 * is type-checked, and its name is tested against the owning list, which throws if that name is
 * already taken. Items that are inserted, set or removed get their owner link set or cleared.
 */
namespace EkFunc;

using System;
using System.Collections;

[Serializable]
public class EkUDFCollection : CollectionBase {
	internal EkUDFList FEkUDFList;

	internal EkUDF GetEkUDF (int Index) {
		return (EkUDF)List[Index];
	}

	internal void SetEkUDF (int Index,[System.Runtime.InteropServices.In] EkUDF Value) {
		List[Index] = Value;
		Value.FOwnerCollection = this;
	}

	internal void VerifyType (object Value) {
		if (!(Value is EkUDF)) {
			throw new Exception("Invalid Type - EkUDF list item expected");
		}
	}

	protected override void OnInsert (int Index,object Value) {
		VerifyType(Value);
		// The name check runs before the item joins the list, so the item cannot match itself.
		// Null or empty names skip the check.
		CheckExceptionExistingName((Value as EkUDF).FunctionName);
		(Value as EkUDF).FOwnerCollection = this;
	}

	protected override void OnRemove (int Index,object Value) {
		base.OnRemove(Index,Value);
		(Value as EkUDF).FOwnerCollection = null;
	}

	protected override void OnSet (int Index,object OldValue,object NewValue) {
		VerifyType(NewValue);
	}

	protected override void OnValidate (object Value) {
		VerifyType(Value);
	}

	public int Add (EkUDF Value) {
		var Result = -1;
		// An item that is already contained is not re-added, and -1 is returned. A new item whose
		// name clashes throws from OnInsert.
		if (!List.Contains(Value)) {
			Result = List.Add(Value);
			Value.FOwnerCollection = this;
		}
		return Result;
	}

	public int IndexOf (EkUDF Value) {
		return List.IndexOf(Value);
	}

	public void Insert (int Index,EkUDF Value) {
		List.Insert(Index,Value);
	}

	public void Remove (EkUDF Value) {
		List.Remove(Value);
		Value.FOwnerCollection = null;
	}

	public EkUDFCollection (EkUDFList FnList) {
		FEkUDFList = FnList;
	}

	public void CheckExceptionExistingName (string Value) {
		// Matching is case-insensitive and ignores surrounding spaces, following FindFunction.
		if ((string.Compare(Value,"") > 0) && (EkUDFList.FindFunction(Value) > -1)) {
			throw new Exception("User defined function with name " + Value + " already exists");
		}
	}

	public bool Contains (EkUDF Value) {
		return List.Contains(Value);
	}

	public EkUDF get_Udf (int Index) {
		return GetEkUDF(Index);
	}

	public void set_Udf (int Index,[System.Runtime.InteropServices.In] EkUDF Value) {
		SetEkUDF(Index,Value);
	}

	[System.ComponentModel.Browsable(false)]
	public EkUDF this[int Index] {
		get {
			return GetEkUDF(Index);
		}
		set {
			SetEkUDF(Index,value);
		}
	}

	[System.ComponentModel.Browsable(false)]
	public EkUDFList EkUDFList => FEkUDFList;

}
