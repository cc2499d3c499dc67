/*
 * Collects Datanorm records for one supplier code as calls to stored procedures and sends them to
 * the SQL server in batches. Each Add… method fills one CSV row, turns it into a procedure call
 * and appends it through AddToSql to a shared StringBuilder. FlushSql sends that buffer over a
 * SqlCsvReader connection, which is reopened after an error and after a set number of batches.
 * Dimension texts and long texts are each held one record at a time and queued for saving only
 * when the key changes or Flush is called. Flush must run after the last line so nothing stays
 * buffered.
 */
namespace CraftsStammDatanorm
{
    using craftsMgt;
    using craftsMgt.CsvObjects;
    using craftsMgt.Database;
    using System;
    using System.Text;

    /// <summary>
    /// Behandelt alle gelesenen DATANORM-Zeilen.
    /// </summary>
    class DatanormHandler
    {
        /// <summary>
        /// Once the buffer length passes this many characters, AddToSql sends it at once. The
        /// buffer can overshoot by the size of the last statement appended.
        /// </summary>
        const int maxStatementLength = 10000;
        /// <summary>
        /// This timeout is handed to SqlCsvReader for ordinary batches. The two maintenance
        /// procedures send with 0 instead.
        /// </summary>
        const int defaultTimeout = 300;
        /// <summary>
        /// This is used in FlushSql with a post-increment test, so the connection is closed after
        /// the 21st successful batch, not the 20th.
        /// </summary>
        const int maxBatchesPerReader = 20;
        const string logName = "Datanorm.log";

        /// <summary>
        /// Every row written and every key lookup uses this code.
        /// </summary>
        public string Lkz { get; private set; }

        public bool enableMessages { get; set; }

        ClassicDatabase m_Database;
        public CAdressen Lieferant;
        private SqlCsvReader m_SqlReader;
        int m_BatchCount;
        private StringBuilder m_SqlStatements;

        public DatanormHandler(string paramLkz, ClassicDatabase Database)
        {
            // The code is formatted by KeyStr to width 2, the same width used when building the
            // 9-character key in SetRabWaGruppe.
            Lkz = craftsMgt.craftsMgtTools.KeyStr(paramLkz, 2);
            m_Database = Database;
            DefaultMengeneinheit = 1;
            Mengeneinheit = m_Database.Mengeneinheiten();
            Mengeneinheit.InitCache(true);
            RabWaGruppe = m_Database.RabWaGruppen();
            Lieferant = Database.Adressen();
            // The supplier's address record is looked up with index 5 and the 4-character key "
            // 3"+Lkz. Its flags (m_Vk2AusBrut, m_ProtSuchen, m_ProtEANcod, m_LkzZubeh) are copied
            // into the rows built below.
            Lieferant.CurrentKey = 5;
            Lieferant.FindFirst(" 3" + Lkz, 4);
            DimText = new CDimensionsText(GlobalSettings.selectedConfig.sqlConnectString);
            // DimText_OK and LangText_OK start false, so the first SetDimensionsText or
            // SetLangText always reads instead of skipping.
            DimText_OK = false;
            LangText = new CLangText(GlobalSettings.selectedConfig.sqlConnectString);
            LangText_OK = false;
            m_SqlStatements = new StringBuilder();
        }

        /// <summary>
        /// The finalizer only closes a reader that is still open, and only when garbage collection
        /// runs it. It does not send pending statements, so Flush is still required.
        /// </summary>
        ~DatanormHandler()
        {
            if (m_SqlReader != null)
            {
                m_SqlReader.Close();
                m_SqlReader = null;
            }
        }

        /// <summary>
        /// Will be called by datanorm import procedure after all lines are processed.
        /// It will flush all pending data to sql-server
        /// </summary>
        public void Flush()
        {
            // The texts are flushed first because their flushes only append to the SQL buffer.
            // FlushSql then sends them in the same batch. In the reverse order, the last text
            // changes would stay unsent.
            FlushDimText();
            FlushLangText();
            FlushSql(defaultTimeout);
        }

