using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

using lanlaNix.Interfaces;
using saRecordLib;
using craftsMgt;

namespace lanlaNix
{
    /// <summary>
    /// Runs one report module: variable scopes, "$[...]" expansion and expressions with the decimal
    /// comma, records over the database, the ".res" output blocks, paging and the output file.
    /// The output is the print-command stream, one command a line (numbers with a decimal comma,
    /// positions in cm): INITPAGESIZE, STARTJOB title, DEVICE alias, STARTPAGE, ENDPAGE, ENDJOB,
    /// RGBFILL x;y;w;h;rgb, BITMAP x1;y1;x2;y2;file, and the texts LTEXT|RTEXT|CTEXT x;y;w;size;angle;font;text
    /// (x the left edge, y the foot of the line, w the column width; R and C align right or centred in it).
    /// Export reports write their data lines as they are.
    /// </summary>
    public class CReportHost : IReportHost
    {
        IcraftsMgtConfigData m_Config;
        IsaDb22Env m_Db;
        CReportStack m_Stack;
        CReportStack m_Root;
        TextWriter m_Out;
        IReportModule m_Module;
        string m_ResourceDir;
        readonly Dictionary<string, List<string>> m_Resources = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        readonly List<string> m_AdditionalDirs = new List<string>();

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// The third parameter is the caller's window or site; it is not used.
        /// </summary>
        public CReportHost(IcraftsMgtConfigData config, IsaDb22Env db, object site)
        {
            m_Config = config;
            m_Db = db;
            ErrorMessage = "";
        }

        public bool Execute(IReportModule module, string bsPreCode, string bsOutFileName, string bsResourceFile)
        {
            m_Stack = m_Root = new CReportStack(null, m_Db);
            m_Module = module;
            try
            {
                m_ResourceDir = string.IsNullOrEmpty(bsResourceFile)
                    ? Path.Combine(craftsMgtTools.GetMainModulePath(), "report", "resources")
                    : Path.GetDirectoryName(Path.GetFullPath(bsResourceFile));
                if (!string.IsNullOrEmpty(bsResourceFile)) LoadResourceFile(bsResourceFile);
                m_Out = new StreamWriter(bsOutFileName, false, new UTF8Encoding(false));
                RunPreCode(bsPreCode);
                module.HostObject = this;
                bool bResult = module.Execute();
                m_Out.Close();
                m_Out = null;
                if (!bResult)
                {
                    ErrorMessage = "Der Bericht wurde abgebrochen.";
                    return false;
                }
                if (module is IReportModuleEvents events) events.OnAfterExecute(bsOutFileName);
                return true;
            }
            catch (Exception e)
            {
                while (e.InnerException != null) e = e.InnerException;
                ErrorMessage = e.Message;
                return false;
            }
            finally
            {
                if (m_Out != null) m_Out.Close();
                m_Out = null;
            }
        }

        /// <summary>
        /// Preset lines "name=value", "name(T,len,dec)=value" or "VAR name(T,len,dec)"; an unknown
        /// name without a type becomes a text variable.
        /// </summary>
        void RunPreCode(string bsPreCode)
        {
            foreach (string bsRaw in (bsPreCode ?? "").Replace("\r\n", "\n").Split('\n'))
            {
                string bsLine = bsRaw.Trim();
                if (bsLine.Length == 0 || bsLine[0] == '*') continue;
                if (bsLine.StartsWith("VAR ", StringComparison.OrdinalIgnoreCase)) bsLine = bsLine.Substring(4).Trim() + "=";
                int nEq = bsLine.IndexOf('=');
                string bsName = nEq < 0 ? bsLine : bsLine.Substring(0, nEq).Trim();
                string bsValue = nEq < 0 ? "" : bsLine.Substring(nEq + 1);
                int nPar = bsName.IndexOf('(');
                if (nPar > 0)
                {
                    DefineVariable2(bsName.Substring(0, nPar).Trim(), bsName.Substring(nPar + 1).TrimEnd(')'));
                    bsName = bsName.Substring(0, nPar).Trim();
                }
                else if (!IsVar(bsName))
                {
                    DefineVariable2(bsName, "c,250,0");
                }
                if (nEq >= 0) Set(bsName, bsValue, true);
            }
        }

