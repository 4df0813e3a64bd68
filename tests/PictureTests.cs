using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using AldaTec;
using BraviTo;
using EkFunc;
using Xunit;

namespace CyleTec.Tests
{
	public class PictureTests
	{
		const string Head = "{\\rtf1\\ansi{\\fonttbl{\\f0 Arial;}}\\f0 ";
		// a 40 x 20 image at 96 dpi is 1058 x 529 hundredths of a mm and 600 x 300 twips
		const string Emf96 = "{\\pict\\emfblip\\picw1058\\pich529\\picwgoal600\\pichgoal300 ";

		static Bitmap Image40x20(float dpi)
		{
			var b = new Bitmap(40, 20);
			b.SetResolution(dpi, dpi);
			using (var g = Graphics.FromImage(b))
				g.Clear(Color.Red);
			return b;
		}

		static byte[] Encoded(ImageFormat format, float dpi = 96)
		{
			using (var b = Image40x20(dpi))
			{
				var ms = new MemoryStream();
				b.Save(ms, format);
				return ms.ToArray();
			}
		}

		static CyleTecReport.CyleTec PhotoReport()
		{
			var r = new CyleTecReport.CyleTec(new Container());
			var t = new DataTable();
			t.Columns.Add("Photo", typeof(byte[]));
			t.Rows.Add(new object[] { Encoded(ImageFormat.Png) });
			r.ReportData.Add(t, "A");
			return r;
		}

		[Fact]
		public void FimgOfAByteColumnWritesAnEmfGroupOfTheImageSize()
		{
			string o = ReportTests.Run(PhotoReport(), Head + "\\\\FIMG(A:Photo)\\\\\\par}");
			int p = o.IndexOf(Emf96);
			Assert.True(p > 0, o);
			// the stand-in's metafile: EMR_HEADER of 108 bytes, then EMR_EOF, hex-dumped
			Assert.StartsWith("010000006C000000", o.Substring(p + Emf96.Length));
		}

		[Fact]
		public void FimgOfAPathVariableWritesAWmfGroupWhenWmfCompatible()
		{
			string path = Path.Combine(Path.GetTempPath(), "cyletec-picture-" + Guid.NewGuid().ToString("N") + ".bmp");
			File.WriteAllBytes(path, Encoded(ImageFormat.Bmp));
			try
			{
				var r = new CyleTecReport.CyleTec(new Container());
				r.eoGraphicsWmfCompatible = true;
				r.CreateVar("Logo", path);
				string o = ReportTests.Run(r, Head + "\\\\FIMG(Logo)\\\\\\par}");
				Assert.Contains("{\\pict\\wmetafile8\\picw1058\\pich529\\picwgoal600\\pichgoal300 0100090000031A", o);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void FimgOfAMissingFileWritesCantLoadFile()
		{
			var r = new CyleTecReport.CyleTec(new Container());
			r.CreateVar("Logo", "/nonexistent/logo.png");
			string o = ReportTests.Run(r, Head + "\\\\FIMG(Logo)\\\\\\par}");
			Assert.Contains("Can't load file /nonexistent/logo.png", o);
			Assert.DoesNotContain("\\pict", o);
		}

		[Fact]
		public void OnImageFormatGetsTheFormatIndexAndScalesAndBordersThePicture()
		{
			var r = PhotoReport();
			int index = -1;
			r.OnImageFormat += e =>
			{
				index = e.FormatIndex;
				e.ImageFormat.ScaleX = 50;
				e.ImageFormat.SetBorderType(EkImageBorderType.brDouble, 1, 12);
			};
			string o = ReportTests.Run(r, Head + "\\\\FIMG(A:Photo,3)\\\\\\par}");
			Assert.Equal(3, index);
			Assert.Contains("{\\colortbl;\\red0\\green0\\blue255;}", o);
			Assert.Contains("\\picw1058\\pich529\\picwgoal300\\pichgoal150\\brdrdb\\brdrw20\\brdrcf1 ", o);
		}

		[Fact]
		public void AnImageFunctionIsWrittenAsAPicture()
		{
			var r = new CyleTecReport.CyleTec(new Container());
			var list = new EkUDFList();
			var f = new EkUDF();
			f.FunctionName = "Logo";
			f.ResultType = EkUDFResultType.udfrImage;
			f.OnCalculate += (s, e) => e.UDFResult = Image40x20(192);
			list.Functions.Add(f);
			r.UDFList = list;
			string o = ReportTests.Run(r, Head + "\\\\Logo()\\\\\\par}");
			// at 192 dpi the same 40 x 20 pixels are half as large
			Assert.Contains("{\\pict\\emfblip\\picw529\\pich265\\picwgoal300\\pichgoal150 ", o);
		}
	}
}
