/*
 * Int-coded symbol kinds; three are negative and value 1 is unused.
 */
namespace CyleTecReport
{
	public enum EkSymbolTypes : int
	{
		SYMPARAMSTR		=	-2,
		SYMRPARAMSTR	=	-1,
		PARAMSTR		=	0,
		CONSTSTR		=	2,
		VARSTR			=	3,
		NUMSTR			=	4,
		DATESTR			=	5,
		EXECSTR			=	-15
	}
}
