/*
 * Checks how pictures are written into RTF output: FIMG of a byte[] column or of a path variable,
 * an image-returning user function, and the OnImageFormat hook, plus direct checks of the image
 * format, border and colour-table helpers. Run feeds an ASCII template through SetTemplateBuffer
 * and ExecuteStream and returns the whole output, because a border adds a colour table ahead of
 * the body. Images come from Image40x20 and Encoded, so every expected picw/pich and
 * picwgoal/pichgoal value follows from 40 x 20 pixels at the chosen dpi.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using AldaTec;
using BraviTo;
using EkFunc;
using Xunit;

namespace CyleTec.Tests
{
	public class PictureTests
	{
		/// <summary>
		/// Template prefix with no colour table of its own, so the tests can see the colortbl group
		/// the report adds when a border needs a colour.
		/// </summary>
		const string Head = "{\\rtf1\\ansi{\\fonttbl{\\f0 Arial;}}\\f0 ";
		// a 40 x 20 image at 96 dpi is 1058 x 529 hundredths of a mm and 600 x 300 twips
		const string Emf96 = "{\\pict\\emfblip\\picw1058\\pich529\\picwgoal600\\pichgoal300 ";

		// the whole output: a picture changes the colour table
		static string Run(CyleTecReport.CyleTec r, string template)
		{
			// The length passed must match the buffer; the templates here are plain ASCII.
			byte[] b = Encoding.ASCII.GetBytes(template);
			r.SetTemplateBuffer(b, b.Length);
			var ms = new MemoryStream();
			r.ExecuteStream(ms);
			// Picture data is hex-dumped into the RTF, so the whole output decodes as ASCII text.
			return Encoding.ASCII.GetString(ms.ToArray());
		}

		/// <summary>
		/// SetResolution changes only the stored dpi, not the pixel count, so the physical size the
		/// report computes scales inversely with dpi. The caller owns and disposes the bitmap.
		/// </summary>
		static Bitmap Image40x20(float dpi)
		{
			var b = new Bitmap(40, 20);
			b.SetResolution(dpi, dpi);
			using (var g = Graphics.FromImage(b))
				g.Clear(Color.Red);
			return b;
		}

		/// <summary>
		/// Returns the raw bytes a byte[] column or an image file would hold; the bitmap is
		/// disposed once saved, and the byte array stays valid.
		/// </summary>
		static byte[] Encoded(ImageFormat format)
		{
			using (var b = Image40x20(96))
			{
				var ms = new MemoryStream();
				b.Save(ms, format);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// One table under alias A with a single PNG row in column Photo, so FIMG(A:Photo) resolves
		/// to that image.
		/// </summary>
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
			// In the C# string each pair of backslashes becomes one pair in the template, which
			// delimits the FIMG field.
			string o = Run(PhotoReport(), Head + "\\\\FIMG(A:Photo)\\\\\\par}");
			int p = o.IndexOf(Emf96);
			// p > 0 rather than >= 0 because the output always starts with the RTF header.
			Assert.True(p > 0, o);
			// the stand-in's metafile: EMR_HEADER of 108 bytes, then EMR_EOF, hex-dumped
			Assert.StartsWith("010000006C000000", o.Substring(p + Emf96.Length));
		}

		[Fact]
		public void FimgOfAPathVariableWritesAWmfGroupWhenWmfCompatible()
		{
			// A GUID in the name keeps concurrent runs from sharing the file.
			string path = Path.Combine(Path.GetTempPath(), "cyletec-picture-" + Guid.NewGuid().ToString("N") + ".bmp");
			File.WriteAllBytes(path, Encoded(ImageFormat.Bmp));
			try
			{
				var r = new CyleTecReport.CyleTec(new Container());
				// With this option the picture goes out as a wmetafile8 group instead of emfblip,
				// with the same size values.
				r.eoGraphicsWmfCompatible = true;
				r.CreateVar("Logo", path);
				string o = Run(r, Head + "\\\\FIMG(Logo)\\\\\\par}");
				Assert.Contains("{\\pict\\wmetafile8\\picw1058\\pich529\\picwgoal600\\pichgoal300 0100090000031A", o);
			}
			finally
			{
				// Runs even when an assertion fails.
				File.Delete(path);
			}
		}

		[Fact]
		public void FimgOfAMissingFileWritesCantLoadFile()
		{
			var r = new CyleTecReport.CyleTec(new Container());
			r.CreateVar("Logo", "/nonexistent/logo.png");
			string o = Run(r, Head + "\\\\FIMG(Logo)\\\\\\par}");
			// The message takes the place of the field, and no picture group is written.
			Assert.Contains("Can't load file /nonexistent/logo.png", o);
			Assert.DoesNotContain("\\pict", o);
		}

		[Fact]
		public void OnImageFormatGetsTheFormatIndexAndScalesAndBordersThePicture()
		{
			var r = PhotoReport();
			int index = -1;
			// The handler receives the second FIMG argument as FormatIndex and can change the
			// format before the picture is written.
			r.OnImageFormat += e =>
			{
				index = e.FormatIndex;
				// Halving ScaleX halves both goals (600 x 300 to 300 x 150), because the format is
				// proportional by default; picw/pich keep the natural size.
				e.ImageFormat.ScaleX = 50;
				// A 1-point width gives brdrw20 twips. Colour 12 is added as colour-table entry 1,
				// which is why brdrcf1 appears.
				e.ImageFormat.SetBorderType(EkImageBorderType.brDouble, 1, 12);
			};
			string o = Run(r, Head + "\\\\FIMG(A:Photo,3)\\\\\\par}");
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
			// The function returns an Image at 192 dpi, which is written the same way as a FIMG
			// picture.
			f.OnCalculate += (s, e) => e.UDFResult = Image40x20(192);
			list.Functions.Add(f);
			r.UDFList = list;
			string o = Run(r, Head + "\\\\Logo()\\\\\\par}");
			// at 192 dpi the same 40 x 20 pixels are half as large
			Assert.Contains("{\\pict\\emfblip\\picw529\\pich265\\picwgoal300\\pichgoal150 ", o);
		}

		[Fact]
		public void ABorderColourOutsideTheStandardColoursIsColourZero()
		{
			var r = PhotoReport();
			// Colour 16 lies outside the standard colours, so black is added as entry 1 instead.
			r.OnImageFormat += e => e.ImageFormat.SetBorderType(EkImageBorderType.brSingle, 1, 16);
			string o = Run(r, Head + "\\\\FIMG(A:Photo)\\\\\\par}");
			Assert.Contains("{\\colortbl;\\red0\\green0\\blue0;}", o);
			Assert.Contains("\\brdrs\\brdrw20\\brdrcf1 ", o);
		}

		[Fact]
		public void AnIndexedImageIsMeasuredAndDrawnThroughACopy()
		{
			var r = new CyleTecReport.CyleTec(new Container());
			var t = new DataTable();
			t.Columns.Add("Photo", typeof(byte[]));
			// A GIF decodes to an indexed pixel format, yet the expected output matches the PNG
			// case, metafile header included.
			t.Rows.Add(new object[] { Encoded(ImageFormat.Gif) });
			r.ReportData.Add(t, "A");
			string o = Run(r, Head + "\\\\FIMG(A:Photo)\\\\\\par}");
			Assert.Contains(Emf96 + "010000006C000000", o);
		}

		static EkImageFormat Format40x20()
		{
			// 40 x 20 pixels with a natural size of 1058 x 529, the same values as Emf96.
			return new EkImageFormat(40, 20, 1058, 529);
		}

		[Fact]
		public void FitScaleScalesBothSidesFromTheCurrentScaleWhenProportional()
		{
			var f = Format40x20();
			// 20 / 40 gives ScaleX 50, so SizeXmm = 1058 x 0.5 = 529; the format is proportional,
			// so Y follows: 50 %, 10 px and 264.5.
			f.FitScaleToX(20);
			Assert.Equal(new double[] { 50, 20, 529, 50, 10, 264.5 }, new double[] { f.ScaleX, f.SizeX, f.SizeXmm, f.ScaleY, f.SizeY, f.SizeYmm });
			// 30 px over the 40 px width gives 75 %, and the height follows to 15.
			f.FitScaleToX(30);
			Assert.Equal(new double[] { 75, 30, 75, 15 }, new double[] { f.ScaleX, f.SizeX, f.ScaleY, f.SizeY });
			// Fitting the height to its natural 20 px brings both sides back to 100 %.
			f.FitScaleToY(20);
			Assert.Equal(new double[] { 100, 40, 100, 20 }, new double[] { f.ScaleX, f.SizeX, f.ScaleY, f.SizeY });
		}

		[Fact]
		public void ScaleXLeavesTheHeightWhenNotProportional()
		{
			var f = Format40x20();
			f.Proportional = false;
			// 200 % doubles the width in pixels and in mm (1058 to 2116), while Y stays at 100 %.
			f.ScaleX = 200;
			Assert.Equal(new double[] { 200, 80, 2116, 100, 20, 529 }, new double[] { f.ScaleX, f.SizeX, f.SizeXmm, f.ScaleY, f.SizeY, f.SizeYmm });
		}

		[Fact]
		public void SizeXmmSetsTheScaleByItsRatio()
		{
			var f = Format40x20();
			// 2116 / 1058 = 2, so ScaleX becomes 200 and the height follows to 40 px and 1058.
			f.SizeXmm = 2116;
			Assert.Equal(new double[] { 200, 80, 200, 40, 1058 }, new double[] { f.ScaleX, f.SizeX, f.ScaleY, f.SizeY, f.SizeYmm });
		}

		[Fact]
		public void BorderWidthIsCappedAtThreeAndAHalfAndRoundsToNone()
		{
			var f = Format40x20();
			// A width of 5 is capped at 3.5, and 3.5 x 20 = 70 twips.
			f.SetBorderType(EkImageBorderType.brThick, 5, 3);
			Assert.Equal(70, f.BorderTwips);
			Assert.Equal(EkImageBorderType.brThick, f.Border.BrType);
			// 0.02 x 20 = 0.4 twips rounds to 0, which turns the border type to none.
			f.SetBorderType(EkImageBorderType.brThick, 0.02f, 3);
			Assert.Equal(EkImageBorderType.brNone, f.Border.BrType);
		}

		[Fact]
		public void EkColorPacksRedGreenBlueAsBgr()
		{
			var c = new EkColor();
			// The low byte is red, then green, then blue, as in a Windows COLORREF.
			c.color = (EkColorType)0x00332211;
			Assert.Equal(new byte[] { 0x11, 0x22, 0x33 }, new byte[] { c.r, c.g, c.b });
			c.b = 0x44;
			// Setting b rewrites only the third byte and leaves red and green as they were.
			Assert.Equal(0x00442211, (int)c.color);
		}

		[Fact]
		public void UseColorStartsWithTheAutoColourAndReusesAnEntry()
		{
			var l = new EkColorStringList();
			// Entry 0 is kept as ';' for the auto colour, so the first colour used gets index 1; a
			// repeated string returns its existing index instead of adding a new entry.
			Assert.Equal(1, l.UseColor("\\red1\\green2\\blue3;"));
			Assert.Equal(2, l.UseColor("\\red4\\green5\\blue6;"));
			Assert.Equal(1, l.UseColor("\\red1\\green2\\blue3;"));
			Assert.Equal(";", l[0]);
		}
	}
}