        #region Helpers the other engine classes call

        public static string Left(string bsText, int nLen)
        {
            if (nLen <= 0) return "";
            return (bsText ?? "").PadRight(nLen).Substring(0, nLen);
        }

        public static string Right(string bsText, int nLen)
        {
            if (nLen <= 0) return "";
            bsText = (bsText ?? "").PadLeft(nLen);
            return bsText.Substring(bsText.Length - nLen);
        }

        /// <summary>
        /// Text, date and SQL-result types hold text; N d L l s hold numbers.
        /// </summary>
        public static bool IsTypeStringBased(char cType)
        {
            return "NdLls".IndexOf(cType) < 0;
        }

        #endregion

        #region Expressions

        static string FormatNumber(double d)
        {
            return Math.Round(d, 10).ToString("0.##########", CultureInfo.InvariantCulture).Replace('.', ',');
        }

        /// <summary>
        /// Replaces each "$[name]" (with its format, e.g. "$[Datum&lt;5]") by the value.
        /// </summary>
        string Expand(string bsExpression)
        {
            if (bsExpression == null) return "";
            var sb = new StringBuilder();
            int i = 0, j;
            while ((j = bsExpression.IndexOf("$[", i, StringComparison.Ordinal)) >= 0)
            {
                int k = bsExpression.IndexOf(']', j + 2);
                if (k < 0) break;
                sb.Append(bsExpression, i, j - i);
                sb.Append(m_Stack.Resolve(bsExpression.Substring(j + 2, k - j - 2)));
                i = k + 1;
            }
            sb.Append(bsExpression.Substring(i));
            return sb.ToString();
        }

        /// <summary>
        /// Arithmetic over the whole text: + - * /, parentheses, unary sign, numbers with a decimal
        /// comma or point ("1.234,5" has a thousands point). False when the text is no such term.
        /// </summary>
        static bool TryArith(string bsText, out double dResult)
        {
            int nPos = 0;
            dResult = 0;
            try
            {
                if (!ParseSum(bsText, ref nPos, out dResult)) return false;
                SkipBlanks(bsText, ref nPos);
                return nPos == bsText.Length;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        static void SkipBlanks(string s, ref int nPos)
        {
            while (nPos < s.Length && char.IsWhiteSpace(s[nPos])) nPos++;
        }

        static bool ParseSum(string s, ref int nPos, out double d)
        {
            if (!ParseProduct(s, ref nPos, out d)) return false;
            for (;;)
            {
                SkipBlanks(s, ref nPos);
                if (nPos >= s.Length || (s[nPos] != '+' && s[nPos] != '-')) return true;
                char op = s[nPos++];
                double d2;
                if (!ParseProduct(s, ref nPos, out d2)) return false;
                d = op == '+' ? d + d2 : d - d2;
            }
        }

        static bool ParseProduct(string s, ref int nPos, out double d)
        {
            if (!ParseFactor(s, ref nPos, out d)) return false;
            for (;;)
            {
                SkipBlanks(s, ref nPos);
                if (nPos >= s.Length || (s[nPos] != '*' && s[nPos] != '/')) return true;
                char op = s[nPos++];
                double d2;
                if (!ParseFactor(s, ref nPos, out d2)) return false;
                d = op == '*' ? d * d2 : (d2 == 0 ? 0 : d / d2);
            }
        }

        static bool ParseFactor(string s, ref int nPos, out double d)
        {
            d = 0;
            SkipBlanks(s, ref nPos);
            if (nPos >= s.Length) return false;
            char c = s[nPos];
            if (c == '-' || c == '+')
            {
                nPos++;
                if (!ParseFactor(s, ref nPos, out d)) return false;
                if (c == '-') d = -d;
                return true;
            }
            if (c == '(')
            {
                nPos++;
                if (!ParseSum(s, ref nPos, out d)) return false;
                SkipBlanks(s, ref nPos);
                if (nPos >= s.Length || s[nPos] != ')') return false;
                nPos++;
                return true;
            }
            int nStart = nPos;
            int nComma = 0, nPoint = 0;
            while (nPos < s.Length && (char.IsDigit(s[nPos]) || s[nPos] == ',' || s[nPos] == '.'))
            {
                if (s[nPos] == ',') nComma++;
                if (s[nPos] == '.') nPoint++;
                nPos++;
            }
            if (nPos == nStart || nComma > 1 || (nComma == 0 && nPoint > 1)) return false;
            d = craftsMgtTools.StringToDouble(s.Substring(nStart, nPos - nStart));
            return true;
        }

        /// <summary>
        /// Splits at the first operator of the given ones outside parentheses; null when there is none.
        /// </summary>
        static string[] SplitTopLevel(string s, string[] operators)
        {
            int nDepth = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '(') nDepth++;
                else if (s[i] == ')') nDepth--;
                else if (nDepth == 0)
                {
                    foreach (string op in operators)
                    {
                        if (string.CompareOrdinal(s, i, op, 0, op.Length) == 0)
                            return new[] { s.Substring(0, i), op, s.Substring(i + op.Length) };
                    }
                }
            }
            return null;
        }

