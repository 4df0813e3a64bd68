/*
 * Byte enumeration of three rc kinds: data, simple and not-text.
 */
namespace AldaTec
{
	public enum EkRcTypes : byte
	{
		rcdata		=	0,
		rcsimple	=	1,
		rcnottext	=	2
	}
}
