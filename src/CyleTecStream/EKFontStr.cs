/*
 * One parsed font table entry: its number, remaining text and theme prefix.
 */
using System.Runtime.InteropServices;

namespace CyleTecStream
{
	[StructLayout(LayoutKind.Sequential)]
	public struct EKFontStr
	{
		public uint n;
		public string text;
		public string theme;
	}
}