        static readonly string[] s_CompareOperators = { "<>", "<=", ">=", "!=", "=", "<", ">" };

        /// <summary>
        /// "|" and "&amp;" join conditions; a comparison is numeric when both sides are terms (an
        /// empty side counts as 0), else it compares the trimmed texts; a lone value is true when it
        /// is a nonzero number or a text other than empty.
        /// </summary>
        static bool EvalCondition(string s)
        {
            s = s.Trim();
            string[] parts = SplitTopLevel(s, new[] { "|" });
            if (parts != null) return EvalCondition(parts[0]) | EvalCondition(parts[2]);
            parts = SplitTopLevel(s, new[] { "&" });
            if (parts != null) return EvalCondition(parts[0]) & EvalCondition(parts[2]);
            parts = SplitTopLevel(s, s_CompareOperators);
            if (parts != null) return Compare(parts[0].Trim(), parts[1], parts[2].Trim());
            double d;
            if (TryArith(s, out d)) return d != 0;
            if (s.Length > 1 && s[0] == '(' && s[s.Length - 1] == ')') return EvalCondition(s.Substring(1, s.Length - 2));
            return s.Length > 0;
        }

        static bool Compare(string bsLeft, string op, string bsRight)
        {
            double d1, d2;
            bool bNum1 = TryArith(bsLeft, out d1), bNum2 = TryArith(bsRight, out d2);
            int n;
            if ((bNum1 || bsLeft.Length == 0) && (bNum2 || bsRight.Length == 0))
                n = Math.Round(d1 - d2, 8).CompareTo(0.0);
            else
                n = string.CompareOrdinal(bsLeft, bsRight);
            switch (op)
            {
                case "=": return n == 0;
                case "<>":
                case "!=": return n != 0;
                case "<": return n < 0;
                case ">": return n > 0;
                case "<=": return n <= 0;
                default: return n >= 0;
            }
        }

        double EvalNumber(string bsExpression)
        {
            string bsText = Expand(bsExpression);
            double d;
            return TryArith(bsText, out d) ? d : craftsMgtTools.StringToDouble(bsText);
        }

        #endregion

        #region IReportHost: variables and expressions

        static CReportVariable NewVariable(string bsDefinition)
        {
            string[] parts = bsDefinition.Split(',');
            char cType = parts[0].Trim()[0];
            int nLen = parts.Length > 1 ? craftsMgtTools.StringToInt(parts[1]) : 0;
            int nDec = parts.Length > 2 ? craftsMgtTools.StringToInt(parts[2]) : 0;
            return new CReportVariable(cType, nLen, nDec);
        }

