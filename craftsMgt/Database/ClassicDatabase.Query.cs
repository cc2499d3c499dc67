using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace craftsMgt.Database
{
    /// <summary>
    /// SQL queries of the report engine over the crafts database (the SQLite stand-in of the SQL
    /// environment: its file is also attached as "dbo", so "dbo.ut_X" names a table as on SQL Server).
    /// </summary>
    public partial class ClassicDatabase
    {
        public IcraftsMgtSQLResult ExecuteQuery(string bsSql)
        {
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
                    cmd.CommandText = bsSql;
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
