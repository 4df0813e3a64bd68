/*
 * Pairs an old number with the new number that replaces it.
 */
using System.Runtime.InteropServices;

namespace CyleTecStream
{
	[StructLayout(LayoutKind.Sequential)]
	public struct EKReplCell
	{
		public int old;
		public int new_;
	}
}
