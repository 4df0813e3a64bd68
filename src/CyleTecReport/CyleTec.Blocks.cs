using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using AldaTec;
using BraviTo;

namespace CyleTecReport
{
    public partial class CyleTec : EkBaseRTFReport
    {
        #region -functions-

        /// <summary>
        /// Evaluates one compiled expression. Operand items are pushed on ArgStack, each -15 item
        /// replaces its arguments with the result of ExecUDF, and -14 ends the loop. If the
        /// expression is in the document its final result is written to the output; if IsManage it
        /// sets ManageResult. Objects created here are tracked in Created.
        /// </summary>
        protected internal void OutUDF()
        {
            bool IsManage = false;
            bool InDocument = false;

            EkRowContent fdp = new EkRowContent();
            EkRowContent fld = new EkRowContent();

            object[] ArgStack = new object[0];
            int ArgStackCount, ArgStackPos;
            object[] Created = new object[0];
            object[] ArgStackNested = new object[0];

            object udfResult;

            ushort CreatedCount, ScanNum;
            int k, j, itemId = 0;
            int udfnumber = 0, parcount, argnumber, iifnumber, mainudfnumber;
            EkUDFResultType resultType;

            String resultString;
            // ArgStackPos is the top index, -1 when empty. ArgStackCount is the allocated length;
            // it only grows, so slots above the top keep old references until reused.
            ArgStackPos = -1;
            ArgStackCount = 0;

            Array.Resize(ref Created, 0);
            Array.Resize(ref ArgStackNested, 0);
            CreatedCount = 0;
            Array.Resize(ref ArgStack, 0);
            // iifnumbers whose condition evaluated true during this call; entries are never
            // removed.
            int trueIifCount = 0; int[] trueIifs = new int[0];
            Array.Resize(ref trueIifs, 0);

            udfResult = null;
            InDocument = false;
            ScanNum = 0;
            CmReadExprBeginItem(ref fdp, ref InDocument, ref IsManage, ref ScanNum);
            // The scan number from the expression header is made current before any item is read.
            Scs.SetCurrentScan(ScanNum);
            try
            {
                do
                {
                    CmReadItemInfo();
                    itemId = CmLastId;
                    switch (itemId)
                    {
                        case -2:
                        case -1:
                            {
                                CmReadField(ref fld);
                                // First use of a field resolves it and writes the result back into
                                // the compiled stream at CmPos, so later evaluations of the same
                                // item find it defined and skip DefineFieldNumber.
                                if (!(fld.Defined))
                                {
                                    DefineFieldNumber(ref fld);
                                    fld.Defined = true;
                                    CmStream.Position = CmPos;
                                    CmUpdateField(fld.NField, fld.DefinedType, fld.Defined);
                                }

                                // Only a field resolved with type 0 is accepted as a dataset
                                // column; anything else throws naming the function and the field.
                                if (fld.DefinedType == 0)
                                {
                                    ArgStackPos++;
                                    // Capacity grows by one slot only when the top passes the
                                    // current length.
                                    if (ArgStackCount < ArgStackPos + 1)
                                    {
                                        ArgStackCount++;
                                        Array.Resize(ref ArgStack, ArgStackCount);
                                    }
                                    // Passed as an EkDataField bound to the dataset found through
                                    // the field's alias and to the resolved column index.
                                    ArgStack[ArgStackPos] = new EkDataField();
                                    ((EkDataField)(ArgStack[ArgStackPos])).Source = ReportData[CtoN(fld.Dalias)];
                                    ((EkDataField)(ArgStack[ArgStackPos])).ColumnIndex = fld.NField;
                                    CreatedCount++;
                                    Array.Resize(ref Created, CreatedCount);
                                    Created[CreatedCount - 1] = ArgStack[ArgStackPos];
                                }
                                else throw new Exception(
                                    "Illegal function use: " + fdp.Field + " - dataset field " + fld.Field + " not found"
                                );

                                break;
                            }
                        case 0:
                            {
                                CmReadField(ref fld);
                                ArgStackPos++;
                                if (ArgStackCount < ArgStackPos + 1)
                                {
                                    ArgStackCount++;
                                    Array.Resize(ref ArgStack, ArgStackCount);
                                }
                                // Pushed as the raw string and not tracked in Created.
                                ArgStack[ArgStackPos] = fld.Field;
                                break;
                            }
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                            {
                                CmReadField(ref fld);
                                ArgStackPos++;
                                if (ArgStackCount < ArgStackPos + 1)
                                {
                                    ArgStackCount++;
                                    Array.Resize(ref ArgStack, ArgStackCount);
                                }

                                // Local is set before the value because changing Local clears it.
                                ArgStack[ArgStackPos] = new EkReportVariable(this);
                                ((EkReportVariable)(ArgStack[ArgStackPos])).Local = true;
                                // Item 5 is parsed as a date; the others keep the literal text via
                                // AsString, after which the switch below replaces the string type
                                // AsString set, e.g. a literal "12.5" under item 2 becomes a
                                // number read through AsFloat.
                                if (itemId == 5)
                                    ((EkReportVariable)(ArgStack[ArgStackPos])).AsDate = AldaTec.AldaTec.VarStrToDate(fld.Field);
                                else
                                    ((EkReportVariable)(ArgStack[ArgStackPos])).AsString = fld.Field;

                                switch (itemId)
                                {
                                    case 2: ((EkReportVariable)(ArgStack[ArgStackPos])).DataType = EkDataType.ekdtNumber; break;
                                    case 3: ((EkReportVariable)(ArgStack[ArgStackPos])).DataType = EkDataType.ekdtString; break;
                                    case 4: ((EkReportVariable)(ArgStack[ArgStackPos])).DataType = EkDataType.ekdtBoolean; break;
                                    case 5: ((EkReportVariable)(ArgStack[ArgStackPos])).DataType = EkDataType.ekdtDateTime; break;
                                }
                                CreatedCount++;
                                Array.Resize(ref Created, CreatedCount);
                                Created[CreatedCount - 1] = ArgStack[ArgStackPos];

                                break;
                            }
                        case -14:
                            CmReadExprEndItem();
                            break;
                        case -15:
                            {
                                CmReadExecuteUDFItem(out udfnumber, out parcount, out iifnumber, out argnumber, out mainudfnumber);
                                // The top parcount entries are copied in push order, e.g. with
                                // ArgStackPos 4 and parcount 2, ArgStack[3] and ArgStack[4] become
                                // ArgStackNested[0] and [1]. The stack must hold at least parcount
                                // entries.
                                Array.Resize(ref ArgStackNested, parcount);
                                for (j = parcount - 1; j >= 0; j--)
                                {
                                    ArgStackNested[j] = ArgStack[ArgStackPos - parcount + j + 1];

                                }

                                udfResult = null;
                                resultType = GetUDFResultType(udfnumber);

                                // The result container is prepared by result type and passed to
                                // ExecUDF by ref. Every supported case jumps to udfrNil, the
                                // single execution path; unsupported types throw before anything
                                // runs.
                                switch (resultType)
                                {
                                    case EkUDFResultType.udfrEkReportVariable:
                                        {
                                            // Local is set before ExecUDF assigns a value, since
                                            // changing Local would clear it.
                                            udfResult = new EkReportVariable(this);
                                            ((EkReportVariable)(udfResult)).Local = true;
                                            CreatedCount++;
                                            Array.Resize(ref Created, CreatedCount);
                                            Created[CreatedCount - 1] = udfResult;
                                            goto case EkUDFResultType.udfrNil;
                                        }
                                    case EkUDFResultType.udfrImage:
                                        {
                                            // Images start as null; ExecUDF may supply one through
                                            // the ref argument.
                                            udfResult = null;
                                            goto case EkUDFResultType.udfrNil;
                                        }
                                    case EkUDFResultType.udfrMemoryStream:
                                        {
                                            udfResult = new MemoryStream();
                                            CreatedCount++;
                                            Array.Resize(ref Created, CreatedCount);
                                            Created[CreatedCount - 1] = udfResult;
                                            goto case EkUDFResultType.udfrNil;
                                        }
                                    default:
                                        throw new Exception(
                                            "Result type defined in function" + UDFList.Functions[udfnumber].FunctionName + " is not supported"
                                        );
                                    case EkUDFResultType.udfrNil:
                                        {
                                            ExecUDF(udfnumber, ArgStackNested, parcount, ref udfResult, ref fdp.Field);
                                            ArgStackNested = null;
                                            // The arguments are replaced by one result slot: the
                                            // new top is ArgStackPos - parcount + 1, e.g. 4 - 2 +
                                            // 1 = 3. With parcount 0 the result lands above the
                                            // old top.
                                            ArgStackPos = ArgStackPos - parcount;
                                            ArgStackPos++;
                                            if (ArgStackCount < ArgStackPos + 1)
                                            {
                                                ArgStackCount++;
                                                Array.Resize(ref ArgStack, ArgStackCount);
                                            }
                                            // For the second and third IIF parts the slot is left
                                            // as it was.
                                            if (
                                                udfnumber != (int)EFunctions.vcsysIIFARG2 &&
                                                udfnumber != (int)EFunctions.vcsysIIFARG3
                                            )
                                            {
                                                ArgStack[ArgStackPos] = udfResult;
                                            }

                                            // udfResult is cast to EkReportVariable, so the
                                            // condition function must have the variable result
                                            // type. A true condition is remembered by iifnumber; a
                                            // false one skips the second part so that only the
                                            // third runs.
                                            if (udfnumber == (int)EFunctions.vcsysIIFARG1)
                                            {
                                                if (((EkReportVariable)udfResult).AsBoolean)
                                                {
                                                    trueIifCount++;
                                                    Array.Resize(ref trueIifs, trueIifCount);
                                                    trueIifs[trueIifCount - 1] = iifnumber;
                                                }
                                                else
                                                {
                                                    SkipIifPart((int)EFunctions.vcsysIIFARG2, iifnumber, ref ArgStack, ref ArgStackPos, ref ArgStackCount, ref ArgStackNested, ref CreatedCount, ref Created, ref fld, ref fdp);
                                                }
                                            }

                                            bool skipBlocOfThatIif = false;
                                            // If this IIF's condition was true, the third part is
                                            // skipped once the second has run, so only one branch
                                            // is evaluated.
                                            if (trueIifCount > 0 && Array.IndexOf(trueIifs, iifnumber) > -1)
                                                skipBlocOfThatIif = true;

                                            if (udfnumber == (int)EFunctions.vcsysIIFARG2)
                                            {
                                                if (skipBlocOfThatIif)
                                                {
                                                    SkipIifPart((int)EFunctions.vcsysIIFARG3, iifnumber, ref ArgStack, ref ArgStackPos,
                                                        ref ArgStackCount, ref ArgStackNested, ref CreatedCount, 
                                                        ref Created, ref fld, ref fdp);
                                                }
                                            }
                                            break;
                                        }
                                }
                                break;
                            }
                        // Any item id not handled above aborts evaluation.
                        default:
                            if (CmLastId != -14)
                            {
                                throw new Exception("Undefined argument in UDF");
                            }
                            break;
                    }
                } while (CmLastId != -14);

                // The output follows the result type of the last function executed, the one named
                // by the last -15 item read.
                if (InDocument)
                {
                    resultType = GetUDFResultType(udfnumber);
                    switch (resultType)
                    {
                        case EkUDFResultType.udfrNil:
                            // No result to format; only the trailing text of the expression field
                            // is written.
                            wr(fdp.sout);
                            break;
                        case EkUDFResultType.udfrEkReportVariable:
                            resultString = ((EkReportVariable)udfResult).AsString;
                            WriteVarRTF(ref resultString, ref fdp.fmt, ref fdp.sout);
                            break;
                        case EkUDFResultType.udfrImage:
                            // Nothing is written, not even fdp.sout, when ExecUDF supplied no
                            // Image.
                            if (udfResult != null && udfResult is Image)
                            {
                                if (eoGraphicsWmfCompatible)
                                    WritePictureWMF((Image)udfResult, ref fdp.fmt);
                                else
                                    WritePictureEMF((Image)udfResult, ref fdp.fmt);
                                wr(fdp.sout);
                            }
                            break;
                        case EkUDFResultType.udfrMemoryStream:
                            ((MemoryStream)udfResult).Seek(0L, SeekOrigin.Begin);
                            if (((MemoryStream)udfResult).Length > 0)
                            {
                                AldaTec.AldaTec.CopyStream((MemoryStream)udfResult, Outf, 0L);
                            }
                            wr(fdp.sout);
                            break;
                    }
                }

                if (IsManage)
                {
                    // Requires the final result to be an EkReportVariable.
                    ManageResult = ((EkReportVariable)udfResult).AsBoolean;
                }
            }
            finally
            {
                // Runs even when evaluation throws, dropping every reference held by this call.
                for (k = 0; k <= (CreatedCount - 1); k++)
                {
                    Created[k] = null;
                }
                ArgStack = null;
                ArgStackNested = null;
                Created = null;
                trueIifs = null;
            }

        }

