/*
 * Parses an arithmetic expression into a chain of npTerm nodes and evaluates it with operator
 * precedence. npParser.Parse strips whitespace and lets a root npTerm scan the text recursively.
 * Each term holds one operand (a number, a variable, a bracketed subterm or a function call) plus
 * the operator linking it to the next term, and every variable occurrence is registered in the
 * parser's list. Callers walk that list with FindFirstVariable, FindNextVariable and
 * SetVariableValue before GetResult, because variables evaluate to whatever value they hold.
 * Errors collect in one code on the parser, and infinity or NaN seen by the math helpers is
 * promoted to E_TERM_MATHERR.
 */
namespace belveVel.NumericParser
{
    using System;
    using System.Text;

    #region ********************************** res, variables and constants ***********************************

    internal enum npError
    {
        SUCCESS = 0,
        E_TERM_EMPTY = 1,
        E_TERM_VALUE_EXPECTED = 2,
        E_TERM_RIGHT_PARENTHESIS_EXPECTED = 3,
        E_TERM_ILLEGAL_OPCODE = 4,
        E_TERM_SUBTERM_EMPTY = 5,
        E_TERM_ILLEGAL_FUNCTION = 6,
        E_TERM_MATHERR = 7,
        E_TERM_ZERO_DIVISION = 8,
        E_UNINITIALIZED = 9,
        E_CLOSED = 10,
        E_UNKNOWN_SYMBOL = 11,
    }

    /// <summary>
    /// The low four bits of each code are its precedence: 1 for + and -, 2 for * and /, and 3 for
    /// both power forms. npTerm.GetResult compares only these bits, and the upper bits just keep
    /// the codes distinct. NONE has precedence 0, so it never outranks a caller's floor.
    /// </summary>
    internal enum npOpCode
    {
        NONE = 0,
        OPCODE_ADD = 0x10001,
        OPCODE_SUB = 0x20001,
        OPCODE_MUL = 0x30002,
        OPCODE_DIV = 0x40002,
        OPCODE_POTX = 0x50003,
        OPCODE_POT = 0x60003
    }

    internal enum npTermType
    {
        TERMTYPE_VALUE = 0,
        TERMTYPE_VARIABLE = 1,
        TERMTYPE_FUNCTION = 2,
        TERMTYPE_SUBTERMS = 3,
    }

    #endregion

    #region ********************************** Classes  ******************************

    /// <summary>
    /// Linked node of the parser's variable list, pointing at a term inside the parsed tree, so a
    /// name used twice gets two nodes.
    /// </summary>
    internal class npTermList
    {
        public npTerm m_Term;
        public npTermList m_Next;

        // ===================================================================
        public npTermList()
        {
        }
    }

    internal class npParser
    {
        /// <summary>
        /// Bounds for a final result: GetResult reports anything outside ±99,999,999,999,999 as out
        /// of range and returns 0 instead.
        /// </summary>
        private static double m_MinResult = -99999999999999;
        private static double m_MaxResult = 99999999999999;

        #region ***************** private data members *****************

        /// <summary>
        /// Whitespace-free copy of the last parsed expression, which the terms scan by position.
        /// </summary>
        private string m_lpszScanned;
        private npTerm m_Term;
        private npError m_ErrorCode;
        /// <summary>
        /// Head of the variable list. RegisterVarTerm pushes in front, so iteration runs in reverse
        /// scanning order: for a+b, b comes first.
        /// </summary>
        private npTermList m_VarList;
        /// <summary>
        /// Cursor shared by FindFirstVariable, FindNextVariable, GetVariableName and
        /// SetVariableValue.
        /// </summary>
        private npTermList m_CurrentVar;
        /// <summary>
        /// Angle units per full turn for the trig functions; 0 means radians are passed through
        /// unchanged.
        /// </summary>
        private Int32 m_ArcBase;
        /// <summary>
        /// Set on the first infinity or NaN and cleared only by Close, so it persists across
        /// GetResult calls until the next Parse.
        /// </summary>
        private bool m_bMathError;
        private string m_MathErrMsg;

        #endregion

