using System;
using System.IO;
using AldaTec;

namespace CyleTecStream
{
	public class EkStream : IDisposable
	{
		public EkBaseRTFReport FOwner;
		public Stream OutStream;
		public EKFontStrings FontTable;
		public EKColorStrings ColorTable;
		public EKStyleStrings StyleTable;
		public long FLastParPosition = -1;
		public string FLastParDelimeter;

		public EkStream(EkBaseRTFReport Owner, Stream Source)
		{
			FOwner = Owner;
			FontTable = new EKFontStrings(this);
			ColorTable = new EKColorStrings(this);
			StyleTable = new EKStyleStrings(this);
		}

		public void Process()
		{
		}

		public void Write(string s)
		{
		}

		public void Dispose()
		{
		}
	}
}
