/*
 * Int-based enum with no members, so values come only from casts.
 */
namespace AldaTec
{
	public enum EkColorType : int
	{
	}
}
