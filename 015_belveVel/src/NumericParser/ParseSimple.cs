/*
 * Evaluates one expression inside the constructor. The expression is parsed by a ParseREB91
 * instance, and each variable that parser reports must be named pi or e (in any case); it is set
 * to the matching constant taken from that parser. The result is then fetched, and the error code,
 * message and result are kept for the getters.
 */
namespace belveVel.NumericParser
{
    using System;

    internal class ParseSimple
    {
        private string m_ErrorMsg;
        private npError m_Error;
        private double m_Result;        


        public ParseSimple(string Expression)
        {
            m_Result = 0;

            ParseREB91 parser = new ParseREB91();

            parser.Parse(Expression);

            // On a parse error, the variable pass and the evaluation are both skipped, so the
            // result stays 0.
            if ((m_Error = parser.GetErrorCode()) != npError.SUCCESS)
            {
                m_ErrorMsg = parser.GetErrorMessage();
            }
            else
            {
                bool bFound = parser.FindFirstVariable();
                while (bFound)
                {
                    switch (parser.GetVariableName().ToLower())
                    {
                        case "pi": 
                            parser.SetVariableValue(parser.GetConst_Pi()); 
                            break;
                        case "e" : 
                            parser.SetVariableValue(parser.GetConst_E());  
                            break;
                        default:
                            // Any other name aborts before evaluation, so GetResult keeps
                            // returning 0.
                            m_Error = npError.E_UNKNOWN_SYMBOL;
                            m_ErrorMsg = "unknown symbol: " + parser.GetVariableName();
                            return;
                    }

                    bFound = parser.FindNextVariable();
                }


                m_Result = parser.GetResult();

                // Evaluation can report its own error, so the code is read again after the result
                // is fetched.
                if ((m_Error = parser.GetErrorCode()) != npError.SUCCESS)
                {
                    m_ErrorMsg = parser.GetErrorMessage();
                }
            }
        }

        public npError GetErrorCode()
        {
            return m_Error;
        }

        public string GetErrorMessage()
        {
            return m_ErrorMsg;
        }

        public double GetResult()
        {
            return m_Result;
        }

        /// <summary>
        /// The error state is dropped here, so a failing expression returns 0, the same as one that
        /// really evaluates to 0.
        /// </summary>
        public static double Evaluate(string Expression)
        {
            ParseSimple v = new ParseSimple(Expression);
            return v.GetResult();
        }

    }
}