        private void FlushSql(int nTimeout = defaultTimeout)
        {
            // An empty buffer opens no connection.
            if (m_SqlStatements.Length > 0)
            {
                if (m_SqlReader == null)
                {
                    m_SqlReader = new SqlCsvReader();
                    // If the connection fails, the reader is dropped but the buffer is not
                    // cleared. The statements stay queued, and the next FlushSql tries again.
                    if (!m_SqlReader.Connect(m_Database.sqlConnectString))
                        m_SqlReader = null;   // an error ocurred
                }
                if (m_SqlReader != null)
                {
                    if (Program.DebugSql)
                        craftsMgt.craftsMgtTools.WriteToLog(logName, m_SqlStatements.ToString(), true);

                    m_SqlReader.Timeout = nTimeout;
                    m_SqlReader.ExecuteSql(m_SqlStatements.ToString());
                    // On an error, the message and the failed batch are logged and the connection
                    // is discarded. The buffer is still cleared below, so those statements are not
                    // resent.
                    if (m_SqlReader.Error)
                    {
                        string errMsg = m_SqlReader.ErrorMessage;
                        craftsMgt.craftsMgtTools.WriteToLog(logName, errMsg, true);
                        craftsMgt.craftsMgtTools.WriteToLog(logName, m_SqlStatements.ToString(), true);
                        m_SqlReader.Close();
                        m_SqlReader = null;
                    }
                    else
                    {
                        // The count goes 0→1 on the first batch. The test becomes true when the
                        // count is 20, on the 21st batch, which closes the connection and resets
                        // the count.
                        if (m_BatchCount++ >= maxBatchesPerReader)
                        {
                            m_SqlReader.Close();
                            m_SqlReader = null;
                            m_BatchCount = 0;
                        }
                    }
                    // The buffer is cleared after every attempt that had a connection, successful
                    // or not.
                    m_SqlStatements.Clear();
                }
            }
        }

        private void AddToSql(string bsStatements)
        {
            // Null or empty statements, such as a text with nothing to save, are ignored.
            if (!string.IsNullOrEmpty(bsStatements))
            {
                m_SqlStatements.Append(bsStatements);
                // With the default timeout, the threshold check keeps any single batch to roughly
                // maxStatementLength plus one statement.
                if (m_SqlStatements.Length > maxStatementLength)
                    FlushSql();
            }
        }

        /// <summary>
        /// Default Mengeneinheit. Wenn ME 01 bis 99 nicht erkannt wird,
        /// wird dieser Wert verwendet. Vorbelegt mit 1 = Stk.
        /// </summary>
        public int DefaultMengeneinheit { get; set; }

        /// <summary>
        /// The unit cache is filled in the constructor with InitCache(true), so lookups do not need
        /// to reopen it.
        /// </summary>
        public CMengeneinheiten Mengeneinheit { get; private set; }

        // ----------------------------------------

        public bool DimText_modified
        {
            get { return DimText.IsModified; }
        }

        public CDimensionsText DimText;
        int m_DimText_UpdateCount = 0;

        /// <summary>
        /// This is true while DimText holds a record for the current key, or when an append was
        /// allowed for a key that was not found.
        /// </summary>
        public bool DimText_OK { get; set; }

        /// <summary>
        /// Returns whether DimText can be used for this article. With bEnableAppend set, a failed
        /// read still counts as usable so new text can be built.
        /// </summary>
        public bool SetDimensionsText(string Nummer, bool bEnableAppend = false)
        {
            // get new record only if key changed
            if (DimText_OK && DimText.Lkz == Lkz && DimText.Artnr == Nummer)
            {
                // With the same supplier and article already loaded, skip is called instead of
                // read. This keeps the loaded record, so consecutive lines for one article go into
                // one record.
                DimText.skip();
                return true;
            }
            else
            {
                // The previous article's changes must be queued before read replaces DimText's
                // contents, or they would be lost.
                FlushDimText();
                DimText_OK = DimText.read(Lkz, Nummer);
                if (!DimText_OK && bEnableAppend)
                    DimText_OK = true;
                return DimText_OK;
            }
        }

        private void FlushDimText()
        {
            // Only a loaded record that was changed produces a save statement.
            if (DimText_OK && DimText_modified)
            {
                AddToSql(DimText.getStatement4Save(true));
                m_DimText_UpdateCount++;
            }
        }

        // ----------------------------------------
        public bool LangText_modified
        {
            get { return LangText.IsModified; }
        }

