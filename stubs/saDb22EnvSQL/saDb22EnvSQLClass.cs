// Stand-in for saRecordLib.saDb22EnvSQLClass, the record environment on SQL Server, which these
// machines lack. It keeps real tables in a SQLite database (Mono.Data.Sqlite, connect string
// "Data Source=<file>"): a table opened as alias X is the SQLite table ut_<ALIAS> with a RecId
// column (Recno = RecId), its fields and keys read from the structure file <name>.ods (beside the
// given file or in ..\sql, as zennoTro's TempDbEnv looks for it); the table is created when it is
// missing. Each key is kept as a text column _K<n> (the fields at their fixed widths) with an index,
// so records walk and find in key order. Blobs live in the table sa_blob.
namespace saRecordLib
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Text;
    using Mono.Data.Sqlite;

    public class saDb22EnvSQLClass : IsaDb22Env
    {
        SqliteConnection m_Conn;
        IsaDb22AppSite m_AppSite;
        Dictionary<string, SqlTableDef> m_Tables = new Dictionary<string, SqlTableDef>();

        internal SqliteConnection Connection { get { return m_Conn; } }

        public void Connect(string bsConnect)
        {
            // Several environments of one program may share the file (as connections to a server
            // do): each waits while another one writes.
            var cs = new SqliteConnectionStringBuilder(bsConnect);
            cs.SyncMode = SynchronizationModes.Off;
            cs.DefaultTimeout = 30;
            m_Conn = new SqliteConnection(cs.ToString());
            m_Conn.Open();
            Execute("PRAGMA busy_timeout = 30000");
            Execute("CREATE TABLE IF NOT EXISTS sa_blob (RecId INTEGER PRIMARY KEY, Data BLOB)");
        }

        public void Close()
        {
            m_Tables.Clear();
            if (m_Conn != null) { m_Conn.Close(); m_Conn = null; }
        }

        public void SetAppSite(IsaDb22AppSite pAppSite) { m_AppSite = pAppSite; }
        public IsaDb22AppSite GetAppSite() { return m_AppSite; }

        public bool OpenVTable(string bsAlias, object pVtObject) { return false; }

        public bool OpenTable(string bsAlias, string bsFileName)
        {
            if (m_Conn == null || TestTable(bsAlias)) return false;
            string bsStruct = GetStructureFileName(bsFileName);
            if (bsStruct == null) return false;
            var td = new SqlTableDef(bsStruct);
            td.Create(this);
            m_Tables.Add(bsAlias.ToLowerInvariant(), td);
            return true;
        }

        /// <summary>
        /// Temp tables are kept in memory by the hybrid environment; this one has none.
        /// </summary>
        public string OpenTempTable(string bsFileName) { return ""; }

        /// <summary>
        /// Creates the table of the structure file (if missing) without opening it.
        /// </summary>
        public bool CreateTable(string bsAlias, string bsFileName)
        {
            string bsStruct = GetStructureFileName(bsFileName);
            if (m_Conn == null || bsStruct == null) return false;
            new SqlTableDef(bsStruct).Create(this);
            return true;
        }

        public void CloseTable(string bsAlias) { m_Tables.Remove(bsAlias.ToLowerInvariant()); }

        public bool TestTable(string bsAlias) { return m_Tables.ContainsKey(bsAlias.ToLowerInvariant()); }

        public IsaRecord CreateRecord(string bsTable)
        {
            SqlTableDef td;
            if (!m_Tables.TryGetValue(bsTable.ToLowerInvariant(), out td)) return null;
            return new SqlTableRecord(this, td, bsTable);
        }

        public void ChangeTableAlias(string bsOld, string bsNew)
        {
            SqlTableDef td;
            if (m_Tables.TryGetValue(bsOld.ToLowerInvariant(), out td))
            {
                m_Tables.Remove(bsOld.ToLowerInvariant());
                m_Tables[bsNew.ToLowerInvariant()] = td;
            }
        }

        public int Blob_InsertFromFile(string bsFileName)
        {
            if (!File.Exists(bsFileName)) return 0;
            Execute("INSERT INTO sa_blob (Data) VALUES (@p0)", File.ReadAllBytes(bsFileName));
            return Convert.ToInt32(Scalar("SELECT last_insert_rowid()"));
        }

        public bool Blob_UpdateFromFile(string bsFileName, int lRecId)
        {
            if (!File.Exists(bsFileName)) return false;
            return Execute("UPDATE sa_blob SET Data = @p0 WHERE RecId = @p1", File.ReadAllBytes(bsFileName), lRecId) > 0;
        }

        public bool Blob_SelectToFile(string bsFileName, int lRecId)
        {
            var data = Scalar("SELECT Data FROM sa_blob WHERE RecId = @p0", lRecId) as byte[];
            if (data == null) return false;
            File.WriteAllBytes(bsFileName, data);
            return true;
        }

        public bool Blob_Delete(int lRecId)
        {
            return Execute("DELETE FROM sa_blob WHERE RecId = @p0", lRecId) > 0;
        }

        /// <summary>
        /// "&lt;name&gt;.ods" beside the given file, else in the "sql" folder one level up.
        /// </summary>
        static string GetStructureFileName(string bsName)
        {
            string bsDir = Path.GetDirectoryName(Path.GetFullPath(bsName));
            string bsFile = Path.GetFileNameWithoutExtension(bsName) + ".ods";
            foreach (var dir in new[] { bsDir, Path.Combine(bsDir, "..", "sql") })
            {
                if (File.Exists(Path.Combine(dir, bsFile)))
                    return Path.GetFullPath(Path.Combine(dir, bsFile));
                // Table names ignore case, as on the SQL server.
                if (Directory.Exists(dir))
                    foreach (var f in Directory.GetFiles(dir, "*.ods"))
                        if (string.Equals(Path.GetFileName(f), bsFile, StringComparison.OrdinalIgnoreCase))
                            return Path.GetFullPath(f);
            }
            return null;
        }

        internal SqliteCommand Command(string sql, object[] args)
        {
            var cmd = m_Conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, args[i]);
            return cmd;
        }

        internal int Execute(string sql, params object[] args)
        {
            using (var cmd = Command(sql, args)) return cmd.ExecuteNonQuery();
        }

        internal object Scalar(string sql, params object[] args)
        {
            using (var cmd = Command(sql, args)) return cmd.ExecuteScalar();
        }
    }

    /// <summary>
    /// One field of a structure file: FIELD=Name,Type,Len,Dec.
    /// </summary>
    internal class SqlField
    {
        public string Name;
        public char Type;
        public int Len;
        public int Dec;

        public string SqlType
        {
            get
            {
                switch (Type)
                {
                    case 'N': return Dec == 0 ? "INTEGER NOT NULL DEFAULT 0" : "REAL NOT NULL DEFAULT 0";
                    case 'L': return "INTEGER NOT NULL DEFAULT 0";
                    default: return "TEXT NOT NULL DEFAULT ''";
                }
            }
        }

        /// <summary>
        /// The value in the type the record hands out: string, int, double or bool (dates as
        /// "yyyy-MM-dd" text).
        /// </summary>
        public object Convert(object o)
        {
            if (o == null || o is DBNull) o = "";
            switch (Type)
            {
                case 'N':
                    double d = ToDouble(o);
                    if (Dec == 0) return (int)Math.Round(d);
                    return Math.Round(d, Dec);
                case 'L':
                    if (o is bool) return o;
                    return ToDouble(o) != 0;
                case 'D':
                    if (o is DateTime) return ((DateTime)o) <= new DateTime(1900, 1, 1) ? "" : ((DateTime)o).ToString("yyyy-MM-dd");
                    return o.ToString().Trim();
                default:
                    string s = o.ToString();
                    if (s.Length > Len) s = s.Substring(0, Len);
                    if (Type == 'u') s = s.ToUpperInvariant();
                    return s.TrimEnd();
            }
        }

        static double ToDouble(object o)
        {
            if (o is bool) return ((bool)o) ? 1 : 0;
            if (o is string)
            {
                double d;
                return double.TryParse(((string)o).Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : 0;
            }
            return System.Convert.ToDouble(o, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value at the field's fixed width, as key strings are built: text left-aligned,
        /// numbers right-aligned with all decimals (so they sort by value), logicals "1"/"0".
        /// </summary>
        public string KeyText(object v)
        {
            string x;
            switch (Type)
            {
                case 'N':
                    x = System.Convert.ToDouble(v).ToString("F" + Dec, System.Globalization.CultureInfo.InvariantCulture);
                    x = x.Length <= Len ? x.PadLeft(Len) : "*".PadRight(Len);
                    break;
                case 'L': x = ((bool)v) ? "1" : "0"; break;
                default: x = v.ToString(); break;
            }
            return x.Length > Len ? x.Substring(0, Len) : x.PadRight(Len);
        }
    }

    /// <summary>
    /// One key of a structure file: KEY|PKEY|SKEY|SQLKEY=Name,Field1,Field2[;filter].
    /// </summary>
    internal class SqlKey
    {
        public string Name;
        public List<SqlField> Fields = new List<SqlField>();
        public string Filter;

        /// <summary>
        /// The filter shorthand as SQL: \+ and \- become "1 =" and "0 =", \&amp; AND, \| OR.
        /// </summary>
        public string SqlFilter
        {
            get
            {
                if (string.IsNullOrEmpty(Filter)) return null;
                return Filter.Replace(@"\+", "1 =").Replace(@"\-", "0 =").Replace(@"\&", "AND").Replace(@"\|", "OR");
            }
        }
    }

    /// <summary>
    /// A table's structure, read from its structure file.
    /// </summary>
    internal class SqlTableDef
    {
        public string Alias;
        public List<SqlField> Fields = new List<SqlField>();
        public List<SqlKey> Keys = new List<SqlKey>();
        public string SqlName { get { return "ut_" + Alias; } }

        string m_StructFile;

        public SqlTableDef(string bsStructFile)
        {
            m_StructFile = bsStructFile;
            Alias = Path.GetFileNameWithoutExtension(bsStructFile);
            foreach (var line in File.ReadAllText(bsStructFile, Encoding.UTF8).Replace("\r\n", "\n").Split('\n'))
            {
                int eq = line.IndexOf('=');
                if (eq < 1 || line[0] == ';') continue;
                string word = line.Substring(0, eq).ToUpperInvariant();
                string rest = line.Substring(eq + 1).TrimEnd();
                if (word == "ALIAS") Alias = rest;
                else if (word == "FIELD")
                {
                    string[] p = rest.Split(',');
                    // As in the structure files: type C and length 20 unless given; D is 10 long, L 1.
                    var fld = new SqlField { Name = p[0], Type = p.Length > 1 ? p[1][0] : 'C', Len = 20 };
                    if (fld.Type == 'D') fld.Len = 10;
                    else if (fld.Type == 'L') fld.Len = 1;
                    else if (p.Length > 2 && p[2] != "") fld.Len = int.Parse(p[2]);
                    if (fld.Type == 'N' && p.Length > 3 && p[3] != "") fld.Dec = int.Parse(p[3]);
                    Fields.Add(fld);
                }
                else if (word == "KEY" || word == "PKEY" || word == "SKEY" || word == "SQLKEY")
                {
                    string[] f = rest.Split(';');
                    string[] p = f[0].Split(',');
                    var key = new SqlKey { Name = p[0], Filter = f.Length > 1 ? f[1] : null };
                    for (int i = 1; i < p.Length; i++)
                    {
                        var fld = Fields.Find(x => x.Name == p[i]);
                        if (fld == null) throw new Exception("Das Schlüsselfeld " + p[i] + " ist nicht vorhanden.\r\n" + line);
                        key.Fields.Add(fld);
                    }
                    Keys.Add(key);
                }
            }
        }

        /// <summary>
        /// Creates the table, its missing columns and the key indexes. A new table gets the rows of
        /// "&lt;name&gt;.csv" beside the structure file (first line the field names, ';' between values).
        /// </summary>
        public void Create(saDb22EnvSQLClass env)
        {
            bool bNew = Convert.ToInt32(env.Scalar("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = @p0 COLLATE NOCASE", SqlName)) == 0;
            env.Execute("CREATE TABLE IF NOT EXISTS [" + SqlName + "] (RecId INTEGER PRIMARY KEY)");
            var have = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var cmd = env.Command("PRAGMA table_info([" + SqlName + "])", new object[0]))
            using (var r = cmd.ExecuteReader())
                while (r.Read()) have.Add(r.GetString(1));
            foreach (var f in Fields)
                if (!have.Contains(f.Name))
                    env.Execute("ALTER TABLE [" + SqlName + "] ADD COLUMN [" + f.Name + "] " + f.SqlType);
            for (int k = 0; k < Keys.Count; k++)
                if (!have.Contains("_K" + k))
                {
                    env.Execute("ALTER TABLE [" + SqlName + "] ADD COLUMN [_K" + k + "] TEXT NOT NULL DEFAULT ''");
                    env.Execute("CREATE INDEX IF NOT EXISTS [Ik_" + Alias + "_" + k + "] ON [" + SqlName + "] (_K" + k + ", RecId)");
                }
            // The schema's dedicated view [Alias] over the table (006's TableDefinition writes it too).
            env.Execute("CREATE VIEW IF NOT EXISTS [" + Alias + "] AS SELECT * FROM [" + SqlName + "]");
            string bsRows = Path.ChangeExtension(m_StructFile, ".csv");
            if (bNew && File.Exists(bsRows))
            {
                string[] lines = File.ReadAllLines(bsRows, Encoding.UTF8);
                string[] names = lines[0].Split(';');
                var rec = new SqlTableRecord(env, this, Alias);
                for (int i = 1; i < lines.Length; i++)
                {
                    if (lines[i].Trim().Length == 0) continue;
                    string[] values = lines[i].Split(';');
                    for (int c = 0; c < names.Length && c < values.Length; c++)
                    {
                        object v = values[c];
                        rec.Set(names[c], ref v);
                    }
                    rec.Insert();
                }
            }
        }
    }

    /// <summary>
    /// A cursor on a SQLite table; Recno is the row's RecId, 0 when there is no current row.
    /// </summary>
    internal class SqlTableRecord : IsaRecord
    {
        saDb22EnvSQLClass m_Env;
        SqlTableDef m_TD;
        string m_Alias;
        object[] m_Values;
        int m_Recno;
        int m_CurrentKey;
        string m_PosKey = "";

        public SqlTableRecord(saDb22EnvSQLClass env, SqlTableDef td, string alias)
        {
            m_Env = env;
            m_TD = td;
            m_Alias = alias;
            m_Values = new object[td.Fields.Count];
            InitBuffer();
        }

        void InitBuffer()
        {
            for (int i = 0; i < m_Values.Length; i++) m_Values[i] = m_TD.Fields[i].Convert("");
        }

        public int FieldCount { get { return m_TD.Fields.Count; } }
        public int KeyCount { get { return m_TD.Keys.Count; } }
        public int CurrentKey
        {
            get { return m_CurrentKey; }
            set { if (value >= -1 && value < KeyCount) m_CurrentKey = value; }
        }
        public int Recno { get { return m_Recno; } }
        public int BufferAddr { get { throw new NotSupportedException(); } }
        public int DbHandle { get { throw new NotSupportedException(); } }
        public string TableName { get { return m_Alias; } set { } }
        public IsaRecord innerRecord { get { return this; } }

        public int FieldIndex(string bsName)
        {
            return m_TD.Fields.FindIndex(f => string.Equals(f.Name, bsName, StringComparison.OrdinalIgnoreCase)) + 1;
        }
        public string FieldName(int nIndex) { return Valid(nIndex) ? m_TD.Fields[nIndex - 1].Name : ""; }
        public int FieldType(int nIndex) { return Valid(nIndex) ? m_TD.Fields[nIndex - 1].Type : ' '; }
        public int FieldLen(int nIndex) { return Valid(nIndex) ? m_TD.Fields[nIndex - 1].Len : 0; }
        public int FieldDec(int nIndex) { return Valid(nIndex) ? m_TD.Fields[nIndex - 1].Dec : 0; }
        bool Valid(int nIndex) { return nIndex > 0 && nIndex <= m_Values.Length; }

        public object Get(string bsName) { return GetI(FieldIndex(bsName)); }
        public void Set(string bsName, ref object pValue) { SetI(FieldIndex(bsName), ref pValue); }
        public object xGet(string bsName) { return Get(bsName); }
        public void xSet(string bsName, ref object pValue) { Set(bsName, ref pValue); }
        public object GetI(int nFieldIndex) { return Valid(nFieldIndex) ? m_Values[nFieldIndex - 1] : null; }
        public void SetI(int nFieldIndex, ref object pValue)
        {
            if (Valid(nFieldIndex)) m_Values[nFieldIndex - 1] = m_TD.Fields[nFieldIndex - 1].Convert(pValue);
        }
        public object xGetI(int nFieldIndex) { return GetI(nFieldIndex); }
        public void xSetI(int nFieldIndex, ref object pValue) { SetI(nFieldIndex, ref pValue); }

        public string GetKeyExpression(int nIndex)
        {
            if (nIndex < 0 || nIndex >= KeyCount) return "";
            return string.Join(",", m_TD.Keys[nIndex].Fields.ConvertAll(f => f.Name).ToArray());
        }

        string KeyValue(int k)
        {
            var sb = new StringBuilder();
            foreach (var f in m_TD.Keys[k].Fields) sb.Append(f.KeyText(m_Values[m_TD.Fields.IndexOf(f)]));
            return sb.ToString();
        }

        /// <summary>
        /// Reads the first row of the current key's order (or RecId order) that meets the
        /// condition; with none the buffer is cleared and Recno is 0.
        /// </summary>
        bool Fetch(string cond, bool desc, params object[] args)
        {
            bool keyed = m_CurrentKey >= 0;
            string kc = keyed ? "_K" + m_CurrentKey : "''";
            var where = new List<string>();
            if (!string.IsNullOrEmpty(cond)) where.Add(cond.Replace("{k}", kc));
            if (keyed && m_TD.Keys[m_CurrentKey].SqlFilter != null) where.Add("(" + m_TD.Keys[m_CurrentKey].SqlFilter + ")");
            string d = desc ? " DESC" : "";
            string sql = "SELECT *, " + kc + " AS _Pos FROM [" + m_TD.SqlName + "]" +
                (where.Count > 0 ? " WHERE " + string.Join(" AND ", where.ToArray()) : "") +
                " ORDER BY " + (keyed ? kc + d + ", " : "") + "RecId" + d + " LIMIT 1";
            using (var cmd = m_Env.Command(sql, args))
            using (var r = cmd.ExecuteReader())
            {
                if (r.Read())
                {
                    for (int i = 0; i < m_Values.Length; i++)
                        m_Values[i] = m_TD.Fields[i].Convert(r[m_TD.Fields[i].Name]);
                    m_Recno = Convert.ToInt32(r["RecId"]);
                    m_PosKey = r["_Pos"].ToString();
                    return true;
                }
            }
            m_Recno = 0;
            m_PosKey = "";
            InitBuffer();
            return false;
        }

        public void GoTop() { Fetch(null, false); }
        public void GoBottom() { Fetch(null, true); }
        public void GoNext()
        {
            if (m_Recno > 0) Fetch("({k} > @p0 OR ({k} = @p0 AND RecId > @p1))", false, m_PosKey, m_Recno);
        }
        public void GoPrev()
        {
            if (m_Recno > 0) Fetch("({k} < @p0 OR ({k} = @p0 AND RecId < @p1))", true, m_PosKey, m_Recno);
        }
        public void Refresh()
        {
            if (m_Recno > 0) SeekTo(m_Recno);
        }

        public bool FindFirst(string bsSearch, int nLen)
        {
            bsSearch = bsSearch.PadRight(nLen).Substring(0, nLen);
            return m_CurrentKey >= 0 && Fetch("substr({k}, 1, @p1) = @p0", false, bsSearch, nLen);
        }
        public bool FindLast(string bsSearch, int nLen)
        {
            bsSearch = bsSearch.PadRight(nLen).Substring(0, nLen);
            return m_CurrentKey >= 0 && Fetch("substr({k}, 1, @p1) = @p0", true, bsSearch, nLen);
        }
        public bool SeekTo(int lRecno)
        {
            int key = m_CurrentKey;
            m_CurrentKey = -1;
            bool r = lRecno <= 0 ? Fetch("0 = 1", false) : Fetch("RecId = @p0", false, lRecno);
            m_CurrentKey = key;
            return r || lRecno <= 0;
        }
        public bool FindAndSave(string bsSearch, int nLen) { throw new NotSupportedException(); }

        public void Insert()
        {
            m_Recno = Convert.ToInt32(m_Env.Scalar("SELECT IFNULL(MAX(RecId), 0) + 1 FROM [" + m_TD.SqlName + "]"));
            var cols = new List<string> { "RecId" };
            var args = new List<object> { m_Recno };
            AddColumns(cols, args);
            var names = new List<string>();
            for (int i = 0; i < cols.Count; i++) names.Add("@p" + i);
            m_Env.Execute("INSERT INTO [" + m_TD.SqlName + "] ([" + string.Join("],[", cols.ToArray()) + "]) VALUES (" + string.Join(",", names.ToArray()) + ")", args.ToArray());
            m_PosKey = m_CurrentKey >= 0 ? KeyValue(m_CurrentKey) : "";
        }

        public void Update()
        {
            if (m_Recno <= 0) return;
            var cols = new List<string>();
            var args = new List<object>();
            AddColumns(cols, args);
            var sets = new List<string>();
            for (int i = 0; i < cols.Count; i++) sets.Add("[" + cols[i] + "] = @p" + i);
            args.Add(m_Recno);
            m_Env.Execute("UPDATE [" + m_TD.SqlName + "] SET " + string.Join(",", sets.ToArray()) + " WHERE RecId = @p" + cols.Count, args.ToArray());
            m_PosKey = m_CurrentKey >= 0 ? KeyValue(m_CurrentKey) : "";
        }

        void AddColumns(List<string> cols, List<object> args)
        {
            for (int i = 0; i < m_Values.Length; i++) { cols.Add(m_TD.Fields[i].Name); args.Add(m_Values[i]); }
            for (int k = 0; k < KeyCount; k++) { cols.Add("_K" + k); args.Add(KeyValue(k)); }
        }

        public void Delete()
        {
            if (m_Recno > 0) m_Env.Execute("DELETE FROM [" + m_TD.SqlName + "] WHERE RecId = @p0", m_Recno);
        }

        public bool CopyBufferFrom(object pSourceRecord)
        {
            var src = pSourceRecord as IsaRecord;
            if (src == null) return false;
            src = src.innerRecord;
            if (src.FieldCount != FieldCount) return false;
            for (int i = 1; i <= FieldCount; i++)
            {
                object v = src.GetI(i);
                SetI(i, ref v);
            }
            return true;
        }

        public IsaRecord CreateRecord() { return new SqlTableRecord(m_Env, m_TD, m_Alias); }

        public string GenExportHeader(int lTrenner) { throw new NotSupportedException(); }
        public string GenExportLine(int lTrenner, bool bHochkomma) { throw new NotSupportedException(); }
        public bool ScanImportLine(string bsLine, string bsFields, int lTrenner, bool bHochkomma) { throw new NotSupportedException(); }
    }
}