        #region ***************** public methods *****************
        // ===================================================================
        public npParser(int nArcBase = 400)
        {
            m_Term = null;
            m_ErrorCode = npError.SUCCESS;
            m_VarList = null;
            m_CurrentVar = null;
            // With the default 400, a full turn is 400 units, so sin(100) evaluates sin(π/2) = 1.
            m_ArcBase = nArcBase;
            m_bMathError = false;
            m_lpszScanned = null;
            m_MathErrMsg = null;
        }

        // ===================================================================
        public double GetResult()
        {
            // Returns 0 both on failure and for a real zero result, so only GetErrorCode tells
            // them apart.
            double dResult;
            if (m_Term == null)
            {
                m_ErrorCode = npError.E_TERM_EMPTY;
                return 0;
            }

            // This reset discards any code left by Parse, so a parse error has to be read before
            // calling GetResult.
            m_ErrorCode = npError.SUCCESS;
            dResult = m_Term.GetResult(this);

            if (Double.IsInfinity(dResult))
            {
                // An error raised during evaluation takes priority; the infinity, NaN or range
                // message is recorded only when nothing else failed.
                if (m_ErrorCode == npError.SUCCESS)
                {
                    m_ErrorCode = npError.E_TERM_MATHERR;
                    m_MathErrMsg = "infinity result";
                }
                return 0;
            }
            else if (Double.IsNaN(dResult))
            {
                if (m_ErrorCode == npError.SUCCESS)
                {
                    m_ErrorCode = npError.E_TERM_MATHERR;
                    m_MathErrMsg = "NaN result";
                }
                return 0;
            }
            else if (dResult > m_MaxResult || dResult < m_MinResult)
            {
                if (m_ErrorCode == npError.SUCCESS)
                {
                    m_ErrorCode = npError.E_TERM_MATHERR;
                    m_MathErrMsg = "result out of range";
                }
                return 0;
            }
            else
            {
                return dResult;
            }
        }

        // ===================================================================
        public void RegisterVarTerm(npTerm lpTerm)
        {
            npTermList lpItem = new npTermList();

            // Called by npTerm.ScanExpression for each variable occurrence, and each entry needs
            // its own value.
            lpItem.m_Next = m_VarList;
            lpItem.m_Term = lpTerm;

            m_VarList = lpItem;
        }

        // ===================================================================
        public Boolean FindFirstVariable()
        {
            // Restarts at the list head and returns false when the expression has no variables.
            m_CurrentVar = m_VarList;

            return (m_CurrentVar != null);
        }

        // ===================================================================
        public Boolean FindNextVariable()
        {
            // Once past the end, the cursor stays null and later calls keep returning false.
            if (m_CurrentVar != null)
            {
                m_CurrentVar = m_CurrentVar.m_Next;
            }

            return (m_CurrentVar != null);
        }

        // ===================================================================
        public string GetVariableName()
        {
            if (m_CurrentVar != null)
            {
                // The name is the token exactly as scanned, with its case preserved.
                return m_CurrentVar.m_Term.m_lpszExpr;
            }

            return "";
        }

        // ===================================================================
        public void SetVariableValue(double dValue)
        {
            if (m_CurrentVar != null)
            {
                // Writes straight into the term that GetValue reads at evaluation; a variable
                // never set keeps the 0.0 from the npTerm constructor.
                m_CurrentVar.m_Term.m_dValue = dValue;
            }
        }

        // ===================================================================
        public void Close()
        {
            npTermList tmp;

            m_CurrentVar = null;
            // Detaches each node so the list and its term references are dropped. The error code
            // is left alone here; Parse overwrites it after scanning.
            while (m_VarList != null)
            {
                tmp = m_VarList;
                m_VarList = m_VarList.m_Next;
                tmp.m_Next = null;
                tmp.m_Term = null;
            }

            m_Term = null;
            m_lpszScanned = null;
            m_MathErrMsg = null;
            m_bMathError = false;
        }

        // ===================================================================
        public npError GetErrorCode()
        {
            return m_ErrorCode;
        }

        // ===================================================================
        public void SetErrorCode(npError nCode)
        {
            m_ErrorCode = nCode;
        }

