/*
 * Compiles the keywords and expressions of an RTF report template into a sequence of saved items,
 * and resolves function arguments when those items are later evaluated. fldnum classifies each
 * template item. The IF/ELSIF/ELSE/ENDIF and SCAN/SCANENTRY/SCANFOOTER/ENDSCAN handlers then check
 * nesting against the scan stack Scs, emit Cm* items at the current CmPos and push or pop scan
 * levels. Expressions are emitted by ProcessUDFExprBegin, then a post-order walk in
 * ProcessUDFArgs, then CmSaveExprEndItem. At run time ExecUDF swaps report-variable names for
 * VarList entries before a user event handler or InitFunctions and DoFunctions run. Block keywords
 * must arrive in nesting order, because every handler reads the top of Scs.
 */
using System;
using System.Collections;
using AldaTec;
using EkFunc;
using BraviTo;

namespace CyleTecReport
{
	/// <summary>
	/// Partial class to store rtf report functionaly for C#
	/// </summary>
	public partial class CyleTec : EkBaseRTFReport
	{
        /// <summary>
        /// Executes a user-defined function. The udfnumber of the user-defined function must be 
        /// less than -1. 
        /// When UDF value is requested in the CyleTec.OnCalculate all arguments are passed to the
        /// OnCalculate event. These may be report variable references (AldaTec.EkReportVariable), 
        /// strings (String) or a result of (non-udf) function call (any type) 
        /// The caller SHOULD PASS references to RoportVariables and results of the 
        /// AldaTec.EkBaseRTFReportEx.NReportVar function and not the values of variables, 
        /// in which case the variable value at the call-time will be passed.
        /// Use the GetArgVar function to get values of variables or modify them
        /// The type of the returned value is either String or Double.
        /// </summary>
        /// <param name="udfnumber">Number of the function to execute</param>
        /// <param name="Args">Function arguments follows:</param>
        /// <param name="ArgCount">Number of elements in the Args array</param>
        /// <param name="UDFResult">The result of the function execution</param>
        /// <param name="ishexpr">The source expression used in the report to call the function</param>
        protected internal void ExecUDF(int udfnumber, object[] Args, int ArgCount, ref object UDFResult, ref string ishexpr)
        {
            int i;
            string R;
            // c is the index of the last element of Args, or -1 when Args is null, so every loop
            // below is skipped for a null array. The loops use Args.Length, not ArgCount. ArgCount
            // is only passed on to the handler and to InitFunctions.
            int c = ((Args == null) ? 0 : Args.Length) - 1;
            // Non-negative numbers index UDFList.Functions directly and are handled by the user
            // event. Negative numbers are built-in functions and go through the switch below.
            if (udfnumber > -1)
            {
                // Every string argument of a user function must be the name of a report variable.
                // It is replaced in place by the VarList entry, so the handler sees the variable
                // object and not its text. A string that is not a key stops the call with an
                // exception quoting the source expression.
                for (i = 0; i <= c; i++)
                    if (Args[i] is string)
                    {
                        R = Args[i] as string;
                        if (VarList.ContainsKey(R))
                            Args[i] = VarList[R];
                        else
                            throw (new Exception("Illegal function use: " + ishexpr + " - report variable " + R + " not found"));
                    }
                // With no handler assigned, nothing is computed and UDFResult keeps whatever value
                // the caller passed in.
                if (UDFList.Functions[udfnumber].get_OnCalculate() != null)
                {
                    EkFunc.EkUDFEventArgs e = new EkUDFEventArgs();
                    e.Args = Args;
                    e.ArgCount = ArgCount;
                    e.UDFResult = UDFResult;
                    UDFList.Functions[udfnumber].get_OnCalculate()(this, e);
                    // The handler writes its answer into e.UDFResult, and this line copies it back
                    // through the ref parameter. Setting e.UDFResult is therefore the only way the
                    // handler's answer reaches the caller.
                    UDFResult = e.UDFResult;
                }

                // User functions return here, so InitFunctions and DoFunctions at the end of the
                // method are reached only for built-in (negative) numbers.
                return;
            }

            // Built-in functions differ in which arguments are turned from variable names into
            // VarList entries before InitFunctions and DoFunctions see them.
            switch (udfnumber)
            {
                // The bracket form accepts only a report variable or a variable name as its first
                // argument. A name is resolved in place. Any other type, or an unknown name,
                // throws.
                case (int)EFunctions.vcif_RET_VAR:
                    {
                        if ((!(Args[0] is EkReportVariable))
                            && (!(Args[0] is string)))
                            throw (new Exception("Illegal brackets use in expression: " + ishexpr + " - result type udfrTEkReportVariable expected inside the brackets"));
                        else
                            if (Args[0] is string)
                            {
                                R = Args[0] as string;
                                if (VarList.ContainsKey(R))
                                    Args[0] = VarList[R];
                                else
                                    throw (new Exception("Illegal expression: " + ishexpr + " - report variable " + R + " not found"));
                            }
                    }
                    break;
                // Only the first argument is resolved. Arguments after it stay as passed, so a
                // string in second or later position reaches the functions below as text.
                case (int)EFunctions.vcCNT:
                case (int)EFunctions.vcAVG:
                case (int)EFunctions.vcSUM:
                    {
                        if (Args[0] is string)
                        {
                            R = Args[0] as string;
                            if (VarList.ContainsKey(R))
                                Args[0] = VarList[R];
                            else
                                throw (new Exception("Illegal function use: " + ishexpr + " - report variable " + R + " not found"));
                        }
                        break;
                    }
                // For these numbers no argument is resolved, so their strings reach InitFunctions
                // and DoFunctions unchanged as text.
                case -4:
                case -33:
                case -34:
                case -35:
                case -36:
                case -37:
                case -38:
                case (int)EFunctions.vcCOPY:
                case (int)EFunctions.vcSUBSTR:
                case (int)EFunctions.vcSTRPOS:
                case (int)EFunctions.vcSUBSTR_INIT:
                case (int)EFunctions.vcSUBSTR_NEXT:
                case (int)EFunctions.vcSUBSTR_FIN:
                case (int)EFunctions.vcSTRCOLUMNMAX:
                    break;
                // Every other built-in gets the same treatment as user functions: each string
                // argument must name a report variable and is swapped for its VarList entry,
                // otherwise an exception is thrown.
                default:
                    {
                        for (i = 0; i <= c; i++)
                            if (Args[i] is string)
                            {
                                R = Args[i] as string;
                                if (VarList.ContainsKey(R))
                                    Args[i] = VarList[R];
                                else
                                    throw (new Exception("Illegal function use: " + ishexpr + " - report variable " + R + " not found"));
                            }
                        break;
                    }
            }
            // For built-in numbers both calls run, InitFunctions first and then DoFunctions, with
            // Args already resolved as the case above required.
            InitFunctions(udfnumber, Args, ArgCount, ref ishexpr);
            DoFunctions(udfnumber, Args, UDFResult, ref ishexpr);
        }


