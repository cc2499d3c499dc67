namespace craftsMgt.Database
{
    using saRecordLib;

    /// <summary>
    /// The crafts database: an IsaDb22Env on the SQL environment that opens a table on its first
    /// CreateRecord. The generated table wrappers (C&lt;Alias&gt;) add one method per table.
    /// </summary>
    public partial class ClassicDatabase : IsaDb22Env
    {
        IsaDb22Env m_Env = new saDb22EnvSQLClass();

        public string sqlConnectString { get; private set; }

        /// <summary>
        /// The alias under which a table is opened; the generated wrappers call it. The reports name the
        /// suppliers' product and discount groups LIEFERANTENWARENGRUPPEN.
        /// </summary>
        public string MapAlias(string bsAlias)
        {
            return string.Equals(bsAlias, "LIEFERANTENWARENGRUPPEN", System.StringComparison.OrdinalIgnoreCase) ? "RabWaGruppen" : bsAlias;
        }

        public void Connect(string bsConnect)
        {
            sqlConnectString = bsConnect;
            m_Env.Connect(bsConnect);
            // As on the SQL server, every table exists, so SQL queries find the ones no record opened.
            string bsSql = System.IO.Path.Combine(craftsMgtTools.GetMainModulePath(), "sql");
            if (System.IO.Directory.Exists(bsSql))
                foreach (string bsFile in System.IO.Directory.GetFiles(bsSql, "*.ods"))
                    m_Env.CreateTable(System.IO.Path.GetFileNameWithoutExtension(bsFile), bsFile);
        }

        public IsaRecord CreateRecord(string bsTable)
        {
            // The structure file "<alias>.ods" is found in the program's "sql" folder (beside "data").
            if (!m_Env.TestTable(bsTable) && !m_Env.OpenTable(bsTable, System.IO.Path.Combine(craftsMgtTools.GetMainModulePath(), "data", MapAlias(bsTable) + ".dbf")))
                return null;
            return m_Env.CreateRecord(bsTable);
        }

        public void Close() { m_Env.Close(); }
        public void SetAppSite(IsaDb22AppSite pAppSite) { m_Env.SetAppSite(pAppSite); }
        public IsaDb22AppSite GetAppSite() { return m_Env.GetAppSite(); }
        public bool OpenVTable(string bsAlias, object pVtObject) { return m_Env.OpenVTable(bsAlias, pVtObject); }
        public bool OpenTable(string bsAlias, string bsFileName) { return m_Env.OpenTable(bsAlias, bsFileName); }
        public string OpenTempTable(string bsFileName) { return m_Env.OpenTempTable(bsFileName); }
        public bool CreateTable(string bsAlias, string bsFileName) { return m_Env.CreateTable(bsAlias, bsFileName); }
        public void CloseTable(string bsAlias) { m_Env.CloseTable(bsAlias); }
        public bool TestTable(string bsAlias) { return m_Env.TestTable(bsAlias); }
        public void ChangeTableAlias(string bsOld, string bsNew) { m_Env.ChangeTableAlias(bsOld, bsNew); }
        public int Blob_InsertFromFile(string bsFileName) { return m_Env.Blob_InsertFromFile(bsFileName); }
        public bool Blob_UpdateFromFile(string bsFileName, int lRecId) { return m_Env.Blob_UpdateFromFile(bsFileName, lRecId); }
        public bool Blob_SelectToFile(string bsFileName, int lRecId) { return m_Env.Blob_SelectToFile(bsFileName, lRecId); }
        public bool Blob_Delete(int lRecId) { return m_Env.Blob_Delete(lRecId); }
    }
}
