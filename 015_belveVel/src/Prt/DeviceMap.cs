using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Reflection;
using System.Windows.Forms;

namespace belveVel.Prt
{
    /// <summary>
    /// Printer aliases and print matrices.
    /// Aliases: DevMap.ini beside belveVel.dll, section [Alias], "alias=printer name".
    /// A matrix DevMap&lt;X&gt;.ini, section [Matrix], holds one row a print run, numbered from 1:
    /// "1=first page;other pages", each an alias or a printer name. CXpsPrint.PrintWithMatrix
    /// prints page 1 to the first device and the other pages to the second.
    /// </summary>
    public sealed class DeviceMap
    {
        string m_FileName;
        List<string[]> m_Rows = new List<string[]>();

        public DeviceMap(string bsFileName)
        {
            m_FileName = bsFileName;
            if (Exists())
            {
                IniFile ini = new IniFile(bsFileName);
                for (int i = 1; ; i++)
                {
                    string bsRow = ini.ReadString("Matrix", i.ToString());
                    if (string.IsNullOrEmpty(bsRow))
                        break;
                    string[] devices = bsRow.Split(';');
                    m_Rows.Add(new[] { devices[0].Trim(), (devices.Length > 1 ? devices[1] : devices[0]).Trim() });
                }
            }
        }

        public bool Exists()
        {
            return !string.IsNullOrEmpty(m_FileName) && File.Exists(m_FileName);
        }

        public int Count
        {
            get { return m_Rows.Count; }
        }

        /// <summary>
        /// The printer of a row (from 1) and column (1: first page, 2: other pages).
        /// </summary>
        public string GetPrinterName(int nRow, int nCol)
        {
            if (nRow < 1 || nRow > Count || nCol < 1 || nCol > 2)
                return "";
            string bsDevice = m_Rows[nRow - 1][nCol - 1];
            string bsPrinter = GetPrinterNameByAlias(bsDevice);
            return string.IsNullOrEmpty(bsPrinter) ? bsDevice : bsPrinter;
        }

        /// <summary>
        /// True when the file exists, holds a row and every device is an installed printer.
        /// </summary>
        public bool CheckAll(bool bShowErrors)
        {
            string bsError = null;
            if (!Exists())
            {
                bsError = "Die Matrix '" + m_FileName + "' ist nicht vorhanden.";
            }
            else if (Count == 0)
            {
                bsError = "Die Matrix '" + m_FileName + "' enthält keine Zeile.";
            }
            else
            {
                List<string> printers = GetPrinterNames();
                for (int i = 1; i <= Count && bsError == null; i++)
                {
                    for (int j = 1; j <= 2 && bsError == null; j++)
                    {
                        if (!printers.Contains(GetPrinterName(i, j)))
                        {
                            bsError = "Der Drucker '" + GetPrinterName(i, j) + "' (Zeile " + i + ") ist nicht vorhanden.";
                        }
                    }
                }
            }
            if (bsError != null && bShowErrors)
            {
                MessageBox.Show(bsError, "Matrix");
            }
            return bsError == null;
        }

        /// <summary>
        /// The printer assigned to an alias in DevMap.ini, or "" when there is none.
        /// </summary>
        public static string GetPrinterNameByAlias(string bsAlias)
        {
            string bsIni = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DevMap.ini");
            if (string.IsNullOrEmpty(bsAlias) || !File.Exists(bsIni))
                return "";
            return new IniFile(bsIni).ReadString("Alias", bsAlias).Trim();
        }

        /// <summary>
        /// The installed printers (WMI Win32_Printer), or null when WMI can't be asked.
        /// </summary>
        public static ManagementObjectCollection GetPrinterCollection()
        {
            try
            {
                return new ManagementObjectSearcher("SELECT * FROM Win32_Printer").Get();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static List<string> GetPrinterNames()
        {
            List<string> names = new List<string>();
            ManagementObjectCollection printers = GetPrinterCollection();
            if (printers != null)
            {
                foreach (ManagementObject printer in printers)
                {
                    names.Add(printer.Properties["Name"].Value.ToString());
                }
            }
            return names;
        }
    }
}