        public IReportVariable DefineVariable2(string bsName, string bsDefinition)
        {
            var variable = NewVariable(bsDefinition);
            // A name defined twice in one scope keeps its first variable.
            return m_Stack.AddVariable(bsName, variable) ? variable : m_Stack.FindVariable(bsName);
        }

        /// <summary>
        /// With bEvaluate the "$[...]" are expanded, and a number variable or field takes the
        /// result of the arithmetic; "H" is today for a date.
        /// </summary>
        public bool Set(string bsName, string bsExpression, bool bEvaluate = true)
        {
            string bsValue = bEvaluate ? Expand(bsExpression) : bsExpression;
            char cType = (char)m_Stack.GetFieldType(bsName);
            double d;
            if (bEvaluate && cType != 0 && !IsTypeStringBased(cType) && TryArith(bsValue, out d))
                bsValue = FormatNumber(d);
            if (cType == 'D' && bsValue.Trim().ToUpperInvariant() == "H")
                bsValue = craftsMgtTools.DateToString(DateTime.Today, false);
            return m_Stack.Set(bsName, bsValue);
        }

        public IReportVariable GetVariable(string bsName)
        {
            return m_Stack.Get(bsName);
        }

        public bool IsVar(string bsName)
        {
            return m_Stack.Get(bsName) != null;
        }

        public bool IsEmpty(string bsName)
        {
            IReportVariable variable = m_Stack.Get(bsName);
            return variable == null || variable.IsEmpty;
        }

        public string EvalString(string bsExpression)
        {
            return Expand(bsExpression);
        }

        public bool EvalBool(string bsExpression)
        {
            return EvalCondition(Expand(bsExpression));
        }

        public int EvalInt(string bsExpression)
        {
            return (int)EvalNumber(bsExpression);
        }

        public double EvalDouble(string bsExpression)
        {
            return EvalNumber(bsExpression);
        }

        /// <summary>
        /// Compares the variable's or field's text with the value, both without trailing blanks.
        /// </summary>
        public bool CompareString(string bsName, string bsOperator, string bsValue)
        {
            IReportVariable variable = m_Stack.Get(bsName);
            string bsVar = variable == null ? "" : variable.Get().TrimEnd();
            int n = string.CompareOrdinal(bsVar, (bsValue ?? "").TrimEnd());
            switch (bsOperator.Trim())
            {
                case "=": return n == 0;
                case "<": return n < 0;
                case ">": return n > 0;
                case "<=": return n <= 0;
                case ">=": return n >= 0;
                default: return n != 0;
            }
        }

        public int CastInt(object o)
        {
            if (o == null) return 0;
            if (o is bool b) return b ? 1 : 0;
            return craftsMgtTools.StringToInt(Convert.ToString(o, CultureInfo.InvariantCulture).Replace('.', ','));
        }

        /// <summary>
        /// The (expanded) text as a SQL string literal.
        /// </summary>
        public string FormatSqlString(string bsExpression, bool bEvaluate)
        {
            string bsValue = bEvaluate ? Expand(bsExpression) : bsExpression;
            return "'" + (bsValue ?? "").Replace("'", "''") + "'";
        }

        public bool VariablesPush()
        {
            m_Stack = new CReportStack(m_Stack, m_Db);
            return true;
        }

        public bool VariablesPop()
        {
            if (m_Stack.Parent != null)
            {
                m_Stack.Cleanup();
                m_Stack = m_Stack.Parent;
            }
            return true;
        }

        #endregion

        #region IReportHost: records

        public IReportRecord DefineRecord(string bsName, string bsTable, int nKey, int nFilterLen, string bsFilter)
        {
            IReportRecord record;
            if (bsTable.ToUpperInvariant() == "VIRTUELLES_DATUM")
            {
                record = new CReportRecord_Date(nKey, nFilterLen, bsFilter);
            }
            else
            {
                IsaRecord rec = m_Db == null ? null : m_Db.CreateRecord(bsTable);
                if (rec == null) throw new NotSupportedException("Die Tabelle " + bsTable + " ist nicht vorhanden.");
                record = new CReportRecord(rec, nKey, nFilterLen, bsFilter);
            }
            m_Stack.AddRecord(bsName, record);
            return record;
        }

