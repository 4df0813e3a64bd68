/*
 * Holds the fixed tables of the report expression language: block keywords as integer constants,
 * operator symbols, the system names those symbols map to, the built-in functions with argument
 * limits and result kinds, and an 8 by 8 table of flags. EkMathIDs and EkSysIDs line up by Value,
 * so an operator symbol leads to the system name with the same Value, and every such name appears
 * in EkBaseFunctionsArr with a negative Id. The tables are readonly instance fields, so each
 * EkRules instance builds its own copies.
 */
using System.ComponentModel.Design;
using BraviTo;

namespace BraviTo
{
	/// <summary>
	/// EKBaseFunctionIDs
	/// </summary>  
	public struct EKBaseFunctionIDs
	{
		public int Id;
		public string Name;
		public int ArgMin;
		public int ArgMax;
		public EkUDFResultType ResultType;
		
		public EKBaseFunctionIDs(int Id, string Name, int ArgMin, int ArgMax, EkUDFResultType ResultType)
		{
			this.Id = Id;
			this.Name = Name;
			this.ArgMin = ArgMin;
			this.ArgMax = ArgMax;
			this.ResultType = ResultType;
		}
	}
	
	/// <summary>
	/// EkRules constants
	/// </summary>   
	public struct EkIdentMapEntry
	{
		/// <summary>
		/// In both tables below, Value equals the entry's index, and the same Value links a symbol
		/// to its system name.
		/// </summary>
		public int Value;
		public string Name;
		
		public EkIdentMapEntry(int Value, string Name)
		{
			this.Value = Value;
			this.Name = Name;
		}
	}
	
	internal class EkRules
	{
		/// <summary>
		/// Eight block keywords numbered 0 to 7, the same count as each dimension of
		/// EkBaseLangControl.
		/// </summary>
		public const int eklngScan = 0;
		public const int eklngScanEntry = 1;
		public const int eklngScanFooter = 2;
		public const int eklngEndScan = 3;
		public const int eklngIf = 4;
		public const int eklngElse = 5;
		public const int eklngEndIf = 6;
		public const int eklngElsIf = 7;
		
		/// <summary>
		/// Two-character operators come before the one-character operators they begin with: "&lt;="
		/// and "&lt;&gt;" precede "&lt;", and "!=" precedes "!". The unary forms have their own
		/// symbols, "u-" and "u+", separate from binary "-" and "+".
		/// </summary>
		public readonly EkIdentMapEntry[] EkMathIDs = new EkIdentMapEntry[19] 
			{
				new EkIdentMapEntry(0, "&&"), 
				new EkIdentMapEntry(1, "||"), 
				new EkIdentMapEntry(2, "<="), 
				new EkIdentMapEntry(3, "=>"), 
				new EkIdentMapEntry(4, ">="), 
				new EkIdentMapEntry(5, "<>"), 
				new EkIdentMapEntry(6, "!="), 
				new EkIdentMapEntry(7, "u-"),
				new EkIdentMapEntry(8, "u+"),
				new EkIdentMapEntry(9, "!"),
				new EkIdentMapEntry(10, "*"),
				new EkIdentMapEntry(11, "/"),
				new EkIdentMapEntry(12, "%"),
				new EkIdentMapEntry(13, "+"),
				new EkIdentMapEntry(14, "-"),
				new EkIdentMapEntry(15, ">"),
				new EkIdentMapEntry(16, "<"),
				new EkIdentMapEntry(17, "="),
				new EkIdentMapEntry(18, ":=")
			};
		
		/// <summary>
		/// Two pairs of symbols share a name: "=&gt;" and "&gt;=" both give SYS_GTEQ, and
		/// "&lt;&gt;" and "!=" both give SYS_NOTEQ, so the 19 symbols map to 17 distinct names.
		/// </summary>
		public readonly EkIdentMapEntry[] EkSysIDs = new EkIdentMapEntry[19] 
			{
				new EkIdentMapEntry(0, "SYS_AND"), 
				new EkIdentMapEntry(1, "SYS_OR"), 
				new EkIdentMapEntry(2, "SYS_LTEQ"), 
				new EkIdentMapEntry(3, "SYS_GTEQ"), 
				new EkIdentMapEntry(4, "SYS_GTEQ"), 
				new EkIdentMapEntry(5, "SYS_NOTEQ"), 
				new EkIdentMapEntry(6, "SYS_NOTEQ"),
				new EkIdentMapEntry(7, "SYS_UMINUS"), 
				new EkIdentMapEntry(8, "SYS_UPLUS"), 
				new EkIdentMapEntry(9, "SYS_NOT"), 
				new EkIdentMapEntry(10, "SYS_MULT"), 
				new EkIdentMapEntry(11, "SYS_DIV"), 
				new EkIdentMapEntry(12, "SYS_PERCENT"), 
				new EkIdentMapEntry(13, "SYS_ADD"), 
				new EkIdentMapEntry(14, "SYS_SUB"), 
				new EkIdentMapEntry(15, "SYS_GT"), 
				new EkIdentMapEntry(16, "SYS_LT"), 
				new EkIdentMapEntry(17, "SYS_EQ"), 
				new EkIdentMapEntry(18, "SYS_LET")
			};
		