        /// <summary>
        /// Returns the unescaped braces of st in order, not a count; a brace preceded by '\' (the
        /// RTF escape) is ignored. Example: "{\b x\}}" gives "{}".
        /// </summary>
        protected internal String CountStringBalanceEmp(String st)
        {
            int i;
            char ch, chprev;
            int len;
            String result ="";
            chprev = ' ';
            len = st.Length;
            for (i = 1; i <= len; i++)
            {
                ch = st[i - 1];
                if ((ch == '{') && (chprev != '\\')) result += '{';
                if ((ch == '}') && (chprev != '\\')) result += '}';
                chprev = ch;
            }

            return result;
        }

        /// <summary>
        /// Same as CountStringBalanceEmp over ln bytes of pnt starting at index.
        /// </summary>
        protected internal String CountBlockBalanceEmp(byte[] pnt, int index, int ln)
        {
            int i;
            char ch, chprev;
            String result = "";
            chprev = ' ';
            for (i = 1; i <= ln; i++)
            {
                ch = chr(pnt[index + i - 1]);
                if ((ch == '{') && (chprev != '\\')) result += '{';
                if ((ch == '}') && (chprev != '\\')) result += '}';
                chprev = ch;
            }
            return result;
        }

        /// <summary>
        /// Removes directly adjacent "{}" pairs in a single pass, so only the innermost level goes:
        /// "{{}}" becomes "{}". The appended space lets s[i] be read at the last position.
        /// </summary>
        protected internal String RemoveEmptyBrackets(String s)
        {
            int i;
            int l = s.Length;
            char ch, chprev, chnext;
            String result = "";
            chprev = ' ';
            s += ' ';
            for (i = 1; i <= l; i++)
            {
                ch = s[i - 1];
                chnext = s[i];
                if ((ch == '{') && (chnext != '}')) result += '{';
                if ((ch == '}') && (chprev != '{')) result += '}';
                chprev = ch;
            }

            return result;
        }

