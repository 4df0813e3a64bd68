using System.ComponentModel;
using EkFunc;

namespace EkFuncListForm
{
	public class FunctionsForm : System.Windows.Forms.Form
	{
		public IComponent ParentComponent;
		public EkUDFListDesigner OwnerDesigner;

		public void SelectedChanged(int index)
		{
		}
	}
}