        public CLangText LangText;
        int m_LangText_UpdateCount = 0;
        public bool LangText_OK { get; set; }
        public bool SetLangText(string bsArt, string Nummer, bool bEnableAppend = false)
        {
            // Unlike the dimension text, the key here also includes the text kind bsArt. A change
            // of kind alone triggers a flush and a new read.
            if (LangText_OK && LangText.Art == bsArt && LangText.Lkz == Lkz && LangText.Artnr == Nummer)
            {
                LangText.skip(); // read next to get next line
                return true;
            }
            else
            {
                // The previous record's changes are queued before read overwrites LangText.
                FlushLangText();
                LangText_OK = LangText.read(bsArt, Lkz, Nummer);
                if (!LangText_OK && bEnableAppend)
                    LangText_OK = true;
                return LangText_OK;
            }
        }

        private void FlushLangText()
        {
            if (LangText_OK && LangText_modified)
            {
                AddToSql(LangText.getStatement4Save(true));
                m_LangText_UpdateCount++;
            }
        }

        // ----------------------------------------

        public CRabWaGruppen RabWaGruppe {get; private set;}

        public void SetRabWaGruppe(string bsBereich, string bsIdent)
        {
            // The lookup is skipped while the cached group already matches. m_IDENT is compared
            // with the trimmed ident.
            if (RabWaGruppe.m_BEREICH != bsBereich || RabWaGruppe.m_LKZ != Lkz || RabWaGruppe.m_IDENT != bsIdent.TrimEnd())
            {
                RabWaGruppe.CurrentKey = 0;
                // The key is Bereich (width 1) + Lkz (width 2) + Ident (width 6) = 9 characters,
                // searched on index 0.
                RabWaGruppe.FindFirst(craftsMgt.craftsMgtTools.KeyStr(bsBereich, 1) + craftsMgt.craftsMgtTools.KeyStr(Lkz, 2) + craftsMgt.craftsMgtTools.KeyStr(bsIdent, 6), 9);
                // Recno 0 means no match was found. A new group is inserted with these values so
                // that later changes have a record to update.
                if (RabWaGruppe.Recno == 0)
                {
                    RabWaGruppe.Init();
                    RabWaGruppe.m_BEREICH = bsBereich;
                    RabWaGruppe.m_LKZ = Lkz;
                    RabWaGruppe.m_IDENT = bsIdent;
                    RabWaGruppe.Insert();
                }
            }
        }

        public void FlushRabWaGruppe()
        {
            // An update is written only when a group record is positioned.
            if (RabWaGruppe.Recno != 0)
                RabWaGruppe.Update();
        }
        // ----------------------------------------

        public void AddASatz(string Artnr, string Vkz, int KzDrk1, string Ktxt1, string Ktxt2, string Preiskz, int PE, int ME, double Preis, string RabGru, string HWgru, string TextNr)
        {
            // The same pattern is used by every row method below. A fresh one-row CSV object gets
            // its fields set on the current row, and FlushCurrentRowTo stores them in that row.
            // The CSV text then becomes the parameter of a stored procedure call. The call is only
            // queued, not run.
            CDatanorm_A_Csv dt = new CDatanorm_A_Csv();
            int nRow = dt.appendRow();
            dt.setPosition(nRow);

            dt.m_Lkz = Lkz;
            dt.m_Artnr = Artnr;
            dt.m_Vkz = Vkz;
            dt.m_KzDrk1 = KzDrk1;
            dt.m_Ktxt1 = Ktxt1;
            dt.m_Ktxt2 = Ktxt2;
            dt.m_Preiskz = Preiskz;
            dt.m_PE = PE;
            dt.m_ME = ME;
            dt.m_Preis = Preis;
            dt.m_Rabgru = RabGru;
            dt.m_HWgru = HWgru;
            dt.m_TextNr = TextNr;
            // This flag comes from the supplier record found in the constructor, so it is the same
            // for every A and P row of this handler.
            dt.m_ChgVkm2 = Lieferant.m_Vk2AusBrut;
            dt.FlushCurrentRowTo(nRow);
            AddToSql(SqlCsvReader.MakeSqlStatement("dbo.itcproc_Datanorm_A", dt.ToCsvText(false)));
        }

