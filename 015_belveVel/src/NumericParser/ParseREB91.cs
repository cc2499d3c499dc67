/*
 * Wraps one npParser instance per expression. Parse discards any previous parser and builds a new
 * one, and the result, error text and variable enumeration are then read through that parser. The
 * last error code is cached in the wrapper, so it stays readable after Close or when no parser
 * exists. Calls that need the parser return 0, false or an empty string instead of failing.
 */
using System;
using belveVel.NumericParser;


namespace belveVel.NumericParser {



  /// <summary>
  /// Wrapper-Klasse zum Formula-Parser "REB91".
  /// </summary>
  class ParseREB91 {

    #region member_vars...

    npParser               m_lpParser;

    /// <summary>
    /// Starts as E_UNINITIALIZED and becomes E_CLOSED after Close; otherwise it mirrors the
    /// parser's code after Parse or GetResult.
    /// </summary>
    npError                m_ErrorCode;

    #endregion
    #region construct_destruct...

    public ParseREB91() {
      m_lpParser = null;
      m_ErrorCode = npError.E_UNINITIALIZED;
    }

    #endregion
    /// <summary>
    /// Beenden der Arbeit mit dem Formel-Parser und Freigabe aller dafür allokierten Ressourcen.
    /// </summary>
    public void Close() {
      if (m_lpParser != null) {
        m_lpParser.Close();
        m_lpParser = null;
      }
      m_ErrorCode = npError.E_CLOSED;
    }

    public bool Parse(string Expression)
    {
      // Releases the previous parser first, so each expression is parsed by a fresh instance.
      Close();
      m_lpParser = new npParser(400);
      m_lpParser.Parse(ref Expression);

      m_ErrorCode = m_lpParser.GetErrorCode();

      // Returns false whatever the outcome, so success must be judged from GetErrorCode.
      return false;
    }


    public npError GetErrorCode  ()
    {
      return m_ErrorCode;
    }



    public double GetResult() {
      double dResult = 0;

      // Evaluation can fail on its own, so the error code is refreshed after the result is read.
      // Without a parser, including after Close, the result is 0 and the code reads
      // E_UNINITIALIZED.
      if (m_lpParser != null) {
        dResult = m_lpParser.GetResult();
        m_ErrorCode = m_lpParser.GetErrorCode();
      }
      else {
        m_ErrorCode = npError.E_UNINITIALIZED;

      }
      return dResult;
    }



    /// <summary>
    /// Diese Function muss aufgerufen werden, bevor der Zugriff auf die Variablen stattfindet.
    /// </summary>
    public bool FindFirstVariable() {
      if (m_lpParser == null) {
        return false;
      }
      return m_lpParser.FindFirstVariable();
    }



    public bool FindNextVariable() {
      if (m_lpParser == null) {
        return false;
      }
      return m_lpParser.FindNextVariable();
    }



    public string GetVariableName() {
      if (m_lpParser == null) {
        return "";
      }
      return m_lpParser.GetVariableName();
    }

    public void SetVariableValue(double dValue) {
      if (m_lpParser != null) {
       m_lpParser.SetVariableValue(dValue);
      }
    }



    public string GetErrorMessage() {
      if (m_lpParser == null) {
        return "";
      }
      return m_lpParser.GetErrorMsg();
    }



    public double GetConst_Pi() {
      // Asin(1) is π/2, so this yields π ≈ 3.14159.
      return 2 * Math.Asin(1);
    }
    public double GetConst_E() {
      return Math.Exp(1);
    }

    public int GetErrorCode_Int() {
      return (int)m_ErrorCode;
    }
  }
}
