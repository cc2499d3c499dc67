using System.Text;
using System.Runtime.InteropServices;

#pragma warning disable CS1591

namespace belveVel
{
    /// <summary>
    /// Wrapper over the Win32 profile-string functions for reading and writing one INI file.
    /// </summary>
    internal class IniFile
    {
        protected string m_path; //文件路径

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// INIFile constructor.
        /// </summary>
        public IniFile(string INIPath)
        {
            m_path = INIPath;
        }
        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// Section name
        /// <PARAM name="Key"></PARAM>
        /// Key Name
        /// <PARAM name="Value"></PARAM>
        /// Value Name
        public void WriteString(string Section, string Key, string Value)
        {
            // The return value is ignored, so a failed write is not reported.
            WritePrivateProfileString(Section, Key, Value, m_path);
        }

        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        public string ReadString(string Section, string Key, string defaultValue="")
        {
            // Values longer than 1023 characters are cut off, since the buffer holds 1024
            // characters including the terminator.
            int nSize = 1024;
            StringBuilder temp = new StringBuilder(nSize);
            GetPrivateProfileString(Section, Key, defaultValue, temp, nSize, m_path);
            return temp.ToString();
        }
    }
} // namespace belveVel
