using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace craftsMgt.Database
{
    /// <summary>
    /// SQL queries of the report engine over the crafts database (the SQLite stand-in of the SQL
    /// environment: its file is also attached as "dbo", so "dbo.ut_X" names a table as on SQL Server,
    /// and the SQL Server functions the reports use, convert(datetime, text, 120), YEAR, MONTH and
    /// DAY, work on the dates stored as "yyyy-MM-dd").
    /// </summary>
    public partial class ClassicDatabase
    {
        static bool s_bFunctions;

        public IcraftsMgtSQLResult ExecuteQuery(string bsSql)
        {
            if (!s_bFunctions)
            {
                SqliteFunction.RegisterFunction(typeof(SqlConvert));
                SqliteFunction.RegisterFunction(typeof(SqlYear));
                SqliteFunction.RegisterFunction(typeof(SqlMonth));
                SqliteFunction.RegisterFunction(typeof(SqlDay));
                s_bFunctions = true;
            }
            var result = new craftsMgtSQLResult();
            using (var conn = new SqliteConnection(sqlConnectString))
            {
                conn.Open();
                using (var attach = conn.CreateCommand())
                {
                    attach.CommandText = "ATTACH DATABASE @file AS dbo";
                    attach.Parameters.AddWithValue("@file", new SqliteConnectionStringBuilder(sqlConnectString).DataSource);
                    attach.ExecuteNonQuery();
                }
                using (var cmd = conn.CreateCommand())
                {
                    // SQL Server's convert(datetime, ...) names its target type as a word; SQLite reads a text.
                    cmd.CommandText = Regex.Replace(bsSql, @"convert\s*\(\s*datetime\s*,", "convert('datetime',", RegexOptions.IgnoreCase);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var line = new craftsMgtSQLResultLine();
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                line.Names.Add(reader.GetName(i));
                                line.Values.Add(reader.IsDBNull(i) ? null : reader.GetValue(i));
                            }
                            result.Lines.Add(line);
                        }
                    }
                }
            }
            return result;
        }
    }

    [SqliteFunction(Name = "convert", Arguments = 3, FuncType = FunctionType.Scalar)]
    internal class SqlConvert : SqliteFunction
    {
        public override object Invoke(object[] args) { return args[1]; }
    }

    [SqliteFunction(Name = "YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class SqlYear : SqliteFunction
    {
        public override object Invoke(object[] args) { return craftsMgtTools.DateFromString(Convert.ToString(args[0])).Year; }
    }

    [SqliteFunction(Name = "MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class SqlMonth : SqliteFunction
    {
        public override object Invoke(object[] args) { return craftsMgtTools.DateFromString(Convert.ToString(args[0])).Month; }
    }

    [SqliteFunction(Name = "DAY", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class SqlDay : SqliteFunction
    {
        public override object Invoke(object[] args) { return craftsMgtTools.DateFromString(Convert.ToString(args[0])).Day; }
    }

    internal class craftsMgtSQLResult : IcraftsMgtSQLResult
    {
        internal readonly List<craftsMgtSQLResultLine> Lines = new List<craftsMgtSQLResultLine>();
        public int getRecordCount() { return Lines.Count; }
        public IcraftsMgtSQLResultLine getRecord(int nIndex) { return Lines[nIndex]; }
    }

    internal class craftsMgtSQLResultLine : IcraftsMgtSQLResultLine
    {
        internal readonly List<string> Names = new List<string>();
        internal readonly List<object> Values = new List<object>();
        public int GetFieldCount() { return Names.Count; }
        public string GetFieldName(int nIndex) { return Names[nIndex]; }
        public object GetI(int nIndex) { return Values[nIndex]; }
    }
}