        /// <summary>
        /// A SQL query over the crafts database (ClassicDatabase).
        /// </summary>
        public IReportRecord DefineSqlRecord(string bsName, string bsSql)
        {
            var sqlDb = m_Db as craftsMgt.Database.ClassicDatabase;
            if (sqlDb == null) throw new NotSupportedException("Die Datenbank kann keine SQL-Abfragen ausführen.");
            IReportRecord record = new CReportRecord_Sql(sqlDb.ExecuteQuery(bsSql));
            m_Stack.AddRecord(bsName, record);
            return record;
        }

        IReportRecord GetRecord(string bsName)
        {
            IReportRecord record = m_Stack.FindRecord(bsName.Trim());
            if (record == null) throw new NotSupportedException("Der Record " + bsName + " ist nicht definiert.");
            return record;
        }

        public bool TestEof(string bsRecord) { return GetRecord(bsRecord).Eof; }
        public void SkipRecord(string bsRecord) { GetRecord(bsRecord).GoNext(); }
        public void BreakRecord(string bsRecord) { GetRecord(bsRecord).SetEof(); }
        public void FindRecord(string bsRecord, string bsSearch) { GetRecord(bsRecord).Find(bsSearch); }
        public void SeekRecord(string bsRecord, int nRecno) { GetRecord(bsRecord).Seek(nRecno); }
        public void UpdateRecord(string bsRecord) { GetRecord(bsRecord).Update(); }
        public void AppendRecord(string bsRecord) { GetRecord(bsRecord).Insert(); }
        public void DeleteRecord(string bsRecord) { GetRecord(bsRecord).Delete(); }

        /// <summary>
        /// A stored long text: the lines (field DATEN) of LANGTEXTZEILEN under the key art (2 places)
        /// plus type and key, joined with line feeds.
        /// </summary>
        public string ReadMasterDataTextBlob(int nArt, string bsTyp, string bsKey)
        {
            IsaRecord rec = m_Db == null ? null : m_Db.CreateRecord("LANGTEXTZEILEN");
            if (rec == null) return "";
            string bsFilter = nArt.ToString().PadLeft(2) + Left(bsTyp + bsKey, 20);
            var record = new CReportRecord(rec, 0, bsFilter.Length, bsFilter);
            var sb = new StringBuilder();
            for (; !record.Eof; record.GoNext())
                sb.Append(Convert.ToString(record.Get("DATEN")).TrimEnd()).Append('\n');
            return sb.ToString();
        }

        #endregion

        #region IReportHost: output, resources and pages

        public void WriteLine(string bsLine)
        {
            m_Out.WriteLine(bsLine);
        }

        double GetNumber(string bsName)
        {
            IReportVariable variable = m_Stack.Get(bsName);
            return variable == null ? 0 : variable.GetDouble();
        }

        void AddToVariable(string bsName, double d)
        {
            if (m_Stack.Get(bsName) != null) m_Stack.Set(bsName, FormatNumber(GetNumber(bsName) + d));
        }

        public void LineFeed(int nLines)
        {
            AddToVariable("Zeile", nLines);
        }

        public void FormFeed()
        {
            SeitenFuss();
            SeitenKopf();
        }

        /// <summary>
        /// Starts a new page when fewer than nLines lines are left.
        /// </summary>
        public void CheckPageSpace(int nLines)
        {
            if (GetNumber("Zeile") + nLines > GetNumber("ZlMax")) FormFeed();
        }

