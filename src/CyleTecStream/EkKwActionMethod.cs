/*
 * Byte codes for how a keyword is handled: skipped, saved, changed, run, read as a block, or
 * processed as a list table.
 */
namespace CyleTecStream
{
	public enum EKkwActionMethod : byte
	{
		amSkip					=	0,
		amSave					=	1,
		amSaveChange			=	2,
		amSaveRun				=	3,
		amSkipRun				=	4,
		amSkipBlock				=	5,
		amSaveBlock				=	6,
		amReadBlockRun			=	7,
		amSkipInTable			=	8,

		amProcessListTable		=	9,
		amProcessListOverrideTable	=	10
	}
}