        public void AddASatz_X(string Artnr, string neueArtnr)
        {
            CDatanorm_A_Csv dt = new CDatanorm_A_Csv();
            int nRow = dt.appendRow();
            dt.setPosition(nRow);

            dt.m_Lkz = Lkz;
            dt.m_Artnr = Artnr;
            // This uses the same procedure as a normal A record, with Vkz "X" and the new article
            // number in Ktxt1. All other fields keep their defaults.
            dt.m_Vkz = "X";
            dt.m_Ktxt1 = neueArtnr;
            dt.FlushCurrentRowTo(nRow);
            AddToSql(SqlCsvReader.MakeSqlStatement("dbo.itcproc_Datanorm_A", dt.ToCsvText(false)));
        }

        public void AddASatz_L(string Artnr)
        {
            CDatanorm_A_Csv dt = new CDatanorm_A_Csv();
            int nRow = dt.appendRow();
            dt.setPosition(nRow);

            dt.m_Lkz = Lkz;
            dt.m_Artnr = Artnr;
            // Only Lkz, Artnr and Vkz "L" are set. The procedure receives defaults for everything
            // else.
            dt.m_Vkz = "L";
            dt.FlushCurrentRowTo(nRow);
            AddToSql(SqlCsvReader.MakeSqlStatement("dbo.itcproc_Datanorm_A", dt.ToCsvText(false)));
        }

        public void AddBSatz(string Artnr, string Matchcode, string Bstnr, string Katalogseite,
            int CuMerker, int CuBasispreis, double CuGewicht, string EANcode, string AnbindeNr,
            string Warengruppe, string Kostenart, int VPE)
        {
            CDatanorm_B_Csv dt = new CDatanorm_B_Csv();
            int nRow = dt.appendRow();
            dt.setPosition(nRow);

            dt.m_Lkz = Lkz;
            dt.m_Artnr = Artnr;
            dt.m_Matchcode = Matchcode;
            dt.m_Bstnr = Bstnr;
            dt.m_Katalogseite = Katalogseite;

            dt.m_CuMerker = CuMerker;
            dt.m_CuBasispreis = CuBasispreis;
            dt.m_CuGewicht = CuGewicht;
            dt.m_EANcode = EANcode;
            dt.m_AnbindeNr = AnbindeNr;
            dt.m_Warengruppe = Warengruppe;
            dt.m_Kostenart = Kostenart;
            dt.m_VPE = VPE;
            // Each of these change flags is the inverse of the supplier's protection flag. A
            // protected field is sent as not to be changed.
            dt.m_ChgSuchen = !Lieferant.m_ProtSuchen;
            dt.m_ChgEAN = !Lieferant.m_ProtEANcod;
            dt.FlushCurrentRowTo(nRow);
            AddToSql(SqlCsvReader.MakeSqlStatement("dbo.itcproc_Datanorm_B", dt.ToCsvText(false)));
        }

        public void AddPSatz(string Artnr, int Preiskz, double Preis, int Rabkz1, string Rabgru,
            double Rabatt1, int Rabkz2, double Rabatt2, double PreisJe)
        {
            CDatanorm_P_Csv dt = new CDatanorm_P_Csv();
            int nRow = dt.appendRow();
            dt.setPosition(nRow);

            dt.m_Lkz = Lkz;
            dt.m_Artnr = Artnr;
                            
            dt.m_Preiskz = Preiskz;
            dt.m_Preis = Preis;
            dt.m_Rabkz1 = Rabkz1;
            dt.m_Rabgru = Rabgru;
            dt.m_Rabatt1 = Rabatt1;
            dt.m_Rabkz2 = Rabkz2;
            dt.m_Rabatt2 = Rabatt2;
            dt.m_PreisJe = PreisJe;
            dt.m_ChgVkm2 = Lieferant.m_Vk2AusBrut;
            dt.FlushCurrentRowTo(nRow);
            AddToSql(SqlCsvReader.MakeSqlStatement("dbo.itcproc_Datanorm_P", dt.ToCsvText(false)));
        }

        public void AddCSatz_Montage(string Artnr, double Minuten)
        {
            CDatanorm_C_Montage_Csv dt = new CDatanorm_C_Montage_Csv();
            int nRow = dt.appendRow();
            dt.setPosition(nRow);

            dt.m_Lkz = Lkz;
            dt.m_Artnr = Artnr;
            dt.m_Minuten = Minuten;
            dt.FlushCurrentRowTo(nRow);
            AddToSql(SqlCsvReader.MakeSqlStatement("dbo.itcproc_Datanorm_C_Montage", dt.ToCsvText(false)));
        }