        /// <summary>
        /// Reads the "##name" blocks of a resource file; a header line "* VAR name T,len,dec" defines
        /// that variable in the report's outermost scope when it is missing.
        /// </summary>
        void LoadResourceFile(string bsFile)
        {
            List<string> block = null;
            foreach (string bsRaw in File.ReadAllLines(bsFile, new UTF8Encoding(false)))
            {
                string bsLine = bsRaw.Trim();
                if (block == null && bsLine.StartsWith("* VAR "))
                {
                    string[] parts = bsLine.Substring(6).Trim().Split(new[] { ' ' }, 2);
                    if (parts.Length == 2 && m_Root.FindVariable(parts[0]) == null)
                        m_Root.AddVariable(parts[0], NewVariable(parts[1]));
                }
                else if (bsLine.StartsWith("##"))
                {
                    block = new List<string>();
                    m_Resources[bsLine.Substring(2).Trim()] = block;
                }
                else if (block != null && bsLine.Length > 0 && bsLine[0] != '*' && !bsLine.StartsWith("VAR "))
                {
                    block.Add(bsLine);
                }
            }
        }

        /// <summary>
        /// Writes the output block "##name": "CY=n" lines it takes, LTEXT/RTEXT/CTEXT x;w;size;angle;font;text
        /// at the current line, "LF=n" moves down n of them, other lines are written expanded; at the
        /// end the block has moved down CY lines.
        /// </summary>
        public void ProcessResource(string bsName)
        {
            List<string> block;
            if (!m_Resources.TryGetValue(bsName, out block))
                throw new NotSupportedException("Die Ressource ##" + bsName + " fehlt.");
            int nCy = 0, nDone = 0;
            foreach (string bsLine in block)
            {
                string bsCmd = bsLine.Length > 5 ? bsLine.Substring(0, 6).ToUpperInvariant() : "";
                if (bsLine.StartsWith("CY=", StringComparison.OrdinalIgnoreCase))
                {
                    nCy = EvalInt(bsLine.Substring(3));
                }
                else if (bsLine.StartsWith("LF=", StringComparison.OrdinalIgnoreCase))
                {
                    int n = EvalInt(bsLine.Substring(3));
                    LineFeed(n);
                    nDone += n;
                }
                else if (bsCmd == "LTEXT " || bsCmd == "RTEXT " || bsCmd == "CTEXT ")
                {
                    string[] p = bsLine.Substring(6).Split(new[] { ';' }, 6);
                    if (p.Length < 6) throw new NotSupportedException("##" + bsName + ": " + bsLine);
                    OutText(bsCmd.Substring(0, 5), EvalNumber(p[0]), EvalNumber(p[1]), EvalNumber(p[2]), EvalNumber(p[3]), Expand(p[4]), Expand(p[5]));
                }
                else
                {
                    WriteLine(Expand(bsLine));
                }
            }
            LineFeed(nCy - nDone);
        }

        void OutText(string bsCmd, double x, double w, double size, double angle, string bsFont, string bsText)
        {
            double y = GetNumber("RandY") + (GetNumber("Zeile") + 1) * GetNumber("cyZeile");
            WriteLine(bsCmd + " " + FormatNumber(GetNumber("RandX") + x) + ";" + FormatNumber(y) + ";" + FormatNumber(w) + ";"
                + FormatNumber(size) + ";" + FormatNumber(angle) + ";" + bsFont.Trim() + ";" + bsText.TrimEnd());
        }

        public void LText(double x, double w, double size, double angle, string font, string text) { OutText("LTEXT", x, w, size, angle, font, text); }
        public void RText(double x, double w, double size, double angle, string font, string text) { OutText("RTEXT", x, w, size, angle, font, text); }
        public void CText(double x, double w, double size, double angle, string font, string text) { OutText("CTEXT", x, w, size, angle, font, text); }

        /// <summary>
        /// A resource set: "/d", "/r" or "reportQuer" is the subfolder of the resource folder whose
        /// .res files are loaded (and where PaperDefinition looks first); else the file "name.res".
        /// </summary>
        public void LoadAdditionalResources(string bsName)
        {
            string bsDir = Path.Combine(m_ResourceDir, bsName.TrimStart('/'));
            if (Directory.Exists(bsDir))
            {
                m_AdditionalDirs.Add(bsDir);
                foreach (string bsFile in Directory.GetFiles(bsDir, "*.res")) LoadResourceFile(bsFile);
                return;
            }
            if (!File.Exists(bsDir + ".res")) throw new NotSupportedException("Die Ressourcen " + bsName + " fehlen.");
            LoadResourceFile(bsDir + ".res");
        }

