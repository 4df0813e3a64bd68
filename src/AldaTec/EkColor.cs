/*
 * Holds a color whose three byte channels pack into one EkColorType value, ArrayList-based lists
 * in which the color list hands out indices for strings, and an image format that keeps pixel
 * size, scale percent and millimeter size in step. Each scale or millimeter setter on the image
 * format derives a ratio p of new to old value and multiplies the matching size fields by it.
 * While Proportional is true the other axis is scaled by the same p. The border setter caps the
 * width and turns it into a byte BorderTwips value.
 */
using System;
using System.Collections;
using System.ComponentModel;
using BraviTo;


namespace AldaTec
{
public class EkColor
{
	internal byte fr;
	internal byte fg;
	internal byte fb;

	[Browsable(false)]
	public byte r
	{
		get { return fr; }
		set { SetFr(value); }
	}
	
		[Browsable(false)]
	public byte g
	{
		get { return fg; }
		set { SetFg(value); }
	}
	
		[Browsable(false)]
	public byte b
	{
		get { return fb; }
		set { SetFb(value); }
	}
	
		[Browsable(false)]
	public EkColorType color
	{
		get { return GetColor(); }
		set { SetColor(value); }
	}

	public EkColor()
	{
		fr = 0;
		fg = 0;
		fb = 0;
	}
	
	protected internal EkColorType GetColor()
	{
		// Blue goes in bits 16-23, green in bits 8-15 and red in bits 0-7; r=0x12, g=0x34, b=0x56
		// gives 0x563412.
		return (EkColorType) ((fb << 16)|(fg << 8)|(fr));
	}

	protected internal void SetColor(EkColorType Value)
	{
		// Reverses GetColor by masking each byte back out; any bits above the low 24 are dropped.
		fb = (byte) (((int)Value & 0xFF0000) >> 16);
		fg = (byte) (((int)Value & 0x00FF00) >> 8);
		fr = (byte) ((int)Value & 0x0000FF);
	}
	
	protected internal void SetFr(byte Value)
	{
		if (Value == fr) return;
		fr = Value;
	}
	
	protected internal void SetFg(byte Value)
	{
		if (Value == fg) return;
		fg = Value;
	}

	protected internal void SetFb(byte Value)
	{
		if (Value == fb) return;
		fb = Value;
	}
}

public class EkFontStringList: ArrayList
{
	public EkFontStringList() : base()
	{
	}
	
	public EkFontStringList(int capacity) : base(capacity)
	{
	}

	public EkFontStringList(ICollection c) : base(c)
	{
	}

}

public class EkColorStringList: ArrayList
{
	public EkColorStringList() : base()
	{
	}

	public EkColorStringList(int capacity) : base(capacity)
	{
	}
	
	public EkColorStringList(ICollection c) : base(c)
	{
	}
	
	/// <summary>
	/// Returns the index of s, found by IndexOf value equality, or appends s and returns its new
	/// index.
	/// </summary>
	public int UseColor(string s)
	{
		int i;
		
		i = IndexOf(s);
		
		if (i == -1)
		{
			// On an empty list a ";" entry is put in slot 0 first, so the first real string gets
			// index 1.
			if (Count == 0) Add(";");
			i = Add(s);
		}
		return i;
	}
}

public class EkImageFormat
{
	internal double FSizeXmm;
	internal double FSizeYmm;
	internal ushort FSizeX;
	internal ushort FSizeY;
	internal ushort FScaleX;
	internal ushort FScaleY;
	internal EkImageBorder FBorder;
	internal byte FBorderTwips;
	internal bool FProportional;

	[Browsable(false)]
	public ushort SizeX
	{
		get { return FSizeX; }
	}
	
	[Browsable(false)]
	public ushort SizeY
	{
		get { return FSizeY; }
	}
	
	[Browsable(false)]
	public ushort ScaleX
	{
		get { return FScaleX; }
		set { SetScaleX(value); }
	}

	[Browsable(false)]
	public ushort ScaleY
	{
		get { return FScaleY; }
		set { SetScaleY(value); }
	}

	[Browsable(false)]
	public double SizeXmm
	{
		get { return FSizeXmm; }
		set { SetSizeXmm(value); }
	}

	[Browsable(false)]
	public double SizeYmm
	{
		get { return FSizeYmm; }
		set { SetSizeYmm(value); }
	}

	[Browsable(false)]
	public EkImageBorder Border
	{
		get { return FBorder; }
	}

	[Browsable(false)]
	public byte BorderTwips
	{
		get { return FBorderTwips; }
	}

	[Browsable(false)]
	public bool Proportional
	{
		get { return FProportional; }
		set { FProportional = value; }
	}

	public EkImageFormat(ushort x, ushort y, double Xmm, double Ymm)
	{
		FSizeX = x;
		FSizeY = y;
		// Scale starts at 100, so pixel and millimeter sizes passed in count as the 100 percent
		// state.
		FScaleX = 100;
		FScaleY = 100;
		FProportional = true;
		FSizeXmm = Xmm;
		SizeYmm = Ymm;
		FBorder.BrType = EkImageBorderType.brNone;
		FBorder.Width = 0;
		FBorder.ColorIndex = 0;
	}

