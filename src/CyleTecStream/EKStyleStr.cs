/*
 * One stylesheet entry: number, kind code, text after the number, name, and a pending-rewrite
 * flag.
 */
using System.Runtime.InteropServices;

namespace CyleTecStream
{
	[StructLayout(LayoutKind.Sequential)]
	public struct EKStyleStr
	{
		public uint n;
		public byte t;
		public string text;
		public string stylename;
		public bool isnew;
	}
}
