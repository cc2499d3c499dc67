using System;
using System.IO;
using System.Text;

namespace saDtaConvert2
{
    /// <summary>
    /// Loads an LV file, finds its format from the content (GAEB DA XML, ONLV, GAEB 2000,
    /// ÖNORM, GAEB 90) and hands out the reader for it.
    /// </summary>
    public class saLVLoader : IsaLVLoader
    {
        string m_FileName = "";
        string m_Messages = "";
        saLVReader m_Reader;

        public bool LoadFile(string bsFileName)
        {
            m_FileName = bsFileName ?? "";
            m_Messages = "";
            m_Reader = null;
            try
            {
                if (!File.Exists(m_FileName))
                {
                    m_Messages = "Die Datei " + m_FileName + " wurde nicht gefunden.";
                    return false;
                }
                string text = ReadText(m_FileName);
                string head = text.TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
                saLVReader reader;
                if (head.StartsWith("<"))
                {
                    string root = saXmlLVReader.RootName(text);
                    if (root == "GAEB")
                        reader = new saGaebXmlReader();
                    else if (root == "onlv")
                        reader = new saOnlvReader();
                    else
                        reader = null;
                }
                else if (head.StartsWith("#begin["))
                    reader = new saGaeb2000Reader();
                else if (head.StartsWith("00;OENORM"))
                    reader = new saOenormReader();
                else if (head.StartsWith("00") && head.Split('\n')[0].TrimEnd('\r').Length >= 74)
                    reader = new saGaeb90Reader();
                else
                    reader = null;

                if (reader == null)
                {
                    m_Messages = "Das Format der Datei " + Path.GetFileName(m_FileName) +
                                 " ist unbekannt. Gelesen werden GAEB DA XML, GAEB 2000, GAEB 90, ÖNORM und ONLV.";
                    return false;
                }
                reader.m_FileName = m_FileName;
                if (!reader.Load(text))
                {
                    m_Messages = reader.GetMessages();
                    return false;
                }
                m_Reader = reader;
                m_Messages = reader.GetMessages();
                return true;
            }
            catch (Exception e)
            {
                m_Messages = "Fehler beim Lesen von " + m_FileName + ": " + e.Message;
                return false;
            }
        }

        /// <summary>UTF-8 when the bytes are valid UTF-8, else Windows-1252.</summary>
        internal static string ReadText(string bsFileName)
        {
            byte[] bytes = File.ReadAllBytes(bsFileName);
            try
            {
                return new UTF8Encoding(false, true).GetString(bytes).TrimStart('\uFEFF');
            }
            catch (DecoderFallbackException)
            {
                return Encoding.GetEncoding(1252).GetString(bytes);
            }
        }

        public string GetMessages() { return m_Messages; }
        public string GetOrgFileName() { return m_FileName; }
        public IsaLVReader GetLVReader() { return m_Reader; }

        /// <summary>A new, empty GAEB 2000 document (root "GAEB") to be filled by the caller.</summary>
        public IsaGaeb2kHandler CreateNewGaeb2k()
        {
            return new saGaeb2kHandler();
        }
    }
}