        /// <summary>
        /// Reads from just after an IF item to its matching end-if (-24), counting nested IF items,
        /// and stores in EmptyBalance the braces of all text passed, with empty pairs removed. The
        /// text of the closing end-if is left out. The stream is consumed; CountIfBalance moves it
        /// back.
        /// </summary>
        protected internal void CountIfBalanceEmp(ref String fldoutstr, ref String MPar, ref ushort Mn,
            ref bool MElseFlag
        )
        {
            bool InDocument = false;
            bool IsManage = false;
            EkRowContent fld = new EkRowContent();
            int Mcnt;
            String result = CountStringBalanceEmp(MPar);
            // Starts at 1 for the IF item already read.
            Mcnt = 1;
            while (Mcnt > 0)
            {
                CmReadItemInfo();
                switch (CmLastId)
                {
                    case -5: CmReadBlocItem(); result += CountBlockBalanceEmp(PFile, CmLastPnt - 1, Pnt - CmLastPnt); break;
                    case -12: CmReadScanFooterItem(ref fldoutstr, ref MPar, ref Mn);
                        result += CountStringBalanceEmp(fldoutstr + MPar); break;
                    case -11: CmReadScanEntryItem(ref fldoutstr, ref MPar, ref Mn);
                        result += CountStringBalanceEmp(fldoutstr + MPar); break;
                    case -24:
                        if (Mcnt > 1)
                        {
                            CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                            result += CountStringBalanceEmp(fldoutstr + MPar);
                            Mcnt--;
                        }
                        else
                        {
                            CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                            Mcnt--;
                        }
                        break;
                    case -4: CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                        result += CountStringBalanceEmp(fldoutstr + MPar); break;
                    case -23: CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
                        result += CountStringBalanceEmp(fldoutstr + MPar); Mcnt++; break;
                    case -21:
                    case -3:
                        if (CmLastId == -3)
                            CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                        else
                            CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                        result += CountStringBalanceEmp(fldoutstr + MPar);
                        break;
                    case -2: case -1: case 0: case 2: case 3: case 4: case 5:
                        CmReadField(ref fld);
                        result += CountStringBalanceEmp(fld.sout);
                        break;
                    case -13:
                        // Only the expression header's text counts; its inner items are passed up
                        // to -14.
                        CmReadExprBeginItem(ref fld, ref InDocument, ref IsManage, ref Mn);
                        result += CountStringBalanceEmp(fld.sout);
                        while (CmLastId != -14)
                        {
                            CmReadItemInfo();
                            CmStream.Position = CmStream.Position + CmSkip;
                        };
                        break;
                    case -16:
                        String sc = "";
                        CmReadRawItem(ref sc);
                        result += CountStringBalanceEmp(sc);
                        break;
                    default:
                        CmStream.Position = CmStream.Position + CmSkip; break;
                }
            }

            Scs.CurrentScanInfo.EmptyBalance = RemoveEmptyBrackets(result);
        }

