/*
 * Translates a line-based report script into the C# source of a class that implements
 * IReportModule, plus optional resource text. ConvertCode walks the script line by line and
 * dispatches on the first non-blank character: '*' is a comment, '#name' starts a procedure,
 * '##name' starts an output block, "#end" closes a block, ':' marks a label, and anything else is
 * a keyword statement or a NAME=value assignment. m_CodeType and m_CurrentName record which block
 * is open, and most statement handlers emit code only inside a procedure, returning false
 * elsewhere so the line is logged as unknown. Convert then wraps the generated members in the
 * class, and CsCode, ResCode and ErrorMessages expose the results.
 */
using System;
using System.Text;
using System.Globalization;
using System.IO;
using System.Collections.Generic;

namespace lanlaNix
{
    /// <summary>
    /// Kinds of open block: none between blocks, code inside a #name procedure, output inside a
    /// ##name block emitted as a C# method, and output_resource inside a ##name block written to
    /// the resource text.
    /// </summary>
    enum CXblConverter_CodeType
    {
        none,
        code,
        output,
        output_resource
    }

    public class CXblConverter
    {
        StringBuilder m_Code;   // C# source code
        StringBuilder m_ResCode;// resource code
        StringBuilder m_ErrorLog;
        CXblConverter_CodeType m_CodeType;
        /// <summary>
        /// Keys are "VAR name" or "REC name", so both kinds share one map. The first definition of
        /// a name is the one recorded, and later ones only generate code.
        /// </summary>
        Dictionary<string, string> m_Variables;

        public bool UseResources { get; set; }

        /// <summary>
        /// Reads the script with the system default encoding. A read failure returns false and
        /// records no message.
        /// </summary>
        public bool Convert(string bsOrgFileName)
        {
            string bsOrgFileContent;
            try {
                bsOrgFileContent = File.ReadAllText(bsOrgFileName, Encoding.Default);
            }
            catch (Exception) {
                return false;
            }

            return Convert(bsOrgFileContent, bsOrgFileName);
        }

        public bool Convert(string bsSourceCode, string bsOrgFileName)
        {
            var bsFullFileName = Path.GetFullPath(bsOrgFileName);
            // The class name is the file name without its folder, with dots turned into
            // underscores and lowercased, so "Report.xbs" becomes "report_xbs". The resource name
            // swaps the "_xbs" suffix for ".res".
            string bsClassName = Path.GetFileName(bsOrgFileName).Replace('.', '_').ToLowerInvariant();
            string bsResourceName = bsClassName.Replace("_xbs", ".res").ToLowerInvariant();

            bool bIsSuccessfullyConverted = ConvertCode(bsSourceCode);
            if (bIsSuccessfullyConverted) {
                // m_Code is replaced by the full class text only on success; on failure it keeps
                // the bare member code produced so far.
                string bsCompleteSource = 
@"using lanlaNix.Interfaces;

namespace lanlaNix.modules
{
	public class " + bsClassName + @" : IReportModule
	{
		public IReportHost HostObject { set; get; }

		public " + bsClassName + @"()
		{
		}


" + m_Code.ToString() + "\t}\r\n}\r\n";

                m_Code = new StringBuilder(bsCompleteSource);
            }

            return bIsSuccessfullyConverted;
        }

