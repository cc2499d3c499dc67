/*
 * Provides nested scopes of named variables and named records for report evaluation. Names are
 * upper-cased before storing and lookup, so they compare case-insensitively. Each lookup searches
 * the current scope first and then walks the Parent chain, so an inner name hides an outer one.
 * Dotted names such as "REC.FIELD" address a field of a record. Record names of the form FS plus a
 * number are opened on demand from the Optionen table and registered in the root scope. Resolve
 * builds on Get to format values with a small suffix syntax.
 */
using System;
using System.Collections.Generic;

using lanlaNix.Interfaces;
using saRecordLib;

using craftsMgt;

namespace lanlaNix
{
    /// <summary>
    /// Stellt einen Namesraum lokaler Variablen zur Verfügung.
    /// </summary>
    internal class CReportStack
    {
        /// <summary>
        /// Database environment used to open the Optionen table for FS records.
        /// </summary>
        internal IsaDb22Env m_dbEnv;
        private Dictionary<String, IReportVariable> m_Vars;
        private Dictionary<String, IReportRecord> m_Recs;

        internal CReportStack Parent { get; set; }

        internal CReportStack(CReportStack paramParent, IsaDb22Env dbEnv)
        {
            m_Vars = new Dictionary<string, IReportVariable>();
            m_Recs = new Dictionary<string, IReportRecord>();
            Parent = paramParent;
            m_dbEnv = dbEnv;
        }

        internal void Cleanup()
        {
        }

        // Nur bei Erfolg true.
        internal Boolean AddVariable(String bsName, IReportVariable variable)
        {
            bsName = bsName.ToUpperInvariant();
            if (!m_Vars.ContainsKey(bsName))
            {
                m_Vars.Add(bsName, variable);
                return true;
            }
            return false;
        }

        internal Boolean AddRecord(String bsName, IReportRecord record)
        {
            bsName = bsName.ToUpperInvariant();
            if (!m_Recs.ContainsKey(bsName))
            {
                m_Recs.Add(bsName, record);
                return true;
            }
            // A duplicate record name is shown in a message box before false is returned.
            System.Windows.Forms.MessageBox.Show(bsName, "AddRecord-FALSE");
            return false;
        }

        internal IReportVariable FindVariable(String bsName)
        {
            bsName = bsName.ToUpperInvariant();
            
            if (m_Vars.ContainsKey(bsName))
            {
                return m_Vars[bsName];
            }
            if (Parent == null) { return null; }
            return Parent.FindVariable(bsName);
        }

        internal IReportRecord FindRecord(String bsName)
        {
            bsName = bsName.ToUpperInvariant();
            if (m_Recs.ContainsKey(bsName))
            {
                return m_Recs[bsName];
            }
            if (Parent == null) { return null; }
            return Parent.FindRecord(bsName);
        }

        // Variable setzen, Recordvariable setzen, ausser bei privaten Eigenschaften.
        internal Boolean Set(String bsName, String bsValue)
        {
            int n = bsName.IndexOf('.');
            if (n < 0)
            {
                IReportVariable var = FindVariable(bsName);
                if (var != null)
                {
                    var.Set(bsValue);
                    return true;
                }
            }
            else if (n > 0)
            {
                IReportRecord rec = FindRecord(bsName.Substring(0, n));
                if (rec != null)
                { 
                    int i = rec.FieldIndex(bsName.Substring(n + 1));
                    if (i > 0)
                    {
                        rec.SetI(i, bsValue);
                        return true;
                    }
                }
            }
            throw new NotSupportedException("CReportStack.Set " + bsName + " := " + bsValue);
        }