        // ===================================================================
        public void CheckMathError()
        {
            // Promotes the math flag only when no other error is pending, so the first recorded
            // code is kept.
            if ((m_bMathError) && (m_ErrorCode == npError.SUCCESS))
            {
                SetErrorCode(npError.E_TERM_MATHERR);
            }
        }

        // ===================================================================
        public string GetErrorMsg()
        {
            // Builds the enum name, then ": " and the math message when the math flag is set, as
            // in "E_TERM_MATHERR: NaN result". The message is included only while m_bMathError is
            // true, and an empty string means neither part applies.
            string msg= "";

            if (m_ErrorCode != npError.SUCCESS)
            {
                msg = m_ErrorCode.ToString();
            }

            if ((m_bMathError) && (m_MathErrMsg != null))
            {
                if (msg.Length>0)
                {
                    msg += ": ";
                }

                msg += m_MathErrMsg;
            }

            return msg;
        }


        // ===================================================================
        public void Parse(ref string lpszExpression)
        {
            Char c;
            Int32 nLength;
            Int32 i;
            StringBuilder tmp = new StringBuilder("");

            // Clears the previous tree and variable list first so nothing from an earlier
            // expression leaks in.
            Close();

            nLength = lpszExpression.Length;
            // Space, tab, newline, carriage return and form feed are removed anywhere, even
            // between digits, so "1 2" scans as 12.
            for (i = 0; i < nLength; i++)
            {
                c = lpszExpression[i];
                switch (c)
                {
                    case ' ':
                    case '\t':
                    case '\n':
                    case '\r':
                    case '\f':
                        break;

                    default:
                        tmp.Append(c);
                        break;
                }
            }

            m_lpszScanned = tmp.ToString();
            m_Term = new npTerm();
            nLength = m_lpszScanned.Length;
            i = 0;
            // Scanning starts at position 0 of the stripped copy. It stops without error at '=',
            // so any text after it is not evaluated.
            m_ErrorCode = m_Term.ScanExpression(ref m_lpszScanned, ref i, nLength, this);
    
        }

        private double _2pi()
        {
            // 4·asin(1) equals 2π.
            return 4.0 * Math.Asin(1.0);
        }

        // ===================================================================
        private double ArcFunctionParameter(double dArg)
        {
            // Converts a user angle to radians; with base 400, 100 becomes 100·2π/400 = π/2.
            if (m_ArcBase == 0)
            {
                return dArg;
            }
            else
            {
                return dArg * _2pi() / m_ArcBase;
            }
        }

        // ===================================================================
        private double ArcFunctionArgument(double dArg)
        {
            // Converts a radian result back to user units; with base 400, asin(1) = π/2 gives π/2
            // / 2π · 400 = 100. The radian value is checked here, and the caller checks the
            // converted one.
            CheckResult(dArg);
            if (m_ArcBase == 0)
            {
                return dArg;
            }
            else
            {
                return dArg / _2pi() * m_ArcBase;
            }
        }

        // ===================================================================
        public double fn_sin(double dArg)
        {
            // CheckResult flags infinity or NaN but returns the value unchanged, so it still flows
            // into later arithmetic.
            return CheckResult(Math.Sin(ArcFunctionParameter(dArg)));
        }

        // ===================================================================
        public double fn_cos(double dArg)
        {
            return CheckResult(Math.Cos(ArcFunctionParameter(dArg)));
        }

        // ===================================================================
        public double fn_tan(double dArg)
        {
            return CheckResult(Math.Tan(ArcFunctionParameter(dArg)));
        }

        // ===================================================================
        public double fn_asin(double dArg)
        {
            return CheckResult(ArcFunctionArgument(Math.Asin(dArg)));
        }

        // ===================================================================
        public double fn_acos(double dArg)
        {
            return CheckResult(ArcFunctionArgument(Math.Acos(dArg)));
        }

        // ===================================================================
        public double fn_atan(double dArg)
        {
            return CheckResult(ArcFunctionArgument(Math.Atan(dArg)));
        }

        // ===================================================================
        public double fn_fabs(double dArg)
        {
            return CheckResult(Math.Abs(dArg));
        }

