/*
 * Turns report data into RTF output. Field and variable values become language-tagged escaped
 * text, hyperlinks, embedded RTF memos or pictures. Each record is read from the command stream
 * with CmReadField, resolved against ReportData or VarList, and routed by the format number in
 * EkFieldFormat to a writer; most writers end by emitting the record's trailing RTF text (sout). A
 * picture is written as a header from GetImagePrefix, then a rendered metafile encoded by
 * ByteArr2HexArr, then a closing brace. SkipIifPart moves the stream past a conditional branch
 * while keeping the argument stack balanced.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using AldaTec;
using BraviTo;
using static AldaTec.AldaTec;

namespace CyleTecReport
{
    public partial class CyleTec : EkBaseRTFReport
    {

        /// <summary>
        /// Builds the opening of an RTF \pict group for the image: source size, target size,
        /// optional border and the border colour index. It ends with a space, so the hex data
        /// written next by WritePictureWMF or WritePictureEMF follows directly.
        /// </summary>
        protected internal string GetImagePrefix(System.Drawing.Image _image, byte ImgType, ref EkFieldFormat fmt)
        {
            string Result = "";
            Graphics graph;
            Bitmap bmp = null;
            try
            {
                // A Graphics is needed only to read the device resolution. If FromImage fails on
                // this image, a same-size 32bpp bitmap with the image's resolution stands in for
                // it.
                graph = Graphics.FromImage(_image);

            }
            catch
            {
                bmp = new Bitmap(_image.Width, _image.Height, PixelFormat.Format32bppArgb);
                bmp.SetResolution(_image.HorizontalResolution, _image.VerticalResolution);
                graph = Graphics.FromImage(bmp);
            }
            double dpix = graph.DpiX;
            double dpiy = graph.DpiY;
            graph.Dispose();
            if (bmp != null)
                bmp.Dispose();

            //   now we have image size in twips
            double sizexmm = _image.Width * 2540 / dpix;
            // 2540 per inch gives hundredths of a millimetre and 1440 per inch gives twips. For
            // example, 300 px at 96 DPI gives 7937.5 and 4500.
            double sizeymm = _image.Height * 2540 / dpiy;
            double sizextwips = _image.Width * 1440 / dpix;
            double sizeytwips = _image.Height * 1440 / dpiy;

            // Width and height are cast to UInt16, so pixel sizes above 65535 wrap in this object.
            EkImageFormat ImageFormat = new EkImageFormat((UInt16)_image.Width, (UInt16)_image.Height, sizexmm, sizeymm);
            // An optional handler may replace the format, for instance to change the printed size
            // or the border; fmt.ImgFmt tells it which image format slot is in use.
            if (FOnImageFormat != null)
            {
                EkImageFormatArgs Args = new EkImageFormatArgs();
                Args.FormatIndex = fmt.ImgFmt;
                Args.ImageFormat = ImageFormat;
                FOnImageFormat(Args);
                ImageFormat = Args.ImageFormat;
            }
            // A border colour index past the end of the colour table falls back to entry 0, so the
            // ColorTable lookup below stays in range.
            if (ImageFormat.Border.ColorIndex > ColorCount - 1)
            {
                ImageFormat.SetBorderType(ImageFormat.Border.BrType, ImageFormat.Border.Width, 0);
            }
            // When the handler asked for another physical size, the goal size in twips is scaled
            // by the same ratio. For example, SizeXmm doubled from 7937.5 to 15875 turns 4500
            // twips into 9000. Zero or negative sizes keep the natural size.
            if (ImageFormat.SizeXmm != sizexmm && ImageFormat.SizeXmm > 0)
                sizextwips = sizextwips * ImageFormat.SizeXmm / sizexmm;
            if (ImageFormat.SizeYmm != sizeymm && ImageFormat.SizeYmm > 0)
                sizeytwips = sizeytwips * ImageFormat.SizeYmm / sizeymm;
            // WMF output uses the \wmetafile8 picture type; every other value of ImgType is
            // written as an enhanced metafile.
            if (ImgType == (byte)GraphicsImageType.WMF)
            {
                Result = "{\\pict\\wmetafile8";
            }
            else
            {
                Result = "{\\pict\\emfblip";
            }

            // \picw and \pich carry the natural size in hundredths of a millimetre; \picwgoal and
            // \pichgoal carry the displayed size in twips.
            Result = Result + "\\picw" + Math.Round(sizexmm) + "\\pich" + Math.Round(sizeymm);
            Result = Result + "\\picwgoal" + Math.Round(sizextwips) + "\\pichgoal" + Math.Round(sizeytwips);
            string s;
            // Border types with no case here, brNone included, add no border style word.
            switch (ImageFormat.Border.BrType)
            {
                case EkImageBorderType.brSingle:
                    Result = Result + "\\brdrs";
                    break;
                case EkImageBorderType.brDouble:
                    Result = Result + "\\brdrdb";
                    break;
                case EkImageBorderType.brThick:
                    Result = Result + "\\brdrth";
                    break;
                case EkImageBorderType.brShadow:
                    Result = Result + "\\brdrsh";
                    break;
                case EkImageBorderType.brDot:
                    Result = Result + "\\brdrdot";
                    break;
                case EkImageBorderType.brHair:
                    Result = Result + "\\brdrhair";
                    break;
            }
            // The border colour is registered with RTFColor even when there is no border. UseColor
            // returns the colour table index that \brdrcf refers to.
            s = "\\red" + ColorTable[ImageFormat.Border.ColorIndex].r + "\\green" + ColorTable[ImageFormat.Border.ColorIndex].g + "\\blue" + ColorTable[ImageFormat.Border.ColorIndex].b + ";";
            int ci = RTFColor.UseColor(s);
            if (ImageFormat.Border.BrType != EkImageBorderType.brNone)
                Result = Result + "\\brdrw" + ImageFormat.BorderTwips.ToString().Trim() + "\\brdrcf" + ci.ToString().Trim();

            Result = Result + " ";
            return Result;
        }
        /// <summary>
        /// Encodes each source byte as two output bytes, high nibble first. Each nibble is an index
        /// into the 16-entry HexChar table; byte 0x3C, for example, looks up entries 3 and 12. A
        /// null or empty source yields an empty array, and the output is always twice the input
        /// length.
        /// </summary>
        protected internal Byte[] ByteArr2HexArr(Byte[] Source)
        {
            Byte[] HexChar = {48,49,50,51,52,53,54,55,56,57,65,66,67,68,69,70};
            int Limit = Source != null ? Source.Length : 0;
            Byte[] Dest = new Byte[Limit + Limit];
            uint i;

            for (i = 0; i <= (Limit - 1); i++)
            {
                Byte a = Source[i];
                Byte b = HexChar[(a & 0xF0) >> 4];
                Byte c = HexChar[(a & 0x0F)];
                Dest[i + i] = b;
                Dest[i + i + 1] = c;
            }
            return Dest;
        }

        /// <summary>
        /// Renders the image into an enhanced metafile and converts it with GdipEmfToWmfBits into
        /// Windows metafile bytes, returned hex-encoded for the \pict body. Every handle and
        /// Graphics made here is released before the method returns.
        /// </summary>
        protected internal unsafe Byte[] CreateRtfImageWMF(Image _image)
        {
            Graphics g = null;
            Bitmap bmp = null;
            try
            {
                try
                {
                    g = Graphics.FromImage(_image);
                }
                catch
                {
                    // This fallback bitmap serves only as the reference device for
                    // CreateEnhMetaFile; the picture itself is drawn from _image.
                    bmp = new Bitmap(_image.Width, _image.Height, PixelFormat.Format32bppArgb);
                    bmp.SetResolution(_image.HorizontalResolution, _image.VerticalResolution);
                    g = Graphics.FromImage(bmp);
                }

                IntPtr HDcRef = g.GetHdc();
                IntPtr HenHMetaRef = CreateEnhMetaFile(HDcRef, null, null, null);
                // The reference HDC must be released before this Graphics is disposed. The
                // metafile DC stays open for drawing.
                g.ReleaseHdc(HDcRef);
                g.Dispose();
                // теперь по этому HandleEMF создаем Graphics
                g = Graphics.FromHdc(HenHMetaRef);
                // рисуем на этом Graphics
                g.DrawImageUnscaled(_image, 0, 0);
                // Closing the metafile DC ends recording and yields the metafile handle that the
                // conversion and DeleteEnhMetaFile use.
                IntPtr HenHMeta = CloseEnhMetaFile(HenHMetaRef);

                Byte[] bytesFromEMFFile = null;
                // The first call passes a null buffer and only returns the size needed. The array
                // is then sized to it and the second call fills it.
                UInt32 sizeWMF = GdipEmfToWmfBits(HenHMeta, 0, bytesFromEMFFile, 8, EmfToWmfBitsFlags.EmfToWmfBitsFlagsDefault);
                Array.Resize(ref bytesFromEMFFile, (int)sizeWMF);
                GdipEmfToWmfBits(HenHMeta, sizeWMF, bytesFromEMFFile, 8, EmfToWmfBitsFlags.EmfToWmfBitsFlagsDefault);
                DeleteEnhMetaFile(HenHMeta);
                return ByteArr2HexArr(bytesFromEMFFile);
            }
            finally
            {
                if (g != null)
                {
                    g.Dispose();
                }
                if (bmp != null)
                {
                    bmp.Dispose();
                }
            }

        }
        /// <summary>
        /// Same rendering path as CreateRtfImageWMF, but it keeps the enhanced metafile as it is.
        /// The raw bytes come from GetEnhMetaFileBits in two calls (size query, then fill) and are
        /// hex-encoded.
        /// </summary>
        protected internal unsafe Byte[] CreateRtfImageEMF(Image _image)
        {
            Graphics g = null;
            Bitmap bmp = null;
            try
            {
                try
                {
                    g = Graphics.FromImage(_image);
                }
                catch
                {
                    bmp = new Bitmap(_image.Width, _image.Height, PixelFormat.Format32bppArgb);
                    bmp.SetResolution(_image.HorizontalResolution, _image.VerticalResolution);
                    g = Graphics.FromImage(bmp);
                }

                IntPtr HDcRef = g.GetHdc();
                IntPtr HenHMetaRef = CreateEnhMetaFile(HDcRef, null, null, null);
                g.ReleaseHdc(HDcRef);
                g.Dispose();
                // теперь по этому HandleEMF создаем Graphics
                g = Graphics.FromHdc(HenHMetaRef);
                // рисуем на этом Graphics
                g.DrawImageUnscaled(_image, 0, 0);
                IntPtr HenHMeta = CloseEnhMetaFile(HenHMetaRef);

                Byte[] bytesFromEMFFile = null;
                uint sizeEMF = GetEnhMetaFileBits(HenHMeta, 0, bytesFromEMFFile);
                Array.Resize(ref bytesFromEMFFile, (int)sizeEMF);
                GetEnhMetaFileBits(HenHMeta, sizeEMF, bytesFromEMFFile);
                DeleteEnhMetaFile(HenHMeta);
                return ByteArr2HexArr(bytesFromEMFFile);
            }
            finally
            {
                if (g != null)
                {
                    g.Dispose();
                }
                if (bmp != null)
                {
                    bmp.Dispose();
                }
            }

        }
        /// <summary>
        /// Writes a complete WMF \pict group: prefix, hex data, closing brace. An image with zero
        /// width or height writes nothing at all, not even the brace.
        /// </summary>
        protected internal void WritePictureWMF(Image b1, ref EkFieldFormat fmt)
        {
            if ((b1.Width == 0) || (b1.Height == 0))
            {
                return;
            }
            wr(GetImagePrefix(b1, ((byte)GraphicsImageType.WMF), ref fmt));
            Byte[] ss4 = CreateRtfImageWMF(b1);
            wrBlock(ss4, 0, ss4 != null ? ss4.Length : 0);
            wr("}");
            ss4 = null;
        }
        /// <summary>
        /// EMF counterpart of WritePictureWMF, with the same zero-size skip and the same prefix,
        /// data, brace order.
        /// </summary>
        protected internal void WritePictureEMF(Image b1, ref EkFieldFormat fmt)
        {
            if ((b1.Width == 0) || (b1.Height == 0))
            {
                return;
            }
            wr(GetImagePrefix(b1, ((byte)GraphicsImageType.EMF), ref fmt));
            Byte[] ss4 = CreateRtfImageEMF(b1);
            wrBlock(ss4, 0, ss4 != null ? ss4.Length : 0);
            wr("}");
            ss4 = null;
        }
        /// <summary>
        /// Decodes a binary field of the current data record as an image and writes it as a
        /// picture. eoGraphicsWmfCompatible chooses WMF or EMF. soutrtf is written afterwards even
        /// when the field is null or empty and no picture appears.
        /// </summary>
        protected internal void WriteGraphicRTF(int DataIndex, int FieldIndex, ref EkFieldFormat fmt, ref string soutrtf)
        {
            Image b1 = null;
            MemoryStream ms = null;
            Byte[] buf = null;
            try
            {
                buf = ReportData[DataIndex].GetItemByIndex(FieldIndex) as byte[];
                if ((buf != null ? buf.Length : 0) > 0)
                {
                    ms = new MemoryStream(buf);
                    // The stream stays referenced until the image is disposed in the finally
                    // block, which Image.FromStream requires while the image is in use.
                    b1 = Image.FromStream(ms);
                    if (eoGraphicsWmfCompatible)
                    {
                        WritePictureWMF(b1, ref fmt);
                    }
                    else
                    {
                        WritePictureEMF(b1, ref fmt);
                    }
                }
            }
            finally
            {
                if (b1 != null)
                {
                    b1.Dispose();
                }
                buf = null;
                ms = null;
            }
            wr(soutrtf);
        }
        /// <summary>
        /// Writes one data field according to its format number. Format 5 goes to the picture
        /// writer before the switch is reached.
        /// </summary>
        protected internal void WriteFieldRTF(int DataIndex, int FieldIndex, ref EkFieldFormat fmt, ref string soutrtf)
        {
            string s2, soutstr;
            string sLangRTF = Convert.ToString(Lang);
            if (fmt.FmtNumber == 5)
            {
                WriteGraphicRTF(DataIndex, FieldIndex, ref fmt, ref soutrtf);
                return;

            }
            switch (fmt.FmtNumber)
            {
                // These formats are all turned into text by GetFieldString, RTF-escaped, and
                // prefixed with \lang and the current language id, so each value carries its own
                // language tag.
                case 0:

                case 1:

                case 2:

                case 3:

                case 4:

                case 7:

                case 8:

                case 9:

                case 10:
                    {
                        s2 = GetFieldString(DataIndex, FieldIndex, fmt);
                        wr("\\lang" + sLangRTF + " " + txt2rtf(s2) + soutrtf);
                        break;
                    }
                // Hyperlink format: a null field value still produces a link, with empty text.
                case 6:
                    {
                        if (ReportData[DataIndex].GetItemByIndex(FieldIndex) != null)
                            WriteLink(ReportData[DataIndex].GetItemByIndex(FieldIndex).ToString(), ref soutrtf);
                        else
                            WriteLink("", ref soutrtf);
                        break;
                    }
                // Embedded RTF memo: the field text is inserted into the output as RTF rather than
                // escaped. eoKeepFrtfPar chooses between InsertRtfMemo and InsertRtfMemoPar.
                case 11:
                    {
                        soutstr = Convert.ToString(ReportData[DataIndex].GetItemByIndex(FieldIndex));
                        if (eoKeepFrtfPar) CyleTecStream.CyleTecStream.InsertRtfMemo(this, this.Outf, ref soutstr);
                        else CyleTecStream.CyleTecStream.InsertRtfMemoPar(this, this.Outf, ref soutstr);
                        wr(soutrtf);
                        break;
                    }
                // Any format number not listed here throws; the message uses the format's
                // registered name.
                default:
                    {
                        throw new System.Exception("Unknown format function " + FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].Name);
                    }
            }
            return;
        }
        /// <summary>
        /// Loads a picture from the file path in s and writes it. If loading fails, the escaped
        /// text "#Can't load file" plus the path is written in place of the picture. Through the
        /// ref, s then holds that message and soutrtf is appended to it.
        /// </summary>
        protected internal void WriteGraphicVarRTF(ref string s, ref EkFieldFormat fmt, ref string soutrtf)
        {
            Image b1 = null;
            try
            {
                b1 = Image.FromFile(s);
            }
            catch
            {
                s = txt2rtf("#Can't load file " + s) + soutrtf;
                wr(s);
                if (b1 != null)
                {
                    b1.Dispose();
                }
                return;
            }

            try
            {
                // The image is disposed in the finally block even if writing the picture throws.
                if (eoGraphicsWmfCompatible)
                {
                    WritePictureWMF(b1, ref fmt);
                }
                else
                {
                    WritePictureEMF(b1, ref fmt);
                }
            }
            finally
            {
                b1.Dispose();
            }
            wr(soutrtf);
        }
        /// <summary>
        /// Writes a variable or constant value that is already a string. Float formats are checked
        /// first, whatever their number, and go through MakeFloatString. The other formats are
        /// handled by the switch.
        /// </summary>
        protected internal void WriteVarRTF(ref string s, ref EkFieldFormat fmt, ref string soutrtf)
        {
            string sLangRTF = Convert.ToString(Lang);
            if (FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].IsFloat)
            {
                MakeFloatString(ref s, fmt);
                wr("\\lang" + sLangRTF + " " + txt2rtf(s) + soutrtf);
                return;
            }
            string s2, soutstr;
            switch (fmt.FmtNumber)
            {
                case 0:
                    {
                        wr("\\lang" + sLangRTF + " " + txt2rtf(s) + soutrtf);
                        break;
                    }
                case 5:
                    {
                        WriteGraphicVarRTF(ref s, ref fmt, ref soutrtf);
                        break;
                    }
                case 6:
                    {
                        WriteLink(s, ref soutrtf);
                        break;
                    }
                // Date format: the pattern comes from the command stream. A quoted pattern has its
                // first and last characters removed, so 'dd.MM' becomes dd.MM. An unquoted one is
                // taken as the name of a variable that holds the pattern. An empty pattern makes
                // DateTime.ToString use its default general format. s must parse as a date, or
                // Convert.ToDateTime throws.
                case 9:
                    {
                        s2 = CmGetString(fmt.NDtStr).Trim();
                        if (s2.Length > 0)
                        {
                            if (IsQuoted(s2))
                            {
                                soutstr = Copy(s2, 2, s2.Length - 2);
                            }
                            else
                            {
                                soutstr = VarByName(s2).AsString;
                            }
                        }
                        else
                        {
                            soutstr = "";
                        }

                        s = Convert.ToDateTime(s).ToString(soutstr);
                        wr("\\lang" + sLangRTF + " " + txt2rtf(s) + soutrtf);
                        break;
                    }

                // Boolean format: a value equal to TrueValue, or to "TRUE" in any letter case,
                // prints TrueValue; anything else prints FalseValue.
                case 10:
                    {
                        if ((s == TrueValue) || (s.ToUpper() == "TRUE"))
                        {
                            wr("\\lang" + sLangRTF + " " + txt2rtf(TrueValue) + soutrtf);

                        }
                        else
                        {
                            wr("\\lang" + sLangRTF + " " + txt2rtf(FalseValue) + soutrtf);

                        }
                        break;
                    }
                // The value is inserted as an RTF memo, and s may be changed through the ref.
                case 11:
                    {
                        if (eoKeepFrtfPar) CyleTecStream.CyleTecStream.InsertRtfMemo(this, this.Outf, ref s);
                        else CyleTecStream.CyleTecStream.InsertRtfMemoPar(this, this.Outf, ref s);
                        wr(soutrtf);
                        break;
                    }
                default:
                    {
                        throw new System.Exception("Unknown format function " + FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].Name);
                    }
            }
            return;
        }
        /// <summary>
        /// Writes a fixed RTF \info group holding author and document-comment entries.
        /// </summary>
        protected internal void CreateString()
        {
            string sdiscr = "{\\info{\\author This file was created with evaluation version of CYLETEC report components for .Net}{\\doccomm CYLETEC report components for .Net http://www.reportvendor.example}}";
            wr(sdiscr);

        }
        /// <summary>
        /// Reads the next field record and writes a constant of the kind given by i. Values of i
        /// not covered here consume the record but write nothing.
        /// </summary>
        protected internal void OutConst(int i)
        {
            EkRowContent R;
            R = new EkRowContent();
            CmReadField(ref R);
            string s2 = R.Field;
            string s;
            EkReportVariable constVar;
            switch (i)
            {
                // The string round-trips through a local report variable: text is set first, then
                // the data type is changed to number, and the text is read back. What is written
                // is that variable's string after the type change.
                case 2: // CONSTSTR
                    {
                        constVar = new EkReportVariable(this);
                        constVar.Local = true;
                        constVar.AsString = s2;
                        constVar.DataType = EkDataType.ekdtNumber;
                        s2 = constVar.AsString;
                        constVar = null;
                        WriteVarRTF(ref s2, ref R.fmt, ref R.sout);
                        break;
                    }
                case 3: // VARSTR
                    {
                        WriteVarRTF(ref s2, ref R.fmt, ref R.sout);
                        break;
                    }
                // An unformatted numeric constant gets format 10, so it takes whichever path
                // WriteVarRTF selects for that format.
                case 4: // NUMSTR
                    {
                        if (R.fmt.FmtNumber == 0)
                        {
                            R.fmt.FmtNumber = 10;
                        }
                        WriteVarRTF(ref s2, ref R.fmt, ref R.sout);
                        break;
                    }
                // A date constant is converted by DateConstToStr before it is formatted.
                case 5: // DATESTR
                    {
                        s = DateConstToStr(s2);
                        WriteVarRTF(ref s, ref R.fmt, ref R.sout);
                        break;
                    }
            }
            return;
        }
        /// <summary>
        /// Writes a resolved field record. A simple record without a data source writes stestf, or
        /// sout when eoClearMissedFields is set. A field whose data set is at end of file writes a
        /// space plus sout, so no value appears.
        /// </summary>
        protected internal void OutField(ref EkRowContent R)
        {

            if (R.DefinedType == EkRcTypes.rcsimple)
            {
                if (!eoClearMissedFields)
                {
                    wr(R.stestf);
                }
                else
                {
                    wr(R.sout);
                }




                return;
            }
            // Dalias is converted with CtoN into the index of the data set in ReportData.
            int dataindex = CtoN(R.Dalias);
            if (ReportData[dataindex].Eof())
            {
                wr(" " + R.sout);
                return;
            }
            WriteFieldRTF(dataindex, R.NField, ref R.fmt, ref R.sout);

            return;
        }

        /// <summary>
        /// Reads a field record and resolves it on first use. The resolved field number, type and
        /// flag are written back into the command stream, so later passes over the same record skip
        /// DefineFieldNumber.
        /// </summary>
        protected internal void OutAnyField()
        {
            EkRowContent R;
            R = new EkRowContent();
            CmReadField(ref R);
            if (!R.Defined)
            {
                DefineFieldNumber(ref R);
                R.Defined = true;
                // The stream is moved to CmPos so that CmUpdateField writes at that position
                // rather than after the record just read.
                CmStream.Position = CmPos;
                CmUpdateField(R.NField, R.DefinedType, R.Defined);
            }
            OutField(ref R);
        }
        /// <summary>
        /// Rewrites a numeric string with "." as decimal point into formatted text. The first "."
        /// becomes DecimalSeparator, so "12.5" becomes "12,5" when the separator is ",". The text
        /// is then parsed and formatted with FloatToStrF. Blank input, or input that fails to
        /// parse, is left as it is.
        /// </summary>
        protected internal void MakeFloatString(ref string s, EkFieldFormat fmt)
        {
            // s is float number in current (first) locale
            int p;
            if (s.Trim().Length > 0)
            {
                if (DecimalSeparator != ".")
                {
                    p = Pos(".", s);
                    if (p > 0)
                    {
                        // Pos is 1-based and StrReplace takes a 0-based index, hence p - 1.
                        StrReplace(ref s, p - 1, DecimalSeparator[0]);
                    }
                }
                double rr;
                bool ok;
                var NumFormat = (System.Globalization.NumberFormatInfo)(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone());
                AdjustFormatProvider(NumFormat, false);
                try
                {
                    rr = Convert.ToDouble(s, NumFormat);
                    ok = true;
                }
                catch
                {
                    ok = false;
                    rr = 0;

                }


                if (ok)
                {

                    s = FloatToStrF(rr, FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].FloatFormat, fmt.Precision, fmt.Decimals).Trim();
                    // With eoNumericFormatClearZero set, a value that ZeroOut accepts prints as an
                    // empty string.
                    if (ZeroOut(s) && eoNumericFormatClearZero)
                    {
                        s = "";
                        return;
                    }
                    // Formats 7 and 8 swap DecimalSeparator for DecimalRSeparator. A whole number
                    // with no separator gets DecimalRTerminator appended. If the digits after the
                    // separator are all zero they are dropped and the separator becomes the
                    // terminator: with p = 3, "12,00" is cut to "12," and its third character is
                    // replaced.
                    if ((fmt.FmtNumber == 7) || (fmt.FmtNumber == 8))
                    {
                        p = Pos(DecimalSeparator, s);
                        if (p == 0)
                        {
                            s = s + DecimalRTerminator;
                            return;
                        }
                        StrReplace(ref s, p - 1, DecimalRSeparator);
                        if (p < s.Length && Convert.ToInt32(Copy(s, p + 1, s.Length - p)) == 0)
                        {
                            s = Copy(s, 1, p);
                            StrReplace(ref s, p - 1, DecimalRTerminator);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Turns the field value of the current record into display text. A null value gives "",
        /// and a bool gives TrueValue or FalseValue. A DateTime is either formatted with the date
        /// pattern (format 9) or shortened to its date part. Other values are formatted by number
        /// format, date format or boolean format, and any other format number throws.
        /// </summary>
        protected internal string GetFieldString(int DataIndex, int FieldIndex, EkFieldFormat fmt)
        {
            string s2, soutstr;
            string s;
            int p;
            object var = ReportData[DataIndex].GetItemByIndex(FieldIndex);
            if (var == null)
                return "";
            if (var is bool)
            {
                s2 = (bool)var == false ? FalseValue : TrueValue;
                return s2;
            }
            if (var is DateTime)
            {
                if (fmt.FmtNumber == 9)
                {
                    s = CmGetString(fmt.NDtStr);
                    if (s.Trim().Length > 0)
                    {
                        if (IsQuoted(s))
                        {
                            soutstr = Copy(s, 2, s.Length - 2);
                        }
                        else
                        {
                            soutstr = VarByName(s).AsString;
                        }
                    }
                    else
                    {
                        soutstr = "";
                    }


                    s2 = ((DateTime)var).ToString(soutstr);
                }
                else
                {
                    // The default DateTime text is cut before its first space only when that space
                    // lies past position 8, which drops the time part. If the space is at position
                    // 11, the first 10 characters remain.
                    s2 = var.ToString();
                    p = Pos(" ", s2);
                    if (p > 8)
                    {
                        s2 = Copy(s2, 1, p - 1);
                    }

                }
                return s2;
            }

            // Only trailing spaces are removed, which trims padding from fixed-width string
            // columns.
            s2 = var.ToString().TrimEnd(new char[] { ' ' });
            if (FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].IsFloat)
            {
                var NumFormat = (System.Globalization.NumberFormatInfo)(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone());
                AdjustFormatProvider(NumFormat, false);
                // Float formats convert the original object again with the adjusted number format
                // instead of using the trimmed ToString text; the result is then reformatted by
                // MakeFloatString.
                s2 = Convert.ToString(var, NumFormat).TrimEnd(new char[] { ' ' });
                MakeFloatString(ref s2, fmt);
            }
            else
            {
                switch (fmt.FmtNumber)
                {
                    case 0:
                        break;

                    case 9:
                        s = CmGetString(fmt.NDtStr);
                        if (s.Trim().Length > 0)
                        {
                            if (IsQuoted(s))
                            {
                                soutstr = Copy(s, 2, s.Length - 2);
                            }
                            else
                            {
                                soutstr = VarByName(s).AsString;
                            }
                        }
                        else
                        {
                            soutstr = "";
                        }


                        // Non-date values with format 9 must hold text that Convert.ToDateTime can
                        // parse, or this throws.
                        s2 = Convert.ToDateTime(s2).ToString(soutstr);
                        break;

                    case 10:
                        if ((s2 == TrueValue) || (s2.ToUpper() == "TRUE"))
                        {
                            s2 = TrueValue;

                        }
                        else
                        {
                            s2 = FalseValue;
                        }
                        break;

                    default:
                        {
                            throw new System.Exception("Unknown format function " + FEkFormats.EkBaseFormatsArr[fmt.FmtNumber].Name);
                        }
                }
            }

            return s2;


        }
        /// <summary>
        /// Writes the value of a named report variable. An unknown name is treated like a missing
        /// field: stestf is written, or sout when eoClearMissedFields is set.
        /// </summary>
        protected internal void OutVar()
        {
            EkRowContent R;
            R = new EkRowContent();
            CmReadField(ref R);
            if (VarList[R.Field] == null)
            {
                if (!eoClearMissedFields)
                {

                    wr(R.stestf);

                }
                else
                {
                    wr(R.sout);
                }



                return;
            }
            string s = VarByName(R.Field).AsString;

            WriteVarRTF(ref s, ref R.fmt, ref R.sout);


            return;
        }

        /// <summary>
        /// Moves through the command stream past one branch of a conditional without producing
        /// output. It pushes and pops ArgStack as executing the branch would, so stack positions
        /// stay correct for what follows. The loop body runs at least once. It stops after an
        /// EXECSTR item whose UDF number equals endnumber and whose conditional number equals
        /// iifcommandnumber.
        /// </summary>
        protected internal void SkipIifPart(int endnumber, int iifcommandnumber, ref object[] ArgStack, ref int ArgStackPos, ref int ArgStackCount, ref object[] ArgStackNested, ref ushort MyCount, ref object[] MyCreated, ref EkRowContent RCont, ref EkRowContent RContExpr)
        {
            int i;
            int udfnumber = 0;
            int parcount;
            int iifnumber = 0;
            do
            {
                CmReadItemInfo();
                switch ((EkSymbolTypes)CmLastId)

                {

                    case EkSymbolTypes.SYMPARAMSTR:

                    case EkSymbolTypes.SYMRPARAMSTR:
                        {
                            CmReadField(ref RCont);
                            // ArgStack grows by one slot whenever the next position reaches its
                            // length, so it never shrinks and is reused across calls.
                            ArgStackPos++; if ((ArgStackCount < ArgStackPos + 1)) { ArgStackCount++; Array.Resize<object>(ref ArgStack, ArgStackCount); }
                            ArgStack[ArgStackPos] = null;
                            break;
                        }
                    case EkSymbolTypes.PARAMSTR:
                        {
                            CmReadField(ref RCont);
                            ArgStackPos++; if ((ArgStackCount < ArgStackPos + 1)) { ArgStackCount++; Array.Resize<object>(ref ArgStack, ArgStackCount); }
                            ArgStack[ArgStackPos] = RCont.Field;
                            break;
                        }

                    case EkSymbolTypes.NUMSTR:

                    case EkSymbolTypes.CONSTSTR:

                    case EkSymbolTypes.DATESTR:

                    // Constants and variables push a new local report variable instead of their
                    // value. Each one is also added to MyCreated, one slot at a time, so the
                    // caller can track every object created during the skip.
                    case EkSymbolTypes.VARSTR:
                        {
                            CmReadField(ref RCont);
                            ArgStackPos++; if ((ArgStackCount < ArgStackPos + 1)) { ArgStackCount++; Array.Resize(ref ArgStack, ArgStackCount); }
                            ArgStack[ArgStackPos] = new EkReportVariable(this);
                            ((EkReportVariable)(ArgStack[ArgStackPos])).Local = true;
                            MyCount++;
                            Array.Resize<object>(ref MyCreated, MyCount);
                            MyCreated[MyCount - 1] = ArgStack[ArgStackPos];
                            break;
                        }

                    case EkSymbolTypes.EXECSTR:
                        // Reads the function call header; only the UDF number, the parameter count
                        // and the conditional number are used here.
                        CmReadExecuteUDFItem(out udfnumber, out parcount, out iifnumber, out i, out i);
                        Array.Resize<object>(ref ArgStackNested, parcount);
                        // The top parcount stack entries are copied in order into ArgStackNested.
                        // With ArgStackPos 5 and parcount 2, entries 4 and 5 become slots 0 and 1.
                        for (i = parcount - 1; i >= 0; i--)
                            ArgStackNested[i] = ArgStack[ArgStackPos - parcount + (i + 1)];
                        // Only negative UDF numbers are passed to InitFunctions while skipping;
                        // other functions are not called.
                        if (udfnumber < 0) InitFunctions(udfnumber, ArgStackNested, parcount, ref RContExpr.Field);
                        ArgStackNested = null;
                        // The arguments are popped and a null placeholder is pushed as the call's
                        // result, keeping the stack depth the same as it would be after a real
                        // call.
                        ArgStackPos = ArgStackPos - parcount;
                        ArgStackPos++; if ((ArgStackCount < ArgStackPos + 1)) { ArgStackCount++; Array.Resize(ref ArgStack, ArgStackCount); }
                        ArgStack[ArgStackPos] = null;
                        break;
                    default:
                        // Any other item is skipped by moving the stream position forward by
                        // CmSkip, the size recorded for it by CmReadItemInfo.
                        CmStream.Position = CmStream.Position + CmSkip;
                        break;
                }

            }
            while ((udfnumber != endnumber) || (iifnumber != (iifcommandnumber)));

        }
    }
}
