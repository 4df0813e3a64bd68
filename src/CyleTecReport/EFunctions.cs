/*
 * Int-valued codes grouped into families by prefix; the families reuse the same numbers instead of
 * keeping them apart.
 */
namespace CyleTecReport
{
	public enum EFunctions : int
	{
		vcSUM					=	-1,
		vcCNT					=	-2,
		vcAVG					=	-3,
		vcif_RET_VAR			=	-22,
		vcsysIIF				=	-62,
		vcsysIIFARG1			=	-66,
		vcsysIIFARG2			=	-67,
		vcsysIIFARG3			=	-68,

		/// <summary>
		/// vcif_INIT_SCAN repeats vcAVG's -3, and -2 is shared by vcCNT, vcif_RET_CID and udfrCID,
		/// so Enum.ToString on such a value can give any of those names.
		/// </summary>
		vcif_INIT_SCAN			=	-3,
		vcif_INIT_SCANEND		=	-4,
		vcif_INIT_SCANENTRY		=	-11,
		vcif_INIT_SCANFOOTER	=	-12,
		vcif_INIT_IF			=	-23,
		vcif_INIT_IFEND			=	-24,
		vcif_INIT_ELSE			=	-25,
		vcif_INIT_ELSIF			=	-27,

		vcif_RET_SCANENTRY		=	1,
		vcif_RET_SCANFOOTER		=	2,
		vcif_RET_SCANEND		=	3,
		vcif_RET_IF				=	4,
		vcif_RET_ELSE			=	5,
		vcif_RET_IFEND			=	6,
		vcif_RET_ELSIF			=	7,
		vcif_RET_CID			=	-2,

		udfrENoName				=	-5,
		udfrEHint				=	-13,
		udfrCID					=	-2,
		udfrnDataField			=	-1,
		udfrTEkReportVariable	=	0,
		udfrTUDF				=	1,
		udfrCINT				=	2,
		udfrCSTR				=	3,
		udfrCDOUBLE				=	4,
		udfrCANY				=	5,

		vcCOPY					=	-101,
		vcSUBSTR				=	-102,
		vcSTRPOS				=	-103,
		vcSUBSTR_INIT			=	-104,
		vcSUBSTR_NEXT			=	-105,
		vcSUBSTR_FIN			=	-106,
		vcSTRCOLUMNMAX			=	-107
	}
}
