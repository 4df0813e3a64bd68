/*
 * Byte codes for a value's type: unknown, string, number, boolean, date-time.
 */
using AldaTec;
namespace BraviTo
{
	public enum EkDataType : byte
	{	
		ekdtUnknown		= 0,
		ekdtString		= 1,
		ekdtNumber		= 2,
		ekdtBoolean		= 3,
		ekdtDateTime	= 4
	}
}
