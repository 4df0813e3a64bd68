/*
 * Sequential record of two 64-bit numbers and an int id.
 */
using System.Runtime.InteropServices;

namespace AldaTec
{
	[StructLayout(LayoutKind.Sequential)]
	public struct EkOutTabRec
	{
		public long	n1;
		public long	n2;
		public int	id;
	}
}