        internal IReportVariable Get(String bsName)
        {
            int n = bsName.IndexOf('.');
            if (n < 0) // Variable suchen.
            {
                return FindVariable(bsName);

               
            }
            else if (n == 0) // Name beginnt mit '.'
            {
                // A leading dot is dropped and the rest is looked up as a variable, so ".SUMME"
                // finds SUMME.
                return FindVariable(bsName.Substring(1));

               
            }
            else // Record und Feld suchen.
            {
                String bsRecName   = bsName.Substring(0, n);
                String bsVarName   = bsName.Substring(n + 1);

                IReportRecord rec = FindRecord(bsRecName);
                if (rec != null)
                {
                    int i = rec.FieldIndex(bsVarName);
                    if (i > 0)
                    {
                        // A record field is returned as a new CReportVariable built from the
                        // field's type, length, decimals and current value.
                        CReportVariable v = new CReportVariable(rec.FieldType(i), rec.FieldLen(i), rec.FieldDec(i), rec.GetI(i));
                        return v;
                    }
                }
                // A name like "FS12" opens the Optionen table on key 0, filtered to the number
                // right-aligned in 5 characters (12 becomes "   12"). The record is added to the
                // root scope so every scope sees it, and Get then runs again to read the field.
                if (bsRecName.Length > 2 && bsRecName.Substring(0, 2) == "FS")
                { // Formularsteuerung.
                    int nKey = craftsMgtTools.StringToInt(bsRecName.Substring(2));
                    // A number of 0 or less gives null.
                    if (craftsMgtTools.StringToInt(bsRecName.Substring(2)) > 0)
                    {
                        IsaRecord recDb = m_dbEnv.CreateRecord("Optionen");
                        if (recDb != null)
                        {
                            IReportRecord recNew = new CReportRecord(recDb, 0, 5, nKey.ToString().PadLeft(5));
                            CReportStack S_root = this;
                            while (S_root.Parent != null) { S_root = S_root.Parent; }
                            S_root.AddRecord(bsRecName, recNew);
                            return Get(bsName);
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the type code of a variable or record field, or 0 when the name is unknown or
        /// starts with a dot.
        /// </summary>
        internal int GetFieldType(String bsName)
        {
            int n = bsName.IndexOf('.');
            if (n < 0)
            {
                IReportVariable var = FindVariable(bsName);
                if (var != null)
                {
                    return var.FieldType;
                }
            }
            else if (n > 0)
            {
                IReportRecord rec = FindRecord(bsName.Substring(0, n));
                if (rec != null)
                {
                    int i = rec.FieldIndex(bsName.Substring(n + 1));
                    if (i > 0)
                    {
                        return rec.FieldType(i);
                    }
                }
            }
            return 0;
        }


        internal Boolean IsStringBased(String bsName)
        {
            // Casts the numeric type code back to its type letter for the check; an unknown name
            // gives code 0.
            return CReportHost.IsTypeStringBased((char)GetFieldType(bsName));
        }

        // "Datum<5" etc.
        internal String Resolve(String bsExpression, Boolean bEnableTrim = true)
        {
            int nStrLen = bsExpression.Length;
            int i = 0;
            // Splits at the first of <, >, ! or #: the part before is the name passed to Get and
            // the rest is the modifier, so "NAME>3" gives name NAME and modifier >3.
            while (i < nStrLen && "<>!#".IndexOf(bsExpression[i]) < 0) { i++; }
            String sVariable = bsExpression.Substring(0, i);
            String sElement = bsExpression.Substring(i);

            IReportVariable var = Get(sVariable);
            if (var == null) { throw new NotSupportedException("CReportStack.Resolve " + sVariable + " nicht gefunden."); }
            String sResult = var.Get();
            // Trailing blanks are always removed; leading blanks are removed only when there is no
            // modifier and bEnableTrim is set.
            sResult = sResult.TrimEnd();
            if (string.IsNullOrEmpty(sElement))
            {
                if (bEnableTrim) { sResult = sResult.TrimStart(); }
                return sResult;
            }

            // The number after the modifier's first character is the length for < and > and the
            // decimals for #; for ! it is not used, since the second character selects the format.
            Int32 nSElement = craftsMgtTools.StringToInt(sElement.Substring(1));
            Double nNumber;
            switch (sElement[0])
            {
                case '<': // Linker Substring.
                    sResult = CReportHost.Left(sResult, nSElement);
                    break;
                case '>': // Rechter Substring.
                    sResult = CReportHost.Right(sResult, nSElement);
                    break;
                case '!': // Nummerische Sonderformatierungen (%)
                    nNumber = craftsMgtTools.StringToDouble(sResult);
                    switch (sElement[1])
                    {
                        // !S prints the amount without its sign, followed by S for zero or
                        // negative and H for positive, so -12.5 becomes 12.5 formatted with 2
                        // decimals plus "S".
                        case 'S': // Soll-Haben-Neutral (0 ist nicht unterdrückt).
                            if (nNumber <= 0)
                            {
                                sResult = craftsMgtTools.DoubleToString(-nNumber, 14, 2, true).TrimStart() + "S";
                            }
                            else
                            {
                                sResult = craftsMgtTools.DoubleToString(nNumber, 14, 2, true).TrimStart() + "H";
                            }
                            break;
                        case 's': // Soll-Haben-Unterdrückt (0 ist unterdrückt).
                            // !s gives an empty string when the 2-decimal form reads 0,00;
                            // otherwise it formats like !S.
                            if (craftsMgtTools.DoubleToString(nNumber, 14, 2, false).TrimStart() == "0,00")
                            {
                                sResult = "";
                            }
                            else if (nNumber <= 0)
                            {
                                sResult = craftsMgtTools.DoubleToString(-nNumber, 14, 2, true).TrimStart() + "S";
                            }
                            else
                            {
                                sResult = craftsMgtTools.DoubleToString(nNumber, 14, 2, true).TrimStart() + "H";
                            }
                            break;
                        case '0': // Unterdrückung von 0,000.
                            // !0 blanks values whose 3-decimal form is 0,000 and otherwise leaves
                            // the trimmed text unchanged; any other letter after ! also leaves it
                            // unchanged.
                            if (craftsMgtTools.DoubleToString(nNumber, 14, 3, false).TrimStart() == "0,000")
                            {
                                sResult = "";
                            }
                            break;
                    }
                    break;
                case '#': // Nummerische Sonderformatierungen (Stellen)
                    nNumber = craftsMgtTools.StringToDouble(sResult);
                    // #n reformats the number with n decimals, so #2 formats 3.14159 with two
                    // decimals.
                    sResult = craftsMgtTools.DoubleToString(nNumber, 14, nSElement, true).TrimStart();
                    break;
            }
            return sResult;
        }
    }
}