        // ===================================================================
        public double fn_sqrt(double dArg)
        {
            // A negative argument yields NaN, which CheckResult turns into E_TERM_MATHERR.
            return CheckResult(Math.Sqrt(dArg));
        }

        // ===================================================================
        public double fn_qdrt(double dArg)
        {
            // Squares the argument: qdrt(3) = 9.
            return CheckResult(dArg * dArg);
        }

        // ===================================================================
        public double fn_exp(double dArg)
        {
            return CheckResult(Math.Exp(dArg));
        }

        // ===================================================================
        public double fn_log(double dArg)
        {
            // Natural logarithm. log(0) gives negative infinity and a negative argument gives NaN,
            // and both are flagged.
            return CheckResult(Math.Log(dArg));
        }

        // ===================================================================
        public double fn_log10(double dArg)
        {
            return CheckResult(Math.Log10(dArg));
        }

        // ===================================================================
        public double fn_opt1(double dArg)
        {
            // Replaces an exact zero with 1 and passes every other value through: opt1(0) = 1 and
            // opt1(5) = 5.
            return CheckResult((dArg != 0.0) ? dArg : 1.0);
        }

        // ===================================================================
        public double fn_potx(double d, double n)
        {
            try
            {
                // Computes d^n as exp(ln d · n), so 2^3 = exp(0.693…·3) ≈ 8. A negative base makes
                // the logarithm NaN, so (-2)^2 is flagged as a math error. A zero base gives 0 for
                // positive n and NaN for n = 0.
                return CheckResult(Math.Exp(Math.Log(d) * n));
            }
            catch (Exception Ex)
            {
                // Sets only the flag, not the error code; DoOpCode's CheckMathError promotes it
                // right after this returns.
                m_bMathError = true;
                m_MathErrMsg = Ex.Message;
                return 0.0;
            }
        }

        // ====================================================================
        public static double ncToDouble(string s)
        {
            int nLength;
            int i;
            double dReturn = 0.0;
            double dFactor = 1.0;
            Boolean bFactorIsActive = false;
            Char c;

            // Folds every digit into one integer and multiplies the divisor by 10 for each digit
            // after the first '.' or ','. So "12,5" gives 125 / 10 = 12.5 and "1.50" gives 150 /
            // 100. Other characters are skipped, and an empty string yields 0 / 1 = 0.
            nLength = s.Length;
            for (i = 0; i < nLength; i++)
            {
                c = s[i];
                Boolean ok = true;
                switch (c)
                {
                    case ',':
                    case '.':
                        bFactorIsActive = true;
                        ok = false;
                        break;

                    case '0':
                        break;
                    case '1':
                        break;
                    case '2':
                        break;
                    case '3':
                        break;
                    case '4':
                        break;
                    case '5':
                        break;
                    case '6':
                        break;
                    case '7':
                        break;
                    case '8':
                        break;
                    case '9':
                        break;

                    default:
                        ok = false;
                        break;
                }

                if (ok)
                {
                    dReturn = dReturn * 10.0 + (((int)s[i]) - '0');
                    if (bFactorIsActive)
                    {
                        dFactor *= 10.0;
                    }
                }
            }

            return (dReturn / dFactor);
        }


        #endregion

        #region ***************** private methods *****************

        // ===================================================================
        private double CheckResult(double dResult)
        {
            // Only the first infinity or NaN message is kept; later ones leave m_MathErrMsg
            // untouched.
            if (Double.IsInfinity(dResult))
            {
                if (!m_bMathError)
                {
                    m_bMathError = true;
                    m_MathErrMsg = "infinity result";
                }
            }

            else if (Double.IsNaN(dResult))
            {
                if (!m_bMathError)
                {
                    m_bMathError = true;
                    m_MathErrMsg = "NaN result";
                }
            }

            // Promotes at once, so the failure stays reported even if later arithmetic turns the
            // value finite again: in 1/exp(1000), exp overflows but 1/∞ = 0.
            CheckMathError();
            return dResult;
        }

        #endregion

    }



    // ===================================================================
    internal class npTermRef
    {
        /// <summary>
        /// Holder through which a nested GetResult call returns the last term it consumed, so the
        /// caller resumes the chain from that term.
        /// </summary>
        private npTerm m_Term = null;