		/// <summary>
		/// Ids run from -1 down to -68 with no gaps, so Id -k sits at index k - 1; for example,
		/// SYS_ADD (-16) is at index 15. VAR allows 1 to 10000 arguments, NOW, DATE and TIME take
		/// none, and IIF takes exactly three. ResultType is udfrNil for SUM, CTN, CTS, VAR, SET,
		/// NEXT, PRIOR, FIRST, LAST and SYS_LET, and udfrEkReportVariable for all others.
		/// </summary>
		public readonly EKBaseFunctionIDs[] EkBaseFunctionsArr = new EKBaseFunctionIDs[] 
			{
				new EKBaseFunctionIDs( -1, "SUM", 2, 3, EkUDFResultType.udfrNil)
				, new EKBaseFunctionIDs(-2, "CTN", 2, 3, EkUDFResultType.udfrNil)
				, new EKBaseFunctionIDs(-3, "CTS", 2, 3, EkUDFResultType.udfrNil)
				, new EKBaseFunctionIDs(-4, "VAR", 1, 10000, EkUDFResultType.udfrNil)
				, new EKBaseFunctionIDs(-5, "SYS_AND", 2, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-6, "SYS_OR", 2, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-7, "SYS_LTEQ", 2, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-8, "SYS_GTEQ", 2, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-9, "SYS_NOTEQ", 2, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-10, "SYS_UMINUS", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-11, "SYS_UPLUS", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-12, "SYS_NOT", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-13, "SYS_MULT", 2, 2 ,EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-14, "SYS_DIV", 2, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-15, "SYS_PERCENT", 2, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-16, "SYS_ADD", 2, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-17, "SYS_SUB", 2, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-18, "SYS_GT", 2, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-19, "SYS_LT", 2, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-20, "IF", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-21, "WHILE", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-22, "", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-23, "SYS_EQ", 2, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-24, "SET", 2, 2, EkUDFResultType.udfrNil)
				, new EKBaseFunctionIDs(-25, "TRIM", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-26, "MID", 2, 3, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-27, "SUBSTR", 2, 3, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-28, "COPY", 2, 3, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-29, "UPPER", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-30, "LOWER", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-31, "STR", 1, 3, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-32, "VAL", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-33, "EOF", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-34, "BOF", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-35, "NEXT", 1, 1, EkUDFResultType.udfrNil)
				, new EKBaseFunctionIDs(-36, "PRIOR", 1, 1, EkUDFResultType.udfrNil)
				, new EKBaseFunctionIDs(-37, "FIRST", 1, 1, EkUDFResultType.udfrNil)
				, new EKBaseFunctionIDs(-38, "LAST", 1, 1, EkUDFResultType.udfrNil)
				, new EKBaseFunctionIDs(-39, "INT", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-40, "FRAC", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-41, "ROUND", 1, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-42, "NOW", 0, 0, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-43, "DATE", 0, 0, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-44, "TIME", 0, 0, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-45, "DATETOSTR", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-46, "DATETIMETOSTR", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-47, "TIMETOSTR", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-48, "STRTODATE", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-49, "STRTODATETIME", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-50, "STRTOTIME", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-51, "YEAR", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-52, "MONTH", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-53, "DAY", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-54, "SYEAR", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-55, "SMONTH", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-56, "SDAY", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-57, "DTOS", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-58, "STOD", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-59, "FORMATFLOAT", 2, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-60, "POWER", 2, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-61, "INTPOWER", 2, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-62, "IIF", 3, 3, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-63, "ELSIF", 1, 1, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-64, "POS", 2, 2, EkUDFResultType.udfrEkReportVariable)
				, new EKBaseFunctionIDs(-65, "SYS_LET", 2, 2, EkUDFResultType.udfrNil)
			        , new EKBaseFunctionIDs(-66, "SYS_IIF_TEST", 1, 1, EkUDFResultType.udfrEkReportVariable)
			        , new EKBaseFunctionIDs(-67, "SYS_IIF_TRUE", 1, 1, EkUDFResultType.udfrEkReportVariable)
			        , new EKBaseFunctionIDs(-68, "SYS_IIF_FALSE", 1, 1, EkUDFResultType.udfrEkReportVariable)
			};

		/// <summary>
		/// Row and column counts are both 8, matching the eight block keyword constants. Columns 0
		/// and 4 are true in every row, and the diagonal is false only at rows 1, 2 and 5.
		/// </summary>
		public readonly bool[,] EkBaseLangControl = new bool[8, 8] 
			{
				{true, true, true, true, true, false, false, false}, 
				{true, false, true, true, true, false, false, false}, 
				{true, false, false, true, true, false, false, false},
				{true, false, false, true, true, true, true, true},
				{true, false, false, false, true, true, true, true},
				{true, false, false, false, true, false, true, false},
				{true, true, true, true, true, true, true, false},
				{true, false, false, false, true, true, true, true}
			};
	}
}
