/*
 * Names the three orders of day, month and year in a date.
 */
using BraviTo;

namespace AldaTec
{
	public enum EkDateOrder : byte
	{
		doMDY	= 0,
		doDMY	= 1,
		doYMD	= 2
	}
}
