/*
 * Byte codes for the kind of result: none, report variable, image, stream.
 */
using AldaTec;

namespace BraviTo
{
	public enum EkUDFResultType : byte
	{
		udfrNil							=	0,
		udfrEkReportVariable			=	1,
		udfrImage						=	2,
		udfrMemoryStream				=	3
	}
}
