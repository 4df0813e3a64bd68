namespace CyleTecStream
{
	public class EkStream
	{
	}
}