        /// <summary>
        /// Resets all state at the start, so one instance can convert several scripts in turn.
        /// Returns true only when nothing was logged as an error.
        /// </summary>
        public bool ConvertCode(string bsSourceCode)
        {
            m_Code = new StringBuilder();
            m_ResCode = new StringBuilder();
            m_ErrorLog = new StringBuilder();
            m_CodeType = CXblConverter_CodeType.none;
            m_CurrentName = "";
            m_Variables = new Dictionary<string, string>();
            // ConvertCode lines
            string[] bsLines = bsSourceCode.Replace("\r\n", "\n").Split('\n');

            foreach (var bsOrgLine in bsLines) {
                // Leading whitespace is removed before the first character is tested, so indented
                // lines dispatch the same way.
                string bsLine = bsOrgLine.TrimStart();
                if (bsLine.Length < 1) {
                    m_Code.AppendLine(""); // keep empty lines!
                }
                else {
                    switch (bsLine[0]) {	// char
                        case '*':   // comment
                            onComment(bsOrgLine.Substring(1).Replace("Unterprgramm", "Unterprogramm"));
                            break;
                        case '#':   // start/end of output or subprocedure
                            // A second '#' opens an output block, the exact text "#end" closes
                            // whatever is open, and any other "#name" opens a procedure.
                            if (bsLine[1] == '#') {
                                onStartOut(bsLine.Substring(2).TrimEnd());
                            }
                            else if (bsLine.TrimEnd() != "#end") {
                                onStartSub(bsLine.Substring(1).TrimEnd());
                            }
                            else {
                                onEndOutputOrProcedure();
                            }
                            break;
                        case ':':   // label
                            onLabel(bsLine.Substring(1));
                            break;
                        default:
                            onStatement(bsLine);
                            break;
                    }
                }
            }

            // The resource text gets a header of comment lines listing every REC definition first
            // and then every VAR definition, as "* REC name key" or "* VAR name expr". The header
            // is inserted ahead of the output sections.
            StringBuilder resInVarComments = new StringBuilder();
            foreach (var o in m_Variables) {
                if (o.Key.Substring(0, 3) == "REC")
                    resInVarComments.AppendLine("* " + o.Key + " " + o.Value);
            }
            foreach (var o in m_Variables) {
                if (o.Key.Substring(0, 3) == "VAR")
                    resInVarComments.AppendLine("* " + o.Key + " " + o.Value);
            }
            m_ResCode.Insert(0, resInVarComments.ToString());

            return string.IsNullOrEmpty(m_ErrorLog.ToString());
        }

        public string ErrorMessages { get { return m_ErrorLog.ToString(); } }
        public string CsCode { get { return m_Code.ToString(); } }
        public string ResCode { get { return m_ResCode.ToString(); } }

        /// <summary>
        /// "#main" becomes the public Execute entry point. Any other name, for example "#total",
        /// becomes "bool SUB_total()", which pushes the host's variable scope on entry to be
        /// matched by VariablesPop at RETURN or #end.
        /// </summary>
        void onStartSub(string bsName)
        {
            string bsHead;
            if (bsName == "main") {
                bsHead = "public bool Execute";
            }
            else {
                bsHead = "bool SUB_" + bsName;
            }

            m_Code.AppendLine("\t\t" + bsHead + "()");
            m_Code.AppendLine("\t\t{");
            if (bsName != "main") {
                m_Code.AppendLine("\t\t\tHostObject.VariablesPush();");
            }
            m_Code.AppendLine("");
            m_CodeType = CXblConverter_CodeType.code;
            m_CurrentName = bsName;
        }

        /// <summary>
        /// With resources, the block is recorded as a "##name" section that starts with a default
        /// CY variable definition. Without them it becomes a void OUT_name method whose body is
        /// filled by CY and L/R/C assignments.
        /// </summary>
        void onStartOut(string bsName)
        {
            if (UseResources) {
                m_ResCode.AppendLine("");
                m_ResCode.AppendLine("##" + bsName);
                m_ResCode.AppendLine("VAR CY(N,5,0)");
                m_CodeType = CXblConverter_CodeType.output_resource;
            }
            else {
                m_Code.AppendLine("\t\tvoid OUT_" + bsName + "()");
                m_Code.AppendLine("\t\t{");
                m_CodeType = CXblConverter_CodeType.output;
            }
            m_CurrentName = bsName;
        }