        /// <summary>
        /// Determines the kind of a template item and extracts its format function
        /// </summary>
        /// <param name="tst">Item text; receives the item name</param>
        /// <param name="fformat">Receives the format function of the item</param>
        /// <returns>Kind of the item</returns>
        protected internal int fldnum(ref string tst, ref EkFieldFormat fformat)
        {
            // Keyword tests use an upper-cased copy, so template keywords match in any case, while
            // tst keeps its original spelling for the expression branch.
            String s = tst.ToUpper();
            int result;

            // Each keyword is matched by its leading characters only. For "if(a)", s is "IF(A)",
            // the first three characters are "IF(" and ")" is at position 5, which is more than 4,
            // so the result is vcif_INIT_IF. The ")" position limits reject empty forms: "IF()"
            // has ")" at 4 and "ELSIF()" has ")" at 7.
            if (AldaTec.AldaTec.Copy(s, 1, 5) == "SCAN(" && AldaTec.AldaTec.Pos(")", s) > 5) result = (int)EFunctions.vcif_INIT_SCAN;
            else
                if (AldaTec.AldaTec.Copy(s, 1, 9) == "SCANENTRY") result = (int)EFunctions.vcif_INIT_SCANENTRY;
            else
                if (AldaTec.AldaTec.Copy(s, 1, 10) == "SCANFOOTER") result = (int)EFunctions.vcif_INIT_SCANFOOTER;
            else
                    if (AldaTec.AldaTec.Copy(s, 1, 7) == "ENDSCAN") result = (int)EFunctions.vcif_INIT_SCANEND;
            else
                        if (AldaTec.AldaTec.Copy(s, 1, 3) == "IF(" && AldaTec.AldaTec.Pos(")", s) > 4) result = (int)EFunctions.vcif_INIT_IF;
            else
                            if (AldaTec.AldaTec.Copy(s, 1, 5) == "ENDIF") result = (int)EFunctions.vcif_INIT_IFEND;
            else
                                if (AldaTec.AldaTec.Copy(s, 1, 4) == "ELSE") result = (int)EFunctions.vcif_INIT_ELSE;
            else
                                    if (AldaTec.AldaTec.Copy(s, 1, 6) == "ELSIF(" && AldaTec.AldaTec.Pos(")", s) > 7) result = (int)EFunctions.vcif_INIT_ELSIF;
            else
                    {
                        // fformat is assigned only on this non-keyword branch. For keywords the
                        // caller's format value is left as it was, which matters to callers that
                        // reuse one format variable across several items.
                        fformat = CheckFormat(ref tst);

                        tst = tst.Trim();
                        string exname = "";

                        string s1 = "";
                        // GetNextExprField returns the kind of the first name in tst, puts that
                        // name in exname and leaves any trailing text in s1.
                        result = GetNextExprField(ref tst, ref exname, ref s1, eoDotAsColon);

                        // Text left over after a recognised name means the item is a larger
                        // expression. It is reported as udfrEHint so that the caller parses it
                        // separately.
                        if (!string.IsNullOrEmpty(s1) && result != (int)EFunctions.udfrENoName)
                            result = (int)EFunctions.udfrEHint; // extra text, error!!! not AN UDF name
                        // Only a cleanly recognised single name (data field, variable, function or
                        // constant) replaces tst. Unnamed items and compound expressions keep
                        // their trimmed text.
                        if ((result != (int)EFunctions.udfrENoName) && (result != (int)EFunctions.udfrEHint))
                            tst = exname; // We took data field, report variable or a function
                    }
            return result;
        }

        /// <summary>
        ///  contents of a table cell - number of a data column within a data set or a java variable plus
        ///  Name of a result field
        /// </summary>
        /// <param name="id"> number of item - makes sense in onlu certain cases</param>
        /// <param name="infldname">name of the field in Data.Field format</param>
        /// <param name="infldoutstr">user fomat incfield - not used in CyleTec - anything works</param>
        /// <param name="intestf">text stored as the test string of the field</param>
        /// <param name="infmtvar">format of the field</param>
        /// <returns></returns>
        protected internal EkRowContent ProcessField(int id, ref string infldname, ref string infldoutstr, ref string intestf, ref EkFieldFormat infmtvar)
        {
            string splitter;
            // Column-id references (vcif_RET_CID or -2) separate the alias from the field with
            // ':'. Every other kind uses '.'.
            if (id == (int)EFunctions.vcif_RET_CID || id == -2)
                splitter = ":";
            else
                splitter = ".";
            EkRowContent temprc;
            temprc.fmt = infmtvar;
            // Pos is read here as a 1-based position, as in the rest of this code. For
            // "ORDERS.TOTAL", i is 7, so Dalias is Copy(1, 6) = "ORDERS" and Field is Copy(8, 12 -
            // 7) = "TOTAL". A one-letter alias (i == 2) is taken directly from the first character
            // and, unlike the longer form, is not upper-cased.
            int i = AldaTec.AldaTec.Pos(splitter, infldname);
            if (i == 2)
                temprc.Dalias = infldname[0].ToString();
            else
                temprc.Dalias = (AldaTec.AldaTec.Copy(infldname, 1, i - 1).ToUpper());
            // The C# literal "\\\\" is two backslash characters, so a test string of abc is stored
            // as \\abc\\ with two backslashes on each side.
            temprc.stestf = "\\\\" + intestf + "\\\\";
            temprc.Field = AldaTec.AldaTec.Copy(infldname, i + 1, infldname.Length - i);
            // NField -1, a simple type and Defined false mark a plain cell value.
            // ProcessUDFExprBegin instead stores a function number and marks the item as defined
            // data.
            temprc.NField = -1;
            temprc.sout = infldoutstr;
            temprc.ftype = AldaTec.EkRcTypes.rcsimple;
            temprc.DefinedType = AldaTec.EkRcTypes.rcsimple;
            temprc.Defined = false;
            return temprc;
        }