        /// <summary>
        /// Reads "name.xml" (in a loaded resource folder, else in the folder r): each element
        /// &lt;Variable Name="" Type="T,len,dec" Value=""/&gt; defines the variable when missing and sets it.
        /// </summary>
        public void PaperDefinition(string bsName)
        {
            string bsFile = null;
            var dirs = new List<string>(m_AdditionalDirs) { Path.Combine(m_ResourceDir, "r") };
            foreach (string bsDir in dirs)
                if (bsFile == null && File.Exists(Path.Combine(bsDir, bsName + ".xml"))) bsFile = Path.Combine(bsDir, bsName + ".xml");
            if (bsFile == null) throw new NotSupportedException("Die Papierdefinition " + bsName + ".xml fehlt.");
            var doc = new XmlDocument();
            doc.Load(bsFile);
            foreach (XmlElement e in doc.GetElementsByTagName("Variable"))
            {
                string bsVar = e.GetAttribute("Name");
                if (!IsVar(bsVar)) DefineVariable2(bsVar, e.GetAttribute("Type"));
                Set(bsVar, e.GetAttribute("Value"), true);
            }
        }

        void ProcessResourceIfAny(string bsName)
        {
            if (m_Resources.ContainsKey(bsName)) ProcessResource(bsName);
        }

        /// <summary>
        /// Job header: the title is mDocName, else mRepTitle, else RepTitel; DEVICE when mDevice1 is set.
        /// </summary>
        public void DokumentStart()
        {
            if (!IsVar("Seite")) DefineVariable2("Seite", "s,4,0");
            if (!IsVar("Zeile")) DefineVariable2("Zeile", "s,4,0");
            Set("Seite", "1", false);
            WriteLine("INITPAGESIZE");
            string bsTitle = "";
            foreach (string bsVar in new[] { "mDocName", "mRepTitle", "RepTitel" })
                if (bsTitle.Length == 0 && !IsEmpty(bsVar)) bsTitle = Expand("$[" + bsVar + "]");
            WriteLine("STARTJOB " + bsTitle);
            WriteLine("TRANSPARENT");
            if (!IsEmpty("mDevice1")) WriteLine(Expand("DEVICE $[mDevice1]"));
        }

        public void DokumentEnde()
        {
            WriteLine("ENDJOB");
        }

        /// <summary>
        /// Opens a page: STARTPAGE, line 0, the block KopfSeite and the module's OnAfterPageStart.
        /// </summary>
        public void SeitenKopf()
        {
            WriteLine("STARTPAGE");
            Set("Zeile", "0", false);
            ProcessResourceIfAny("KopfSeite");
            if (m_Module is IReportModuleEvents events) events.OnAfterPageStart();
        }

        /// <summary>
        /// Closes a page: the module's OnBeforePageClose, the block FussSeite on the last line,
        /// ENDPAGE, and the next page number.
        /// </summary>
        public void SeitenFuss()
        {
            if (m_Module is IReportModuleEvents events) events.OnBeforePageClose();
            if (IsVar("ZlMax")) Set("Zeile", "$[ZlMax]", true);
            ProcessResourceIfAny("FussSeite");
            WriteLine("ENDPAGE");
            AddToVariable("Seite", 1);
        }

        /// <summary>
        /// Fills the variables DestAdr1..DestAdr6 with the address lines of the record's current row
        /// (salutation, name, second name, street, postcode and town), empty lines left out.
        /// </summary>
        public void ProcessDestAddress(string bsRecord)
        {
            string[] lines =
            {
                Expand("$[" + bsRecord + ".ANREDE]"),
                (Expand("$[" + bsRecord + ".VORNAME]") + " " + Expand("$[" + bsRecord + ".NAME1]")).Trim(),
                Expand("$[" + bsRecord + ".NAME2]"),
                Expand("$[" + bsRecord + ".STRASSE]"),
                (Expand("$[" + bsRecord + ".PLZ]") + " " + Expand("$[" + bsRecord + ".ORT]")).Trim(),
            };
            int n = 1;
            foreach (string bsLine in lines)
                if (bsLine.Length > 0) SetAddressLine(n++, bsLine);
            while (n <= 6) SetAddressLine(n++, "");
        }

