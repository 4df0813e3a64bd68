/*
 * Pairs an integer value with a name, fields kept in declared order.
 */
using System.Runtime.InteropServices;

namespace BraviTo
{
	[StructLayout(LayoutKind.Sequential)]
	public struct ValuePair
	{
		public int Value;
		public string Name;
	}
}