        /// <summary>
        ///  contents of a table cell - a report variable plus
        ///  Name of a result field
        /// </summary>
        /// <param name="infldname">name of the variable</param>
        /// <param name="infldoutstr">user fomat incfield - not used in CyleTec - anything works</param>
        /// <param name="intestf">text stored as the test string of the field</param>
        /// <param name="infmtvar">format of the field</param>
        /// <returns></returns>
        protected internal EkRowContent ProcessVar(ref string infldname, ref string infldoutstr, ref string intestf, ref EkFieldFormat infmtvar)
        {
            EkRowContent temprc;
            temprc.fmt = infmtvar;
            // A report variable has no data-set alias, so only the variable name is kept, in
            // Field. Every other member is filled exactly as for a data field.
            temprc.Dalias = "";
            temprc.stestf = "\\\\" + intestf + "\\\\";
            temprc.Field = infldname;
            temprc.NField = -1;
            temprc.sout = infldoutstr;
            temprc.ftype = AldaTec.EkRcTypes.rcsimple;
            temprc.DefinedType = AldaTec.EkRcTypes.rcsimple;
            temprc.Defined = false;
            return temprc;
        }

        /// <summary>
        ///  contents of a table cell - a constant plus
        ///  Name of a result field
        /// </summary>
        /// <param name="n">kind of the constant</param>
        /// <param name="infldname">text of the constant</param>
        /// <param name="infldoutstr">user fomat incfield - not used in CyleTec - anything works</param>
        /// <param name="intestf">text stored as the test string of the field</param>
        /// <param name="infmtvar">format of the field</param>
        /// <returns></returns>
        protected internal EkRowContent ProcessConst(int n, ref string infldname, ref string infldoutstr, ref string intestf, ref EkFieldFormat infmtvar)
        {
            EkRowContent temprc;
            temprc.fmt = infmtvar;
            temprc.Dalias = "";
            temprc.stestf = "\\\\" + intestf + "\\\\";
            // Quoted string constants lose their first and last character. "'abc'" has length 5,
            // so Copy(2, 3) gives abc. Other constant kinds keep their text unchanged.
            if (n == (int)EFunctions.udfrCSTR)//string with quote
                temprc.Field = AldaTec.AldaTec.Copy(infldname, 2, infldname.Length - 2);
            else
                temprc.Field = infldname;
            temprc.NField = -1;
            temprc.sout = infldoutstr;
            temprc.ftype = AldaTec.EkRcTypes.rcsimple;
            temprc.DefinedType = AldaTec.EkRcTypes.rcsimple;
            temprc.Defined = false;
            return temprc;
        }

        /// <summary>
        ///  contents of a table cell - the beginning of a function expression plus
        ///  Name of a result field
        /// </summary>
        /// <param name="udfnumber">number of the function</param>
        /// <param name="infldname">source expression</param>
        /// <param name="infldoutstr">user fomat incfield - not used in CyleTec - anything works</param>
        /// <param name="infmtvar">format of the expression</param>
        /// <returns></returns>
        protected internal EkRowContent ProcessUDFExprBegin(int udfnumber, ref string infldname, ref string infldoutstr, ref EkFieldFormat infmtvar)
        {
            EkRowContent temprc;
            temprc.fmt = infmtvar;
            temprc.Dalias = "";
            temprc.stestf = "";
            temprc.Field = infldname;
            // The function number goes into NField, and the type is set to data with Defined true.
            // This is how a begin-of-expression item is told apart from the plain cells built by
            // the other Process methods.
            temprc.NField = udfnumber;
            temprc.sout = infldoutstr;
            temprc.ftype = AldaTec.EkRcTypes.rcdata;
            temprc.DefinedType = AldaTec.EkRcTypes.rcdata;
            temprc.Defined = true;
            return temprc;
        }

        /// <summary>
        /// Processes an expression that is an argument of a user-defined function and recursively calls
        /// itself to parse the arguments are functions themself.
        /// </summary>
        /// <param name="udfnumber">Number of the user-defined function</param>
        /// <param name="udfargs">Parsed parameters of the function, which are also expressions
        /// that require parsing</param>
        /// <param name="iifnumber">Keeps track of a call number of the if function</param>
        protected internal void ProcessUDFArgs(int udfnumber, ArrayList udfargs, int iifnumber, int MainArgNumber, int MainUdfNumber)
        {
            PrintRTI("In ProcessUDFArgs udfnumber=" + udfnumber);
            string tudfexpr = "";
            int iifnum = 0;
            int nextudfnumber = 0;
            // Each IIF call takes a fresh number. Its own argument markers carry that number, and
            // nested calls receive it as their iifnumber. For any other function iifnum stays 0.
            if (udfnumber == (int)EFunctions.vcsysIIF)
            {
                iifnum = GetNextIifNumber();
            }

            // One format variable serves all arguments. A format function on any argument throws,
            // because formats are allowed only on a whole top-level expression.
            EkFieldFormat dummyformat = new EkFieldFormat(0, 0, 0, 0, 0);
            // Arguments are emitted in post order: each argument's items come first and the
            // function's execute item comes last. For f(x, g(y)) the stream is field x, field y,
            // execute g (1 argument, argument index 1 of f), then execute f (2 arguments).
            for (int i = 0; i <= udfargs.Count - 1; i++)
            {
                string fldname = (string)udfargs[i];
                int i1 = fldnum(ref fldname, ref dummyformat);
                if (dummyformat.FmtNumber > 0)
                {
                    throw (new Exception("Illegal function use: expression " + fldname + " has format function " +
                        FEkFormats.EkBaseFormatsArr[dummyformat.FmtNumber].Name +
                        ", which is not allowed within another expression"));
                }
                switch (i1)
                {
                    // A compound argument is converted to the internal expression syntax, split
                    // into its function name and arguments, and then compiled by recursion. A name
                    // ProcessUDFName cannot resolve throws.
                    case (int)EFunctions.udfrEHint: // expression, process it separately
                        {
                            ArrayList args = new ArrayList();
                            fldname = ConvertExpression(ref fldname, eoDotAsColon);

                            if (!ProcessUDFName(fldname, args, out nextudfnumber))
                                throw (new Exception("Function not found: " + fldname));
                            // The nested call is told which argument slot (i) of which parent
                            // function (udfnumber) it fills, and the current IIF number.
                            ProcessUDFArgs(nextudfnumber, args, iifnum, i, udfnumber);
                            break;
                        };
                    // Data fields and column ids are saved with their kind, so CmSaveField can
                    // tell them apart. ProcessField picks ':' or '.' as the splitter from the same
                    // kind.
                    case (int)EFunctions.udfrCID:
                    case (int)EFunctions.udfrnDataField: //DS.Field reference
                        {
                            tudfexpr = "";
                            CmSaveField(i1, ProcessField(i1, ref fldname, ref tudfexpr, ref tudfexpr, ref dummyformat));
                            break;
                        };
                    // Variables are saved with kind 0 instead of their classification value.
                    case (int)EFunctions.udfrTEkReportVariable: //Variable reference
                        {
                            tudfexpr = "";
                            CmSaveField(0, ProcessVar(ref fldname, ref tudfexpr, ref tudfexpr, ref dummyformat));
                            break;
                        };
                    case (int)EFunctions.udfrTUDF:
                        {
                            ArrayList args = new ArrayList();
                            if (!ProcessUDFName(fldname, args, out nextudfnumber))
                                throw (new Exception("Function not found: " + fldname));
                            ProcessUDFArgs(nextudfnumber, args, iifnum, i, udfnumber);
                            break;
                        };
                    case (int)EFunctions.udfrCINT:
                    case (int)EFunctions.udfrCSTR:
                    case (int)EFunctions.udfrCDOUBLE:
                    case (int)EFunctions.udfrCANY:
                        {
                            tudfexpr = "";
                            CmSaveField(i1, ProcessConst(i1, ref fldname, ref tudfexpr, ref tudfexpr, ref dummyformat));
                            break;
                        }
                    // Keywords, unnamed text and any other kind cannot be arguments. An empty name
                    // is shown as "empty string" so the error message is not blank.
                    default:
                        {
                            if (string.IsNullOrEmpty(fldname))
                                fldname = "empty string";
                            throw (new Exception("Cannot use " + fldname + " as argument for another expression"));
                        }
                }
                // After each of the first three IIF arguments a marker item with this IIF's number
                // is emitted, in the form vcsysIIFARG1 to vcsysIIFARG3 with a count of 1 and the
                // argument index. Arguments past the third get no marker.
                if (udfnumber == (int)EFunctions.vcsysIIF)
                {
                    switch (i)
                    {
                        case 0:
                            CmSaveExecuteUDFItem((int)EFunctions.vcsysIIFARG1, 1, iifnum, i, (int)EFunctions.vcsysIIF);
                            break;
                        case 1:
                            CmSaveExecuteUDFItem((int)EFunctions.vcsysIIFARG2, 1, iifnum, i, (int)EFunctions.vcsysIIF);
                            break;
                        case 2:
                            CmSaveExecuteUDFItem((int)EFunctions.vcsysIIFARG3, 1, iifnum, i, (int)EFunctions.vcsysIIF);
                            break;
                    }

                }
            }
            // The function's own execute item comes after all its arguments. It carries the count
            // of arguments and the caller's IIF number, slot and parent. Top-level callers pass 0,
            // 0, 0.
            CmSaveExecuteUDFItem(udfnumber, udfargs.Count, iifnumber, MainArgNumber, MainUdfNumber);
            PrintRTI("In ProcessUDFArgs");
        }

