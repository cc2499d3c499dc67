namespace craftsMgt.Database
{
    using System.Collections.Generic;
    using craftsMgt.CsvObjects;

    /// <summary>
    /// The dimension text lines of one article (table Dimensionstexte), edited line by line: read
    /// loads them, skip moves to the next line, setNewValues sets the current line, and
    /// getStatement4Save gives the calls that store them. delete removes them at once.
    /// </summary>
    public class CDimensionsText
    {
        ClassicDatabase m_Database = new ClassicDatabase();
        List<string[]> m_Lines = new List<string[]>();
        int m_Line;

        public CDimensionsText(string bsConnect)
        {
            m_Database.Connect(bsConnect);
        }

        public bool IsModified { get; private set; }
        public string Lkz { get; private set; }
        public string Artnr { get; private set; }

        string Key { get { return craftsMgtTools.KeyStr(Lkz, 2) + craftsMgtTools.KeyStr(Artnr, 18); } }

        /// <summary>
        /// Loads the lines of the article and stands on the first; false when it has none.
        /// </summary>
        public bool read(string bsLkz, string bsArtnr)
        {
            Lkz = bsLkz;
            Artnr = bsArtnr;
            m_Lines.Clear();
            m_Line = 0;
            IsModified = false;
            var rec = m_Database.Dimensionstexte();
            rec.CurrentKey = 0;
            for (bool bOk = rec.FindFirst(Key, 20); bOk && rec.Recno != 0; rec.GoNext())
            {
                if (craftsMgtTools.KeyStr(rec.m_LKZ, 2) + craftsMgtTools.KeyStr(rec.m_ARTNR, 18) != Key) break;
                m_Lines.Add(new[] { rec.m_KENNUNG, rec.m_TEXTNR, rec.m_TEXTZEILE });
            }
            return m_Lines.Count > 0;
        }

        public void skip()
        {
            m_Line++;
        }

        /// <summary>
        /// Sets the current line (added when it is new).
        /// </summary>
        public void setNewValues(string bsKennung, string bsTextNr, string bsText)
        {
            while (m_Lines.Count <= m_Line) m_Lines.Add(new[] { "", "", "" });
            m_Lines[m_Line] = new[] { bsKennung, bsTextNr, bsText };
            IsModified = true;
        }

        /// <summary>
        /// Deletes the article's lines from the table.
        /// </summary>
        public void delete()
        {
            DatanormProcedures.DeleteKeyRange(m_Database.Dimensionstexte(), Key);
            m_Lines.Clear();
            m_Line = 0;
            IsModified = false;
        }

        /// <summary>
        /// The calls that replace the article's lines in the table; bReset clears IsModified.
        /// </summary>
        public string getStatement4Save(bool bReset)
        {
            var csv = new SqlCsvResult();
            var sb = new System.Text.StringBuilder("Lkz;Artnr;Zeile;Kennung;TextNr;Text\r\n");
            for (int i = 0; i < m_Lines.Count; i++)
                sb.Append(craftsMgtTools.csvEncode(Lkz) + ";" + craftsMgtTools.csvEncode(Artnr) + ";" + (i + 1) + ";"
                    + craftsMgtTools.csvEncode(m_Lines[i][0]) + ";" + craftsMgtTools.csvEncode(m_Lines[i][1]) + ";" + craftsMgtTools.csvEncode(m_Lines[i][2]) + "\r\n");
            if (bReset) IsModified = false;
            return SqlCsvReader.MakeSqlStatement("dbo.itcproc_Datanorm_D_Del", "Lkz;Artnr\r\n" + craftsMgtTools.csvEncode(Lkz) + ";" + craftsMgtTools.csvEncode(Artnr))
                + SqlCsvReader.MakeSqlStatement("dbo.itcproc_Datanorm_D", sb.ToString());
        }
    }
}
