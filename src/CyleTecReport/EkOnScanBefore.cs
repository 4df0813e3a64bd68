/*
 * Callback signature that receives the scan information and returns nothing.
 */
namespace CyleTecReport
{
	public delegate void EkOnScanBefore(EkScanInfo ScanInfo);
}
