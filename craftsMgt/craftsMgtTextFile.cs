namespace craftsMgt
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// A text file read line by line, in the OEM code page (850) or in Windows-1252, with the
    /// progress in percent of the file's bytes.
    /// </summary>
    public class craftsMgtTextFile
    {
        StreamReader m_Reader;
        long m_Length;

        public bool OEMCode { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// Opens FileName for reading; on failure false (and a message when bShowErrors).
        /// </summary>
        public bool Open(bool bShowErrors)
        {
            Close();
            try
            {
                var stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                m_Length = stream.Length;
                m_Reader = new StreamReader(stream, Encoding.GetEncoding(OEMCode ? 850 : 1252));
                return true;
            }
            catch (System.Exception ex)
            {
                if (bShowErrors) craftsMgtTools.Confirm2("", FileName, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The next line without its line break; "" at the end of the file.
        /// </summary>
        public string NextLine
        {
            get { return m_Reader == null ? "" : (m_Reader.ReadLine() ?? ""); }
        }

        public bool EOF
        {
            get { return m_Reader == null || m_Reader.EndOfStream; }
        }

        public int Percent
        {
            get
            {
                if (m_Reader == null || m_Length == 0) return 100;
                return (int)(m_Reader.BaseStream.Position * 100 / m_Length);
            }
        }

        public void Close()
        {
            if (m_Reader != null) { m_Reader.Close(); m_Reader = null; }
        }
    }

    /// <summary>
    /// Named text values (e.g. the fields of a header record), in the order they were added.
    /// </summary>
    public class craftsMgtTokenDictionary : System.Collections.Generic.Dictionary<string, string>
    {
    }
}
