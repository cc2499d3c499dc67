namespace craftsMgt.CsvObjects
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// A table in CSV form (separator ';', first line the column names). Cells are kept as CSV
    /// text; the row at the current position is edited in a buffer and written back with
    /// FlushCurrentRowTo.
    /// </summary>
    public class SqlCsvResult
    {
        protected List<string> m_Header = new List<string>();
        protected List<string[]> m_Rows = new List<string[]>();
        string[] m_Current;

        public int ColumnCount { get { return m_Header.Count; } }
        public int RowCount { get { return m_Rows.Count; } }
        public string getColumnName(int nIndex) { return m_Header[nIndex]; }

        /// <summary>
        /// Takes the CSV text: the column names and any rows after them.
        /// </summary>
        public void Attach(string bsCsvText)
        {
            var lines = Split(bsCsvText);
            m_Header = lines.Count > 0 ? lines[0] : new List<string>();
            m_Rows.Clear();
            for (int i = 1; i < lines.Count; i++)
            {
                var row = new string[m_Header.Count];
                for (int c = 0; c < row.Length; c++) row[c] = c < lines[i].Count ? lines[i][c] : "";
                m_Rows.Add(row);
            }
            m_Current = null;
        }

        /// <summary>
        /// Lines and cells of CSV text; quoted cells keep their quotes and may hold ';' and line breaks.
        /// </summary>
        static List<List<string>> Split(string bsText)
        {
            var lines = new List<List<string>>();
            var cells = new List<string>();
            var cell = new StringBuilder();
            bool bQuoted = false;
            for (int i = 0; i < bsText.Length; i++)
            {
                char c = bsText[i];
                if (c == '"') bQuoted = !bQuoted;
                if (!bQuoted && (c == ';' || c == '\n' || c == '\r'))
                {
                    if (c == '\r' && i + 1 < bsText.Length && bsText[i + 1] == '\n') continue;
                    cells.Add(cell.ToString());
                    cell.Clear();
                    if (c != ';') { lines.Add(cells); cells = new List<string>(); }
                    continue;
                }
                cell.Append(c);
            }
            if (cell.Length > 0 || cells.Count > 0) { cells.Add(cell.ToString()); lines.Add(cells); }
            return lines;
        }

        /// <summary>
        /// Adds an empty row and returns its index.
        /// </summary>
        public int appendRow()
        {
            var row = new string[m_Header.Count];
            for (int c = 0; c < row.Length; c++) row[c] = "";
            m_Rows.Add(row);
            return m_Rows.Count - 1;
        }

        /// <summary>
        /// Loads row nRow into the buffer.
        /// </summary>
        public void setPosition(int nRow)
        {
            m_Current = (string[])m_Rows[nRow].Clone();
        }

        public string getFieldValue(int nIndex)
        {
            return (m_Current != null && nIndex < m_Current.Length) ? m_Current[nIndex] : "";
        }

        public void setFieldValue(int nIndex, string bsValue)
        {
            if (m_Current != null && nIndex < m_Current.Length) m_Current[nIndex] = bsValue ?? "";
        }

        /// <summary>
        /// Writes the buffer to row nRow.
        /// </summary>
        public void FlushCurrentRowTo(int nRow)
        {
            if (m_Current != null) m_Rows[nRow] = (string[])m_Current.Clone();
        }

        /// <summary>
        /// The table as CSV text, with the column line unless bWithoutHeader.
        /// </summary>
        public string ToCsvText(bool bWithoutHeader)
        {
            var sb = new StringBuilder();
            if (!bWithoutHeader) sb.Append(string.Join(";", m_Header.ToArray())).Append("\r\n");
            foreach (var row in m_Rows) sb.Append(string.Join(";", row)).Append("\r\n");
            return sb.ToString();
        }

        /// <summary>
        /// The decoded text of a cell.
        /// </summary>
        public string getCell(int nRow, int nColumn)
        {
            return craftsMgtTools.csvDecode(m_Rows[nRow][nColumn]);
        }
    }
}