        /// <summary>
        /// Processes "ELSIF" definitions
        /// </summary>
        /// <param name="fldname">name of the "ELSIF" function</param>
        /// <param name="fldoutstr">rtf text to replace keyword with</param>
        /// <param name="MPar">reporting code</param>
        /// <param name="MCMpos">memory position of the ELSEIF definition</param>
        protected internal void ProcessElsIfDefinition(ref string fldname, ref string fldoutstr, ref string MPar, ref int MCMpos)
        {
            bool indocument = false;
            bool createrecord = true;
            bool ExitOnNoneFound = false;
            bool searchfornone = true;
            string expression = "";
            bool page = false;
            bool noeof = false;
            ArrayList args = new ArrayList();
            ArrayList sourceargs = new ArrayList();
            string tudfexpr;
            // ELSIF takes exactly one condition, and that condition must end with ')'.
            SplitArgs(fldname, ref args);
            if (args.Count > 1)
                throw (new Exception("Illegal using of \"elsif\" command: " + fldname));
            string s = args[0] as string;
            if (s[s.Length - 1] != ')')
                throw (new Exception("Illegal using of \"elsif\" keyword: " + s));

            // ELSIF first closes the branch that is currently open (the IF or an earlier ELSIF),
            // with empty output text, and leaves its scan level. This is allowed only when the
            // language rules of the innermost scan permit ELSIF there.
            if (Scs.ScLevel > 0)
            {
                if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, (int)EFunctions.vcif_RET_ELSIF])
                    throw (new Exception("Error: \"elseif\" is not expected: " + fldname));
                MPar = "";
                tudfexpr = "";
                CmSaveEndIfItem(ref tudfexpr, ref MPar, Scs.CurrentScanNum);
                Scs.ExitScan();
            }
            else
                throw (new Exception("Error: \"elseif\" must be after \"if\": " + fldname));

            // MCMpos marks where the next item goes, so the scan entered below starts at the if
            // item saved next.
            MCMpos = CmPos;
            AldaTec.EkReportDataItem dataconnection = null;
            expression = "";
            page = false;
            noeof = false;
            // The first of two levels is an ELSE-kind branch, saved with fldoutstr, the cleared
            // MPar and searchfornone true. The condition and the second level are placed inside
            // it.
            CmSaveIfItem(ref fldoutstr, ref MPar, Scs.ScCount + 1, searchfornone);
            Scs.EnterScan(MCMpos, Pnt, dataconnection, page, noeof, createrecord, expression, (int)EFunctions.vcif_RET_ELSE);
            
            // The condition text is taken from the single argument, and its parse result from
            // ProcessUDFName is not checked here.
            expression = (args[0] as string).Trim();
            sourceargs.Clear();
            int udfnumber;
            ProcessUDFName(expression, sourceargs, out udfnumber);
            tudfexpr = "";

            EkFieldFormat dummyformat = new EkFieldFormat(0, 0, 0, 0, 0);