        public npTermRef()
        {
        }

        public npTerm GetTerm()
        {
            return m_Term;
        }

        public void SetTerm(npTerm t)
        {
            m_Term = t;
        }
    }

    // ===================================================================
    internal class npTerm
    {
        // ========== data members ==========
        private npTermType m_nType;
        /// <summary>
        /// Token text: the number or variable name as written, or the function name including its
        /// '(', such as "sin(".
        /// </summary>
        public string       m_lpszExpr;
        /// <summary>
        /// The parsed number, a variable's assigned value, or the cached result of a subterm or
        /// function computed in GetValue.
        /// </summary>
        public double      m_dValue;
        /// <summary>
        /// Operator written after this operand, linking it to m_NextTerm; NONE ends the chain.
        /// </summary>
        private npOpCode   m_nOpCode;
        /// <summary>
        /// Set by a leading '-'. It negates this operand only, so -2^2 takes the power of -2.
        /// </summary>
        private Boolean    m_bVorz;
        /// <summary>
        /// Next operand on the same level. A level is one flat chain: 1+2*3 becomes [1,+] → [2,*] →
        /// [3].
        /// </summary>
        private npTerm     m_NextTerm;
        /// <summary>
        /// Contents of a bracket or a function argument, scanned as its own chain.
        /// </summary>
        private npTerm     m_SubTerm;

        // ========== public methods ==========
        public npTerm()
        {
            m_nType = npTermType.TERMTYPE_VALUE;
            m_lpszExpr = null;
            m_dValue = 0.0;
            m_nOpCode = npOpCode.NONE;
            m_bVorz = false;
            m_NextTerm = null;
            m_SubTerm = null;
        }

