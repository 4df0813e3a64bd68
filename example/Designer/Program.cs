namespace Designer;

using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using EkFunc;

// The host's part of design time: a design surface holding a report and a function list,
// a property grid on the selected component and a button for each of its designer verbs.
static class Program {
	// Mono's Form designer takes every selected component for a Control: the root here is a plain one
	[Designer(typeof(RootDesigner),typeof(IRootDesigner))]
	public class Root : Component {
	}

	public class RootDesigner : ComponentDesigner, IRootDesigner {
		public ViewTechnology[] SupportedTechnologies => new[] { ViewTechnology.Default };
		public object GetView (ViewTechnology technology) => null;
	}

	[STAThread]
	static void Main () {
		var surface = new DesignSurface();
		surface.BeginLoad(typeof(Root));
		var host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
		var selection = (ISelectionService)surface.GetService(typeof(ISelectionService));
		var components = new ListBox { Dock = DockStyle.Left, Width = 160 };
		components.Items.Add(host.CreateComponent(typeof(CyleTecReport.CyleTec),"cyleTec1"));
		components.Items.Add(host.CreateComponent(typeof(EkUDFList),"ekUDFList1"));
		var grid = new PropertyGrid { Dock = DockStyle.Fill };
		var verbs = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36 };
		EventHandler Choose = (sender,e) => selection.SetSelectedComponents(new[] { components.SelectedItem });
		components.SelectedIndexChanged += Choose;
		components.Click += Choose;
		selection.SelectionChanged += (sender,e) => {
			grid.SelectedObject = selection.PrimarySelection;
			verbs.Controls.Clear();
			if (selection.PrimarySelection is IComponent Component) {
				foreach (DesignerVerb Verb in host.GetDesigner(Component).Verbs) {
					var Button = new Button { Text = Verb.Text, AutoSize = true };
					Button.Click += (s,a) => Verb.Invoke();
					verbs.Controls.Add(Button);
				}
			}
		};
		var form = new Form { Text = "CyleTec design time", Width = 640, Height = 520 };
		form.Controls.Add(grid);
		form.Controls.Add(components);
		form.Controls.Add(verbs);
		components.SelectedIndex = 0;
		Application.Run(form);
	}
}
