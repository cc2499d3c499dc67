namespace craftsMgt.CsvObjects
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;
    using craftsMgt.Database;

    /// <summary>
    /// Runs batches of procedure calls "EXEC dbo.&lt;proc&gt; @P_&lt;column&gt;=N'&lt;value&gt;',…" (one
    /// call per CSV row, see MakeSqlStatement) on the crafts database. The database is the SQLite
    /// stand-in of the SQL environment, which has no stored procedures: the procedures' work is done
    /// by DatanormProcedures on the database's tables.
    /// </summary>
    public class SqlCsvReader
    {
        ClassicDatabase m_Database;

        public int Timeout { get; set; }

        public bool Error { get; private set; }

        public string ErrorMessage { get; private set; }

        public bool Connect(string bsConnect)
        {
            try
            {
                m_Database = new ClassicDatabase();
                m_Database.Connect(bsConnect);
                return true;
            }
            catch (Exception ex)
            {
                Error = true;
                ErrorMessage = ex.Message;
                m_Database = null;
                return false;
            }
        }

        static readonly Regex s_Exec = new Regex(@"EXEC\s+(?:\w+\.)?(\w+)((?:\s*,?\s*@\w+\s*=\s*N'(?:[^']|'')*')*)");
        static readonly Regex s_Param = new Regex(@"@P_(\w+)\s*=\s*N'((?:[^']|'')*)'");

        /// <summary>
        /// Runs the calls of the batch in order; the first failing call stops it and sets Error.
        /// </summary>
        public void ExecuteSql(string bsSql)
        {
            Error = false;
            ErrorMessage = "";
            try
            {
                foreach (Match m in s_Exec.Matches(bsSql))
                {
                    var param = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (Match p in s_Param.Matches(m.Groups[2].Value))
                        param[p.Groups[1].Value] = p.Groups[2].Value.Replace("''", "'");
                    if (!DatanormProcedures.Execute(m_Database, m.Groups[1].Value, param))
                        throw new Exception("Die Prozedur " + m.Groups[1].Value + " ist nicht vorhanden.");
                }
            }
            catch (Exception ex)
            {
                Error = true;
                ErrorMessage = ex.Message;
            }
        }

        public void Close()
        {
            if (m_Database != null) { m_Database.Close(); m_Database = null; }
        }

        /// <summary>
        /// One call of the procedure per row of the CSV text, the columns as parameters @P_&lt;name&gt;.
        /// </summary>
        public static string MakeSqlStatement(string bsProcedure, string bsCsvText)
        {
            var csv = new SqlCsvResult();
            csv.Attach(bsCsvText);
            var sb = new StringBuilder();
            for (int r = 0; r < csv.RowCount; r++)
            {
                sb.Append("EXEC ").Append(bsProcedure);
                for (int c = 0; c < csv.ColumnCount; c++)
                    sb.Append(c == 0 ? " " : ",").Append("@P_").Append(csv.getColumnName(c)).Append("=N'")
                      .Append(csv.getCell(r, c).Replace("'", "''")).Append("'");
                sb.Append("\r\n");
            }
            return sb.ToString();
        }
    }
}