        /// <summary>
        /// After the brace pass the stream is rewound to the scan's CmPosition and the IF item
        /// re-read, so reading resumes just after the IF with Pnt restored from ScanPnt.
        /// </summary>
        protected internal void CountIfBalance(ref String fldoutstr, ref String MPar, ref ushort Mn, ref bool MElseFlag)
        {
            CountIfBalanceEmp(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
            CmStream.Position = Scs.CurrentScanInfo.CmPosition;
            CmReadItemInfo();
            CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
            Pnt = Scs.ScanPnt;

            // No full count is made for an IF; FullBalance is 0 and Balance marks the counts as
            // present.
            Scs.CurrentScanInfo.FullBalance = 0;
            Scs.CurrentScanInfo.Balance = true;
        }

        /// <summary>
        /// Net brace count of ln bytes: +1 for each unescaped '{', -1 for each unescaped '}', e.g.
        /// "{\b {x}" gives 1. Each byte is taken as the character of the same code.
        /// </summary>
        protected internal int CountBlockBalance(byte[] pnt, int index, int ln)
        {
            int i;
            char ch, chprev;
            int result = 0;
            chprev = ' ';
            for (i = 1; i <= ln; i++)
            {

                ch = (char)pnt[index + i - 1];
                if (ch == '{')
                {
                    if (chprev != '\\')
                    {
                        result++;
                    }
                }

                if (ch == '}')
                {
                    if (chprev != '\\')
                    {
                        result--;
                    }
                }
                chprev = ch;

            }

            return result;
        }

        /// <summary>
        /// Same net count over a string.
        /// </summary>
        protected internal int CountStringBalance(String s)
        {
            int i;
            int len;
            char ch, chprev;
            int result = 0;
            chprev = ' ';
            len = s.Length;
            for (i = 1; i <= len; i++)
            {
                ch = s[i - 1];
                if (ch == '{')
                {
                    if (chprev != '\\')
                    {
                        result++;
                    }
                }

                if (ch == '}')
                {
                    if (chprev != '\\')
                    {
                        result--;
                    }
                }
                chprev = ch;
            }

            return result;
        }

        /// <summary>
        /// Sums the net braces of a scan's content into FullBalance. For an entry scan it first
        /// moves on to the -11 entry item, passing nested scans whole. Counting stops at the -12
        /// footer item when the scan IsFooter, otherwise at the -4 end-scan item; the other kind is
        /// counted and passed.
        /// </summary>
        protected internal void CountScanBalanceFull(
            ref String fldoutstr, ref String MPar, ref ushort Mn, ref bool MElseFlag
        )
        {
            bool InDocument = false;
            bool IsManage = false;
            EkRowContent fld = new EkRowContent();
            int Mcnt, endItemId;
            bool done;
            String s1 = "";
            if (Scs.CurrentScanInfo.IsEntry)
            {
                while (CmLastId != -11)
                {
                    CmReadItemInfo();
                    int itemId = CmLastId;
                    if (itemId == -21 || itemId == -3)
                    {
                        if (CmLastId == -3)
                        {
                            CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                        }
                        else
                        {
                            CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                        }

                        // Nested scans are passed up to their matching -4, which is passed as
                        // well.
                        Mcnt = 1;
                        while (Mcnt > 0)
                        {
                            CmReadItemInfo();
                            if (CmLastId == -3 || CmLastId == -21)
                            {
                                Mcnt++;
                            }

                            if (CmLastId == -4)
                            {
                                Mcnt--;
                            }

                            CmStream.Position = CmStream.Position + CmSkip;
                        }
                        continue;
                    }
                    else if (itemId == -11)
                    {
                        CmReadScanEntryItem(ref fldoutstr, ref MPar, ref Mn); continue;
                    }
                    else
                    {
                        CmStream.Position = CmStream.Position + CmSkip;
                    }
                }
            }

            // Starts with MPar of the item the caller read last.
            int result = CountStringBalance(MPar);
            if (Scs.CurrentScanInfo.IsFooter)
                endItemId = -12;
            else
                endItemId = -4;
            done = false;
            while (!done)
            {
                CmReadItemInfo();
                switch (CmLastId)
                {
                    case -5:
                        CmReadBlocItem();
                        result += CountBlockBalance(PFile, CmLastPnt - 1, Pnt - CmLastPnt);
                        break;
                    case -12:
                        CmReadScanFooterItem(ref fldoutstr, ref MPar, ref Mn);
                        result += CountStringBalance(fldoutstr);
                        if (endItemId == -12) done = true;
                        break;
                    case -4:
                        CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                        result += CountStringBalance(fldoutstr);
                        if (endItemId == -4) done = true;
                        break;
                    case -24:
                        CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                        result += CountStringBalance(fldoutstr + MPar);
                        break;
                    case -23:
                        CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
                        result += CountStringBalance(fldoutstr + MPar);
                        break;
                    //scan in scan
                    case -21:
                    case -3:
                        if (CmLastId == -3)
                            CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                        else
                            CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);

                        result += CountStringBalance(fldoutstr);
                        // Of a nested scan only its opening text and the MPar of its last end-scan
                        // item count; its body is passed uncounted.
                        Mcnt = 1;
                        while (Mcnt > 0)
                        {
                            CmReadItemInfo();
                            if (CmLastId == -3 || CmLastId == -21)
                                Mcnt++;//another nested scan 
                            if (CmLastId == -4)
                            {
                                Mcnt--;
                            }
                            if (CmLastId == -4)
                                CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                            else
                                CmStream.Position = CmStream.Position + CmSkip;
                        }
                        result += CountStringBalance(MPar);
                        break;
                    case -2: case -1: case 0: case 2: case 3: case 4: case 5:
                        CmReadField(ref fld);
                        result += CountStringBalance(fld.sout); break;
                    case -13:
                        CmReadExprBeginItem(ref fld, ref InDocument, ref IsManage, ref Mn);
                        result += CountStringBalance(fld.sout);
                        while (CmLastId != -14)
                        {
                            CmReadItemInfo();
                            CmStream.Position = CmStream.Position + CmSkip;
                        }
                        break;
                    case -16:
                        s1 = "";
                        CmReadRawItem(ref s1);
                        result += CountStringBalance(s1);
                        break;
                    default:
                        CmStream.Position = CmStream.Position + CmSkip;
                        break;
                }
            }

            Scs.CurrentScanInfo.FullBalance = result;
        }

