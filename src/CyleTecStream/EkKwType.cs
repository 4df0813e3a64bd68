/*
 * Byte codes classifying a token: none, group open or close, destination, keyword, or character
 * kinds.
 */
namespace CyleTecStream
{
	public enum EKkwType : byte
	{
		kwNone		= 0,
		kwOpen		= 1,
		kwClose		= 2,
		kwKeyDest	= 3,
		kwKeyWord	= 4,
		kwKeyChar	= 5,
		kwHexChar	= 6,
		kwChar		= 7
	}
}