        // ===================================================================
        public npError ScanExpression(ref string Expr, ref int CurrentPosition, int nLength, npParser lpParser)
        {
            // Scans one operand and the operator after it, then recurses for the next operand, so
            // one call consumes the rest of the current bracket level. The final position is
            // written back to CurrentPosition, which is reset to the token start when a token is
            // rejected.
            npError nErrorCode = npError.E_TERM_EMPTY;
            Char c;
            int m_nCurPos = CurrentPosition;

            // determine any sign
            if ((m_nCurPos < nLength) && (Expr[m_nCurPos] == '-'))
            {
                // A '-' right after an operator is read here as well, so 2*-3 scans, and 2--3
                // gives 5.
                m_bVorz = true;
                m_nCurPos++;
            }


            // evaluate next term: check for a subterm
            if ((m_nCurPos < nLength) &&
                ((Expr[m_nCurPos] == '(') || (Expr[m_nCurPos] == '[') || (Expr[m_nCurPos] == '{')))
            {
                // Any of (, [ or { opens a bracket, and any of ), ] or } closes it; the kinds are
                // not paired, so (1+2] is accepted.
                m_nCurPos++;

                m_nType = npTermType.TERMTYPE_SUBTERMS;
                m_SubTerm = new npTerm();

                nErrorCode = m_SubTerm.ScanExpression(ref Expr, ref m_nCurPos, nLength, lpParser);
                if (nErrorCode == npError.SUCCESS)
                {
                    // The inner scan stops on the closer without consuming it, which leaves it to
                    // be consumed here.
                    if ((m_nCurPos < nLength) &&
                        (Expr[m_nCurPos] != ')') && (Expr[m_nCurPos] != ']') && (Expr[m_nCurPos] != '}'))
                    {
                        nErrorCode = npError.E_TERM_RIGHT_PARENTHESIS_EXPECTED;
                    }
                    else
                    {
                        m_nCurPos++;
                    }
                }

            }
            else 
            {
                // Stays the returned code unless a complete token is accepted below.
                nErrorCode = npError.E_TERM_VALUE_EXPECTED;

                int nStartPos;
                Boolean bIsVariable = false;
                int nCommaNum = 0;

                nStartPos = m_nCurPos;
                // Letters, digits, '_', '.' and ',' form one token, and any letter or '_' makes it
                // a variable, so 2x is one variable name.
                while ((m_nCurPos < nLength) &&
                    (((Expr[m_nCurPos]        >= 'A') && (Expr[m_nCurPos] <= 'Z')) ||
                    ((Expr[m_nCurPos]        >= 'a') && (Expr[m_nCurPos] <= 'z')) ||
                    ((Expr[m_nCurPos]        >= '0') && (Expr[m_nCurPos] <= '9')) ||
                      (Expr[m_nCurPos]        == '_') ||
                      (Expr[m_nCurPos]        == ',') ||
                      (Expr[m_nCurPos]        == '.')))
                {

                    if ((Expr[m_nCurPos] == '.') || (Expr[m_nCurPos]== ','))
                    {
                        nCommaNum = nCommaNum + 1;
                    }
                    else if ((Expr[m_nCurPos] < '0') || (Expr[m_nCurPos] > '9'))
                    {
                        bIsVariable = true;
                    }
 
                    m_nCurPos++;
                }

                // no digits found ?
                if ((nStartPos == m_nCurPos) || (bIsVariable && (nCommaNum>0)) || (nCommaNum > 1))
                {
                    // Rejects an empty token, a name containing a separator such as a.b, and a
                    // number with two separators such as 1.2.3.
                    CurrentPosition = nStartPos;
                    return nErrorCode;
                }

                // simple term without subcalc?
                if ((m_nCurPos >= nLength) ||
                        (Expr[m_nCurPos] == '*') ||
                        (Expr[m_nCurPos] == '/') ||
                        (Expr[m_nCurPos] == '+') ||
                        (Expr[m_nCurPos] == '-') ||
                        (Expr[m_nCurPos] == '^') ||
                        (Expr[m_nCurPos] == '=') ||
                        (Expr[m_nCurPos] == ')') ||
                        (Expr[m_nCurPos] == ']') ||
                        (Expr[m_nCurPos] == '}'))
                {
                    // collect data
                    m_lpszExpr = Expr.Substring(nStartPos, m_nCurPos - nStartPos);

                    // Only digits plus at most one separator make a number.
                    m_nType = (bIsVariable) ? npTermType.TERMTYPE_VARIABLE : npTermType.TERMTYPE_VALUE;
                    nErrorCode = npError.SUCCESS;

                    if (m_nType == npTermType.TERMTYPE_VARIABLE)
                    {
                        // Variables get their values later, through the parser's variable list.
                        lpParser.RegisterVarTerm(this);
                    }
                    else
                    {
                        m_dValue = npParser.ncToDouble(m_lpszExpr);
                    }

               }
               else if ((m_nCurPos < nLength) && (Expr[m_nCurPos] == '('))
               {
                    // we found a function !
                    m_nCurPos++;
                    // The '(' is consumed and kept in the name that GetFunctionValue matches. A
                    // number before '(' also takes this path: 2(3) scans as a function named "2("
                    // and fails only at evaluation, with E_TERM_ILLEGAL_FUNCTION.
                    m_lpszExpr = Expr.Substring(nStartPos, m_nCurPos - nStartPos);

                    m_nType = npTermType.TERMTYPE_FUNCTION;
                    m_SubTerm = new npTerm();

                    nErrorCode = m_SubTerm.ScanExpression(ref Expr, ref m_nCurPos, nLength, lpParser);
                    if (nErrorCode == npError.SUCCESS)
                    {
                        // A function argument must end with ')' itself; ] or } here is an error,
                        // unlike in a plain bracket.
                        if ((m_nCurPos >= nLength) || (Expr[m_nCurPos] != ')'))
                        {
                            nErrorCode = npError.E_TERM_RIGHT_PARENTHESIS_EXPECTED;
                        }
                        else
                        {
                            m_nCurPos++;
                        }
                    }

                }

            }


            // Also reached when a token is followed by some other character, as in 3!; the code
            // then remains E_TERM_VALUE_EXPECTED.
            CurrentPosition = m_nCurPos;

            if (m_nCurPos < nLength)
            {
                c = Expr[m_nCurPos];
                // A closer ends this level with no operator, and the bracket or function scan that
                // opened the level consumes it.
                if ((c == ')') || (c == ']') || (c == '}'))
                {
                    return nErrorCode;
                }

            }


            // '=' ends the expression the same way end of input does, and no operator is read.
            if ((nErrorCode == npError.SUCCESS) && (m_nCurPos < nLength) && (Expr[m_nCurPos] != '='))
            {
                /* scan any operator code */
                switch (Expr[m_nCurPos])
                {
                    case '*':
                        m_nOpCode = npOpCode.OPCODE_MUL;
                        m_nCurPos++;
                        // ** is a second spelling of power and is evaluated the same as ^.
                        if ((m_nCurPos < nLength) && (Expr[m_nCurPos] == '*'))
                        {
                            m_nOpCode = npOpCode.OPCODE_POTX;
                            m_nCurPos++;
                        }
                        break;

                    case '/':
                        m_nOpCode = npOpCode.OPCODE_DIV;
                        m_nCurPos++;
                        break;

                    case '+':
                        m_nOpCode = npOpCode.OPCODE_ADD;
                        m_nCurPos++;
                        break;

                    case '-':
                        m_nOpCode = npOpCode.OPCODE_SUB;
                        m_nCurPos++;
                        break;

                    case '^':
                        m_nOpCode = npOpCode.OPCODE_POT;
                        m_nCurPos++;
                        break;

                    default:
                        // Reachable only after a bracket or function call, as in (1)2; after a
                        // plain token, an odd character was already reported as
                        // E_TERM_VALUE_EXPECTED.
                        nErrorCode = npError.E_TERM_ILLEGAL_OPCODE;
                        break;
                }



                CurrentPosition = m_nCurPos;
            }


            if (m_nOpCode != npOpCode.NONE)
            {
                /* check for a next term */
                m_NextTerm = new npTerm();
                // The right-hand side becomes the next link of this chain, not a nested tree, and
                // GetResult applies precedence later.
                nErrorCode = m_NextTerm.ScanExpression(ref Expr, ref m_nCurPos, nLength, lpParser);
                if (nErrorCode == npError.SUCCESS)
                {
                    CurrentPosition = m_nCurPos;
                }
            }

            return nErrorCode;
        }
        
