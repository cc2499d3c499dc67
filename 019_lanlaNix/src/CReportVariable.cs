/*
 * Holds one report variable as a string normalized by its one-character type code. Set converts
 * input into a fixed form per type: padded text, a formatted number, a 0/1 flag, a right-aligned
 * integer or a date string. Get, GetDouble and GetInt read it back, and give an empty value
 * whenever IsEmpty treats the content as blank.
 */
using System;
using craftsMgt;

namespace lanlaNix
{
	class CReportVariable : Interfaces.IReportVariable
	{
		int m_Len;
		int m_Dec;
		string m_Value;

		/// <summary>
		/// cType is a character code such as 'C' or 'N' held as an int. A bool initial value
		/// becomes "1" or "0", null becomes an empty string, and each is passed through Set.
		/// </summary>
		internal CReportVariable(int cType, int nLen, int nDec, object initValue = null)
		{
			FieldType = cType;
			m_Len = nLen;
			m_Dec = nDec;
			if (initValue == null) {
				Set("");
			}
			else if (initValue is bool bIsBool) {
				Set(bIsBool ? "1" : "0");
			}
			else {
				Set(initValue.ToString());
			}
		}

		public int FieldType { get; set; }

		public bool IsEmpty
		{
			get {
				switch (FieldType) {
					case 'C':
					case 'c':
					case 'u':
						return m_Value.Trim() == "";
					case 'D':
						return m_Value == "01.01.1900" || m_Value == "00.00.0000" || m_Value.Trim() == "";
				}
				return false;
			}
		}

		public bool Set(string bsValue)
		{
			switch (FieldType) {
				case 'C':
					// Pads and then cuts the text to exactly m_Len characters, so with m_Len 5
					// "ab" becomes "ab   " and "abcdefg" becomes "abcde".
					m_Value = bsValue.PadRight(m_Len).Substring(0, m_Len);
					break;
				case 'u':
					m_Value = bsValue.PadRight(m_Len).Substring(0, m_Len).ToUpperInvariant();
					break;
				case 'c':
					m_Value = bsValue;
					break;
				case 'N':
				case 'd':
					m_Value = craftsMgtTools.DoubleToString(craftsMgtTools.StringToDouble(bsValue), m_Len, m_Dec, false);
					break;
				case 'L':
					m_Value = craftsMgtTools.StringToInt(bsValue) != 0 ? "1" : "0";
					break;
				case 'l':
				case 's':
					m_Value = craftsMgtTools.StringToInt(bsValue).ToString().PadLeft(10);
					break;
				case 'D':
					m_Value = craftsMgtTools.DateToString(craftsMgtTools.DateFromString(bsValue), false);
					break;
				default:
					// Any other type code throws, so the constructor also throws for an
					// unsupported cType.
					throw new NotSupportedException("CReportVariable.Set with FieldType = " + (char) FieldType);
			}
			return true;
		}

		public string Get()
		{
			if (IsEmpty) return "";
			return m_Value;
		}

		public double GetDouble()
		{
			return craftsMgtTools.StringToDouble(Get());
		}

		public int GetInt()
		{
			return craftsMgtTools.StringToInt(Get());
		}
	}
}