        /// <summary>
        /// The steps must run in this order: the empty-brace pass, a rewind and re-read of the scan
        /// item, the full count, and a second rewind. Each pass consumes the stream, so without the
        /// rewinds the next pass, and then the caller, would start after the scan's end. Pnt is
        /// restored from ScanPnt each time because block reads move it.
        /// </summary>
        protected internal void CountScanBalance(
            ref String fldoutstr, ref String MPar, ref ushort Mn, ref bool MElseFlag
        )
        {
            CountScanBalanceEmp(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
            CmStream.Position = Scs.CurrentScanInfo.CmPosition;
            CmReadItemInfo();
            CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);

            Pnt = Scs.ScanPnt;

            //scanBalance is full
            CountScanBalanceFull(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
            Scs.CurrentScanInfo.Balance = true;

            CmStream.Position = Scs.CurrentScanInfo.CmPosition;
            CmReadItemInfo();
            CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
            Pnt = Scs.ScanPnt;
        }

        /// <summary>
        /// Like CountIfBalanceEmp, but nesting follows scan items (-3 and -21 open, -4 closes) and
        /// IF items do not nest. The text of the closing -4 item is left out.
        /// </summary>
        protected internal void CountScanBalanceEmp(
            ref String fldoutstr, ref String MPar, ref ushort Mn, ref bool MElseFlag
        )
        {
            bool InDocument = false;
            bool IsManage = false;
            EkRowContent fld = new EkRowContent();
            int Mcnt = 0;
            String result = "", s1 = "";

            result = CountStringBalanceEmp(MPar);
            Mcnt = 1; // as it is implied that within UDF use our scan has already started
            while (Mcnt > 0)
            {
                CmReadItemInfo();
                switch (CmLastId)
                {
                    case -5:
                        CmReadBlocItem();
                        result += CountBlockBalanceEmp(PFile, CmLastPnt - 1, Pnt - CmLastPnt);
                        break;
                    case -12:
                        CmReadScanFooterItem(ref fldoutstr, ref MPar, ref Mn);
                        result += CountStringBalanceEmp(fldoutstr + MPar);
                        break;
                    case -11:
                        CmReadScanEntryItem(ref fldoutstr, ref MPar, ref Mn);
                        result += CountStringBalanceEmp(fldoutstr + MPar);
                        break;
                    case -24:
                        CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                        result += CountStringBalanceEmp(fldoutstr + MPar);
                        break;
                    case -4:
                        if (Mcnt > 1)
                        {
                            CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                            result += CountStringBalanceEmp(fldoutstr + MPar);
                            Mcnt--;
                        }
                        else
                        {
                            CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                            Mcnt--;
                        } break;
                    case -23:
                        CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
                        result += CountStringBalanceEmp(fldoutstr + MPar);
                        break;
                    case -21:
                    //nested Scan
                    case -3:
                        if (CmLastId == -3)
                            CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                        else
                            CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                        result += CountStringBalanceEmp(fldoutstr + MPar);
                        Mcnt++;
                        break;
                    case -2: case -1: case 0: case 2: case 3: case 4: case 5:
                        CmReadField(ref fld);
                        result += CountStringBalanceEmp(fld.sout);
                        break;
                    case -13:
                        CmReadExprBeginItem(ref fld, ref InDocument, ref IsManage, ref Mn);
                        result += CountStringBalanceEmp(fld.sout);
                        while (CmLastId != -14)
                        {
                            CmReadItemInfo();
                            CmStream.Position = CmStream.Position + CmSkip;
                        }

                        break;
                    case -16:
                        s1 = "";
                        CmReadRawItem(ref s1);
                        result += CountStringBalanceEmp(s1);
                        break;
                    default:
                        CmStream.Position = CmStream.Position + CmSkip;
                        break;
                }
            }

            Scs.CurrentScanInfo.EmptyBalance = RemoveEmptyBrackets(result);
        }

        /// <summary>
        /// Consumes items up to the matching end-if without writing their content. After each
        /// structural item the current scan is marked FirstPass and the scan number Mn it carries
        /// becomes current. At the end the current scan's EmptyBalance is written, then the text of
        /// the end-if, so the braces of the passed content still close in the output.
        /// </summary>
        protected internal void SkipIfBlock(ref String fldoutstr, ref String MPar, ref ushort Mn, ref bool MElseFlag)
        {
            int Mcnt = 1;
            bool isBlock = false;
            while (Mcnt > 0)
            {
                CmReadItemInfo();
                isBlock = true;
                switch (CmLastId)
                {
                    case -3:
                        CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    case -21:
                        CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    case -11:
                        CmReadScanEntryItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    case -12:
                        CmReadScanFooterItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    case -13:
                        {
                            // Expression header and inner items are passed up to -14 without
                            // evaluation, and the scan is not switched.
                            CmStream.Position = CmStream.Position + CmSkip;
                            while (CmLastId != -14)
                            {
                                CmReadItemInfo();
                                CmStream.Position = CmStream.Position + CmSkip;
                            }

                            isBlock = false;
                            break;
                        }
                    case -4:
                        CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    case -24:
                        Mcnt--;
                        CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    case -23:
                        Mcnt++;
                        CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
                        break;
                    default:
                        CmStream.Position = CmStream.Position + CmSkip;
                        isBlock = false; break;
                }

                if (isBlock)
                {
                    Scs.CurrentScanInfo.FirstPass = true;
                    Scs.SetCurrentScan(Mn);
                }
            }

            wr(Scs.CurrentScanInfo.EmptyBalance);
            wr(fldoutstr);
            wr(MPar);
        }

        /// <summary>
        /// Walks an expression without executing user functions: only negative function numbers go
        /// to InitFunctions. Fields push null, constants push empty local variables, and every call
        /// leaves one null result, so the stack shape and the parcount indexing match OutUDF.
        /// </summary>
        protected internal void InitSkipUDF()
        {
            bool InDocument = false;
            bool IsManage = false;
            EkRowContent fdp = new EkRowContent();
            EkRowContent fld = new EkRowContent();
            object[] ArgStack = new object[0];
            int ArgStackCount = 0;
            ushort CreatedCount = 0;
            ushort ScanNum = 0;
            object[] Created = new object[0];
            object[] ArgStackNested = new object[0];
            int ArgStackPos = 0, k = 0, j = 0;
            int udfnumber, parcount, argnumber, iifnumber, mainudfnumber;

            ArgStackPos = -1;
            ArgStackCount = 0;
            Array.Resize(ref Created, 0);
            Array.Resize(ref ArgStackNested, 0);
            CreatedCount = 0;
            Array.Resize(ref ArgStack, 0);

            InDocument = false;
            ScanNum = 0;
            CmReadExprBeginItem(ref fdp, ref InDocument, ref IsManage, ref ScanNum);
            Scs.SetCurrentScan(ScanNum);
            try
            {
                do
                {
                    CmReadItemInfo();
                    switch (CmLastId)
                    {
                        case -2: case -1:
                            CmReadField(ref fld);
                            ArgStackPos++;
                            if (ArgStackCount < ArgStackPos + 1)
                            {
                                ArgStackCount++;
                                Array.Resize(ref ArgStack, ArgStackCount);
                            }

                            ArgStack[ArgStackPos] = null;
                            break;
                        case 0:
                            CmReadField(ref fld);
                            ArgStackPos++;
                            if (ArgStackCount < ArgStackPos + 1)
                            {
                                ArgStackCount++;
                                Array.Resize(ref ArgStack, ArgStackCount);
                            }

                            ArgStack[ArgStackPos] = fld.Field;
                            break;
                        case 2: case 3: case 4: case 5:
                            CmReadField(ref fld);
                            ArgStackPos++;
                            if (ArgStackCount < ArgStackPos + 1)
                            {
                                ArgStackCount++;
                                Array.Resize(ref ArgStack, ArgStackCount);
                            }

                            ArgStack[ArgStackPos] = new EkReportVariable(this);
                            ((EkReportVariable)(ArgStack[ArgStackPos])).Local = true;
                            CreatedCount++;
                            Array.Resize(ref Created, CreatedCount);
                            Created[CreatedCount - 1] = ArgStack[ArgStackPos];
                            break;
                        case -14:
                            CmReadExprEndItem();
                            break;
                        case -15:
                            {
                                CmReadExecuteUDFItem(out udfnumber, out parcount, out iifnumber, out argnumber, out mainudfnumber);
                                Array.Resize(ref ArgStackNested, parcount);
                                for (j = parcount - 1; j >= 0; j--)
                                {
                                    ArgStackNested[j] = ArgStack[ArgStackPos - parcount + j + 1];

                                }
                                if (udfnumber < 0)
                                {
                                    InitFunctions(udfnumber, ArgStackNested, parcount, ref fdp.Field);
                                }

                                ArgStackNested = null;
                                ArgStackPos = ArgStackPos - parcount;
                                ArgStackPos++;
                                if (ArgStackCount < ArgStackPos + 1)
                                {
                                    ArgStackCount++;
                                    Array.Resize(ref ArgStack, ArgStackCount);
                                }

                                ArgStack[ArgStackPos] = null;
                                break;
                            }
                        default:
                            CmStream.Position = CmStream.Position + CmSkip;
                            break;
                    }
                } while (CmLastId != -14);
            }
            finally
            {
                for (k = 0; k <= (CreatedCount - 1); k++)
                {
                    Created[k] = null;
                }
                ArgStack = null;
                ArgStackNested = null;
                Created = null;
            }
        }
        /// <summary>
        /// Like SkipIfBlock, but nesting follows scan items (-3 and -21 open, -4 closes), and
        /// expressions pass through InitSkipUDF so InitFunctions still sees them.
        /// </summary>
        protected internal void SkipScanBlock(ref String fldoutstr, ref String MPar, ref ushort Mn, ref bool MElseFlag)
        {
            int Mcnt = 0;
            bool isBlock = false;
            Mcnt = 1;

            while (Mcnt > 0)
            {
                CmReadItemInfo();
                isBlock = true;
                switch (CmLastId)
                {
                    case -3:
                        Mcnt++;
                        CmReadScanItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    case -21:
                        Mcnt++;
                        CmReadScanWhileItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    case -11:
                        CmReadScanEntryItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    case -12:
                        CmReadScanFooterItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    case -13:
                        InitSkipUDF();
                        isBlock = false;
                        break;
                    case -4:
                        Mcnt--;
                        CmReadEndScanItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    case -24:
                        CmReadEndIfItem(ref fldoutstr, ref MPar, ref Mn);
                        break;
                    //if and if-block
                    case -23:
                        CmReadIfItem(ref fldoutstr, ref MPar, ref Mn, ref MElseFlag);
                        break;
                    default:
                        CmStream.Position = CmStream.Position + CmSkip;
                        isBlock = false;
                        break;
                }

                if (isBlock)
                {
                    Scs.CurrentScanInfo.FirstPass = true;
                    Scs.SetCurrentScan(Mn);
                }
            }

            wr(Scs.CurrentScanInfo.EmptyBalance);
            wr(fldoutstr);
            wr(MPar);
        }

        #endregion
    }
}
