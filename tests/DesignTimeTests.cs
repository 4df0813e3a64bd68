/*
 * Runs EkUDFList and the report in a real DesignSurface whose root is a plain component. OpenForm
 * reaches FunctionsForm only through the list designer's "Functions ..." verb. The tests check
 * that the form is reused for a list, that adds and deletes go through the host and the change
 * service, that line choices and renames stay in step with the designer, and that window bounds
 * persist in settings. A fake editor service drives the Lang and Charset drop-down editors from a
 * PropertyGrid.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using EkFunc;
using EkFuncListForm;
using Xunit;
using Report = CyleTecReport.CyleTec;

namespace CyleTec.Tests
{
	public class DesignTimeTests
	{
		// Mono's Form designer takes every selected component for a Control: the root here is a plain one
		[Designer(typeof(RootDesigner), typeof(IRootDesigner))]
		public class Root : Component { }

		public class RootDesigner : ComponentDesigner, IRootDesigner
		{
			public ViewTechnology[] SupportedTechnologies => new[] { ViewTechnology.Default };
			public object GetView(ViewTechnology technology) => null;
		}

		/// <summary>
		/// A new surface per call, so tests share no container; BeginLoad creates the Root
		/// component.
		/// </summary>
		static IDesignerHost NewHost()
		{
			var surface = new DesignSurface();
			surface.BeginLoad(typeof(Root));
			return (IDesignerHost)surface.GetService(typeof(IDesignerHost));
		}

		static FunctionsForm OpenForm(IDesignerHost host, EkUDFList list)
		{
			// Single throws unless exactly one verb has this text; the form comes back through
			// DesignerForm, which the verb sets.
			var verb = host.GetDesigner(list).Verbs.Cast<DesignerVerb>().Single(v => v.Text == "Functions ...");
			verb.Invoke();
			return list.DesignerForm;
		}

		[Fact]
		public void VerbOpensOneFormNamedAfterTheList()
		{
			var host = NewHost();
			var list = (EkUDFList)host.CreateComponent(typeof(EkUDFList), "udfList1");
			var form = OpenForm(host, list);
			// The title is the list's ToString plus " Functions", and a second invocation returns
			// the same open form.
			Assert.Equal(list + " Functions", form.Text);
			Assert.True(form.Visible);
			Assert.Same(form, OpenForm(host, list));
			Assert.Single(Application.OpenForms.OfType<FunctionsForm>(), f => f.ParentComponent == list);
			form.Close();
		}

		[Fact]
		public void AddAndDeleteGoThroughHostAndList()
		{
			var host = NewHost();
			var list = (EkUDFList)host.CreateComponent(typeof(EkUDFList));
			var form = OpenForm(host, list);
			var changes = 0;
			((IComponentChangeService)host.GetService(typeof(IComponentChangeService))).ComponentChanged += (s, e) => changes += e.Component == list && e.Member.Name == "Functions" ? 1 : 0;
			form.AddButton.PerformClick();
			var udf = list.Functions[0];
			// The added function is sited in the host's container, and after the delete its Site
			// is null.
			Assert.Same(host.Container, udf.Site.Container);
			Assert.Equal(1, form.FunctionList.Items.Count);
			form.DeleteButton.PerformClick();
			Assert.Equal(0, list.Functions.Count);
			Assert.Null(udf.Site);
			Assert.Equal(0, form.FunctionList.Items.Count);
			Assert.Equal(2, changes);
			form.Close();
		}

		[Fact]
		public void ChoosingSelectsAndRenamingUpdatesTheLine()
		{
			var host = NewHost();
			var list = (EkUDFList)host.CreateComponent(typeof(EkUDFList));
			var form = OpenForm(host, list);
			form.AddButton.PerformClick();
			form.AddButton.PerformClick();
			form.FunctionList.SelectedIndex = 0;
			var selection = (ISelectionService)host.GetService(typeof(ISelectionService));
			Assert.Same(list.Functions[0], selection.PrimarySelection);
			TypeDescriptor.GetProperties(list.Functions[1])["FunctionName"].SetValue(list.Functions[1], "Twice");
			Assert.Equal("Twice", form.FunctionList.Items[1]);
			form.Close();
		}

		[Fact]
		public void FormOpensWhereItWasClosed()
		{
			var settings = SelriTia.Properties.Settings.Default;
			// Preset bounds must be used when the form opens, and the bounds it closes with must
			// be written back.
			settings.WindowLocation = new Point(10, 20);
			settings.WindowSize = new Size(300, 200);
			var host = NewHost();
			var list = (EkUDFList)host.CreateComponent(typeof(EkUDFList));
			var form = OpenForm(host, list);
			Assert.Equal(new Rectangle(10, 20, 300, 200), form.Bounds);
			form.Bounds = new Rectangle(123, 45, 321, 234);
			form.Close();
			Assert.Null(list.DesignerForm);
			Assert.Equal(new Point(123, 45), settings.WindowLocation);
			Assert.Equal(new Size(321, 234), settings.WindowSize);
		}

		/// <summary>
		/// Fake that returns itself as IWindowsFormsEditorService; DropDownControl records the item
		/// texts, selects item Choice and sets Escape to false, and dialogs are cancelled.
		/// </summary>
		class EditorService : IServiceProvider, IWindowsFormsEditorService
		{
			public string[] Items;
			public int Choice;
			public object GetService(Type serviceType) => serviceType == typeof(IWindowsFormsEditorService) ? this : null;
			public void DropDownControl(Control control)
			{
				var view = (AldaTec.EkCharsetListBox)control;
				Items = view.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
				_ = view.Handle; // the drop-down shows it
				view.SelectedItems.Clear();
				view.Items[Choice].Selected = true;
				view.Escape = false;
			}
			public void CloseDropDown() { }
			public DialogResult ShowDialog(Form dialog) => DialogResult.Cancel;
		}

		[Theory]
		[InlineData("Lang", typeof(AldaTec.LangEditor))]
		[InlineData("Charset", typeof(AldaTec.CharsetEditor))]
		public void EditorListsItsTableAndSetsTheChoice(string property, Type editorType)
		{
			var report = (Report)NewHost().CreateComponent(typeof(Report));
			var table = property == "Lang" ? BraviTo.BraviTo.EkLanguageIDs : BraviTo.BraviTo.EkFontCharsets;
			var grid = new PropertyGrid { SelectedObject = report };
			var root = grid.SelectedGridItem;
			// Walks up to the root grid item, then searches its categories' children for the
			// property's label.
			while (root.Parent != null)
				root = root.Parent;
			var item = root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).Single(i => i.Label == property);
			var editor = (UITypeEditor)item.PropertyDescriptor.GetEditor(typeof(UITypeEditor));
			Assert.IsType(editorType, editor);
			// Choosing the last entry checks both ends: every name listed in order, and the value
			// stored.
			var service = new EditorService { Choice = table.Length - 1 };
			// EditValue gets no type descriptor context, only the fake service.
			var value = editor.EditValue(null, service, item.Value);
			item.PropertyDescriptor.SetValue(report, value);
			Assert.Equal(table.Select(p => p.Name), service.Items);
			Assert.Equal(table[table.Length - 1].Value, Convert.ToInt32(item.PropertyDescriptor.GetValue(report)));
		}
	}
}
