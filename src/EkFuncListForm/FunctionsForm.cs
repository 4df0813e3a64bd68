/*
 * Window that edits the Functions collection of the EkUDFList in ParentComponent through
 * OwnerDesigner's host and services. Line i of FunctionList shows Functions[i], so every change to
 * the collection is matched by one to the lines at the same index. Add and Delete are wrapped in
 * OnComponentChanging and OnComponentChanged for the Functions property, and the new or removed
 * EkUDF is created or destroyed through the host. Choosing a line selects that function in the
 * designer's selection service, and SelectedChanged rewrites a line after a rename. Window bounds
 * are read from settings on creation and saved, along with clearing the list's DesignerForm, when
 * the form closes.
 */
namespace EkFuncListForm;

using System;
using System.ComponentModel;
using System.Windows.Forms;
using EkFunc;

public class FunctionsForm : Form {
	public IComponent ParentComponent;
	public EkUDFListDesigner OwnerDesigner;
	internal ListBox FunctionList;
	internal Button AddButton;
	internal Button DeleteButton;

	/// <summary>
	/// ParentComponent must be an EkUDFList; otherwise the as-cast gives null and reading Functions
	/// throws.
	/// </summary>
	internal EkUDFCollection Functions => (ParentComponent as EkUDFList).Functions;

	public FunctionsForm () {
		FunctionList = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
		AddButton = new Button { Text = "Add", Dock = DockStyle.Top };
		DeleteButton = new Button { Text = "Delete", Dock = DockStyle.Top };
		var Buttons = new Panel { Dock = DockStyle.Right, Width = 90 };
		// WinForms docks controls in reverse order of the collection, so Add ends up above Delete,
		// and the panel takes its right edge before the list fills the rest.
		Buttons.Controls.Add(DeleteButton);
		Buttons.Controls.Add(AddButton);
		Controls.Add(FunctionList);
		Controls.Add(Buttons);
		FunctionList.SelectedIndexChanged += FunctionList_SelectedIndexChanged;
		AddButton.Click += (sender,e) => AddFunction();
		DeleteButton.Click += (sender,e) => DeleteFunction();
		// Manual placement so the Location from settings is used.
		StartPosition = FormStartPosition.Manual;
		Location = SelriTia.Properties.Settings.Default.WindowLocation;
		Size = SelriTia.Properties.Settings.Default.WindowSize;
	}

	protected override void OnLoad (EventArgs e) {
		base.OnLoad(e);
		foreach (EkUDF Udf in Functions) {
			FunctionList.Items.Add(Udf.FunctionName ?? "");
		}
	}

	internal void FunctionList_SelectedIndexChanged (object sender,EventArgs e) {
		if (FunctionList.SelectedIndex >= 0) {
			// With no selection service, nothing is selected.
			OwnerDesigner.selectionService?.SetSelectedComponents(new object[] { Functions[FunctionList.SelectedIndex] });
		}
	}

	internal void AddFunction () {
		var Member = TypeDescriptor.GetProperties(ParentComponent)["Functions"];
		OwnerDesigner.changeService?.OnComponentChanging(ParentComponent,Member);
		// CreateComponent sites the new function in the host's container, between the changing and
		// changed notices, so listeners see one change to Functions.
		var Udf = (EkUDF)OwnerDesigner.host.CreateComponent(typeof(EkUDF));
		Functions.Add(Udf);
		OwnerDesigner.changeService?.OnComponentChanged(ParentComponent,Member,null,null);
		// The new line gets the new last index, and selecting it also selects the function in the
		// designer.
		FunctionList.SelectedIndex = FunctionList.Items.Add(Udf.FunctionName ?? "");
	}

	internal void DeleteFunction () {
		var Index = FunctionList.SelectedIndex;
		if (Index < 0) {
			return;
		}
		var Udf = Functions[Index];
		var Member = TypeDescriptor.GetProperties(ParentComponent)["Functions"];
		OwnerDesigner.changeService?.OnComponentChanging(ParentComponent,Member);
		Functions.Remove(Udf);
		// Removed from the collection first, then destroyed, which unsites it.
		OwnerDesigner.host.DestroyComponent(Udf);
		OwnerDesigner.changeService?.OnComponentChanged(ParentComponent,Member,null,null);
		FunctionList.Items.RemoveAt(Index);
		// Reselects the same index, or the previous line when the last one went: 3 lines, delete
		// index 2, select 1; deleting the only line gives -1 and no selection.
		FunctionList.SelectedIndex = Math.Min(Index,FunctionList.Items.Count - 1);
	}

	public void SelectedChanged (int index) {
		// Indexes outside the list are ignored.
		if ((index < 0) || (index >= FunctionList.Items.Count)) {
			return;
		}
		FunctionList.Items[index] = Functions[index].FunctionName ?? "";
		FunctionList.SelectedIndex = index;
	}

	protected override void OnFormClosed (FormClosedEventArgs e) {
		(ParentComponent as EkUDFList).DesignerForm = null;
		SelriTia.Properties.Settings.Default.WindowLocation = Location;
		SelriTia.Properties.Settings.Default.WindowSize = Size;
		SelriTia.Properties.Settings.Default.Save();
		base.OnFormClosed(e);
	}
}