        void SetAddressLine(int n, string bsValue)
        {
            if (!IsVar("DestAdr" + n)) DefineVariable2("DestAdr" + n, "c,250,0");
            Set("DestAdr" + n, bsValue, false);
        }

        /// <summary>
        /// One text line over the print width at the current line, then the next line.
        /// </summary>
        public void ProcessLTextLine(string bsText, bool bBold = false)
        {
            OutText("LTEXT", 0, GetNumber("SizeX"), 10, 0, bBold ? "Arial,B" : "Arial", bsText);
            LineFeed(1);
        }

        public void ProcessRTextLine(string bsText, bool bBold = false)
        {
            OutText("RTEXT", 0, GetNumber("SizeX"), 10, 0, bBold ? "Arial,B" : "Arial", bsText);
            LineFeed(1);
        }

        /// <summary>
        /// An image at x;y (cm from the current line) n lines high, as wide as high; bRight puts it
        /// at the right margin (x counted from there).
        /// </summary>
        public void ProzessImage(double x, double y, int n, bool bRight, string bsFile)
        {
            if (string.IsNullOrEmpty(bsFile)) return;
            double h = n * GetNumber("cyZeile");
            double xPos = GetNumber("RandX") + (bRight ? GetNumber("SizeX") - h - x : x) / 10;
            double yPos = GetNumber("RandY") + GetNumber("Zeile") * GetNumber("cyZeile") + y / 10;
            WriteLine("BITMAP " + FormatNumber(xPos) + ";" + FormatNumber(yPos) + ";" + FormatNumber(xPos + h) + ";" + FormatNumber(yPos + h) + ";" + bsFile);
        }

        /// <summary>
        /// The engine runs without a user: questions are answered yes and messages go to
        /// ErrorMessage.
        /// </summary>
        public bool YesNo(string bsText) { return true; }

        public void Confirm(string bsText) { ErrorMessage += bsText + "\r\n"; }

        /// <summary>
        /// Called per row with a progress text; false would cancel. Without a user it goes on.
        /// </summary>
        public bool GetYieldResult(string bsText) { return true; }

        /// <summary>
        /// Converts a print-command file into a PDF through belveVel's converter (the caller has set
        /// belveVel's licence date).
        /// </summary>
        public void ConvertToPdf(string bsSource, string bsDestination)
        {
            if (m_Out != null) m_Out.Flush();
            if (!new belveVel.belveVelEnv().CreateConverter().ConvertPrtFile(bsDestination, bsSource, false))
                throw new NotSupportedException("Die PDF-Datei " + bsDestination + " konnte nicht erzeugt werden.");
        }

        /// <summary>
        /// Stores the file in the database's blobs; the stamp is the blob id.
        /// </summary>
        public string RegisterFileReference(string bsFile)
        {
            if (m_Out != null) m_Out.Flush();
            int nId = m_Db == null ? 0 : m_Db.Blob_InsertFromFile(bsFile);
            return nId > 0 ? nId.ToString() : "";
        }

        /// <summary>
        /// Writes the blob of the stamp to a temporary file and returns its name ("" when missing).
        /// </summary>
        public string ExportFileReference(string bsStamp)
        {
            int nId = craftsMgtTools.StringToInt(bsStamp);
            if (nId <= 0 || m_Db == null) return "";
            string bsFile = Path.Combine(Path.GetTempPath(), "lanlaNix_" + nId + "_" + Guid.NewGuid().ToString("N") + ".bin");
            return m_Db.Blob_SelectToFile(bsFile, nId) ? bsFile : "";
        }

        #endregion
    }
}