	protected internal void SetScaleX(ushort Value)
	{
		double p;
		
		// The scale is kept at least 1. p is new over old scale: ScaleX 100 to 50 gives p=0.5, so
		// SizeX 200 becomes 100 and SizeXmm halves, and with Proportional ScaleY, SizeY and
		// SizeYmm halve too.
		if (Value < 1) Value = 1;
		p = (double) Value / FScaleX;
		FScaleX = Value;
		FSizeX = (ushort) System.Math.Round(FSizeX * p);
		FSizeXmm = FSizeXmm * p;
		if (FProportional)
		{
			FScaleY = (ushort) System.Math.Round(FScaleY * p);
			FSizeY = (ushort) System.Math.Round(FSizeY * p);
			FSizeYmm = FSizeYmm * p;
		}
	}
	
	protected internal void SetScaleY(ushort Value)
	{
		double p;

		if (Value < 1) Value = 1;
		p = (double) Value / FScaleY;
		FScaleY = Value;
		FSizeY = (ushort) System.Math.Round(FSizeY * p);
		FSizeYmm = FSizeYmm * p;
		if (FProportional)
		{
			FScaleX = (ushort) System.Math.Round(FScaleX * p);
			FSizeX = (ushort) System.Math.Round(FSizeX * p);
			FSizeXmm = FSizeXmm * p;
		}
	}

	protected internal void SetSizeXmm(double Value)
	{
		double p;

		// Non-positive or unchanged values are ignored. When the stored size is 0, p is 1, so only
		// the millimeter value changes.
		if (Value <= 0 || Value == FSizeXmm) return;
		
		if (FSizeXmm > 0) p = Value / FSizeXmm;
		else p = 1;
		 
		FSizeXmm = Value;
		FSizeX = (ushort) System.Math.Round(FSizeX * p);
		FScaleX = (ushort) System.Math.Round(FScaleX * p);
		if (FProportional) 
		{
			FSizeYmm = FSizeYmm * p;
			FSizeY = (ushort) System.Math.Round(FSizeY * p);
			FScaleY = (ushort) System.Math.Round(FScaleY * p);
		}
	}

	protected internal void SetSizeYmm(double Value)
	{
		double p;

		if (Value <= 0 || Value == FSizeYmm) return;
		
		if (FSizeYmm > 0) p = Value / FSizeYmm;
		else p = 1;
		 
		FSizeYmm = Value;
		FSizeY = (ushort) System.Math.Round(FSizeY * p);
		FScaleY = (ushort) System.Math.Round(FScaleY * p);
		if (FProportional) 
		{
			FSizeXmm = FSizeXmm * p;
			FSizeX = (ushort) System.Math.Round(FSizeX * p);
			FScaleX = (ushort) System.Math.Round(FScaleX * p);
		}
	}
	
	protected internal void SetBorder(EkImageBorder Value)
	{
		byte b;
		
		FBorder.BrType = Value.BrType;
		// Width is capped at 3.5 and BorderTwips is round(20 × width): 1.25 gives 25. A width
		// under 0.025 rounds to 0 and forces brNone.
		if (Value.Width > 3.5) Value.Width = (float) 3.5;
		FBorder.Width = Value.Width;
		b = (byte) (System.Math.Round(20.0 * Value.Width));
		if (b > 75) b = 75;
		FBorderTwips = b;
		if (b == 0) FBorder.BrType = EkImageBorderType.brNone;
		FBorder.ColorIndex = Value.ColorIndex;
	}

	public void FitScaleToX(ushort x)
	{
		double p;
		ushort scale;
		
		if (x < 1) x = 1;
		// Scales the current scale by wanted over current pixel width: SizeX 400, ScaleX 100 and
		// x=200 give scale 50, and SetScaleX then makes SizeX 200.
		p = (double) x / FSizeX;
		scale = (ushort) System.Math.Round(FScaleX * p);
		SetScaleX(scale);
	}
	
	public void FitScaleToY(ushort y)
	{
		double p;
		ushort scale;
		
		if (y < 1) y = 1;
		p = (double) y / FSizeY;
		scale = (ushort) System.Math.Round(FScaleY * p);
		SetScaleY(scale);
	}
	
	public void SetSizeXY(ushort x, ushort y, double Xmm, double Ymm)
	{
		// Sets the sizes directly with both scales back at 100, without ratios; Proportional and
		// the border are left unchanged.
		FSizeX = x;
		FSizeY = y;
		FScaleX = 100;
		FScaleY = 100;
		FSizeXmm = Xmm;
		FSizeYmm = Ymm;
	}

	public void SetBorderType(EkImageBorderType BrType, float BrWidth, ushort ColorIndex)
	{
		EkImageBorder BrCpy;
	
		// Builds a border value and passes it through SetBorder so the width cap and the twips
		// step apply.
		BrCpy.BrType = BrType;
		BrCpy.Width = BrWidth;
		BrCpy.ColorIndex = ColorIndex;
		SetBorder(BrCpy);
	}
}

}
