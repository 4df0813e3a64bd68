/*
 * Renders RTF memo content into a report's output stream through EkStream, and keeps the report's
 * font, color and style tables in step with the stream's tables. Every method follows the same
 * order. It gets the RTF into a readable stream at position zero, points EkStream at the caller's
 * output and seeds its tables from the report. It then calls Process, clears the report's tables
 * and refills them from the stream's. String input is first copied into an in-memory stream, while
 * stream input is rewound and read directly. The Par variants then write carriage returns at the
 * last paragraph position EkStream recorded, and restore the output position.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Security.Cryptography;

using AldaTec;

namespace CyleTecStream
{
   public sealed partial class CyleTecStream
   {
      /// <summary>
      /// Sender must be an EkBaseRTFReport. Otherwise the as-casts yield null and the first
      /// property access throws NullReferenceException, and the direct casts further down would
      /// throw InvalidCastException.
      /// </summary>
      public static void InsertRtfMemo(Object Sender, Stream OutpuStream, ref String RtfContent)
      {
         ASCIIEncoding encoding = new ASCIIEncoding();

         // ASCIIEncoding turns each character above 0x7F into '?', so RtfContent is expected to
         // carry any non-ASCII text as RTF escapes.
         MemoryStream source = new MemoryStream(encoding.GetBytes(RtfContent));
         MemoryStream toStream = new MemoryStream();

         // The source buffer is needed only for the copy and is disposed as soon as it ends.
         // toStream outlives it and is disposed after EkStream by the nested usings below.
         using (source)
         {
            AldaTec.AldaTec.CopyStream(source, toStream, 0);
            // Rewinds the copy so that EkStream starts reading at the first byte, whatever
            // position the copy left behind.
            toStream.Position = 0;
         };

         EkStream stream = null;

         // load properties from report
         using (toStream)
         using (stream = new EkStream(Sender as EkBaseRTFReport, toStream))
         {
            // Processed output goes to the caller's stream; toStream only supplies input.
            stream.OutStream = OutpuStream;

            stream.FontTable.AddFromList((Sender as EkBaseRTFReport).RTFFont);

            // The tables are seeded before Process so that it sees the report's current entries.
            // With empty report lists these loops do nothing.
            for (int i2 = 0; i2 <= (Sender as EkBaseRTFReport).RTFColor.Count - 1; i2++)
            {
               stream.ColorTable.Add((Sender as EkBaseRTFReport).RTFColor[i2] as string);
            }

            for (int i3 = 0; i3 <= (Sender as EkBaseRTFReport).RTFStyle.Count - 1; i3++)
            {
               stream.StyleTable.Add((Sender as EkBaseRTFReport).RTFStyle[i3] as string);
            }

            // Process must run after seeding and before the write-back. The report lists below are
            // cleared and rebuilt, so afterwards they hold exactly what the stream tables hold
            // after Process.
            stream.Process();

            // save properties to component
            ((EkBaseRTFReport)Sender).RTFFont.Clear();

            // Write-back order is fonts, colors, styles. Each list is cleared first, so entries
            // carried in by seeding are not duplicated.
            for (int i2 = 0; i2 <= stream.FontTable.Count - 1; i2++)
            {
               ((EkBaseRTFReport)Sender).RTFFont.Add(stream.FontTable[i2]);
            }

            ((EkBaseRTFReport)Sender).RTFColor.Clear();

            for (int i2 = 0; i2 <= stream.ColorTable.Count - 1; i2++)
            {
               ((EkBaseRTFReport)Sender).RTFColor.Add(stream.ColorTable[i2]);
            }

            ((EkBaseRTFReport)Sender).RTFStyle.Clear();

            for (int i3 = 0; i3 <= stream.StyleTable.Count - 1; i3++)
            {
               ((EkBaseRTFReport)Sender).RTFStyle.Add(stream.StyleTable[i3]);
            }
         };
      }

      /// <summary>
      /// Same flow as InsertRtfMemo, followed by a pass that writes carriage returns at the last
      /// paragraph position recorded by EkStream.
      /// </summary>
      public static void InsertRtfMemoPar(Object Sender, Stream OutpuStream, ref String RtfContent)
      {
         ASCIIEncoding encoding = new ASCIIEncoding();

         MemoryStream source = new MemoryStream(encoding.GetBytes(RtfContent));
         MemoryStream toStream = new MemoryStream();

         using (source)
         {
            AldaTec.AldaTec.CopyStream(source, toStream, 0);
            toStream.Position = 0;
         };

         EkStream stream = null;

         // load properties from report
         using (toStream)
         using (stream = new EkStream(Sender as EkBaseRTFReport, toStream))
         {
            stream.OutStream = OutpuStream;

            stream.FontTable.AddFromList((Sender as EkBaseRTFReport).RTFFont);

            for (int i2 = 0; i2 <= (Sender as EkBaseRTFReport).RTFColor.Count - 1; i2++)
            {
               stream.ColorTable.Add((Sender as EkBaseRTFReport).RTFColor[i2] as string);
            }

            for (int i3 = 0; i3 <= (Sender as EkBaseRTFReport).RTFStyle.Count - 1; i3++)
            {
               stream.StyleTable.Add((Sender as EkBaseRTFReport).RTFStyle[i3] as string);
            }

            stream.Process();

            // save properties to component
            ((EkBaseRTFReport)Sender).RTFFont.Clear();

            for (int i2 = 0; i2 <= stream.FontTable.Count - 1; i2++)
            {
               ((EkBaseRTFReport)Sender).RTFFont.Add(stream.FontTable[i2]);
            };

            ((EkBaseRTFReport)Sender).RTFColor.Clear();

            for (int i2 = 0; i2 <= stream.ColorTable.Count - 1; i2++)
            {
               ((EkBaseRTFReport)Sender).RTFColor.Add(stream.ColorTable[i2]);
            };

            ((EkBaseRTFReport)Sender).RTFStyle.Clear();

            for (int i3 = 0; i3 <= stream.StyleTable.Count - 1; i3++)
            {
               ((EkBaseRTFReport)Sender).RTFStyle.Add(stream.StyleTable[i3]);
            };

            // Remembers the end of the output just written so it can be restored after jumping
            // back.
            long PosBegOfPar = stream.OutStream.Position;

            long PosLastPar = stream.FLastParPosition;
            // A value of -1 means no last paragraph position was recorded, and the output is left
            // as Process wrote it.
            if (PosLastPar > -1)
            {
               // PosBegOfPar equals the current position, so this reduces to seeking to
               // PosLastPar. With Position 500 and PosLastPar 420, it gives 500 + 420 - 500 = 420.
               stream.OutStream.Position = stream.OutStream.Position + PosLastPar - PosBegOfPar;
               // Four carriage returns are always written here, plus one more per character of
               // FLastParDelimeter. A three-character delimiter gives seven in all; a null or
               // empty one gives just these four.
               stream.Write("\r\r\r\r");
               if (stream.FLastParDelimeter != null)
               {
                  int LRepeat = stream.FLastParDelimeter.Length;
                  if (LRepeat > 0)
                  {
                     for (int i = 1; i <= LRepeat; i++)
                     {
                        stream.Write("\r");
                     };
                  }
               };
               // Returns to the end of the processed output, so later writes to OutpuStream follow
               // the memo rather than the carriage returns.
               stream.OutStream.Position = PosBegOfPar;
            }
         };
      }

      /// <summary>
      /// Reads RTF straight from the caller's stream instead of a string. RtfStream must be
      /// seekable, since its position is reset to zero, and it is not disposed by a using here.
      /// </summary>
      public static void InsertRtfMemoStream(Object Sender, Stream OutpuStream, ref Stream RtfStream)
      {
         // StreamReader в получаемом потоке может не обновляться
         // поэтому перед созданием потока - обновим данные.

         RtfStream.Position = 0;
         EkStream stream = null;

         // load properties from report
         using (stream = new EkStream(Sender as EkBaseRTFReport, RtfStream))
         {
            // As in the string variants, the caller's stream receives the output while RtfStream
            // is only read.
            stream.OutStream = OutpuStream;

            stream.FontTable.AddFromList((Sender as EkBaseRTFReport).RTFFont);

            for (int i2 = 0; i2 <= (Sender as EkBaseRTFReport).RTFColor.Count - 1; i2++)
            {
               stream.ColorTable.Add((Sender as EkBaseRTFReport).RTFColor[i2] as string);
            }

            for (int i3 = 0; i3 <= (Sender as EkBaseRTFReport).RTFStyle.Count - 1; i3++)
            {
               stream.StyleTable.Add((Sender as EkBaseRTFReport).RTFStyle[i3] as string);
            }

            // The tables must be seeded before this call and copied back after it, as in
            // InsertRtfMemo.
            stream.Process();

            // save properties to component
            ((EkBaseRTFReport)Sender).RTFFont.Clear();

            for (int i2 = 0; i2 <= stream.FontTable.Count - 1; i2++)
            {
               ((EkBaseRTFReport)Sender).RTFFont.Add(stream.FontTable[i2]);
            }

            ((EkBaseRTFReport)Sender).RTFColor.Clear();

            for (int i2 = 0; i2 <= stream.ColorTable.Count - 1; i2++)
            {
               ((EkBaseRTFReport)Sender).RTFColor.Add(stream.ColorTable[i2]);
            }

            ((EkBaseRTFReport)Sender).RTFStyle.Clear();

            for (int i3 = 0; i3 <= stream.StyleTable.Count - 1; i3++)
            {
               ((EkBaseRTFReport)Sender).RTFStyle.Add(stream.StyleTable[i3]);
            }
         };
      }

      /// <summary>
      /// Stream-input counterpart of InsertRtfMemoPar. It does the same rewind and table round trip
      /// as InsertRtfMemoStream, then the same carriage-return pass.
      /// </summary>
      public static void InsertRtfMemoStreamPar(Object Sender, Stream OutpuStream, ref Stream RtfStream)
      {
         // StreamReader в получаемом потоке может не обновляться
         // поэтому перед созданием потока - обновим данные.

         RtfStream.Position = 0;
         EkStream stream = null;

         // load properties from report
         using (stream = new EkStream(Sender as EkBaseRTFReport, RtfStream))
         {
            stream.OutStream = OutpuStream;

            stream.FontTable.AddFromList((Sender as EkBaseRTFReport).RTFFont);

            for (int i2 = 0; i2 <= (Sender as EkBaseRTFReport).RTFColor.Count - 1; i2++)
            {
               stream.ColorTable.Add((Sender as EkBaseRTFReport).RTFColor[i2] as string);
            }

            for (int i3 = 0; i3 <= (Sender as EkBaseRTFReport).RTFStyle.Count - 1; i3++)
            {
               stream.StyleTable.Add((Sender as EkBaseRTFReport).RTFStyle[i3] as string);
            }

            stream.Process();

            // save properties to component
            ((EkBaseRTFReport)Sender).RTFFont.Clear();

            for (int i2 = 0; i2 <= stream.FontTable.Count - 1; i2++)
            {
               ((EkBaseRTFReport)Sender).RTFFont.Add(stream.FontTable[i2]);
            }

            ((EkBaseRTFReport)Sender).RTFColor.Clear();

            for (int i2 = 0; i2 <= stream.ColorTable.Count - 1; i2++)
            {
               ((EkBaseRTFReport)Sender).RTFColor.Add(stream.ColorTable[i2]);
            }

            ((EkBaseRTFReport)Sender).RTFStyle.Clear();

            for (int i3 = 0; i3 <= stream.StyleTable.Count - 1; i3++)
            {
               ((EkBaseRTFReport)Sender).RTFStyle.Add(stream.StyleTable[i3]);
            }

            // Marks the end of the output so the seek below can be undone.
            long PosBegOfPar = stream.OutStream.Position;

            long PosLastPar = stream.FLastParPosition;
            if (PosLastPar > -1)
            {
               // The two current-position terms cancel, leaving a seek to PosLastPar.
               stream.OutStream.Position = stream.OutStream.Position + PosLastPar - PosBegOfPar;
               stream.Write("\r\r\r\r");
               if (stream.FLastParDelimeter != null)
               {
                  // Each delimiter character adds one carriage return after the fixed four.
                  int LRepeat = stream.FLastParDelimeter.Length;
                  if (LRepeat > 0)
                  {
                     for (int i = 1; i <= LRepeat; i++)
                     {
                        stream.Write("\r");
                     }
                  }
               };
               // Restores the end-of-output position so that subsequent report writes append after
               // the memo.
               stream.OutStream.Position = PosBegOfPar;
            }
         }
      }
   }
}