        /// <summary>
        /// Procedures end with the same return statement that RETURN emits, and output methods end
        /// by passing cy to the host's LineFeed. Because the local cy is declared only by a CY
        /// assignment, an output block needs one before #end. Resource blocks, and #end with
        /// nothing open, only reset the state.
        /// </summary>
        void onEndOutputOrProcedure()
        {
            switch (m_CodeType) {	// Ausgabe schließen
                case CXblConverter_CodeType.code:
                    if (m_CurrentName != "main") {
                        m_Code.AppendLine("\t\t\treturn HostObject.VariablesPop();");
                    }
                    else {
                        m_Code.AppendLine("\t\t\treturn true;");
                    }
                    break;
                case CXblConverter_CodeType.output:
                    m_Code.AppendLine("\t\t\tHostObject.LineFeed(cy);");
                    break;
                default:
                    m_CodeType = CXblConverter_CodeType.none;
                    return;
            }

            m_Code.AppendLine("\t\t}");
            m_Code.AppendLine("");
            m_CodeType = CXblConverter_CodeType.none;
            m_CurrentName = "";
        }

        void onComment(string bsComment)
        {
            // Between blocks a comment is indented as a class member; inside a block it is
            // indented as a statement.
            if (m_CodeType == CXblConverter_CodeType.none) {
                m_Code.AppendLine("\t\t// " + bsComment);
            }
            else {
                m_Code.AppendLine("\t\t\t// " + bsComment);
            }
        }

        void onLabel(string bsName)
        {
            // Labels become C# labels inside the generated method, which is where GOTO jumps.
            if (m_CodeType == CXblConverter_CodeType.code) {
                m_Code.AppendLine("\t\t\t" + bsName + ":");
            }
            else {
                m_Code.AppendLine("unexpected label: " + bsName);
            }
        }

        /// <summary>
        /// The leading identifier decides the route: followed directly by '=' it is an assignment,
        /// otherwise it is a keyword with the rest as parameters. "CY=3" gives name CY and value
        /// "3". "CY = 3" has a space after the name, so it takes the keyword route, matches nothing
        /// and is reported as unknown.
        /// </summary>
        void onStatement(string bsLineContent)
        {
            string bsName = parseName(bsLineContent);
            int nLen = bsLineContent.Length;
            int nNameLen = bsName.Length;
            if (bsName.Length > 0) {
                if ((nNameLen < nLen) && (bsLineContent[nNameLen] == '=')) {	// Wertzuweisung?
                    if (onAssignment(bsName, bsLineContent.Substring(nNameLen + 1)))
                        return;
                }

                else if (onStatement(bsName, bsLineContent.Substring(nNameLen).TrimStart()))
                    return;
            }

            // An unrecognized line is both copied into the code and logged, so ConvertCode returns
            // false.
            string bsErrInfo = "unknown statement: " + bsLineContent;
            m_Code.AppendLine(bsErrInfo);
            m_ErrorLog.AppendLine(bsErrInfo);
        }

