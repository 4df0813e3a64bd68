/*
 * A designer component that owns the collection of user-defined functions and looks them up by
 * name. Both constructors build the internal container first and then a collection bound back to
 * this list, so functions added there check their names against it. It also carries the editor
 * form opened by the designer, so a repeat request can reuse that form.
 */
namespace EkFunc;

using System;
using System.ComponentModel;
using System.Drawing;
using EkFuncListForm;

[Designer(typeof(EkUDFListDesigner))]
[ToolboxItem(true)]
[ToolboxBitmap(typeof(EkUDFList))]
public class EkUDFList : Component {
	//Container for Components
	private Container Components;

	internal EkUDFCollection FFunctions;

	internal FunctionsForm FDesignerForm;
	protected internal bool Disposed_;

	//Required by the component designer
	private void InitializeComponent () => Components = new Container();

	internal void CommonCreate () {
		FFunctions = new EkUDFCollection(this);
		FDesignerForm = null;
	}

	//Overriden to dispose all the Components
	protected override void Dispose (bool Disposing) {
		if ((Disposing) && (Components != null)) {
			Components.Dispose();
		}
		base.Dispose(Disposing);
	}

	protected internal int GetCount () {
		return Functions.Count;
	}

	public virtual void Destroy () {
		if (Disposed_) {
			return;
		}
		// Component.Dispose runs Dispose(true), which also disposes the internal container. The
		// flag makes later calls return early.
		base.Dispose();
		Disposed_ = true;
	}

	//Overloaded Constructors
	public EkUDFList () {
		InitializeComponent();
		CommonCreate();
	}

	public EkUDFList (IContainer Container) {
		//Required to support the Container->Add or Remove mtehods
		Container.Add(this);
		InitializeComponent();
		CommonCreate();
	}

	/// <summary>
	/// Name must not be null. Both sides are trimmed and upper-cased, so " sum " matches "Sum". The
	/// index of the first match is returned, or -1 if none matches, and entries with null names are
	/// skipped.
	/// </summary>
	public int FindFunction (string Name) {
		Name = Name.ToUpper().Trim();
		var Result = -1;
		var FuncCount = Functions.Count;
		for (var Index = 0; Index < FuncCount; Index++) {
			var AName = Functions[Index].FunctionName;
			if ((AName != null) && (string.Compare(Name,AName.Trim().ToUpper()) == 0)) {
				Result = Index;
				break;
			}
		}
		return Result;
	}

	[System.ComponentModel.Browsable(false)]
	public int Count => GetCount();

	[System.ComponentModel.Browsable(false)]
	public FunctionsForm DesignerForm {
		get {
			return FDesignerForm;
		}
		set {
			FDesignerForm = value;
		}
	}

	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[System.ComponentModel.Browsable(false)]
	public EkUDFCollection Functions {
		get {
			return FFunctions;
		}
		set {
			FFunctions = value;
		}
	}
}
