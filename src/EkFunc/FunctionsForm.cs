namespace EkFuncListForm
{
	public class FunctionsForm : System.Windows.Forms.Form
	{
	}
}