        /// <summary>
        /// In a procedure, NAME=value becomes a host Set call with the raw value in a verbatim
        /// string and its quotes doubled, so X="a" yields HostObject.Set("X", @"""a""", true). In
        /// an output block only CY, L, R and C are accepted: CY's value is pasted in as C# code,
        /// and the text ones go to onOutText. In a resource block the same four names are copied as
        /// resource lines.
        /// </summary>
        bool onAssignment(string bsName, string bsParameters)
        {
            bool bResult = false;
            if (m_CodeType == CXblConverter_CodeType.code) {
                bsName = "\"" + bsName + "\"";
                bsParameters = "@\"" + bsParameters.Replace("\"", "\"\"") + "\"";
                m_Code.AppendLine("\t\t\tHostObject.Set(" + bsName + ", " + bsParameters + ", true);");
                bResult = true;
            }
            else if (m_CodeType == CXblConverter_CodeType.output) {
                switch (bsName) {
                    case "CY":
                        m_Code.AppendLine("\t\t\tint cy = " + bsParameters + ";");
                        bResult = true;
                        break;
                    case "L":
                    case "R":
                    case "C":
                        onOutText(bsName, bsParameters);
                        bResult = true;
                        break;
                }
            }
            else if (m_CodeType == CXblConverter_CodeType.output_resource) {
                switch (bsName) {
                    case "CY":
                        m_ResCode.AppendLine("CY=" + bsParameters.Trim());
                        bResult = true;
                        break;
                    case "L":
                    case "R":
                    case "C":
                        m_ResCode.AppendLine(bsName + "TEXT " + bsParameters);
                        bResult = true;
                        break;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Keywords are matched case-sensitively, and anything not listed returns false and is
        /// reported as unknown.
        /// </summary>
        bool onStatement(string bsCommand, string bsParameters)
        {
            switch (bsCommand) {
                case "IF": return onStmt_IF(bsParameters, false);
                case "IFNOT": return onStmt_IF(bsParameters, true);
                case "ELSE": return onStmt_ELSE();
                case "VAR": return onStmt_VAR(bsParameters);
                case "REC": return onStmt_REC(bsParameters);
                case "SUB": return onStmt_SUB(bsParameters);
                case "OUT": return onStmt_OUT(bsParameters);
                case "GOTO": return onStmt_GOTO(bsParameters);
                case "RETURN": return onStmt_RETURN();
                case "BREAK": return onStmt_BREAK(bsParameters);
                case "LOOP": return onStmt_LOOP(bsParameters);
                case "SEEK": return onStmt_SEEK(bsParameters);
                case "UPDATE": return onStmt_UPDATE(bsParameters);
                case "APPEND": return onStmt_APPEND(bsParameters);
                case "DELETE": return onStmt_DELETE(bsParameters);
                case "SKIP": return onStmt_SKIP(bsParameters);
            }
            return false;
        }

        /// <summary>
        /// Emits only the "if (...)" line followed by a tab, so the next script line becomes the
        /// single statement of its body; ELSE works the same way. The condition is a keyword with a
        /// parenthesized argument, so "IF EMPTY(NAME)" gives if (HostObject.IsEmpty("NAME")). BOOL,
        /// YIELD and YESNO put a backslash before each quote in the argument because it lands
        /// inside a regular C# string literal.
        /// </summary>
        bool onStmt_IF(string bsParameters, bool bInvert)
        {
            if (m_CodeType != CXblConverter_CodeType.code) {
                return false;
            }

            string bsConditionString = "";
            string bsCmd = parseName(bsParameters);
            int nCmdLen = bsCmd.Length;
            switch (bsCmd) {
                case "ISVAR":
                    bsConditionString = "HostObject.IsVar(\"" + parseInnerExpression(bsParameters.Substring(nCmdLen).Trim(), false) + "\")";
                    break;
                case "EMPTY":
                    bsConditionString = "HostObject.IsEmpty(\"" + parseInnerExpression(bsParameters.Substring(nCmdLen).Trim(), false) + "\")";
                    break;
                case "BOOL":
                    bsConditionString = "HostObject.EvalBool(\"" + parseInnerExpression(bsParameters.Substring(nCmdLen).Trim(), true) + "\")";
                    break;
                case "EOF":
                    bsConditionString = "HostObject.TestEof(\"" + parseInnerExpression(bsParameters.Substring(nCmdLen).Trim(), false) + "\")";
                    break;
                case "CMP":
                    bsConditionString = parseCmpCondition(bsParameters.Substring(nCmdLen));
                    break;
                case "YIELD":
                    bsConditionString = "HostObject.GetYieldResult(HostObject.EvalString(\"" + parseInnerExpression(bsParameters.Substring(nCmdLen).Trim(), true) + "\"))";
                    break;
                case "YESNO":
                    bsConditionString = "HostObject.YesNo(HostObject.EvalString(\"" + parseInnerExpression(bsParameters.Substring(nCmdLen).Trim(), true) + "\"))";
                    break;
                default:
                    return false;
            }

            if (bInvert) {
                m_Code.Append("\t\t\tif (!" + bsConditionString + ")\r\n" + "\t");
            }
            else {
                m_Code.Append("\t\t\tif (" + bsConditionString + ")\r\n" + "\t");
            }

            return true;
        }

        bool onStmt_ELSE()
        {
            if (m_CodeType != CXblConverter_CodeType.code) {
                return false;
            }

            m_Code.Append("\t\t\telse\r\n" + "\t");
            return true;
        }

        /// <summary>
        /// SUB #name calls the SUB_name method; without the leading '#' the line is rejected.
        /// </summary>
        bool onStmt_SUB(string bsParameters)
        {
            if (m_CodeType != CXblConverter_CodeType.code) {
                return false;
            }

            if (bsParameters[0] == '#') {
                m_Code.AppendLine("\t\t\tSUB_" + bsParameters.Substring(1) + "();");
                return true;
            }

            return false;
        }

        /// <summary>
        /// OUT ##name runs an output block, through the host's ProcessResource when resources are
        /// on or through a direct OUT_name call otherwise. Any other text is evaluated by the host
        /// and written as one line.
        /// </summary>
        bool onStmt_OUT(string bsParameters)
        {
            if (m_CodeType != CXblConverter_CodeType.code) {
                return false;
            }

            if (bsParameters[0] == '#' && bsParameters[1] == '#') {
                if (UseResources) {
                    m_Code.AppendLine("\t\t\tHostObject.ProcessResource(\"" + bsParameters.Substring(2).Trim() + "\");");
                }
                else {
                    m_Code.AppendLine("\t\t\tOUT_" + bsParameters.Substring(2) + "();");
                }

                return true;
            }

            bsParameters = "@\"" + bsParameters.Replace("\"", "\"\"") + "\"";
            m_Code.AppendLine("\t\t\tHostObject.WriteLine(HostObject.EvalString(" + bsParameters + "));");
            return true;
        }

        /// <summary>
        /// The target must start with ':', matching how labels are written, and that colon is
        /// removed.
        /// </summary>
        bool onStmt_GOTO(string bsParameters)
        {
            if (m_CodeType != CXblConverter_CodeType.code) {
                return false;
            }

            if (bsParameters[0] == ':') {
                m_Code.AppendLine("\t\t\tgoto " + bsParameters.Substring(1) + ";");
                return true;
            }

            return false;
        }

        bool onStmt_RETURN()
        {
            if (m_CodeType != CXblConverter_CodeType.code) {
                return false;
            }

            if (m_CurrentName != "main") {
                m_Code.AppendLine("\t\t\treturn HostObject.VariablesPop();");
            }
            else {
                m_Code.AppendLine("\t\t\treturn true;");
            }

            return true;
        }

        /// <summary>
        /// VAR name(expr) defines a variable on the host, passing the text between the outer
        /// parentheses unchanged and recording it for the resource header.
        /// </summary>
        bool onStmt_VAR(string bsParameters)
        {
            if (m_CodeType != CXblConverter_CodeType.code) {
                return false;
            }

            string bsName = parseName(bsParameters);
            int nPos = bsName.Length;
            bsParameters = bsParameters.Substring(nPos);
            string bsExpr = parseInnerExpression(bsParameters, false);
            if (m_Variables.ContainsKey("VAR " + bsName) == false)
                m_Variables.Add("VAR " + bsName, bsExpr);
            m_Code.AppendLine("\t\t\tHostObject.DefineVariable2(\"" + bsName + "\", \"" + bsExpr + "\");");
            return true;
        }

        /// <summary>
        /// REC name(key,len,dec)rest: the key is passed as a string, len and dec are pasted in as
        /// C# literals, and the text after the closing parenthesis is evaluated by the host. REC
        /// CUST(ID,10,0)expr yields DefineRecord("CUST", "ID", 10, 0,
        /// HostObject.EvalString(@"expr")). With fewer than three comma parts, the index access
        /// throws IndexOutOfRangeException.
        /// </summary>
        bool onStmt_REC(string bsParameters)
        {
            if (m_CodeType != CXblConverter_CodeType.code) {
                return false;
            }

            string bsName = parseName(bsParameters);
            int nPos = bsName.Length;
            bsParameters = bsParameters.Substring(nPos);
            string bsInnerExpression = parseInnerExpression(bsParameters, false);
            nPos = bsInnerExpression.Length + 2;// include ()
            bsParameters = bsParameters.Substring(nPos);

            bsParameters = "@\"" + bsParameters.Replace("\"", "\"\"") + "\"";
            string bsPrimaryKey = bsInnerExpression.Split(',')[0];
            string bsLen = bsInnerExpression.Split(',')[1];
            string bsDec = bsInnerExpression.Split(',')[2];
            string bsRecParams = "\"" + bsPrimaryKey + "\", " + bsLen + ", " + bsDec;
            if (m_Variables.ContainsKey("REC " + bsName) == false)
                m_Variables.Add("REC " + bsName, bsPrimaryKey);

            m_Code.AppendLine("\t\t\tHostObject.DefineRecord(\"" + bsName + "\", " + bsRecParams + ", HostObject.EvalString(" + bsParameters + "));");
            return true;
        }

        /// <summary>
        /// BREAK, UPDATE, APPEND, DELETE and SKIP pass all of their remaining text to the host as
        /// the record name.
        /// </summary>
        bool onStmt_BREAK(string bsParameters)
        {
            if (m_CodeType != CXblConverter_CodeType.code) {
                return false;
            }

            m_Code.AppendLine("\t\t\tHostObject.BreakRecord(\"" + bsParameters + "\");");
            return true;
        }

        /// <summary>
        /// LOOP name(#sub) calls SUB_sub and then skips to the next record until the host reports
        /// end of file for that name. Substring(1) drops the '#', so LOOP CUST(#line) calls
        /// SUB_line() once per record.
        /// </summary>
        bool onStmt_LOOP(string bsParameters)
        {
            if (m_CodeType != CXblConverter_CodeType.code) {
                return false;
            }

            string bsName = parseName(bsParameters);
            int nPos = bsName.Length;
            bsParameters = bsParameters.Substring(nPos);
            string bsSub = parseInnerExpression(bsParameters, false).Substring(1);
            m_Code.AppendLine("\t\t\twhile(!HostObject.TestEof(\"" + bsName + "\"))");
            m_Code.AppendLine("\t\t\t{");
            m_Code.AppendLine("\t\t\t\tSUB_" + bsSub + "();");
            m_Code.AppendLine("\t\t\t\tHostObject.SkipRecord(\"" + bsName + "\");");
            m_Code.AppendLine("\t\t\t}");
            return true;
        }

        /// <summary>
        /// SEEK name(expr) asks the host to find a record of that name using the evaluated
        /// expression as the key.
        /// </summary>
        bool onStmt_SEEK(string bsParameters)
        {
            if (m_CodeType != CXblConverter_CodeType.code) {
                return false;
            }

            string bsName = parseName(bsParameters);
            int nPos = bsName.Length;
            bsParameters = bsParameters.Substring(nPos);
            string bsExpr = parseInnerExpression(bsParameters, false);
            bsExpr = bsExpr.Replace("\"", "\"\"");
            m_Code.AppendLine("\t\t\tHostObject.FindRecord(\"" + bsName + "\", HostObject.EvalString(\"" + bsExpr + "\"));");
            return true;
        }

        bool onStmt_UPDATE(string bsParameters)
        {
            if (m_CodeType != CXblConverter_CodeType.code) {
                return false;
            }

            m_Code.AppendLine("\t\t\tHostObject.UpdateRecord(\"" + bsParameters + "\");");
            return true;
        }

        bool onStmt_APPEND(string bsParameters)
        {
            if (m_CodeType != CXblConverter_CodeType.code) {
                return false;
            }

            m_Code.AppendLine("\t\t\tHostObject.AppendRecord(\"" + bsParameters + "\");");
            return true;
        }

        bool onStmt_DELETE(string bsParameters)
        {
            if (m_CodeType != CXblConverter_CodeType.code) {
                return false;
            }

            m_Code.AppendLine("\t\t\tHostObject.DeleteRecord(\"" + bsParameters + "\");");
            return true;
        }

        bool onStmt_SKIP(string bsParameters)
        {
            if (m_CodeType != CXblConverter_CodeType.code) {
                return false;
            }

            m_Code.AppendLine("\t\t\tHostObject.SkipRecord(\"" + bsParameters + "\");");
            return true;
        }

        /// <summary>
        /// Takes six ';'-separated fields: start, count, size, angle, font and text. The four
        /// numbers are parsed here, at conversion time, and written into the code, while font and
        /// text are evaluated by the host at run time. L=10;20;12;0;Arial;NAME emits
        /// HostObject.LText(10, 20, 12, 0, ...). Fewer than six fields throws.
        /// </summary>
        void onOutText(string bsName, string bsParameters)
        {
            string bsTextOut = "HostObject." + bsName + "Text";
            string[] bsSplittedParameters = bsParameters.Split(';');
            double nStart = StringToDouble(bsSplittedParameters[0]);
            double nCount = StringToDouble(bsSplittedParameters[1]);
            double nSize = StringToDouble(bsSplittedParameters[2]);
            double nAngle = StringToDouble(bsSplittedParameters[3]);
            string bsFont = "@\"" + bsSplittedParameters[4].Replace("\"", "\"\"") + "\"";
            string bsText = "@\"" + bsSplittedParameters[5].Replace("\"", "\"\"") + "\"";
            m_Code.AppendFormat("\t\t\t{0}({1}, {2}, {3}, {4}, HostObject.EvalString({5}), HostObject.EvalString({6}));\r\n", bsTextOut, nStart, nCount, nSize, nAngle, bsFont, bsText);
        }

        /// <summary>
        /// Reads an identifier that starts with a letter or underscore and continues with letters,
        /// digits, underscores or dots, so "CUST.NAME=1" yields "CUST.NAME". If the first character
        /// does not qualify the result is empty, and an empty input throws.
        /// </summary>
        string parseName(string bsText)
        {
            int nPos = 0;
            int nLen = bsText.Length;
            char chr = bsText[0];
            string bsName = "";

            if ((chr >= 'A' && chr <= 'Z') || (chr >= 'a' && chr <= 'z') || chr == '_') {
                while (nPos < nLen && ((chr >= 'A' && chr <= 'Z') || (chr >= 'a' && chr <= 'z') || (chr >= '0' && chr <= '9') || chr == '_' || chr == '.')) {
                    bsName += chr;
                    nPos++;
                    if (nPos < nLen) {
                        chr = bsText[nPos];
                    }
                }
            }

            return bsName;
        }

        /// <summary>
        /// Returns the text between a '(' at position 0 and its matching ')', keeping nested
        /// parentheses, so "(a(b)c)d" gives "a(b)c". It returns empty when the text does not start
        /// with '(' or the closing parenthesis is missing. With bEscapeQuotes each quote gains a
        /// backslash, which is why REC and CMP, which skip the parentheses using the result's
        /// length plus 2, pass false.
        /// </summary>
        string parseInnerExpression(string bsText, bool bEscapeQuotes)
        {
            StringBuilder bsResult;
            if (bsText[0] == '(') {
                bsResult = new StringBuilder();
                int nDepth = 0;

                foreach (var ch in bsText.Substring(1)) {
                    switch (ch) {
                        case '(':
                            nDepth++;
                            break;
                        case ')':
                            if (nDepth == 0) {
                                return bsResult.ToString();
                            }
                            nDepth--;
                            break;
                        case '"':
                            if (bEscapeQuotes)
                                bsResult.Append("\\");
                            break;
                    }

                    bsResult.Append(ch);
                }
            }

            return "";
        }

        /// <summary>
        /// CMP(from,to)cond passes both indices as strings and has the host evaluate cond.
        /// "CMP(1,3)X" gives HostObject.CompareString("1", "3", HostObject.EvalString(@"X")).
        /// </summary>
        string parseCmpCondition(string bsParameters)
        {
            string bsInnerExpression = parseInnerExpression(bsParameters, false);
            string bsCondition = bsParameters.Substring(bsInnerExpression.Length + 2);

            string[] bsCmpIndices = bsInnerExpression.Split(',');
            string bsCmpFrom = "\"" + bsCmpIndices[0] + "\"";
            string bsCmpTo = "\"" + bsCmpIndices[1] + "\"";

            bsCondition = "@\"" + bsCondition.Replace("\"", "\"\"") + "\"";
            return "HostObject.CompareString(" + bsCmpFrom + ", " + bsCmpTo + ", HostObject.EvalString(" + bsCondition + "))";
        }

        /// <summary>
        /// Keeps digits, one leading sign, ',' and '.', and drops everything else. When a comma is
        /// present it becomes the decimal point, and dots are removed first if any dot came before
        /// the last comma: "1.234,5" becomes 1234.5. Without a comma the dots stay, so "12.5" is
        /// 12.5. A result that cannot be parsed, such as "1,234.5" turned into "1.234.5", gives 0.
        /// </summary>
        static double StringToDouble(string bsParam)
        {
            bsParam = bsParam.Trim();
            if (string.IsNullOrWhiteSpace(bsParam)) return 0.0;
            // alle ungültigen Zeichen entfernen
            StringBuilder bsNumericBuffer = new StringBuilder(30);

            bool bInNumber = false;
            bool bTransformDecimalPos = false;
            int nDecSepCount = 0;		// Anzahl aller Dezimaltrenner
            int nInvalidDecSepCount = 0;// Anzahl der Tausendertrenner
            foreach (var ch in bsParam) {
                if (ch >= '0' && ch <= '9') {
                    bsNumericBuffer.Append(ch);
                    bInNumber = true;
                    continue;
                }

                switch (ch) {
                    case '-':
                        if (bInNumber == false) {
                            bsNumericBuffer.Append(ch);
                            bInNumber = true;
                        }
                        break;
                    case '+':
                        if (bInNumber == false) {
                            bInNumber = true;
                        }
                        break;
                    case ',':
                        bsNumericBuffer.Append(ch);
                        nDecSepCount++;
                        bTransformDecimalPos = nInvalidDecSepCount > 0;
                        break;
                    case '.':
                        bsNumericBuffer.Append(ch);
                        nInvalidDecSepCount++;
                        break;
                }
            }

            string bsRet = bsNumericBuffer.ToString();

            // Dezimaltrenner normalisieren
            if (nDecSepCount > 0) {
                if (bTransformDecimalPos) {
                    bsRet = bsRet.Replace(".", "");
                }
                bsRet = bsRet.Replace(",", ".");
            }

            if (string.IsNullOrEmpty(bsRet)) {
                return 0;
            }

            try {
                return double.Parse(bsRet, CultureInfo.InvariantCulture);
            }
            catch (Exception) {
                return 0;
            }
        }
        
        /// <summary>
        /// Name of the open block. RETURN and onEndOutputOrProcedure compare it with "main" to
        /// choose between returning true and VariablesPop.
        /// </summary>
        string m_CurrentName = "";
    }
}