        public void AddCSatz_Preispflege()
        {
            // Everything queued so far is sent first, so the procedure runs after all earlier
            // rows. Its own call is then queued and sent at once with timeout 0 instead of waiting
            // for the size threshold.
            FlushSql();
            SqlCsvResult dt = new SqlCsvResult();
            dt.Attach("Lkz\r\n"
                + craftsMgt.craftsMgtTools.csvEncode(Lkz));
            AddToSql(SqlCsvReader.MakeSqlStatement("dbo.itcproc_Datanorm_C_Preispflege", dt.ToCsvText(false)));
            FlushSql(0);
        }

        public void AddCSatz_Textpflege(int KzDrk)
        {
            FlushSql();
            SqlCsvResult dt = new SqlCsvResult();
            // The CSV holds a header line and one data line. Lkz is encoded with csvEncode, and
            // KzDrk is written as a plain number.
            dt.Attach("Lkz;KzDrk\r\n"
                + craftsMgt.craftsMgtTools.csvEncode(Lkz) + ";" + KzDrk.ToString());
            AddToSql(SqlCsvReader.MakeSqlStatement("dbo.itcproc_Datanorm_C_Textpflege", dt.ToCsvText(false)));
            // This is sent immediately, in a batch of its own, like the price maintenance call.
            FlushSql(0);
        }

        public void AddASatz_Z_Ne(string Artnr, string Art, double JeMenge, double BasisPreis, double KgJeBasis, double KgNe)
        {
            CDatanorm_Z_Ne_Csv dt = new CDatanorm_Z_Ne_Csv();
            int nRow = dt.appendRow();
            dt.setPosition(nRow);

            dt.m_Lkz = Lkz;
            dt.m_Artnr = Artnr;
            dt.m_Art = Art;
            dt.m_JeMenge = JeMenge;
            dt.m_BasisPreis = BasisPreis;
            dt.m_KgJeBasis = KgJeBasis;
            dt.m_KgNe = KgNe;
            dt.FlushCurrentRowTo(nRow);
            AddToSql(SqlCsvReader.MakeSqlStatement("dbo.itcproc_Datanorm_Z_Ne", dt.ToCsvText(false)));
        }

        public void AddJSatz_Zubehoer(string Artnr, int LfdNr, string RefArtnr, double dMenge)
        {
            CDatanorm_J_Zubehoer_Csv dt = new CDatanorm_J_Zubehoer_Csv();
            int nRow = dt.appendRow();
            dt.setPosition(nRow);

            dt.m_Lkz = Lkz;
            dt.m_Artnr = Artnr;
            // The number is padded to two digits: 7 becomes "07", and 123 stays "123".
            dt.m_LfdNr = LfdNr.ToString().PadLeft(2, '0');
            // The referenced supplier code is the supplier's m_LkzZubeh when set, and otherwise
            // this handler's own Lkz.
            dt.m_RefLkz = string.IsNullOrEmpty(Lieferant.m_LkzZubeh) ? Lkz : Lieferant.m_LkzZubeh;
            dt.m_RefArtnr = RefArtnr;
            dt.m_RefMenge = dMenge;
            dt.FlushCurrentRowTo(nRow);
            AddToSql(SqlCsvReader.MakeSqlStatement("dbo.itcproc_Datanorm_J_Zubehoer", dt.ToCsvText(false)));
        }

        public void AddJSatz(string Vkz, string PktNr, int LfdNr, string Suchen, string Txt1, string RefArtnr, double dAufwand)
        {
            CDatanorm_J_Csv dt = new CDatanorm_J_Csv();
            int nRow = dt.appendRow();
            dt.setPosition(nRow);

            dt.m_Vkz = Vkz;
            // The point number is prefixed with the supplier code: Lkz "AB" with PktNr "1000"
            // gives "AB1000". LfdNr is padded to three digits, so 5 becomes "005".
            dt.m_PktNr = Lkz + PktNr;
            dt.m_LfdNr = LfdNr.ToString().PadLeft(3, '0');
            dt.m_Suchen = Suchen;
            dt.m_Txt1 = Txt1;
            dt.m_ArtLkz = Lkz;
            dt.m_ArtNr = RefArtnr;
            dt.m_Aufwand = dAufwand;
            dt.FlushCurrentRowTo(nRow);
            AddToSql(SqlCsvReader.MakeSqlStatement("dbo.itcproc_Datanorm_J", dt.ToCsvText(false)));
        }
    }
}
