/*
 * Image border styles; MinValue and MaxValue alias the range 0 to 6.
 */
namespace AldaTec
{
	public enum EkImageBorderType : byte
	{
		brNone	= 0,
		brSingle	= 1,
		brDouble	= 2,
		brThick	= 3,
		brShadow	= 4,
		brDot		= 5,
		brHair	= 6,
		MinValue	= 0,
		MaxValue	= 6
	}
}
