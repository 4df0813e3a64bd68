/*
 * Declares the format descriptors for report fields. EkFieldFormat groups five integer settings,
 * and EkBaseFormatIDs describes one named format with its argument-count limits, accepted argument
 * kinds and EkFloatFormat style. EkFormats holds the table of twelve such formats and the
 * image-border kinds.
 */
using System.ComponentModel.Design;
using BraviTo;

namespace BraviTo
{
	/// <summary>
	/// EkFormats
	/// </summary>  
	public struct EkFieldFormat
	{
		public int FmtNumber;
		public int Precision;
		public int Decimals;
		public int ImgFmt;
		public int NDtStr;
		
		public EkFieldFormat(int FmtNumber, int Precision, int Decimals, int ImgFmt, int NDtStr)
		{
			this.FmtNumber = FmtNumber;
			this.Precision = Precision;
			this.Decimals = Decimals;
			this.ImgFmt = ImgFmt;
			this.NDtStr = NDtStr;
		}
	}	

	/// <summary>
	/// EkFormats constants 
	/// </summary>  
	public struct EkBaseFormatIDs
	{
		public int Id;
		public string Name;
		public int ArgMin;
		public int ArgMax;
		public EkUDFResultType[] ArgType;
		public bool IsFloat;
		public EkFloatFormat FloatFormat;
		
		public EkBaseFormatIDs(int Id, string Name, int ArgMin, int ArgMax, EkUDFResultType[] ArgType, bool IsFloat, EkFloatFormat FloatFormat)
		{
			this.Id = Id;
			this.Name = Name;
			this.ArgMin = ArgMin;
			this.ArgMax = ArgMax;
			this.ArgType = ArgType;
			this.IsFloat = IsFloat;
			this.FloatFormat = FloatFormat;
		}
	}
	
	internal class EkFormats
	{
		/// <summary>
		/// EkImageBorderType
		/// </summary>  
		public enum EkImageBorderType : byte
		{
			/// <summary>
			/// The enum declares only its bounds. The border kinds themselves are the br byte
			/// constants below, brNone (0) to brHair (6), which all lie within these bounds.
			/// </summary>
			MinValue = brNone,
			MaxValue = brHair
		}
		
		/// <summary>
		/// EkImageBorder
		/// </summary>  
		public struct EkImageBorder
		{
			public EkImageBorderType BrType;
			public float Width;
			public ushort ColorIndex;
			
			public EkImageBorder(EkImageBorderType BrType, float Width, ushort ColorIndex)
			{
				this.BrType = BrType;
				this.Width = Width;
				this.ColorIndex = ColorIndex;
			}
		}
		
		public const byte brNone = 0;
		public const byte brSingle = 1;
		public const byte brDouble = 2;
		public const byte brThick = 3;
		public const byte brShadow = 4;
		public const byte brDot = 5;
		public const byte brHair = 6;
		
		/// <summary>
		/// Each entry's Id equals its index in the array, 0 to 11, so an Id can index the array
		/// directly. IsFloat is true only for FEXP, FFIX, FNUM, FCUR, FFIXR and FNUMR, each paired
		/// with its EkFloatFormat. FDTM is the only entry with ArgMin 2, and FIMG the only one
		/// listing two argument kinds.
		/// </summary>
		public readonly EkBaseFormatIDs[] EkBaseFormatsArr = new EkBaseFormatIDs[12] 
		{
 			new EkBaseFormatIDs(0, "NOFORMAT", 1, 1, new EkUDFResultType[0], false, EkFloatFormat.ffGeneral), 
 			new EkBaseFormatIDs(1, "FEXP", 1, 2, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, true, EkFloatFormat.ffExponent), 
 			new EkBaseFormatIDs(2, "FFIX", 1, 2, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, true, EkFloatFormat.ffFixed), 
 			new EkBaseFormatIDs(3, "FNUM", 1, 2, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, true, EkFloatFormat.ffNumber), 
 			new EkBaseFormatIDs(4, "FCUR", 1, 2, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, true, EkFloatFormat.ffCurrency), 
 			new EkBaseFormatIDs(5, "FIMG", 1, 2, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable, EkUDFResultType.udfrImage}, false, EkFloatFormat.ffGeneral),
 			new EkBaseFormatIDs(6, "FLNK", 1, 1, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, false, EkFloatFormat.ffGeneral),
 			new EkBaseFormatIDs(7, "FFIXR", 1, 2, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, true, EkFloatFormat.ffFixed), 
 			new EkBaseFormatIDs(8, "FNUMR", 1, 2, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, true, EkFloatFormat.ffNumber),
 			new EkBaseFormatIDs(9, "FDTM", 2, 2, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, false, EkFloatFormat.ffGeneral),
 			new EkBaseFormatIDs(10, "FBOOL", 1, 1, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, false, EkFloatFormat.ffGeneral),
 			new EkBaseFormatIDs(11, "FRTF", 1, 1, new EkUDFResultType[]{EkUDFResultType.udfrEkReportVariable}, false, EkFloatFormat.ffGeneral)
 		};		
	}
}
