/*
 * Callback signature that receives image format arguments and returns nothing.
 */
namespace CyleTecReport
{
	public delegate void EkOnImageFormat(EkImageFormatArgs e);
}