        // ===================================================================
        public double GetResult(npParser lpParser, npOpCode nSrcOpCode = npOpCode.NONE, npTermRef pEndOp = null)
        {
            // Evaluates by precedence climbing, and the loop ends at an operator not above
            // nSrcOpCode, leaving the rest to the caller. When the next operator binds tighter,
            // the following term is evaluated recursively with the current operator as its floor,
            // and pEndOp returns the last term that inner call used. For 1+2*3, the outer loop
            // holds + and sees a tighter *, so the inner call computes 2*3 = 6 and ends at term 3;
            // the total is 1+6 = 7.
            npOpCode   nT1OpCode = m_nOpCode;
            double    dResult = GetValue(lpParser);

            npTerm t1 = m_NextTerm;
            while ((t1 != null) && (((int)nT1OpCode & 0x0f) > ((int)nSrcOpCode & 0x0f)))
            {
                // Equal precedence does not count as tighter, so same-level operators apply left
                // to right: 8-2-1 = 5 and 2^3^2 = 64.
                if (((int)t1.m_nOpCode & 0x0f) > ((int)nT1OpCode & 0x0f))
                {
                    npTermRef pNext = new npTermRef();
                    dResult = DoOpCode(lpParser, nT1OpCode, dResult, t1.GetResult(lpParser, nT1OpCode, pNext));
                    t1 = pNext.GetTerm();
                }
                else
                {
                    dResult = DoOpCode(lpParser, nT1OpCode, dResult, t1.GetValue(lpParser));
                }

                // Reports the term this run stopped on, so the calling level continues with that
                // term's operator.
                if (pEndOp != null)
                {
                    pEndOp.SetTerm(t1);
                }

                if (t1 != null)
                {
                    // The operator of the term just applied becomes the current one, and its
                    // successor becomes the next operand.
                    nT1OpCode = t1.m_nOpCode;
                    t1 = t1.m_NextTerm;
                }

            }
            
            return dResult;
        }

        // ***************** private methods *****************

