namespace craftsMgt.Database
{
    using System.Collections.Generic;
    using craftsMgt.CsvObjects;

    /// <summary>
    /// The long text lines of one article and text kind (table Langtextzeilen), edited like
    /// CDimensionsText. A line's Absatz flag 1 ends the paragraph, 0 continues on the next line.
    /// </summary>
    public class CLangText
    {
        ClassicDatabase m_Database = new ClassicDatabase();
        List<KeyValuePair<string, int>> m_Lines = new List<KeyValuePair<string, int>>();
        int m_Line;

        public CLangText(string bsConnect)
        {
            m_Database.Connect(bsConnect);
        }

        public bool IsModified { get; private set; }
        public string Art { get; private set; }
        public string Lkz { get; private set; }
        public string Artnr { get; private set; }

        string Key { get { return craftsMgtTools.KeyStr(Art, 2) + craftsMgtTools.KeyStr(Lkz, 2) + craftsMgtTools.KeyStr(Artnr, 18); } }

        /// <summary>
        /// Loads the lines of the text and stands on the first; false when it has none.
        /// </summary>
        public bool read(string bsArt, string bsLkz, string bsArtnr)
        {
            Art = bsArt;
            Lkz = bsLkz;
            Artnr = bsArtnr;
            m_Lines.Clear();
            m_Line = 0;
            IsModified = false;
            var rec = m_Database.Langtextzeilen();
            rec.CurrentKey = 0;
            for (bool bOk = rec.FindFirst(Key, 22); bOk && rec.Recno != 0; rec.GoNext())
            {
                if (craftsMgtTools.KeyStr(rec.m_ART, 2) + craftsMgtTools.KeyStr(rec.m_LKZ, 2) + craftsMgtTools.KeyStr(rec.m_ARTNR, 18) != Key) break;
                m_Lines.Add(new KeyValuePair<string, int>(rec.m_DATEN, rec.m_ABSATZ));
            }
            return m_Lines.Count > 0;
        }

        public void skip()
        {
            m_Line++;
        }

        /// <summary>
        /// Sets the current line (added when it is new); bInsert puts it before the current line.
        /// </summary>
        public void setNewValues(string bsText, int nAbsatz, bool bInsert)
        {
            while (m_Lines.Count < m_Line) m_Lines.Add(new KeyValuePair<string, int>("", 1));
            var line = new KeyValuePair<string, int>(bsText, nAbsatz);
            if (bInsert || m_Line == m_Lines.Count) m_Lines.Insert(m_Line, line);
            else m_Lines[m_Line] = line;
            IsModified = true;
        }

        /// <summary>
        /// Deletes the text's lines from the table.
        /// </summary>
        public void delete()
        {
            DatanormProcedures.DeleteKeyRange(m_Database.Langtextzeilen(), Key);
            m_Lines.Clear();
            m_Line = 0;
            IsModified = false;
        }

        /// <summary>
        /// The calls that replace the text's lines in the table; bReset clears IsModified.
        /// </summary>
        public string getStatement4Save(bool bReset)
        {
            var sb = new System.Text.StringBuilder("Art;Lkz;Artnr;Zeile;Absatz;Text\r\n");
            string bsKey = craftsMgtTools.csvEncode(Art) + ";" + craftsMgtTools.csvEncode(Lkz) + ";" + craftsMgtTools.csvEncode(Artnr);
            for (int i = 0; i < m_Lines.Count; i++)
                sb.Append(bsKey + ";" + (i + 1) + ";" + m_Lines[i].Value + ";" + craftsMgtTools.csvEncode(m_Lines[i].Key) + "\r\n");
            if (bReset) IsModified = false;
            return SqlCsvReader.MakeSqlStatement("dbo.itcproc_Datanorm_T_Del", "Art;Lkz;Artnr\r\n" + bsKey)
                + SqlCsvReader.MakeSqlStatement("dbo.itcproc_Datanorm_T", sb.ToString());
        }
    }
}
