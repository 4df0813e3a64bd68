/*
 * Callback signature taking a sender object and EkUDFEventArgs, returning nothing.
 */
using AldaTec;

namespace EkFunc
{
	public delegate void EkUDFOnCalculate(object Sender, EkUDFEventArgs e);
}