        // ===================================================================
        private double GetValue(npParser lpParser)
        {
            double dResult;

            // Bracket and function values are recomputed on every evaluation and cached in
            // m_dValue, while numbers and variables use m_dValue as stored.
            switch (m_nType)
            {
                case npTermType.TERMTYPE_SUBTERMS:
                    if (m_SubTerm != null)
                    {
                        m_dValue = m_SubTerm.GetResult(lpParser);
                    }
                    else
                    {
                        lpParser.SetErrorCode(npError.E_TERM_SUBTERM_EMPTY);
                    }
                    break;


                case npTermType.TERMTYPE_FUNCTION:
                    if (m_SubTerm != null)
                    {
                        m_dValue = GetFunctionValue(lpParser, m_SubTerm.GetResult(lpParser));
                    }
                    else
                    {
                        lpParser.SetErrorCode(npError.E_TERM_SUBTERM_EMPTY);
                    }
                    break;

                case npTermType.TERMTYPE_VALUE:
                case npTermType.TERMTYPE_VARIABLE: // nothing to do
                    break;
            }

            // Promotes any math flag raised while computing the subterm or function.
            lpParser.CheckMathError();

            // The sign is applied after any function call, so -sqrt(4) is -2.
            dResult = (m_bVorz) ? (0.0 - m_dValue) : m_dValue;

            return dResult;
        }

        // ===================================================================
        private double GetFunctionValue(npParser lpParser, double dArg)
        {
            if (m_lpszExpr != null)
            {
                // Names are compared case-insensitively with the trailing '(' included, and sqr(
                // goes to fn_sqrt just like sqrt(.
                switch (m_lpszExpr.ToLower())
                {
                    case "sin(": return lpParser.fn_sin(dArg);
                    case "cos(": return lpParser.fn_cos(dArg);
                    case "tan(": return lpParser.fn_tan(dArg);
                    case "asin(": return lpParser.fn_asin(dArg);
                    case "acos(": return lpParser.fn_acos(dArg);
                    case "atan(": return lpParser.fn_atan(dArg);
                    case "abs(": return lpParser.fn_fabs(dArg);
                    case "sqrt(": return lpParser.fn_sqrt(dArg);
                    case "sqr(" : return lpParser.fn_sqrt(dArg);
                    case "qdrt(": return lpParser.fn_qdrt(dArg);
                    case "exp(": return lpParser.fn_exp(dArg);
                    case "log(": return lpParser.fn_log(dArg);
                    case "log10(": return lpParser.fn_log10(dArg);
                    case "opt1(": return lpParser.fn_opt1(dArg);
                }
            }

            // An unknown name overwrites any earlier error code and yields 0.
            lpParser.SetErrorCode(npError.E_TERM_ILLEGAL_FUNCTION);
            return 0;
        }

        // ===================================================================
        private double DoOpCode(npParser lpParser, npOpCode nOpCode, double dArg1, double dArg2)
        {
            double dResult = 0;

            switch (nOpCode)
            {
                case npOpCode.OPCODE_ADD:
                    dResult = dArg1 + dArg2;
                    break;

                case npOpCode.OPCODE_SUB:
                    dResult = dArg1 - dArg2;
                    break;

                case npOpCode.OPCODE_MUL:
                    dResult = dArg1 * dArg2;
                    break;

                // Both power spellings share fn_potx.
                case npOpCode.OPCODE_POTX:
                    dResult = lpParser.fn_potx(dArg1, dArg2);
                    break;

                case npOpCode.OPCODE_POT:
                    dResult = lpParser.fn_potx(dArg1, dArg2);
                    break;

                case npOpCode.OPCODE_DIV:
                    // Only an exact zero divisor is caught: it overwrites the error code and
                    // returns 0. Sums and products are not range-checked here; npParser.GetResult
                    // catches an overflow to infinity at the end.
                    if (dArg2 == 0.0)
                    {
                        lpParser.SetErrorCode(npError.E_TERM_ZERO_DIVISION);
                        return 0.0;
                    }
                    dResult = dArg1 / dArg2;
                    break;
            }

            // Promotes a math flag raised by fn_potx into the error code.
            lpParser.CheckMathError();

            return dResult;
        }
    }

    #endregion
}