            // The condition is compiled as an expression outside the document (indocument false)
            // with record creation on. It is placed ahead of the if item it guards.
            CmSaveExprBeginItem(ProcessUDFExprBegin(udfnumber, ref expression, ref tudfexpr, ref dummyformat), indocument, true, Scs.CurrentScanNum);
            ProcessUDFArgs(udfnumber, sourceargs, 0, 0, 0);
            // here is also finish the bookmark
            CmSaveExprEndItem();
            // The second scan starts at the if item saved after the condition. MPar is replaced
            // with KillPar's result before that item is saved.
            MCMpos = CmPos;
            MPar = KillPar();
            dataconnection = null;
            CmSaveIfItem(ref fldoutstr, ref MPar, Scs.ScCount + 1, ExitOnNoneFound);
            // Each ELSIF opens two scan levels but closes only one. The count increased below is
            // what ProcessEndIfDefinition uses to close the extra levels.
            Scs.EnterScan(MCMpos, Pnt, dataconnection, page, noeof, createrecord, expression, (int)EFunctions.vcif_RET_ELSIF);
            // additional variables of scan, for error handling convinience only
            Scs.ScElsIfCount = Scs.ScElsIfCount + 1;
            // Only the first boundary keyword sets LastBoundaryPnt. Later IF, ELSIF or SCAN
            // keywords leave it alone while it is not -1.
            if (LastBoundaryPnt == -1)
                LastBoundaryPnt = KwdPnt;
        }

        /// <summary>
        /// Processes "ELSE" definitions
        /// </summary>
        /// <param name="fldname">Name of the "ELSE" function</param>
        /// <param name="fldoutstr">rtf text to replace keyword with</param>
        /// <param name="MPar">reporting code</param>
        /// <param name="MCMpos">memory position of the ELSE definition</param>
        protected internal void ProcessElseDefinition(ref string fldname, ref string fldoutstr, ref string MPar, ref int MCMpos)
        {
            bool createrecord = true;
            bool ExitOnNoneFound = true;
            string expression;
            ArrayList args = new ArrayList();
            ArrayList sourceargs = new ArrayList();

            string tudfexpr = "";

            SplitArgs(fldname, ref args);
            if (args.Count > 1)
                throw (new Exception("Illegal using of \"Else\" command: " + fldname));
            // ELSE closes the current branch with the real output text and the KillPar result. It
            // requires an open scan whose language rules accept ELSE.
            if (Scs.ScLevel > 0)
            {
                if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, (int)EFunctions.vcif_RET_ELSE])
                    throw (new Exception("Error: \"else\" is not expected: " + fldname));
                MPar = KillPar();
                CmSaveEndIfItem(ref fldoutstr, ref MPar, Scs.CurrentScanNum);
                Scs.ExitScan();
            }
            else
                throw (new Exception("Error: \"else\" must be after \"if\": " + fldname));
            MCMpos = CmPos;
            AldaTec.EkReportDataItem dataconnection = null;
            expression = "";
            bool page = false;
            bool noeof = false;

            // The else branch has no condition: no expression is emitted, MPar is cleared and
            // ExitOnNoneFound is true. ScElsIfCount is not changed, so ENDIF still closes every
            // ELSIF level.
            MPar = "";
            CmSaveIfItem(ref tudfexpr, ref MPar, Scs.ScCount + 1, ExitOnNoneFound);
            Scs.EnterScan(MCMpos, Pnt, dataconnection, page, noeof, createrecord, expression, (int)EFunctions.vcif_RET_ELSE);
        }

        /// <summary>
        /// Processes "IF" function
        /// </summary> 
        /// <param name="fldname">Name of the "IF" function</param>
        /// <param name="fldoutstr">rtf text to replace keyword with</param>
        /// <param name="MPar">reporting code</param>
        /// <param name="MCMpos">memory position of the if function definition</param>
        protected internal void ProcessIfDefinition(ref string fldname, ref string fldoutstr, ref string MPar, ref int MCMpos)
        {
            bool indocument = false;
            bool createrecord = true;
            bool ExitOnNoneFound = false;
            string expression;
            bool page = false;
            bool noeof = false;
            ArrayList args = new ArrayList();
            ArrayList sourceargs = new ArrayList();
            string tudfexpr = "";

            // IF takes exactly one condition, and that condition must end with ')'.
            SplitArgs(fldname, ref args);
            if (args.Count > 1)
                throw (new Exception("Illegal using of \"if\" command: " + fldname));
            page = false;
            noeof = false;
            string s = args[0] as string;
            if (s[s.Length - 1] != ')')
                throw (new Exception("Illegal using of \"if\" keyword: " + s));

            // The trimmed condition is split into its function number and raw arguments. The
            // result of ProcessUDFName is not checked here.
            expression = (args[0] as string).Trim();
            sourceargs.Clear();
            int udfnumber;
            ProcessUDFName(expression, sourceargs, out udfnumber);
            tudfexpr = "";
            EkFieldFormat dummyformat = new EkFieldFormat(0, 0, 0, 0, 0);

            // The condition expression is saved before the if item, so its value is there when the
            // if item is reached. It is not written into the document, and record creation is on.
            CmSaveExprBeginItem(ProcessUDFExprBegin(udfnumber, ref expression, ref tudfexpr, ref dummyformat), indocument, createrecord, Scs.CurrentScanNum);
            ProcessUDFArgs(udfnumber, sourceargs, 0, 0, 0);
            // here is also finish the bookmark
            CmSaveExprEndItem();
            // The new scan level starts at the if item, after the condition expression.
            MCMpos = CmPos;
            MPar = KillPar();
            AldaTec.EkReportDataItem dataconnection = null;
            // The scan is entered with ScCount + 1 as its number, with no data connection, and
            // with the condition text kept as the scan's expression.
            CmSaveIfItem(ref fldoutstr, ref MPar, Scs.ScCount + 1, ExitOnNoneFound);
            Scs.EnterScan(MCMpos, Pnt, dataconnection, page, noeof, createrecord, expression, (int)EFunctions.vcif_RET_IF);
            if (LastBoundaryPnt == -1)
                LastBoundaryPnt = KwdPnt;
        }

        /// <summary>
        /// Processes "ENDIF" functions
        /// </summary>
        /// <param name="fldname">Name of the "ENDIF" function</param>
        /// <param name="fldoutstr">rtf text to replace keyword with</param>
        /// <param name="MCMpos">memory position of the ENDIF definition</param>
        protected internal void ProcessEndIfDefinition(ref string fldname, ref string fldoutstr, ref string MPar, ref int MCMpos)
        {
            string fldoutdummy = "";
            ArrayList args = new ArrayList();
            ArrayList sourceargs = new ArrayList();

            SplitArgs(fldname, ref args);
            if (args.Count > 1)
                throw (new Exception("Illegal using of \"endif\" command: " + fldname));

            // ENDIF needs an open scan whose language rules accept it. A stray ENDIF throws.
            if (Scs.ScLevel > 0)
            {
                if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, (int)EFunctions.vcif_RET_IFEND])
                    throw (new Exception("Error: \"endif\" is not expected: " + fldname));
                // Each ELSIF left one extra scan level open. For IF, ELSIF, ELSIF, ENDIF the loop
                // closes two levels with empty output, and the lines after it close the last
                // level.
                while (Scs.ScElsIfCount > 0)
                {
                    CmSaveEndIfItem(ref fldoutdummy, ref fldoutdummy, Scs.CurrentScanNum);
                    Scs.ExitScan();
                    Scs.ScElsIfCount = Scs.ScElsIfCount - 1;
                }
                // Only the final close gets the real output text and the KillPar result.
                MPar = KillPar();
                CmSaveEndIfItem(ref fldoutstr, ref MPar, Scs.CurrentScanNum);
                Scs.ExitScan();
            }
            else
                throw (new Exception("Error: \"endif\" must be after \"if\": " + fldname));
        }

        /// <summary>
        /// Processes a user-defined function in an expression, nested functions may follow, udf results within
        /// an arguemnt, etc
        /// </summary>
        /// <param name="infldname">Expression</param>
        /// <param name="inishexpr">Source expression as written in the report</param>
        /// <param name="infldoutstr">The result to be written back to the replace source column upon expression evaluation</param>
        /// <param name="infmtvar">Format of the expression</param>
        protected internal void ProcessUDF(ref string infldname, ref string inishexpr, ref string infldoutstr, ref EkFieldFormat infmtvar)
        {
            // Unlike conditions, an inline expression writes its result into the document and
            // creates no record.
            bool indocument = true;
            bool createrecord = false;
            int udfnumber;
            PrintRTI("In ProcessUDF infldname=[" + infldname + "] source expression=[" + inishexpr + "]");
            ArrayList args = new ArrayList();
            // An unknown function name is not an error here. Depending on eoClearMissedFields,
            // either the raw output text or a block item is saved in place of the expression.
            if (!ProcessUDFName(infldname, args, out udfnumber))
            {
                if (eoClearMissedFields)
                    CmSaveRawItem(ref infldoutstr);
                else
                    CmSaveBlocItem();
                PrintRTI("EXIT return ProcessUDF");
                return;
            }
            // CheckUdfFormat receives udfnumber by reference and may change it. An expression
            // whose result does not suit its format function throws.
            if (!CheckUdfFormat(ref udfnumber, ref infmtvar))
                throw (new Exception("Format function " + FEkFormats.EkBaseFormatsArr[infmtvar.FmtNumber].Name + " doesn't conform to it's expression: " + infldname));


            
                // Begin item, argument stream and end item are saved in this order. This is the
                // same three-step layout used by IF, ELSIF and the scan expressions.
                CmSaveExprBeginItem(ProcessUDFExprBegin(udfnumber, ref inishexpr, ref infldoutstr, ref infmtvar), indocument, createrecord, Scs.CurrentScanNum);
                ProcessUDFArgs(udfnumber, args, 0, 0, 0);
                // here is also finish the bookmark
                CmSaveExprEndItem();
            PrintRTI("EXIT ProcessUDF");
            }

        /// <summary>
        /// Depricated interface - no need to define the result field
        /// </summary>
        /// <param name="ex">Expression</param>
        protected internal void ProcessExpression(ref string ex, ref string infldoutstr, ref EkFieldFormat infmtvar)
        {
            // The source text is converted to the internal syntax, and the converted text is
            // passed as the expression. The original text goes along as the source expression.
            string ex1 = ConvertExpression(ref ex, eoDotAsColon);
            ProcessUDF(ref ex1, ref ex, ref infldoutstr, ref infmtvar);
        }

        /// <summary>
        /// Processes "SCAN" - scan definiotions
        /// </summary>
        /// <param name="ItemId">With what internal program id this item should be used</param>
        /// <param name="fldname">Text of the scan command</param>
        /// <param name="fldoutstr">rtf text to replace keyword with</param>
        /// <param name="MPar">reporting code</param>
        /// <param name="MCMpos">memory position of the scan command</param>
        protected internal void ProcessScanDefinition(int ItemId, ref string fldname, ref string fldoutstr, ref string MPar, ref int MCMpos)
        {
            bool indocument = false;
            bool cmcreatenewrecord = false;
            string s;
            AldaTec.EkReportDataItem dataconnection = null;
            string predicate = "";
            bool pagetoscan = false;
            bool noeoftoscan = false;
            bool aliasdefined = false;
            bool whilesetted = false;
            int udfnumber = 0;
            string ss;
            string sss;
            string alias = "";
            EkFieldFormat dummyfmtvar0 = new EkFieldFormat(0, 0, 0, 0, 0);
            EkFieldFormat dummyfmtvar1 = new EkFieldFormat(0, 0, 0, 0, 0);
            int r;
            int ir;
            ArrayList args = new ArrayList();
            ArrayList sourceargs = new ArrayList();
            // args[0] is the keyword itself. Later entries are options or functions that run as
            // part of the scan command.
            SplitArgs(fldname, ref args);
            switch (ItemId)
            {
                // A scan entry must sit inside an open scan, may appear only once, must come
                // before the footer, and must be allowed by the scan's language rules.
                case (int)EFunctions.vcif_INIT_SCANENTRY:
                    {
                        if (Scs.ScLevel > 0)
                        {
                            if (Scs.CurrentTopScanInfo.IsEntry)
                                throw (new Exception("Error: Scanentry already exists for scan block: " + fldname));
                            if (Scs.CurrentTopScanInfo.IsFooter)
                                throw (new Exception("Error: Scanentry not allowed after scanfooter: " + fldname));
                            if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, (int)EFunctions.vcif_RET_SCANENTRY])
                                throw (new Exception("Error: Scanentry is not expected: " + fldname));
                            // MCMpos is taken before the entry item is saved, so SetScanEntry
                            // records the position of the entry item itself.
                            MPar = KillPar();
                            MCMpos = CmPos;
                            CmSaveScanEntryItem(ref fldoutstr, ref MPar, Scs.CurrentScanNum);
                            Scs.SetScanEntry(MCMpos, Pnt);
                        }
                        else
                            throw (new Exception("Error: Scanentry must be after scan: " + fldname));
                        break;
                    };
                case (int)EFunctions.vcif_INIT_SCAN:
                    {
                        pagetoscan = false;
                        noeoftoscan = false;
                        aliasdefined = false;
                        predicate = "";

                        // The alias is the text between the first '(' and the closing ')'. For
                        // "scan(Orders)" cs is 12 and '(' is at 5, so Copy(6, 12 - 5 - 1) gives
                        // Orders, which is then upper-cased.
                        string scankeyword = (string)args[0]; int cs = scankeyword.Length;
                        if (scankeyword[cs - 1] != ')') throw (new Exception("Illegal using of \"scan\" keyword: " + scankeyword));
                        s = AldaTec.AldaTec.Copy(scankeyword, AldaTec.AldaTec.Pos("(", scankeyword) + 1, cs - AldaTec.AldaTec.Pos("(", scankeyword) - 1);
                        alias = s.ToUpper().Trim();
                        if (alias.Length > 0)
                        {
                            // The alias is turned into an index by CtoN and must lie between 0 and
                            // ReportData.Count - 1. An empty alias is allowed only together with a
                            // while function.
                            if ((CtoN(alias) < 0) || (CtoN(alias) > ReportData.Count - 1))
                                throw (new Exception("Scan Alias not found: " + s));
                            aliasdefined = true;
                        }
                        r = 1;

                        // Recognised options are removed from args. A match sets replacearg, and
                        // the next pass deletes args[r] without moving r. Only unrecognised
                        // entries advance r, so what remains after the loop are the functions
                        // checked further down.
                        bool replacearg = false;
                        while (r <= args.Count - 1)
                        {
                            if (replacearg)
                            {
                                args.RemoveAt(r);
                                replacearg = false;
                            }
                            else
                            {
                                replacearg = false;
                                ss = ((string)args[r]).Trim().ToLower();
                                if ("page" == ss)
                                {
                                    pagetoscan = true;
                                    replacearg = true;
                                }
                                else if ("noeof" == ss)
                                {
                                    noeoftoscan = true;
                                    replacearg = true;
                                }
                                else if (ss.Length > 7 && "while(" == AldaTec.AldaTec.Copy(ss, 1, 6) && ')' == ss[ss.Length - 1])
                                {
                                    if (whilesetted)
                                        throw (new Exception("More than one \"while\" function is not allowed in command " + fldname));
                                    whilesetted = true;
                                    replacearg = true;
                                    // At most one while is allowed. The result of ProcessUDFName
                                    // is not checked here.
                                    predicate = ((string)args[r]).Trim();

                                    sourceargs.Clear();
                                    ProcessUDFName(predicate, sourceargs, out udfnumber);
                                }
                                else
                                    r++;
                            }
                        }
                        // The while predicate is compiled before the scan item and stays out of
                        // the document. It is compiled again at the footer or at endscan.
                        if (whilesetted)
                        {
                            ss = "";
                            CmSaveExprBeginItem(ProcessUDFExprBegin(udfnumber, ref predicate, ref ss, ref dummyfmtvar0), indocument, true,
                                Scs.CurrentScanNum);
                            ProcessUDFArgs(udfnumber, sourceargs, 0, 0, 0);
                            CmSaveExprEndItem();
                        }
                        MCMpos = CmPos;
                        MPar = KillPar();
                        dataconnection = null;
                        if (aliasdefined)
                            dataconnection = ReportData[CtoN(alias)];
                        // A scan must have a data set, a while function, or both. This check runs
                        // after any while expression has already been saved.
                        if (!aliasdefined && !whilesetted)
                            throw (new Exception("Either \"scan\" with DataSet or \"while\" function must be present in command " + fldname));
                        // With a while predicate the scan item is a while item and the scan keeps
                        // the predicate, so the footer or endscan can emit it again. Otherwise a
                        // plain scan item with an empty predicate is saved.
                        if (whilesetted)
                        {
                            CmSaveScanWhileItem(ref fldoutstr, ref MPar, Scs.ScCount + 1);
                            Scs.EnterScan(MCMpos, Pnt, dataconnection, pagetoscan, noeoftoscan, true,
                                predicate, EkRules.eklngScan);
                        }
                        else
                        {
                            CmSaveScanItem(ref fldoutstr, ref MPar, Scs.ScCount + 1);
                            Scs.EnterScan(MCMpos, Pnt, dataconnection, pagetoscan, noeoftoscan, false,
                            "", EkRules.eklngScan);
                        }
                        if (LastBoundaryPnt == -1)
                            LastBoundaryPnt = KwdPnt;
                        break;
                    };
            }
                // This loop runs for every scan keyword, not only SCAN. For SCAN only the entries
                // the option loop did not remove are left. Each one must be a plain function call
                // without a format function.
                for (r = 1; r <= args.Count - 1; r++)
                {
                    sourceargs.Clear();
                    s = (string)args[r];
                    if ((ir = fldnum(ref s, ref dummyfmtvar0)) != (int)EFunctions.udfrTUDF)
                        throw (new Exception("Cannot process expression " + (string)args[r] + " in scan command " + fldname));
                    if (dummyfmtvar0.FmtNumber != 0)
                        throw (new Exception("Format function " + (string)args[r] + " not allowed in scan command " + fldname));
                    if (!ProcessUDFName(s, sourceargs, out udfnumber))
                        throw (new Exception("Function not found: " + (string)args[r]));
                    // COPY, CNT, AVG and SUM get extra argument checks. Other functions are
                    // compiled without them.
                    switch (udfnumber)
                    {
                        // Every argument of COPY in a scan command must be a report variable.
                        case (int)EFunctions.vcCOPY:
                            {
                                for (int i = 0; i <= sourceargs.Count - 1; i++)
                                {
                                    sss = (string)sourceargs[i];
                                    ir = fldnum(ref sss, ref dummyfmtvar1);
                                    if (dummyfmtvar1.FmtNumber != 0)
                                        throw (new Exception("Illegal function use: "
                                            + sss + " - format function not allowed in scan command in expression " + s));
                                    if (ir != (int)EFunctions.udfrTEkReportVariable)
                                    {
                                        throw (new Exception("Illegal function use: "
                                            + sss + " - report variable expected as argument in expression " + s));
                                    }
                                }
                                break;
                            };
                        // The first argument may be a data field, column id, variable or function.
                        // The second must be a report variable. An optional third argument may
                        // only be the word NORESET, in any case.
                        case (int)EFunctions.vcCNT:
                        case (int)EFunctions.vcAVG:
                        case (int)EFunctions.vcSUM:
                            {
                                sss = (string)sourceargs[0];
                                ir = fldnum(ref sss, ref dummyfmtvar1);
                                if (dummyfmtvar1.FmtNumber != 0)
                                    throw (new Exception("Illegal function use: "
                                        + sss + " - format function not allowed in scan command in expression " + s));
                                if ((ir != (int)EFunctions.udfrTEkReportVariable) &&
                                    (ir != (int)EFunctions.udfrnDataField) &&
                                    (ir != (int)EFunctions.udfrCID) &&
                                    (ir != (int)EFunctions.udfrTUDF)
                                    )
                                {
                                    throw (new Exception("Illegal function use: "
                                        + sss + " - datafield, variable or UDF expected as first argument in expression " + s));
                                }
                                sss = (string)sourceargs[1];
                                ir = fldnum(ref sss, ref dummyfmtvar1);
                                if (dummyfmtvar1.FmtNumber != 0)
                                    throw (new Exception("Illegal function use: "
                                        + sss + " - format function not allowed in scan command in expression " + s));
                                if (ir != (int)EFunctions.udfrTEkReportVariable)
                                {
                                    throw (new Exception("Illegal function use: "
                                        + sss + " - report variable expected as second argument in expression " + s));
                                }
                                if (sourceargs.Count > 2)
                                {
                                    sss = (sourceargs[2] as string).Trim().ToUpper();
                                    if (sss != "NORESET")
                                    {
                                        throw (new Exception("Illegal function use: "
                                            + sss + " - symbol \")\" or keyword \"NORESET\" expected as third argument in expression " + s));
                                    }
                                }
                                break;
                            };
                    }
                    ss = "";
                    // These functions are saved as expressions that are neither shown in the
                    // document nor create records. For footer and endscan they come before the
                    // closing item saved below.
                    CmSaveExprBeginItem(ProcessUDFExprBegin(udfnumber, ref s, ref ss, ref dummyfmtvar0), indocument, cmcreatenewrecord, Scs.CurrentScanNum);
                    ProcessUDFArgs(udfnumber, sourceargs, 0, 0, 0);
                    CmSaveExprEndItem();
                }
                // Footer and endscan are finished only after the loop above has saved their
                // function arguments.
                switch (ItemId)
                {
                    case (int)EFunctions.vcif_INIT_SCANFOOTER:
                        {
                            if (Scs.ScLevel > 0)
                            {
                                if (Scs.CurrentTopScanInfo.IsFooter)
                                    throw (new Exception("Error: Scanfooter already exists for scan block: " + fldname));
                                if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, (int)EFunctions.vcif_RET_SCANFOOTER])
                                    throw (new Exception("Error: Scanfooter is not expected: " + fldname));
                                // A skip item goes before the footer. Endscan checks IsFooter so
                                // that it does not save a second skip item for the same scan.
                                CmSaveScanSkipItem(Scs.CurrentScanNum);

                                // For while scans the predicate is compiled again just before the
                                // footer item.
                                if (Scs.CurrentTopScanInfo.IsWhile)
                                {
                                    s = Scs.CurrentTopScanInfo.WhileString;
                                    sourceargs.Clear();
                                    if (!ProcessUDFName(s, sourceargs, out udfnumber))
                                        throw (new Exception("Function not found: " + s));
                                    ss = "";
                                    CmSaveExprBeginItem(ProcessUDFExprBegin(udfnumber, ref s, ref ss, ref dummyfmtvar0), indocument, true, Scs.CurrentScanNum);
                                    ProcessUDFArgs(udfnumber, sourceargs, 0, 0, 0);
                                    CmSaveExprEndItem();
                                }
                                MPar = KillPar();
                                MCMpos = CmPos;
                                CmSaveScanFooterItem(ref fldoutstr, ref MPar, Scs.CurrentScanNum);
                                Scs.SetScanFooter(MCMpos, Pnt);
                            }
                            else
                                throw (new Exception("Error: Scanfooter must be after Scan: " + fldname));
                            break;
                        };
                    case (int)EFunctions.vcif_INIT_SCANEND:
                        {
                            if (Scs.ScLevel > 0)
                            {
                                if (!FEkRules.EkBaseLangControl[Scs.CurrentTopScanInfo.EkLngId, (int)EFunctions.vcif_RET_SCANEND])
                                    throw (new Exception("Error: Endscan is not expected: " + fldname));
                                // When a footer exists, it has already saved the skip item and the
                                // repeated while predicate, so endscan adds only its own item.
                                if (!Scs.CurrentTopScanInfo.IsFooter)
                                    CmSaveScanSkipItem(Scs.CurrentScanNum);
                                if (Scs.CurrentTopScanInfo.IsWhile)
                                    if (!Scs.CurrentTopScanInfo.IsFooter)
                                    {
                                        s = Scs.CurrentTopScanInfo.WhileString;
                                        sourceargs.Clear();
                                        if (!ProcessUDFName(s, sourceargs, out udfnumber))
                                            throw (new Exception("Function not found: " + s));
                                        ss = "";
                                        CmSaveExprBeginItem(ProcessUDFExprBegin(udfnumber, ref s, ref ss, ref dummyfmtvar0), indocument, true, Scs.CurrentScanNum);
                                        ProcessUDFArgs(udfnumber, sourceargs, 0, 0, 0);
                                        CmSaveExprEndItem();
                                    }
                                MPar = KillPar();
                                CmSaveEndScanItem(ref fldoutstr, ref MPar, Scs.CurrentScanNum);
                                // Leaving the scan level pops it from Scs, so any later block
                                // keyword is checked against the enclosing scan.
                                Scs.ExitScan();
                            }
                            else
                                throw (new Exception("Error: Endscan must be after scan: " + fldname));
                            break;
                        };
                }

        }

        /// <summary>
        /// Writes an RTF HYPERLINK field. s has the form "address|text". The address goes into the
        /// field instruction, the text into the field result, and soutrtf is appended after the
        /// field.
        /// </summary>
        protected internal void WriteLink(string s, ref string soutrtf)
        {
            string slang = System.Convert.ToString(Lang);
            string sourcer;
            string targetr;
            // With no '|' the whole of s is used as both address and text. For "doc.rtf|Open", i
            // is 8, so the address is Copy(1, 7) = "doc.rtf" and the text is Copy(9, 12 - 8) =
            // "Open".
            int i = AldaTec.AldaTec.Pos("|", s);
            sourcer = "";
            targetr = "";
            if (i == 0)
                sourcer = s;

            // A leading '|' (i == 1) matches neither branch, so both address and text stay empty.
            if (i > 1)
            {
                sourcer = AldaTec.AldaTec.Copy(s, 1, i - 1);
                targetr = AldaTec.AldaTec.Copy(s, i + 1, s.Length - i);
            }
            if (targetr.Length == 0)
                targetr = sourcer;
            // Lang is written as the \lang control word in both parts of the field. Both strings
            // go through txt2rtf before being written with wr.
            wr("{\\field{\\*\\fldinst {\\lang" + slang + " HYPERLINK \"" + txt2rtf(sourcer) + "\" }}"
                + "{\\fldrslt \\lang" + slang + " " + txt2rtf(targetr) + "}}"
                + soutrtf);
        }

    }

}
