/*
 * Image border as style, float width and color index, fields sequential.
 */
using System.Runtime.InteropServices;

namespace AldaTec
{
	[StructLayout(LayoutKind.Sequential)]
	public struct EkImageBorder
	{
		public EkImageBorderType BrType;
		public float Width;
		public ushort ColorIndex;
	}
}
