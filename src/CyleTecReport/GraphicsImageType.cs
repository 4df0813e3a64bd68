/*
 * Byte-sized enum with two image kinds: WMF as 0, EMF as 1.
 */
namespace CyleTecReport
{
	public enum GraphicsImageType : byte
	{
		WMF = 0,
		EMF = 1
	}
}
