/*
 * Runs report modules for a COM client, using one configuration and one database environment held
 * in fields across calls. A caller first sets the configuration with openConfig or the Config
 * property, then attaches an existing environment or opens one from the configuration. After that,
 * execute or executeReport runs a report, and closeDatabase ends the session. The three enable
 * methods set flags that control report-file lookup and whether failures show message boxes.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using lanlaNix.Interfaces;
using craftsMgt;
using craftsMgt.Database;

namespace lanlaNix
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("639c9d0a-fc09-4904-a185-7eea511f1034")]
    public class CReportExec : IReportExec
    {
        /// <summary>
        /// Messages start on; this flag gates the failure boxes in attachDatabase, execute and
        /// executeReport.
        /// </summary>
        bool m_bEnableMessages = true;
        craftsMgt.craftsMgtConfigData m_config;
        saRecordLib.IsaDb22Env m_database;
        bool m_bEnableXbs;
        bool m_bEnableCrystalReports;

        public bool openConfig(string bsConfigName, string bsUserName, string bsPassword)
        {
            m_config = new craftsMgt.craftsMgtConfigData();
            m_config.Init(bsConfigName);
            m_config.userName = bsUserName;
            m_config.password = bsPassword;

            // Credentials are stored whatever the outcome; the result is true only when isNew is
            // false after Init.
            return !m_config.isNew;
        }

        public bool attachDatabase(Object DbEnv)
        {
            // A null argument detaches any current environment and counts as success.
            if (DbEnv == null)
            {
                m_database = null;
                return true;
            }

            try
            {
                // If the object does not implement IsaDb22Env, the cast throws, m_database keeps
                // its previous value and the method returns false.
                m_database = (saRecordLib.IsaDb22Env)DbEnv;
                return true;
            }
            catch (Exception e)
            {
                if (m_bEnableMessages)
                    MessageBox.Show(e.Message, "attachDatabase");
                return false;
            }
        }

        public bool openDatabase()
        {
            ClassicDatabase database = new ClassicDatabase();
            database.enableMessages = m_bEnableMessages;
		
            if (database.Open(m_config))
            {
                // On a failed Open, m_database keeps whatever was attached before.
                m_database = database;
                return true;
            }

            return false;
        }

        public void closeDatabase()
        {
            if (m_database != null)
                m_database.Close();
            m_database = null;
            // The configuration is cleared as well, so openConfig or Config must be set again
            // before the next execute.
            m_config = null;
        }

        public bool execute(string bsReportName, string bsPreCode, string bsOutputFileName)
        {
            // The search folder comes from m_config, so a configuration must be set before this
            // call.
            string bsPath = CReportLoader.CalcPathFromConfig(m_config);
            string bsReportFile = CReportLoader.FindReportFile(bsReportName, bsPath, m_bEnableCrystalReports, m_bEnableXbs);
            string bsResourceFile = CReportLoader.FindResourceFile(bsReportName, bsPath);

            // The two format flags limit which report files FindReportFile can return.
            if (string.IsNullOrEmpty(bsReportFile))
            {
                if (m_bEnableMessages)
                    MessageBox.Show("Das Reportmodul " + bsReportName + " wurde nicht gefunden.", "execute");
                return false;
            }

            // Lower-casing lets ".RPT" match the check below as well.
            string bsExtension = Path.GetExtension(bsReportFile).ToLowerInvariant();
            if (bsExtension == ".rpt")
            {
				// This box appears even when messages are disabled, and an .rpt file always ends
				// the run with false.
				MessageBox.Show("Crystal-Reports " + bsReportFile, "execute");
                return false;
            }

            CReportHost reportHost = new CReportHost(m_config, m_database, null);
            IReportModule report = CReportLoader.LoadReportFromFile(bsReportName, bsReportFile, m_bEnableMessages);

            if (report == null)
            {
                if (m_bEnableMessages)
                    MessageBox.Show("Der Bericht " + bsReportName + " konnte nicht aus " + bsReportFile + " geladen werden.", "execute");
                return false;
            }

            // The host gets the pre-code, output file name and resource file found by name, which
            // may be empty.
            if (!reportHost.Execute(report, bsPreCode, bsOutputFileName, bsResourceFile))
            {
                if (m_bEnableMessages)
                    MessageBox.Show(reportHost.ErrorMessage, "execute");
                return false;
            }

            return true;
        }

        public void enableMessages(bool bEnableMessages)
        {
            m_bEnableMessages = bEnableMessages;
        }

        public void enableXbsFormat(bool bEnableXbs)
        {
            m_bEnableXbs = bEnableXbs;
        }

        public void enableCrystalReports(bool bEnableCrystalReports)
        {
            m_bEnableCrystalReports = bEnableCrystalReports;
        }

        public craftsMgt.craftsMgtConfigData Config
        {
            get { return m_config; }
            set { m_config = value; }
        }

        /// <summary>
        /// No file lookup happens here: the caller supplies an already loaded module and its
        /// resource file.
        /// </summary>
        public bool executeReport(IReportModule report, string bsResourceFile, string bsPreCode, string bsOutputFileName)
        {
            CReportHost reportHost = new CReportHost(m_config, m_database, null);
            if (!reportHost.Execute(report, bsPreCode, bsOutputFileName, bsResourceFile))
            {
                if (m_bEnableMessages)
                    MessageBox.Show(reportHost.ErrorMessage, "execute");
                return false;
            }

            return true;
        }
    }
}
