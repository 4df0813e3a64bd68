/*
 * Evaluates the built-in operators and functions of a report expression language. DoFunctions
 * takes an operation code, an argument array and a result variable, dispatches on the code, and
 * writes the computed value into UDFResult. Each argument is either a dataset field (EkDataField)
 * or a report variable (EkReportVariable). Most cases classify each argument by type, reject
 * unknown or mismatched types with an exception that quotes the expression text, and copy the
 * argument through UDFArg2Var into a fresh Local scratch variable before computing. Aggregates and
 * assignments write into an argument instead, and the navigation cases move dataset cursors in
 * ReportData.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using AldaTec;
using BraviTo;

namespace CyleTecReport
{
    public partial class CyleTec : AldaTec.EkBaseRTFReport
    {
        /// <summary>
        /// Single entry point for every operator and function code. udfnumber selects the case and
        /// Args holds the operands; null is accepted only for the IIF branches. UDFResult must be
        /// an EkReportVariable whenever the chosen case writes a result, because it is cast with
        /// 'as' and then dereferenced. ishexpr is only read, to put the expression text into trace
        /// and error messages. For binary operators the computed value is Args[1] op Args[0]. For
        /// named functions Args[0] is the first parameter, as their error messages state.
        /// </summary>
        protected internal void DoFunctions(int udfnumber, object[] Args, object UDFResult, ref string ishexpr)
        {
            // Scratch locals shared by all the cases. C# definite assignment guarantees that each
            // case sets what it reads, so no value carries from one case to another within a call.
            double tempnum;
            double num;
            double frac;
            double exp;
            double mult;
            int j;
            int i;
            int t;
            double intnum;
            bool lb;
            bool cond;
            // LeftOpType describes Args[0]. RightOpType describes Args[1], or Args[2] when a third
            // parameter is checked. ArgType is used by the single-operand functions.
            EkDataType LeftOpType;
            EkDataType RightOpType;
            EkDataType ArgType;
            // Scratch copies of operands. Every case allocates fresh ones and marks them Local,
            // and SET and ':=' reject a Local variable as their target.
            AldaTec.EkReportVariable RightOperand;
            AldaTec.EkReportVariable LeftOperand;
            string dsname = null;
            string isval = null;
            int pos;
            int strlen;
            string strs = null;
            int len;
            string val = null;
            double numl;

            System.DateTime dateandtime;
            System.DateTime strtodate;

            ushort lyear;
            ushort lmonth;
            ushort lday;
            string s;

            string arg;

            // Builds the entry trace from the expression text, the operation code and the argument
            // count ('null' when Args is absent). The trace is printed before any validation, so
            // it appears even for a call that later throws.
            string[] LibArgs = new string[] { "In DoFinctions ", "Expression=[" + ishexpr + "] ", " udfnumber=" + udfnumber.ToString() + ((Args != null) ? " Args count=" + Args.Length.ToString() : " Args count=" + "null") };
            PrintRTI(string.Join("", LibArgs));

            // Negative literals select operators and built-in functions; a few codes come from the
            // EFunctions enumeration. A code without a case falls to default.
            switch (udfnumber)
            {
                // Running sum. Args[1] is the accumulator variable and Args[0] is the value to
                // add. The new total goes back into Args[1], not into UDFResult. Example: an
                // accumulator of 10 and a field value of 2.5 leave 12.5.
                case (int)EFunctions.vcSUM:
                    /* --------------- Sum -------------- */

                    num = (Args[1] as EkReportVariable).AsFloat;
                    // A field adds to the sum only while its Source dataset is not at end of file,
                    // so a call made past the last row adds nothing.
                    if (Args[0] is EkDataField)
                    {
                        if (!(Args[0] as EkDataField).Source.Eof())
                            num = num + Convert.ToDouble((Args[0] as EkDataField).Value);
                    }
                    else
                    {
                        // Any argument that is not a field is read as a report variable through
                        // AsFloat.
                        num = num + (Args[0] as EkReportVariable).AsFloat;
                    }

                    (Args[1] as EkReportVariable).AsFloat = num;

                    break;

                // Counts nonzero values into the accumulator Args[1]. A zero value, or a field
                // whose dataset is at end of file, leaves the count unchanged. Example: the values
                // 5, 0 and 3 over three rows raise the count by 2.
                case (int)EFunctions.vcCNT:
                    /* -------------- Count --------------- */

                    num = (Args[1] as EkReportVariable).AsFloat;
                    if (Args[0] is EkDataField)
                    {
                        // Short-circuit && means the field's Value is converted only when the
                        // dataset is not at end of file.
                        if (!(Args[0] as EkDataField).Source.Eof() && (Convert.ToDouble((Args[0] as EkDataField).Value) != 0))
                            num++;
                    }
                    else
                    {
                        if ((Args[0] as EkReportVariable).AsFloat != 0)
                            num++;
                    }

                    (Args[1] as EkReportVariable).AsFloat = num;

                    break;

                // Counts non-blank values into the accumulator Args[1]. Each value whose trimmed
                // text is non-empty adds one. Example: 'A', '  ' and 'B' add 2.
                case (int)EFunctions.vcAVG:
                    /* -------------- CountD -------------- */

                    num = (Args[1] as EkReportVariable).AsFloat;
                    // The branches are tested in the reverse order from SUM and COUNT. A report
                    // variable is checked first, and anything else is treated as a field.
                    if (Args[0] is EkReportVariable)
                    {
                        // Trimming first means text made only of whitespace counts as blank, just
                        // like empty text.
                        if ((Args[0] as EkReportVariable).AsString.Trim().CompareTo("") > 0)
                            num++;
                    }
                    else
                    {
                        // use of DataSet in the UDF internal call
                        if (!(Args[0] as EkDataField).Source.Eof() && (Convert.ToString((Args[0] as EkDataField).Value).Trim().CompareTo("") > 0))
                            num++;
                    }

                    (Args[1] as EkReportVariable).AsFloat = num;

                    break;

                // Logical AND of two boolean operands. Each operand must be a field or a variable,
                // both types must be known, and both must be ekdtBoolean. The checks run in that
                // order, so the message tells which rule failed.
                case -5:
                    /* --------------  Logical AND ---------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"&&\", expression " + ishexpr);
                    // Both operands are checked before either type is resolved, so an argument of
                    // any other kind is reported as 'type unknown'.
                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"&&\", expression " + ishexpr);

                    // A variable reports its own DataType, while a field's type is mapped from its
                    // column by FieldType2VarType.
                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    // An unknown type on either side is reported before the mismatch test. So a
                    // field that FieldType2VarType cannot map gives 'type unknown' rather than
                    // 'mismatch'.
                    if ((LeftOpType == EkDataType.ekdtUnknown) || (RightOpType == EkDataType.ekdtUnknown))
                        throw new Exception("Operand type unknown. Operation \"&&\", expression " + ishexpr);

                    // Requiring equal types and LeftOpType == boolean together forces both sides
                    // to be boolean.
                    if ((RightOpType != LeftOpType) || (LeftOpType != EkDataType.ekdtBoolean))
                        throw new Exception("Operator/operand type mismatch. Operation \"&&\", expression " + ishexpr);

                    // Operands are copied into fresh Local variables, so the computation reads
                    // uniform typed properties whether the source was a field or a variable.
                    LeftOperand = new AldaTec.EkReportVariable(this);
                    LeftOperand.Local = true;

                    RightOperand = new AldaTec.EkReportVariable(this);
                    RightOperand.Local = true;

                    // UDFArg2Var is given the type resolved above, so the copy carries the same
                    // type that the checks accepted.
                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);
                    UDFArg2Var(Args[1], RightOperand, RightOpType);

                    // The boolean AND is stored in UDFResult; the arguments themselves are left
                    // unchanged.
                    cond = RightOperand.AsBoolean && LeftOperand.AsBoolean;
                    (UDFResult as EkReportVariable).AsBoolean = cond;

                    break;

                // Logical OR, validated exactly like AND: two known operands, both boolean.
                case -6:
                    /* -------------  Logical OR --------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"||\", expression " + ishexpr);
                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"||\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    if ((LeftOpType == EkDataType.ekdtUnknown) || (RightOpType == EkDataType.ekdtUnknown))
                        throw new Exception("Operand type unknown. Operation \"||\", expression " + ishexpr);

                    if ((RightOpType != LeftOpType) || (LeftOpType != EkDataType.ekdtBoolean))
                        throw new Exception("Operator/operand type mismatch. Operation \"||\", expression " + ishexpr);

                    LeftOperand = new AldaTec.EkReportVariable(this);
                    LeftOperand.Local = true;

                    RightOperand = new AldaTec.EkReportVariable(this);
                    RightOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);
                    UDFArg2Var(Args[1], RightOperand, RightOpType);

                    // True when either converted operand is true.
                    cond = RightOperand.AsBoolean || LeftOperand.AsBoolean;
                    (UDFResult as EkReportVariable).AsBoolean = cond;

                    break;

                // Less-or-equal, computed as Args[1] <= Args[0]: RightOperand comes from Args[1]
                // and LeftOperand from Args[0]. Both sides must share one known type.
                case -7:
                    /* -------------  Less or Equal --------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"<=\", expression " + ishexpr);
                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"<=\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    if ((LeftOpType == EkDataType.ekdtUnknown) || (RightOpType == EkDataType.ekdtUnknown))
                        throw new Exception("Operand type unknown. Operation \"<=\", expression " + ishexpr);

                    // The comparison operators accept any matching pair of known types, including
                    // booleans, while the arithmetic operators restrict the types further.
                    if (RightOpType != LeftOpType)
                        throw new Exception("Operator/operand type mismatch. Operation \"<=\", expression " + ishexpr);

                    LeftOperand = new AldaTec.EkReportVariable(this);
                    LeftOperand.Local = true;

                    RightOperand = new AldaTec.EkReportVariable(this);
                    RightOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);
                    UDFArg2Var(Args[1], RightOperand, RightOpType);

                    // cond starts false, so a shared known type other than the four handled below
                    // yields false.
                    cond = false;
                    // Booleans are ordered false before true. The result is true when Args[1] is
                    // false and Args[0] is true, or when the two are equal.
                    if (LeftOpType == EkDataType.ekdtBoolean)

                        cond = (!RightOperand.AsBoolean && LeftOperand.AsBoolean) || (LeftOperand.AsBoolean == RightOperand.AsBoolean);

                    // String.CompareTo is culture-sensitive, so strings are ordered by the current
                    // culture's collation rather than by character codes.
                    if (LeftOpType == EkDataType.ekdtString)

                        cond = RightOperand.AsString.CompareTo(LeftOperand.AsString) <= 0;

                    if (LeftOpType == EkDataType.ekdtNumber)

                        cond = RightOperand.AsFloat <= LeftOperand.AsFloat;

                    // DateTime.CompareTo compares ticks only; the Kind of each value plays no
                    // part.
                    if (LeftOpType == EkDataType.ekdtDateTime)

                        cond = RightOperand.AsDateTime.CompareTo(LeftOperand.AsDateTime) <= 0;

                    (UDFResult as EkReportVariable).AsBoolean = cond;

                    break;

                // Greater-or-equal, the mirror of '<=': true when Args[1] >= Args[0] for a
                // matching pair of known types.
                case -8:
                    /* -------------  Greater or Equal --------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \">=\", expression " + ishexpr);
                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \">=\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    if ((LeftOpType == EkDataType.ekdtUnknown) || (RightOpType == EkDataType.ekdtUnknown))
                        throw new Exception("Operand type unknown. Operation \">=\", expression " + ishexpr);

                    // Mixed types such as a number against a date/time are rejected, even though
                    // '+' and '-' accept that pairing.
                    if (RightOpType != LeftOpType)
                        throw new Exception("Operator/operand type mismatch. Operation \">=\", expression " + ishexpr);

                    LeftOperand = new AldaTec.EkReportVariable(this);
                    LeftOperand.Local = true;

                    RightOperand = new AldaTec.EkReportVariable(this);
                    RightOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);
                    UDFArg2Var(Args[1], RightOperand, RightOpType);

                    cond = false;
                    // For booleans the result is true when Args[1] is true and Args[0] is false,
                    // or when they are equal.
                    if (LeftOpType == EkDataType.ekdtBoolean)

                        cond = (RightOperand.AsBoolean && !LeftOperand.AsBoolean) || (LeftOperand.AsBoolean == RightOperand.AsBoolean);

                    if (LeftOpType == EkDataType.ekdtString)

                        cond = RightOperand.AsString.CompareTo(LeftOperand.AsString) >= 0;

                    if (LeftOpType == EkDataType.ekdtNumber)

                        cond = RightOperand.AsFloat >= LeftOperand.AsFloat;

                    if (LeftOpType == EkDataType.ekdtDateTime)
                    {
                        cond = RightOperand.AsDateTime.CompareTo(LeftOperand.AsDateTime) >= 0;
                    }

                    (UDFResult as EkReportVariable).AsBoolean = cond;

                    break;

                // Inequality of two operands of the same known type. Each branch negates the
                // matching equality test. A shared type outside the four handled ones leaves cond
                // false.
                case -9:
                    /* -------------  Not Equal --------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"not equal\", expression " + ishexpr);
                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"not equal\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    if ((LeftOpType == EkDataType.ekdtUnknown) || (RightOpType == EkDataType.ekdtUnknown))
                        throw new Exception("Operand type unknown. Operation \"not equal\", expression " + ishexpr);

                    // Inequality requires equal types just as ordering does, so comparing a number
                    // with a string throws instead of returning true.
                    if (RightOpType != LeftOpType)
                        throw new Exception("Operator/operand type mismatch. Operation \"not equal\", expression " + ishexpr);

                    LeftOperand = new AldaTec.EkReportVariable(this);
                    LeftOperand.Local = true;

                    RightOperand = new AldaTec.EkReportVariable(this);
                    RightOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);
                    UDFArg2Var(Args[1], RightOperand, RightOpType);

                    cond = false;
                    if (LeftOpType == EkDataType.ekdtBoolean)

                        cond = (RightOperand.AsBoolean == LeftOperand.AsBoolean) ? false : true;

                    if (LeftOpType == EkDataType.ekdtString)

                        cond = (RightOperand.AsString.CompareTo(LeftOperand.AsString) == 0) ? false : true;
                    
                    // Numbers are compared as exact doubles. So values that differ only by
                    // rounding noise count as not equal, for example 0.1 + 0.2 against 0.3.
                    if (LeftOpType == EkDataType.ekdtNumber)

                        cond = (RightOperand.AsFloat == LeftOperand.AsFloat) ? false : true;

                    if (LeftOpType == EkDataType.ekdtDateTime)
                    {
                        cond = RightOperand.AsDateTime.CompareTo(LeftOperand.AsDateTime) == 0 ? false : true;
                    }

                    (UDFResult as EkReportVariable).AsBoolean = cond;

                    break;

                // Negates a single numeric operand; only Args[0] is read.
                case -10:
                    /* --------------  Unary Minus --------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation unary \"-\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    // A field whose column type cannot be mapped fails here, before the numeric
                    // check.
                    if (LeftOpType == EkDataType.ekdtUnknown)
                        throw new Exception("Operand type unknown. Operation unary \"-\", expression " + ishexpr);

                    // Only numbers can be negated; a date/time or string operand is a type
                    // mismatch.
                    if (LeftOpType != EkDataType.ekdtNumber)
                        throw new Exception("Operator/operand type mismatch. Operation unary \"-\", expression " + ishexpr);

                    LeftOperand = new AldaTec.EkReportVariable(this);
                    LeftOperand.Local = true;

                    // Example: an operand of 4.5 stores -4.5 through AsFloat.
                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);
                    (UDFResult as EkReportVariable).AsFloat = -(LeftOperand.AsFloat);

                    break;

                // Checks that Args[0] is numeric and returns its value unchanged, always stored
                // through AsFloat.
                case -11:
                    /* --------------  Unary Plus --------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation unary \"+\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    if (LeftOpType == EkDataType.ekdtUnknown)
                        throw new Exception("Operand type unknown. Operation unary \"+\", expression " + ishexpr);

                    if (LeftOpType != EkDataType.ekdtNumber)
                        throw new Exception("Operator/operand type mismatch. Operation unary \"+\", expression " + ishexpr);

                    LeftOperand = new AldaTec.EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);
                    (UDFResult as EkReportVariable).AsFloat = LeftOperand.AsFloat;

                    break;

                // Inverts a single boolean operand; any other type is a mismatch.
                case -12:
                    /* --------------  NOT --------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation not \"!\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    if (LeftOpType == EkDataType.ekdtUnknown)
                        throw new Exception("Operand type unknown. Operation not \"!\", expression " + ishexpr);

                    if (LeftOpType != EkDataType.ekdtBoolean)
                        throw new Exception("Operator/operand type mismatch. Operation not \"!\", expression " + ishexpr);

                    LeftOperand = new AldaTec.EkReportVariable(this);
                    LeftOperand.Local = true;

                    // The negation is written through AsBoolean, so the result is a boolean
                    // whatever UDFResult held before.
                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);
                    (UDFResult as EkReportVariable).AsBoolean = !LeftOperand.AsBoolean;

                    break;

                // Multiplies two numeric operands, computed as Args[1] * Args[0]. Any non-number,
                // including a date/time, is rejected.
                case -13:
                    /* -------------- Mult ---------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"*\", expression " + ishexpr);

                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"*\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    if ((LeftOpType == EkDataType.ekdtUnknown) || (RightOpType == EkDataType.ekdtUnknown))
                        throw new Exception("Operand type unknown. Operation \"*\", expression " + ishexpr);

                    // The combined test rejects unequal types first and then any shared type other
                    // than a number.
                    if ((RightOpType != LeftOpType) || (LeftOpType != EkDataType.ekdtNumber))
                        throw new Exception("Operator/operand type mismatch. Operation \"*\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);
                    UDFArg2Var(Args[1], RightOperand, RightOpType);

                    (UDFResult as EkReportVariable).AsFloat = RightOperand.AsFloat * LeftOperand.AsFloat;

                    break;

                // Divides Args[1] by Args[0]. Example: Args[1] = 10 and Args[0] = 4 give 2.5.
                case -14:
                    /* ------------- / ------------------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"/\", expression " + ishexpr);

                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"/\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    if ((LeftOpType == EkDataType.ekdtUnknown) || (RightOpType == EkDataType.ekdtUnknown))
                        throw new Exception("Operand type unknown. Operation \"/\", expression " + ishexpr);

                    // Both operands must be numbers; a date/time cannot be divided.
                    if ((RightOpType != LeftOpType) || (LeftOpType != EkDataType.ekdtNumber))
                        throw new Exception("Operator/operand type mismatch. Operation \"/\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);

                    // Args[0], the divisor, is converted and tested before the dividend is
                    // converted, so a zero divisor throws without reading Args[1]. Only an exact 0
                    // is caught; a very small non-zero divisor still divides.
                    if (LeftOperand.AsFloat == 0)
                        throw new Exception("Division by zero. Operation \"/\", expression " + ishexpr);

                    // The dividend is converted only after the divisor has passed the zero check.
                    UDFArg2Var(Args[1], RightOperand, RightOpType);
                    (UDFResult as EkReportVariable).AsFloat = RightOperand.AsFloat / LeftOperand.AsFloat;

                    break;

                // Remainder of Args[1] divided by Args[0]. The quotient is truncated, so the sign
                // of the result follows the dividend.
                case -15:
                    /* ------------- % ------------------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"%\", expression " + ishexpr);

                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"%\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    if ((LeftOpType == EkDataType.ekdtUnknown) || (RightOpType == EkDataType.ekdtUnknown))
                        throw new Exception("Operand type unknown. Operation \"%\", expression " + ishexpr);

                    if ((RightOpType != LeftOpType) || (LeftOpType != EkDataType.ekdtNumber))
                        throw new Exception("Operator/operand type mismatch. Operation \"%\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);

                    // The same zero-divisor rule as division, tested on Args[0] before Args[1] is
                    // converted.
                    if (LeftOperand.AsFloat == 0)
                        throw new Exception("Division by zero. Operation \"%\", expression " + ishexpr);

                    UDFArg2Var(Args[1], RightOperand, RightOpType);

                    // Example: num = 7 and tempnum = 3 give frac = 2, exp = 6 and a result of 1.
                    // With num = -7, frac = -2 and exp = -6, giving -1. With num = 7.5 and tempnum
                    // = 2, frac = 3 and the result is 1.5.
                    tempnum = LeftOperand.AsFloat;
                    num = RightOperand.AsFloat;
                    frac = Math.Truncate(num / tempnum);
                    exp = tempnum * frac;
                    (UDFResult as EkReportVariable).AsFloat = num - exp;

                    break;

                // Addition with several meanings chosen by the operand types: string
                // concatenation, numeric sum, and date arithmetic on OLE Automation serial
                // numbers.
                case -16:
                    /* ------------------------ + --------------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"+\", expression " + ishexpr);

                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"+\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    if ((LeftOpType == EkDataType.ekdtUnknown) || (RightOpType == EkDataType.ekdtUnknown))
                        throw new Exception("Operand type unknown. Operation \"+\", expression " + ishexpr);

                    // The nested tests accept only these pairs: both numbers, both strings, both
                    // date/times, or a date/time with a number in either order. Example: boolean
                    // with boolean passes the first test and fails both escape tests, so it
                    // throws. A date/time on the left with a number on the right fails the second
                    // test, so it proceeds.
                    if ((RightOpType != LeftOpType) || ((LeftOpType != EkDataType.ekdtNumber) && (LeftOpType != EkDataType.ekdtString) && (LeftOpType != EkDataType.ekdtDateTime)))
                        if ((LeftOpType != EkDataType.ekdtDateTime) || (RightOpType != EkDataType.ekdtNumber))
                            if ((RightOpType != EkDataType.ekdtDateTime) || (LeftOpType != EkDataType.ekdtNumber))
                                throw new Exception("Operator/operand type mismatch. Operation \"+\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;

                    // Both operands are copied before the type pairs below choose the operation;
                    // at most one of those branches matches.
                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);
                    UDFArg2Var(Args[1], RightOperand, RightOpType);

                    // Concatenation puts Args[1] first: Args[1] = 'AB' and Args[0] = 'CD' give
                    // 'ABCD'.
                    if ((LeftOpType == EkDataType.ekdtString) && (RightOpType == EkDataType.ekdtString))
                        (UDFResult as EkReportVariable).AsString = RightOperand.AsString + LeftOperand.AsString;

                    // Numeric sum of the two converted operands.
                    if ((LeftOpType == EkDataType.ekdtNumber) && (RightOpType == EkDataType.ekdtNumber))
                        (UDFResult as EkReportVariable).AsFloat = RightOperand.AsFloat + LeftOperand.AsFloat;

                    // Two date/times add as OLE Automation serials, which are whole days plus a
                    // day fraction. A time-only value sits on serial day zero, so adding it to a
                    // date adds only its fraction. Example: serial 2.0 plus a time of serial 0.25
                    // gives 2.25, the same day six hours later.
                    if ((LeftOpType == EkDataType.ekdtDateTime) && (RightOpType == EkDataType.ekdtDateTime))
                        (UDFResult as EkReportVariable).AsDateTime = DateTime.FromOADate(RightOperand.AsDateTime.ToOADate() + LeftOperand.AsDateTime.ToOADate());

                    // A number added to a date/time counts days: serial 10.0 plus 1.5 gives 11.5,
                    // one and a half days later.
                    if ((LeftOpType == EkDataType.ekdtDateTime) && (RightOpType == EkDataType.ekdtNumber))
                        (UDFResult as EkReportVariable).AsDateTime = DateTime.FromOADate(LeftOperand.AsDateTime.ToOADate() + RightOperand.AsFloat);

                    // The same day arithmetic with the operands the other way round; the number is
                    // still added to the date's serial.
                    if ((RightOpType == EkDataType.ekdtDateTime) && (LeftOpType == EkDataType.ekdtNumber))
                        (UDFResult as EkReportVariable).AsDateTime = DateTime.FromOADate(RightOperand.AsDateTime.ToOADate() + LeftOperand.AsFloat);


                    break;

                // Subtraction over numbers and date/time serials. Strings and booleans are
                // rejected by the nested type tests.
                case -17:
                    /* ------------------ - ---------------- */


                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"-\", expression " + ishexpr);
                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"-\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    if ((LeftOpType == EkDataType.ekdtUnknown) || (RightOpType == EkDataType.ekdtUnknown))
                        throw new Exception("Operand type unknown. Operation \"-\", expression " + ishexpr);

                    // The same nested rule as '+' but without strings. Allowed: both numbers, both
                    // date/times, or a date/time with a number in either order. Two strings fall
                    // through all three tests and throw.
                    if ((RightOpType != LeftOpType) || ((LeftOpType != EkDataType.ekdtNumber) && (LeftOpType != EkDataType.ekdtDateTime)))
                        if ((LeftOpType != EkDataType.ekdtDateTime) || (RightOpType != EkDataType.ekdtNumber))
                            if ((RightOpType != EkDataType.ekdtDateTime) || (LeftOpType != EkDataType.ekdtNumber))
                                throw new Exception("Operator/operand type mismatch. Operation \"-\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);
                    UDFArg2Var(Args[1], RightOperand, RightOpType);

                    // Number minus number gives Args[1] - Args[0]: 10 and 4 in that order give 6.
                    if ((LeftOpType == EkDataType.ekdtNumber) && (RightOpType == EkDataType.ekdtNumber))
                        (UDFResult as EkReportVariable).AsFloat = RightOperand.AsFloat - LeftOperand.AsFloat;

                    // The difference of two date/times is stored as a DateTime built from the
                    // serial difference, not as a span. A difference of 1.5 comes back as serial
                    // day one at noon.
                    if ((LeftOpType == EkDataType.ekdtDateTime) && (RightOpType == EkDataType.ekdtDateTime))
                        (UDFResult as EkReportVariable).AsDateTime = DateTime.FromOADate(RightOperand.AsDateTime.ToOADate() - LeftOperand.AsDateTime.ToOADate());

                    // A date/time in Args[1] minus a number in Args[0] moves the date back by that
                    // many days: serial 10.0 minus 2.25 gives 7.75.
                    if ((RightOpType == EkDataType.ekdtDateTime) && (LeftOpType == EkDataType.ekdtNumber))
                        (UDFResult as EkReportVariable).AsDateTime = DateTime.FromOADate(RightOperand.AsDateTime.ToOADate() - LeftOperand.AsFloat);

                    // With the number in Args[1] and the date/time in Args[0], the stored value is
                    // the number minus the date's serial, converted back with FromOADate.
                    if ((LeftOpType == EkDataType.ekdtDateTime) && (RightOpType == EkDataType.ekdtNumber))
                        (UDFResult as EkReportVariable).AsDateTime = DateTime.FromOADate(RightOperand.AsFloat - LeftOperand.AsDateTime.ToOADate());

                    break;

                // True when Args[1] > Args[0] for a matching pair of known types.
                case -18:
                    /* ------------------ > ---------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \">\", expression " + ishexpr);

                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \">\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    if ((LeftOpType == EkDataType.ekdtUnknown) || (RightOpType == EkDataType.ekdtUnknown))
                        throw new Exception("Operand type unknown. Operation \">\", expression " + ishexpr);

                    // Only equal types are compared; there is no numeric-to-date/time comparison.
                    if (RightOpType != LeftOpType)
                        throw new Exception("Operator/operand type mismatch. Operation \">\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);
                    UDFArg2Var(Args[1], RightOperand, RightOpType);

                    // cond stays false for a shared type without its own branch.
                    cond = false;
                    // Booleans count true as greater than false, so only Args[1] true with Args[0]
                    // false gives true.
                    if (LeftOpType == EkDataType.ekdtBoolean)

                        cond = (RightOperand.AsBoolean && !LeftOperand.AsBoolean);

                    if (LeftOpType == EkDataType.ekdtString)

                        cond = RightOperand.AsString.CompareTo(LeftOperand.AsString) > 0;


                    if (LeftOpType == EkDataType.ekdtNumber)

                        cond = RightOperand.AsFloat > LeftOperand.AsFloat;


                    if (LeftOpType == EkDataType.ekdtDateTime)
                    {
                        cond = RightOperand.AsDateTime.CompareTo(LeftOperand.AsDateTime) > 0;
                    }

                    (UDFResult as EkReportVariable).AsBoolean = cond;

                    break;

                // True when Args[1] < Args[0]. For booleans that means Args[1] is false and
                // Args[0] is true.
                case -19:
                    /* ------------------ < ---------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"<\", expression " + ishexpr);

                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"<\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    if ((LeftOpType == EkDataType.ekdtUnknown) || (RightOpType == EkDataType.ekdtUnknown))
                        throw new Exception("Operand type unknown. Operation \"<\", expression " + ishexpr);

                    if (RightOpType != LeftOpType)
                        throw new Exception("Operator/operand type mismatch. Operation \"<\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);
                    UDFArg2Var(Args[1], RightOperand, RightOpType);

                    // As in the other comparisons, cond starts false so that any unhandled shared
                    // type gives false.
                    cond = false;
                    if (LeftOpType == EkDataType.ekdtBoolean)

                        cond = !RightOperand.AsBoolean && LeftOperand.AsBoolean;

                    if (LeftOpType == EkDataType.ekdtString)

                        cond = RightOperand.AsString.CompareTo(LeftOperand.AsString) < 0;

                    if (LeftOpType == EkDataType.ekdtNumber)

                        cond = RightOperand.AsFloat < LeftOperand.AsFloat;

                    if (LeftOpType == EkDataType.ekdtDateTime)
                    {
                        cond = RightOperand.AsDateTime.CompareTo(LeftOperand.AsDateTime) < 0;
                    }

                    (UDFResult as EkReportVariable).AsBoolean = cond;

                    break;

                // Three codes share this case, which yields a boolean. A variable gives its
                // AsBoolean. A field gives false at end of file, and otherwise gives its raw
                // column value, read by ColumnIndex and converted with Convert.ToBoolean.
                case -63:
                case -21:
                case -20:
                    /* --------- Variable --------------- */
                    cond = false;

                    // Anything that is not a report variable is cast to EkDataField, so this case
                    // expects only those two kinds of argument.
                    if (Args[0] is EkReportVariable)
                        cond = (Args[0] as EkReportVariable).AsBoolean;
                    else
                        if (!(Args[0] as EkDataField).Source.Eof())
                    {
                        // A conversion failure, such as text that is not a boolean literal, is
                        // rethrown as a type-mismatch error that quotes the expression; the
                        // original exception is not kept.
                        try
                        {
                            cond = Convert.ToBoolean((Args[0] as EkDataField).Source.GetItemByIndex((Args[0] as EkDataField).ColumnIndex));
                        }
                        catch
                        {
                            throw new Exception("Operator/operand type mismatch. Expression " + ishexpr);
                        }
                    }

                    (UDFResult as EkReportVariable).AsBoolean = cond;

                    break;

                // Copies the string value of Args[0], which must be an EkReportVariable, into the
                // result.
                case -22:
                    /* -------------  String Constant   --------------*/

                    (UDFResult as EkReportVariable).AsString = (Args[0] as EkReportVariable).AsString;

                    break;

                // Equality of two operands of the same known type. A shared type without its own
                // branch leaves cond false.
                case -23:
                    /* --------------  '=' Comparison --------------- */


                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"=\", expression " + ishexpr);

                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Operand type unknown. Operation \"=\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    if ((LeftOpType == EkDataType.ekdtUnknown) || (RightOpType == EkDataType.ekdtUnknown))
                        throw new Exception("Operand type unknown. Operation \"=\", expression " + ishexpr);

                    // Mismatched types throw instead of comparing unequal, so a number compared
                    // with a string is an error.
                    if (RightOpType != LeftOpType)
                        throw new Exception("Operator/operand type mismatch. Operation \"=\", expression " + ishexpr);


                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;
                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);
                    UDFArg2Var(Args[1], RightOperand, RightOpType);

                    cond = false;

                    // Booleans are equal when both are true or both are false.
                    if (LeftOpType == EkDataType.ekdtBoolean)

                        cond = RightOperand.AsBoolean == LeftOperand.AsBoolean;

                    // Strings are equal when the culture-sensitive CompareTo reports 0. This is a
                    // collation test, not a check that every character code matches.
                    if (LeftOpType == EkDataType.ekdtString)

                        cond = RightOperand.AsString.CompareTo(LeftOperand.AsString) == 0;

                    // The same exact double comparison as inequality, so rounding noise makes
                    // values unequal.
                    if (LeftOpType == EkDataType.ekdtNumber)

                        cond = RightOperand.AsFloat == LeftOperand.AsFloat;

                    if (LeftOpType == EkDataType.ekdtDateTime)
                    {
                        cond = RightOperand.AsDateTime.CompareTo(LeftOperand.AsDateTime) == 0;
                    }

                    (UDFResult as EkReportVariable).AsBoolean = cond;

                    break;

                // SET(variable, value) assigns Args[1] to the named variable in Args[0] and writes
                // nothing to UDFResult. The target must be a named variable that is not Local, so
                // a scratch copy or intermediate result cannot be assigned.
                case -24:
                    /*--------------  Set function		---------- */
                    if (!(Args[0] is EkReportVariable))
                        throw new Exception("Illegal function use: " + ishexpr + " - variable expected as a first argument of function \"SET\"");

                    // The name is trimmed before measuring, so a name made only of spaces counts
                    // as missing.
                    string tname = (Args[0] as EkReportVariable).Name.Trim();
                    int tlen = tname?.Length ?? 0;
                    if (((Args[0] as EkReportVariable).Local == true) || (tlen == 0))
                        throw new Exception("Illegal function use: " + ishexpr + " - variable identifier expected as a first argument of function \"SET\"");

                    // Only the value in Args[1] needs a known type; the target's current type is
                    // not checked.
                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Second operand type unknown. Function \"SET\", expression " + ishexpr);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    if (RightOpType == EkDataType.ekdtUnknown)
                        throw new Exception("Operand type unknown. Function \"SET\", expression " + ishexpr);

                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;

                    // The value is copied before the assignment, so the target receives a
                    // converted snapshot rather than a reference to the field.
                    UDFArg2Var(Args[1], RightOperand, RightOpType);

                    // The setter is chosen by the value's type. At most one of the four branches
                    // runs, and any other known type assigns nothing.
                    if (RightOpType == EkDataType.ekdtBoolean)

                        (Args[0] as EkReportVariable).AsBoolean = RightOperand.AsBoolean;

                    if (RightOpType == EkDataType.ekdtString)

                        (Args[0] as EkReportVariable).AsString = RightOperand.AsString;

                    if (RightOpType == EkDataType.ekdtNumber)

                        (Args[0] as EkReportVariable).AsFloat = RightOperand.AsFloat;


                    if (RightOpType == EkDataType.ekdtDateTime)

                        (Args[0] as EkReportVariable).AsDateTime = RightOperand.AsDateTime;

                    break;

                // Shorthand assignment 'target := value'. Args[1] is the target variable and
                // Args[0] is the value, the reverse of SET's parameter order and the same
                // Args[1]-then-Args[0] order as the other binary operators. Nothing is written to
                // UDFResult.
                case -65:
                    /* ------ Shorthand assignment ":=" ------*/
                    if (!(Args[1] is EkReportVariable))
                        throw new Exception("Illegal expression: " + ishexpr + " - variable expected as a left argument of operation \":=\"");

                    string tname_temp = (Args[1] as EkReportVariable).Name.Trim();
                    int tlen_temp = tname_temp?.Length ?? 0;

                    // The same target rule as SET: the variable must not be Local and must have a
                    // non-blank name.
                    if (((Args[1] as EkReportVariable).Local == true) || (tlen_temp == 0))
                        throw new Exception("Illegal expression: " + ishexpr + " - variable identifier expected as a left argument of operation \":=\"");
                    
                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Right argument type unknown. Operation \":=\", expression " + ishexpr);

                    // The value's type comes from Args[0], since Args[1] is the target here.
                    if (Args[0] is EkReportVariable)
                        RightOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[0] as EkDataField);

                    if (RightOpType == EkDataType.ekdtUnknown)
                        throw new Exception("Right argument type unknown. Operation \":=\", expression " + ishexpr);

                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;

                    UDFArg2Var(Args[0], RightOperand, RightOpType);

                    // Assigns through the setter that matches the value's type; an unhandled known
                    // type assigns nothing.
                    if (RightOpType == EkDataType.ekdtBoolean)

                        (Args[1] as EkReportVariable).AsBoolean = RightOperand.AsBoolean;

                    if (RightOpType == EkDataType.ekdtString)

                        (Args[1] as EkReportVariable).AsString = RightOperand.AsString;

                    if (RightOpType == EkDataType.ekdtNumber)

                        (Args[1] as EkReportVariable).AsFloat = RightOperand.AsFloat;


                    if (RightOpType == EkDataType.ekdtDateTime)

                        (Args[1] as EkReportVariable).AsDateTime = RightOperand.AsDateTime;

                    break;

                // Strips leading and trailing whitespace from a string operand.
                case -25:
                    /* -------------  Trim(string) --------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"TRIM\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    // There is no separate unknown-type test here, so an unmappable field fails
                    // with the 'string type expected' message.
                    if (ArgType != EkDataType.ekdtString)
                        throw new Exception("Operand of string type expected. Function \"TRIM\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    (UDFResult as EkReportVariable).AsString = LeftOperand.AsString.Trim();

                    break;

                // Three names for one substring function, COPY(text, from, length), where the
                // length is optional. Positions go straight to AldaTec.Copy, which the YYYYMMDD
                // parsing further down also calls with 1 as the first position.
                case -26:
                case -27:
                case -28:
                    /* -------------  Copy(string,from,len) --------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("First operand type unknown. Functions \"MID\", \"COPY\", \"SUBSTR\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        LeftOpType = (Args[0] as EkReportVariable).DataType;
                    else
                        LeftOpType = FieldType2VarType(Args[0] as EkDataField);

                    // The text operand is validated before the position, so a wrong first argument
                    // is reported first.
                    if (LeftOpType != EkDataType.ekdtString)
                        throw new Exception("First operand of string type expected in functions \"MID\", \"COPY\", \"SUBSTR\", expression " + ishexpr);

                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Second operand type unknown. Functions \"MID\", \"COPY\", \"SUBSTR\", expression " + ishexpr);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    // The position must be numeric; it is read through AsInteger and cast to int,
                    // so any fraction is lost in that conversion.
                    if (RightOpType != EkDataType.ekdtNumber)
                        throw new Exception("Second operand of numeric type expected in functions \"MID\", \"COPY\", \"SUBSTR\", expression " + ishexpr);

                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;

                    UDFArg2Var(Args[1], RightOperand, RightOpType);
                    // pos is captured as an int before RightOperand is reused for the third
                    // argument, so that reuse cannot change it.
                    pos = (int)RightOperand.AsInteger;
                    len = 0;
                    lb = false;

                    // lb records whether a length was supplied. Without one, len stays 0 until the
                    // rest-of-string rule below.
                    if (Args.Length > 2)
                    {
                        if (!(Args[2] is EkDataField) && !(Args[2] is EkReportVariable))
                            throw new Exception("Third operand type unknown. Functions \"MID\", \"COPY\", \"SUBSTR\", expression " + ishexpr);

                        if (Args[2] is EkReportVariable)
                            RightOpType = (Args[2] as EkReportVariable).DataType;
                        else
                            RightOpType = FieldType2VarType(Args[2] as EkDataField);

                        if (RightOpType != EkDataType.ekdtNumber)
                            throw new Exception("Third operand of numeric type expected in functions \"MID\", \"COPY\", \"SUBSTR\", expression " + ishexpr);

                        // The third argument overwrites RightOperand; only len is read from it
                        // afterwards.
                        UDFArg2Var(Args[2], RightOperand, RightOpType);
                        len = (int)RightOperand.AsInteger;
                        lb = true;
                    }

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    // The text is converted last, after both numeric arguments have passed their
                    // checks.
                    UDFArg2Var(Args[0], LeftOperand, LeftOpType);

                    // A null string counts as length 0.
                    strlen = LeftOperand.AsString?.Length ?? 0;
                    // Without an explicit length, a position inside the text takes everything from
                    // pos to the end. Example: 'ABCDE' with pos 2 gives len = 5 - 2 + 1 = 4. A
                    // position of 0 or less, or past the end, leaves len at 0 for Copy.
                    if ((!lb) && (pos <= strlen) && (pos > 0))
                        len = strlen - pos + 1;

                    (UDFResult as EkReportVariable).AsString = AldaTec.AldaTec.Copy(LeftOperand.AsString, pos, len);

                    break;

                // Converts a string operand to upper case with String.ToUpper, which follows the
                // current culture's casing rules.
                case -29:
                    /* -------------  Upper --------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"UPPER\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    // Non-strings, including numbers and dates, are rejected rather than converted
                    // to text.
                    if (ArgType != EkDataType.ekdtString)
                        throw new Exception("Operand of string type expected. Function \"UPPER\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    (UDFResult as EkReportVariable).AsString = LeftOperand.AsString.ToUpper();

                    break;

                // Converts a string operand to lower case with the current culture's rules; only
                // strings are accepted.
                case -30:
                    /* -------------  Lower ----------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"LOWER\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType != EkDataType.ekdtString)
                        throw new Exception("Operand of string type expected. Function \"LOWER\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    (UDFResult as EkReportVariable).AsString = LeftOperand.AsString.ToLower();

                    break;

                // STR(number, width, decimals) formats a number as text. Width and decimals are
                // optional and arrive as Args[1] and Args[2]. lb marks that a width was given and
                // cond that a decimal count was given.
                case -31:
                    /*   ---------------Str(a, dig, prec) ---------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("First operand type unknown. Functions \"STR\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    // Only numbers can be formatted; dates and strings are rejected.
                    if (ArgType != EkDataType.ekdtNumber)
                        throw new Exception("First operand of numeric type expected in function \"STR\", expression " + ishexpr);

                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;
                    j = 0;
                    lb = false;

                    // Args[2] can exist only when Args[1] does, so cond is set only when lb is set
                    // too. The branches below therefore cover every combination that can occur.
                    if (Args.Length > 1)
                    {
                        if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                            throw new Exception("Second operand type unknown. Function \"STR\", expression " + ishexpr);

                        if (Args[1] is EkReportVariable)
                            RightOpType = (Args[1] as EkReportVariable).DataType;
                        else
                            RightOpType = FieldType2VarType(Args[1] as EkDataField);

                        if (RightOpType != EkDataType.ekdtNumber)
                            throw new Exception("Second operand of numeric type expected in function \"STR\", expression " + ishexpr);

                        UDFArg2Var(Args[1], RightOperand, RightOpType);
                        j = (int)RightOperand.AsInteger;
                        lb = true;
                    }

                    i = 0;
                    cond = false;

                    if (Args.Length > 2)
                    {
                        if (!(Args[2] is EkDataField) && !(Args[2] is EkReportVariable))
                            throw new Exception("Third operand type unknown. Function \"STR\", expression " + ishexpr);

                        if (Args[2] is EkReportVariable)
                            RightOpType = (Args[2] as EkReportVariable).DataType;
                        else
                            RightOpType = FieldType2VarType(Args[2] as EkDataField);

                        if (RightOpType != EkDataType.ekdtNumber)
                            throw new Exception("Third operand of numeric type expected in function \"STR\", expression " + ishexpr);

                        // RightOperand is reused for the decimals after j has already been
                        // captured as an int.
                        UDFArg2Var(Args[2], RightOperand, RightOpType);
                        i = (int)RightOperand.AsInteger;
                        cond = true;
                    }

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;
                    // val starts empty so that it is always defined before ProcStr receives it by
                    // ref.
                    val = "";

                    UDFArg2Var(Args[0], LeftOperand, ArgType);

                    // With neither width nor decimals, the default double text is used.
                    if (!lb && !cond)
                    {
                        // Convert.ToString follows the current culture, so its decimal separator
                        // is located with Pos and replaced by '.'. Pos is treated as one-based
                        // with 0 meaning not found, hence the pos - 1 index. Example: with
                        // DecimalSeparator ',' the text '3,5' becomes '3.5'.
                        val = Convert.ToString(LeftOperand.AsFloat).Trim();

                        pos = AldaTec.AldaTec.Pos(DecimalSeparator, val);
                        if (pos > 0)
                            AldaTec.AldaTec.StrReplace(ref val, pos - 1, '.');

                    }

                    // Width only: ProcStr formats with width j and zero decimals.
                    if (lb && !cond)
                        AldaTec.AldaTec.ProcStr(LeftOperand.AsFloat, j, 0, ref val);

                    // Width and decimals: a width below 1 is replaced by 18 and the output is
                    // trimmed. So STR(x, 0, 2) asks ProcStr for width 18 with two decimals and
                    // then strips the surrounding spaces. Otherwise ProcStr gets the requested
                    // width and decimals unchanged.
                    if (lb)
                        if (cond)
                            if (j < 1)
                            {
                                AldaTec.AldaTec.ProcStr(LeftOperand.AsFloat, 18, i, ref val);
                                val = val.Trim();
                            }
                            else
                                AldaTec.AldaTec.ProcStr(LeftOperand.AsFloat, j, i, ref val);

                    (UDFResult as EkReportVariable).AsString = val;

                    break;

                // Parses a string into a number. Text that does not parse yields 0 instead of an
                // error.
                case -32:
                    /* -------------------- Val ----------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"VAL\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    // Only strings are accepted; a numeric argument is not passed through.
                    if (ArgType != EkDataType.ekdtString)
                        throw new Exception("Operand of string type expected. Function \"VAL\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    isval = LeftOperand.AsString;
                    tempnum = 0;
                    if (DecimalSeparator != ".")
                    {
                        pos = AldaTec.AldaTec.Pos(".", isval);
                        if (pos > 0)
                            isval = isval.Replace(".", DecimalSeparator);
                    }

                    // Any parse failure, including empty text or letters, leaves 0 as the result.
                    try
                    {
                        tempnum = Convert.ToDouble(isval);
                    }
                    catch
                    {
                        tempnum = 0;
                    }
                    (UDFResult as EkReportVariable).AsFloat = tempnum;

                    break;

                // Reports whether the named dataset is at end of file. GetCheckDataNameFromArg
                // extracts the name and fails with the supplied message if it cannot. CtoN turns
                // the name into an index into ReportData, and an index outside 0..Count-1 is
                // reported as an alias that was not found.
                case -33:
                    /* -------------  Eof --------------- */

                    dsname = GetCheckDataNameFromArg("Illegal function use: " + ishexpr + " - dataset identifier expected as argument of function \"EOF\"", Args);
                    j = CtoN(dsname);
                    // The upper bound Count - 1 keeps the index inside ReportData; a negative
                    // result from CtoN is rejected by the first test.
                    if ((j < 0) || (j > ReportData.Count - 1))
                        throw new Exception("Illegal function use: " + ishexpr + " - dataset alias not found: " + dsname);
                    (UDFResult as EkReportVariable).AsBoolean = ReportData[j].Eof();

                    break;

                // The same alias lookup as EOF, returning Bof of the dataset.
                case -34:
                    /* -------------  Bof --------------- */

                    dsname = GetCheckDataNameFromArg("Illegal function use: " + ishexpr + " - dataset identifier expected as argument of function \"BOF\"", Args);
                    j = CtoN(dsname);
                    if ((j < 0) || (j > ReportData.Count - 1))
                        throw new Exception("Illegal function use: " + ishexpr + " - dataset alias not found: " + dsname);
                    (UDFResult as EkReportVariable).AsBoolean = ReportData[j].Bof();

                    break;

                // Moves the named dataset one row forward. UDFResult is not written, so this call
                // has no value of its own; later EOF tests and field reads see the new row.
                case -35:
                    dsname = GetCheckDataNameFromArg("Illegal function use: " + ishexpr + " - dataset identifier expected as argument of function \"NEXT\"", Args);
                    j = CtoN(dsname);
                    if ((j < 0) || (j > ReportData.Count - 1))
                        throw new Exception("Illegal function use: " + ishexpr + " - dataset alias not found: " + dsname);
                    ReportData[j].Next();
                    /* -------------  Next --------------- */
                    break;

                // Moves the named dataset one row back after the same alias check.
                case -36:
                    dsname = GetCheckDataNameFromArg("Illegal function use: " + ishexpr + " - dataset identifier expected as argument of function \"PRIOR\"", Args);
                    j = CtoN(dsname);
                    if ((j < 0) || (j > ReportData.Count - 1))
                        throw new Exception("Illegal function use: " + ishexpr + " - dataset alias not found: " + dsname);
                    ReportData[j].Prior();

                    /* -------------  Prior --------------- */
                    break;

                // Moves the named dataset to its first row. Aggregates that test Eof on its fields
                // read from that row afterwards.
                case -37:
                    dsname = GetCheckDataNameFromArg("Illegal function use: " + ishexpr + " - dataset identifier expected as argument of function \"FIRST\"", Args);
                    j = CtoN(dsname);
                    if ((j < 0) || (j > ReportData.Count - 1))
                        throw new Exception("Illegal function use: " + ishexpr + " - dataset alias not found: " + dsname);
                    ReportData[j].First();

                    /* -------------  First --------------- */
                    break;

                // Moves the named dataset to its last row after the same alias check.
                case -38:
                    dsname = GetCheckDataNameFromArg("Illegal function use: " + ishexpr + " - dataset identifier expected as argument of function \"LAST\"", Args);
                    j = CtoN(dsname);
                    if ((j < 0) || (j > ReportData.Count - 1))
                        throw new Exception("Illegal function use: " + ishexpr + " - dataset alias not found: " + dsname);
                    ReportData[j].Last();

                    /* -------------  Last --------------- */
                    break;

                // Drops the fractional part toward zero: 2.7 gives 2 and -2.7 gives -2.
                case -39:
                    /* -------------  Int()	--------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"INT\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType == EkDataType.ekdtUnknown)
                        throw new Exception("Operand type unknown. Function \"INT\", expression " + ishexpr);

                    // Only numbers are accepted; a date/time is not truncated to a day.
                    if (ArgType != EkDataType.ekdtNumber)
                        throw new Exception("Operand of numeric type expected. Function \"INT\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    tempnum = LeftOperand.AsFloat;
                    (UDFResult as EkReportVariable).AsFloat = Math.Truncate(tempnum);

                    break;

                // Fractional part, keeping the sign of the input: 2.75 gives 0.75 and -2.75 gives
                // -0.75.
                case -40:
                    /* -------------  Frac	--------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"FRAC\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType == EkDataType.ekdtUnknown)
                        throw new Exception("Operand type unknown. Function \"FRAC\", expression " + ishexpr);

                    if (ArgType != EkDataType.ekdtNumber)
                        throw new Exception("Operand of numeric type expected. Function \"FRAC\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    tempnum = LeftOperand.AsFloat;
                    (UDFResult as EkReportVariable).AsFloat = tempnum - Math.Truncate(tempnum);

                    break;

                // ROUND(number, digits) rounds half away from zero; digits defaults to 0 when
                // omitted.
                case -41:
                    /* -------------  Round(number, digit) --------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("First operand type unknown. Functions \"ROUND\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType != EkDataType.ekdtNumber)
                        throw new Exception("First operand of numeric type expected in function \"ROUND\", expression " + ishexpr);

                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;
                    // i holds the digit count, 0 unless Args[1] is present; a fractional digit
                    // count is cut by the int cast.
                    i = 0;
                    if (Args.Length > 1)
                    {
                        if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                            throw new Exception("Second operand type unknown. Function \"ROUND\", expression " + ishexpr);

                        if (Args[1] is EkReportVariable)
                            RightOpType = (Args[1] as EkReportVariable).DataType;
                        else
                            RightOpType = FieldType2VarType(Args[1] as EkDataField);

                        if (RightOpType != EkDataType.ekdtNumber)
                            throw new Exception("Second operand of numeric type expected in function \"ROUND\", expression " + ishexpr);

                        UDFArg2Var(Args[1], RightOperand, RightOpType);
                        i = (int)RightOperand.AsInteger;
                    }

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;
                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    tempnum = LeftOperand.AsFloat;
                    // The sign is kept in j and only the magnitude is rounded, which is why -2.5
                    // rounds to -3 rather than -2.
                    j = 1;
                    if (tempnum < 0)
                    {
                        tempnum = -(tempnum);
                        j = -1;
                    }
                    // With zero digits, 2.5 has fraction 0.5 and becomes 3, while 2.49 has
                    // fraction 0.49 and becomes 2.
                    if (i == 0)
                    {
                        intnum = Math.Truncate(tempnum);
                        numl = tempnum - intnum;
                        if (numl >= 0.5)
                            (UDFResult as EkReportVariable).AsFloat = j * (intnum + 1);
                        else
                            (UDFResult as EkReportVariable).AsFloat = j * intnum;
                    }
                    else
                    {
                        // Other digit counts scale by ipwr(10, i), round the scaled magnitude the
                        // same way, and scale back with ipwr(10, -i). Example: 1.25 with i = 1
                        // scales to 12.5, the fraction 0.5 raises 12 to 13, and scaling back gives
                        // 1.3 up to binary rounding.
                        mult = AldaTec.AldaTec.ipwr(10, i);
                        intnum = Math.Truncate(tempnum * mult);
                        numl = (tempnum * mult) - intnum;
                        if (numl >= 0.5)
                            (UDFResult as EkReportVariable).AsFloat = j * AldaTec.AldaTec.ipwr(10, -i) * (intnum + 1);
                        else
                            (UDFResult as EkReportVariable).AsFloat = j * AldaTec.AldaTec.ipwr(10, -i) * intnum;
                    }

                    break;

                // Current local date and time, taken from DateTime.Now at each evaluation.
                case -42:
                    /* ------ Datetime -------- */

                    (UDFResult as EkReportVariable).AsDateTime = DateTime.Now;

                    break;

                // Stores DateTime.Now through the AsDate setter instead of AsDateTime.
                case -43:
                    /* ------ Date -------- */

                    (UDFResult as EkReportVariable).AsDate = DateTime.Now;

                    break;

                // The current time of day placed on OLE Automation day zero, so its serial is just
                // the day fraction; 18:00 gives 0.75. That lets '+' add it to a date.
                case -44:
                    /* ------ Time -------- */

                    dateandtime = DateTime.Now;
                    (UDFResult as EkReportVariable).AsDateTime = new DateTime(1899, 12, 30, dateandtime.Hour, dateandtime.Minute, dateandtime.Second, dateandtime.Millisecond);

                    break;

                // Formats the date part with the current culture's short date pattern.
                case -45:
                    /* ------ DateToStr -------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"DATETOSTR\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType == EkDataType.ekdtUnknown)
                        throw new Exception("Operand type unknown. Function \"DATETOSTR\", expression " + ishexpr);

                    if (ArgType != EkDataType.ekdtDateTime)
                        throw new Exception("Operand of date/time type expected. Function \"DATETOSTR\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;
                    // The value is read through AsDate before formatting, even though the operand
                    // was checked as a date/time.
                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    (UDFResult as EkReportVariable).AsString = LeftOperand.AsDate.ToShortDateString();

                    break;

                // Formats with DateTime.ToString(), which uses the current culture's general date
                // and time pattern.
                case -46:
                    /* ------ DateTimeToStr -------- */
                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"DATETIMETOSTR\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType == EkDataType.ekdtUnknown)
                        throw new Exception("Operand type unknown. Function \"DATETIMETOSTR\", expression " + ishexpr);

                    if (ArgType != EkDataType.ekdtDateTime)
                        throw new Exception("Operand of date/time type expected. Function \"DATETIMETOSTR\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    (UDFResult as EkReportVariable).AsString = LeftOperand.AsDateTime.ToString();

                    break;

                // Formats the time with the current culture's long time pattern.
                case -47:
                    /* ------ TimeToStr -------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"TIMETOSTR\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    // There is no separate unknown-type test here, so an unmappable field gets the
                    // 'date/time expected' message.
                    if (ArgType != EkDataType.ekdtDateTime)
                        throw new Exception("Operand of date/time type expected. Function \"TIMETOSTR\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    (UDFResult as EkReportVariable).AsString = LeftOperand.AsDateTime.ToLongTimeString();

                    break;

                // Parses text with Convert.ToDateTime under the current culture. Text that does
                // not parse throws FormatException rather than a report-specific message.
                case -48:
                    /* ------ StrToDate -------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"STRTODATE\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType != EkDataType.ekdtString)
                        throw new Exception("Operand of string type expected. Function \"STRTODATE\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    (UDFResult as EkReportVariable).AsDate = Convert.ToDateTime(LeftOperand.AsString);

                    break;

                // The same culture-dependent parse as STRTODATE, stored through AsDateTime so any
                // time part is kept.
                case -49:
                    /* ------ StrToDateTime -------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"STRTODATETIME\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType != EkDataType.ekdtString)
                        throw new Exception("Operand of string type expected. Function \"STRTODATETIME\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    (UDFResult as EkReportVariable).AsDateTime = Convert.ToDateTime(LeftOperand.AsString);

                    break;

                // Parses the text, keeps only hours, minutes, seconds and milliseconds, and places
                // them on day zero like TIME. Any date in the text is dropped.
                case -50:
                    /* ------ StrToTime -------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"STRTOTIME\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType != EkDataType.ekdtString)
                        throw new Exception("Operand of string type expected. Function \"STRTOTIME\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    // Parse failures throw from Convert.ToDateTime before the time is rebuilt.
                    strtodate = Convert.ToDateTime(LeftOperand.AsString);
                    (UDFResult as EkReportVariable).AsDateTime = new DateTime(1899, 12, 30, strtodate.Hour, strtodate.Minute, strtodate.Second, strtodate.Millisecond);

                    break;

                // Returns the year of a date/time operand as an integer through AsInteger.
                case -51:
                    /* ------ Year -------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"YEAR\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType == EkDataType.ekdtUnknown)
                        throw new Exception("Operand type unknown. Function \"YEAR\", expression " + ishexpr);

                    if (ArgType != EkDataType.ekdtDateTime)
                        throw new Exception("Operand of date/time type expected. Function \"YEAR\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;
                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    (UDFResult as EkReportVariable).AsInteger = LeftOperand.AsDate.Year;

                    break;
                // Returns the month, 1 to 12, as an integer.
                case -52:
                    /* ------ Month -------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"MONTH\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType == EkDataType.ekdtUnknown)
                        throw new Exception("Operand type unknown. Function \"MONTH\", expression " + ishexpr);

                    if (ArgType != EkDataType.ekdtDateTime)
                        throw new Exception("Operand of date/time type expected. Function \"MONTH\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    (UDFResult as EkReportVariable).AsInteger = LeftOperand.AsDate.Month;

                    break;

                // Returns the day of the month as an integer.
                case -53:
                    /* ------ Day -------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"DAY\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType == EkDataType.ekdtUnknown)
                        throw new Exception("Operand type unknown. Function \"DAY\", expression " + ishexpr);

                    if (ArgType != EkDataType.ekdtDateTime)
                        throw new Exception("Operand of date/time type expected. Function \"DAY\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    (UDFResult as EkReportVariable).AsInteger = LeftOperand.AsDate.Day;

                    break;

                // Returns the year as text padded to four digits by the '0000' mask passed to
                // FormatFloat.
                case -54:
                    /* ------ Syear -------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"SYEAR\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType == EkDataType.ekdtUnknown)
                        throw new Exception("Operand type unknown. Function \"SYEAR\", expression " + ishexpr);

                    if (ArgType != EkDataType.ekdtDateTime)
                        throw new Exception("Operand of date/time type expected. Function \"SYEAR\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    (UDFResult as EkReportVariable).AsString = FormatFloat("0000", LeftOperand.AsDate.Year);

                    break;

                // Returns the month as two-digit text through the '00' mask, so 3 becomes '03'.
                case -55:
                    /* ------ Smonth -------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"SMONTH\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType == EkDataType.ekdtUnknown)
                        throw new Exception("Operand type unknown. Function \"SMONTH\", expression " + ishexpr);

                    if (ArgType != EkDataType.ekdtDateTime)
                        throw new Exception("Operand of date/time type expected. Function \"SMONTH\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    (UDFResult as EkReportVariable).AsString = FormatFloat("00", LeftOperand.AsDate.Month);

                    break;

                // Returns the day of the month as two-digit text through the '00' mask.
                case -56:
                    /* ------ Sday -------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"SDAY\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType == EkDataType.ekdtUnknown)
                        throw new Exception("Operand type unknown. Function \"SDAY\", expression " + ishexpr);

                    if (ArgType != EkDataType.ekdtDateTime)
                        throw new Exception("Operand of date/time type expected. Function \"SDAY\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    (UDFResult as EkReportVariable).AsString = FormatFloat("00", LeftOperand.AsDate.Day);

                    break;

                // Builds an eight-character YYYYMMDD key from the date: a four-digit year, then a
                // two-digit month and day. STOD reverses it.
                case -57:
                    /* ------ DToS -------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"DTOS\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType == EkDataType.ekdtUnknown)
                        throw new Exception("Operand type unknown. Function \"DTOS\", expression " + ishexpr);

                    if (ArgType != EkDataType.ekdtDateTime)
                        throw new Exception("Operand of date/time type expected. Function \"DTOS\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    // AsDate is read once into dateandtime, so all three parts come from the same
                    // value.
                    dateandtime = LeftOperand.AsDate;
                    (UDFResult as EkReportVariable).AsString = FormatFloat("0000", dateandtime.Year) + FormatFloat("00", dateandtime.Month) + FormatFloat("00", dateandtime.Day);

                    break;

                // Parses an eight-character YYYYMMDD string into a date.
                case -58:
                    /* ------ SToD -------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("Operand type unknown. Function \"STOD\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType != EkDataType.ekdtString)
                        throw new Exception("Operand of string type expected. Function \"STOD\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    s = LeftOperand.AsString;
                    // The length is checked before slicing; a null string counts as length 0 and
                    // fails here.
                    if ((s?.Length ?? 0) != 8)
                        throw new Exception("Operand of string type YYYYMMDD expected. Function \"STOD\", expression " + ishexpr);
                    // Characters 1-4, 5-6 and 7-8 hold the year, month and day. Non-digit text
                    // makes Convert.ToInt32 throw FormatException. Values outside the calendar,
                    // such as month 13 or year 0000, make the DateTime constructor throw
                    // ArgumentOutOfRangeException.
                    lyear = (ushort)Convert.ToInt32(AldaTec.AldaTec.Copy(s, 1, 4));
                    lmonth = (ushort)Convert.ToInt32(AldaTec.AldaTec.Copy(s, 5, 2));
                    lday = (ushort)Convert.ToInt32(AldaTec.AldaTec.Copy(s, 7, 2));
                    (UDFResult as EkReportVariable).AsDate = new DateTime(lyear, lmonth, lday);
                    break;

                // FLOATFORMAT(mask, number) formats the number in Args[1] with the mask text in
                // Args[0] through FormatFloat, then trims the result.
                case -59:
                    /* -------- FloatFormat() --------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("First operand type unknown. Function \"FLOATFORMAT\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType != EkDataType.ekdtString)
                        throw new Exception("First operand of string type expected in function \"FLOATFORMAT\", expression " + ishexpr);

                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Second operand type unknown. Function \"FLOATFORMAT\", expression " + ishexpr);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    if (RightOpType != EkDataType.ekdtNumber)
                        throw new Exception("Second operand of numeric type expected in function \"FLOATFORMAT\", expression " + ishexpr);

                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;

                    UDFArg2Var(Args[1], RightOperand, RightOpType);
                    // The number is converted and captured before the mask operand is read.
                    num = RightOperand.AsFloat;

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    (UDFResult as EkReportVariable).AsString = FormatFloat(LeftOperand.AsString, num).Trim();

                    break;

                // Raises Args[0] to the power of Args[1] with Math.Pow. A negative base with a
                // fractional exponent gives NaN, and 0 raised to a negative power gives positive
                // infinity.
                case -60:
                    /* -------------  power() --------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("First operand type unknown. Function \"POWER\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType != EkDataType.ekdtNumber)
                        throw new Exception("First operand of numeric type expected in function \"POWER\", expression " + ishexpr);

                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Second operand type unknown. Function \"POWER\", expression " + ishexpr);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    if (RightOpType != EkDataType.ekdtNumber)
                        throw new Exception("Second operand of numeric type expected in function \"POWER\", expression " + ishexpr);

                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;

                    UDFArg2Var(Args[1], RightOperand, RightOpType);
                    // The exponent is captured first; the base is converted afterwards.
                    numl = RightOperand.AsFloat;

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    tempnum = LeftOperand.AsFloat;
                    (UDFResult as EkReportVariable).AsFloat = Math.Pow(tempnum, numl);

                    break;

                // The exponent is read through AsInteger and cast to int, then AldaTec.ipwr
                // computes the power of the base in Args[0].
                case -61:
                    /* -------------  power(,Int) --------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("First operand type unknown. Function \"INTPOWER\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType != EkDataType.ekdtNumber)
                        throw new Exception("First operand of numeric type expected in function \"INTPOWER\", expression " + ishexpr);

                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Second operand type unknown. Function \"INTPOWER\", expression " + ishexpr);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    // Only a numeric type is required; a fractional exponent is not rejected but
                    // is cut by the int conversion.
                    if (RightOpType != EkDataType.ekdtNumber)
                        throw new Exception("Second operand of integer numeric type expected in functions \"INTPOWER\", expression " + ishexpr);

                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;

                    UDFArg2Var(Args[1], RightOperand, RightOpType);
                    t = (int)RightOperand.AsInteger;

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    tempnum = LeftOperand.AsFloat;
                    (UDFResult as EkReportVariable).AsFloat = AldaTec.AldaTec.ipwr(tempnum, t);

                    break;

                // IIF(condition, a, b). Args[0] must already be a report variable holding the
                // condition, and its AsBoolean picks Args[1] when true or Args[2] when false. Only
                // the chosen branch is type-checked and copied, and a null branch is allowed.
                case (int)EFunctions.vcsysIIF:
                    /* -------------  iif() --------------- */
                    if ((Args[0] as EkReportVariable).AsBoolean)
                    {
                        // arg holds the chosen index as text; int.Parse turns '1' or '2' back into
                        // the Args index each time it is used.
                        arg = "1";
                        if ((Args[1] != null) && !(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                            throw new Exception("Second operand type unknown. Function \"IIF\", expression " + ishexpr);
                    }
                    else
                    {
                        arg = "2";
                        // The branch that is not chosen is never inspected, so it may hold any
                        // value.
                        if ((Args[2] != null) && !(Args[2] is EkDataField) && !(Args[2] is EkReportVariable))
                            throw new Exception("Third operand type unknown. Function \"IIF\", expression " + ishexpr);
                    }

                    // A null chosen branch produces an empty string result whose DataType is then
                    // set to ekdtUnknown.
                    if (Args[int.Parse(arg)] != null)
                    {
                        RightOperand = new EkReportVariable(this);
                        RightOperand.Local = true;

                        // The chosen branch's type decides both the conversion and the result
                        // setter below.
                        if (Args[int.Parse(arg)] is EkReportVariable)
                            ArgType = (Args[int.Parse(arg)] as EkReportVariable).DataType;
                        else
                            ArgType = FieldType2VarType(Args[int.Parse(arg)] as EkDataField);

                        UDFArg2Var(Args[int.Parse(arg)], RightOperand, ArgType);
                        // The result goes through the setter that matches the chosen value's type,
                        // with date/time handled in default. Any other type leaves UDFResult
                        // unassigned.
                        switch (ArgType)
                        {
                            case EkDataType.ekdtBoolean:
                                (UDFResult as EkReportVariable).AsBoolean = RightOperand.AsBoolean;
                                break;
                            case EkDataType.ekdtNumber:
                                (UDFResult as EkReportVariable).AsFloat = RightOperand.AsFloat;
                                break;
                            case EkDataType.ekdtString:
                                (UDFResult as EkReportVariable).AsString = RightOperand.AsString;
                                break;

                            default:
                                if (ArgType == EkDataType.ekdtDateTime)
                                    (UDFResult as EkReportVariable).AsDateTime = RightOperand.AsDateTime;
                                break;
                        }
                    }
                    else
                    {
                        (UDFResult as EkReportVariable).AsString = "";
                        (UDFResult as EkReportVariable).DataType = EkDataType.ekdtUnknown;
                    }
                    break;

                // POS(sub, text) stores an integer position. Following the argument order of the
                // DecimalSeparator lookup in STR, Args[0] is the text to find and Args[1] the text
                // searched. STR and VAL treat a result of 0 as not found.
                case -64:
                    /* ------------- Pos(,.) -------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("First operand type unknown. Function \"POS\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    if (ArgType != EkDataType.ekdtString)
                        throw new Exception("First operand of string type expected in function \"POS\", expression " + ishexpr);

                    if (!(Args[1] is EkDataField) && !(Args[1] is EkReportVariable))
                        throw new Exception("Second operand type unknown. Function \"POS\", expression " + ishexpr);

                    if (Args[1] is EkReportVariable)
                        RightOpType = (Args[1] as EkReportVariable).DataType;
                    else
                        RightOpType = FieldType2VarType(Args[1] as EkDataField);

                    // Both arguments must be strings; a number is not converted to text for
                    // searching.
                    if (RightOpType != EkDataType.ekdtString)
                        throw new Exception("Second operand of string type expected in function \"POS\", expression " + ishexpr);

                    RightOperand = new EkReportVariable(this);
                    RightOperand.Local = true;

                    // Args[1] is converted first and held in strs, then Args[0] is converted.
                    UDFArg2Var(Args[1], RightOperand, RightOpType);
                    strs = RightOperand.AsString;

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);

                    (UDFResult as EkReportVariable).AsInteger = AldaTec.AldaTec.Pos(LeftOperand.AsString, strs);
                    break;

                // Checks that the IIF condition is boolean and copies it into the result. This
                // yields a report variable holding a boolean, the kind of value the IIF case
                // requires in Args[0].
                case (int)EFunctions.vcsysIIFARG1:
                    /* ------------- Boolean() -------------- */

                    if (!(Args[0] is EkDataField) && !(Args[0] is EkReportVariable))
                        throw new Exception("First operand type unknown. Function \"IIF\", expression " + ishexpr);

                    if (Args[0] is EkReportVariable)
                        ArgType = (Args[0] as EkReportVariable).DataType;
                    else
                        ArgType = FieldType2VarType(Args[0] as EkDataField);

                    // Any non-boolean condition is rejected here with an IIF error, including
                    // numbers that might otherwise read as true or false.
                    if (ArgType != EkDataType.ekdtBoolean)
                        throw new Exception("First operand of boolean type expected in function \"IIF\", expression " + ishexpr);

                    LeftOperand = new EkReportVariable(this);
                    LeftOperand.Local = true;

                    UDFArg2Var(Args[0], LeftOperand, ArgType);
                    (UDFResult as EkReportVariable).AsBoolean = LeftOperand.AsBoolean;

                    break;

                // Unhandled codes do nothing: no exception is raised and UDFResult is not written.
                default:

                    break;
            }

            // Exit trace. It is skipped when any case throws, so an entry line without a matching
            // exit line marks a failed evaluation.
            PrintRTI("EXIT DoFunctions");

        }
    }
}
