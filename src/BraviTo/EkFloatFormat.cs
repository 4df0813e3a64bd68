/*
 * Byte codes choosing how a floating-point number is formatted when shown.
 */
using AldaTec;
namespace BraviTo
{
	public enum EkFloatFormat : byte
	{	
		ffGeneral	= 0,
		ffExponent	= 1,
		ffFixed		= 2,
		ffNumber	= 3,
		ffCurrency	= 4
	}
}
