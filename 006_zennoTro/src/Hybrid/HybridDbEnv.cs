/*
 * Implements the record-library environment interface by routing each call to one of two inner
 * environments. An SQL-backed one holds regular tables and blobs, and a temporary-table one holds
 * tables opened from a structure string. Until Connect has run, every forwarding method returns
 * false, 0, an empty string or null. Operations that take an alias ask each inner environment
 * whether it holds that alias; CreateRecord tries the SQL side first. The app site is kept here
 * and passed down by Connect, and SetAppSite pushes it again into whatever inner environments
 * exist, so the two may be called in either order.
 */
using System;
using saRecordLib;

namespace zennoTro.Hybrid
{
    public class HybridDbEnv : IsaDb22Env
    {
        private IsaDb22Env m_SqlEnv;
        private IsaDb22Env m_TempEnv;
        private IsaDb22AppSite m_AppSite;

        /// <summary>
        /// Creates and connects the SQL environment, then creates a temporary environment that
        /// needs no connection string. Both receive the currently stored app site.
        /// </summary>
        public void Connect(string bsConnect)
        {
            m_SqlEnv = new saRecordLib.saDb22EnvSQLClass();
            m_SqlEnv.SetAppSite(this.GetAppSite());
            m_SqlEnv.Connect(bsConnect);
            m_TempEnv = new Temp.TempDbEnv();
            m_TempEnv.SetAppSite(this.GetAppSite());
        }

        /// <summary>
        /// The two closes run independently and their exceptions are swallowed, so a failure on one
        /// side still lets the other close. A field is cleared only when its Close returned
        /// normally.
        /// </summary>
        public void Close()
        {
            if (m_SqlEnv != null)
            {
                try { m_SqlEnv.Close(); m_SqlEnv = null; } catch (System.Exception) { }
            }
            if (m_TempEnv != null)
            {
                try { m_TempEnv.Close(); m_TempEnv = null; } catch (System.Exception) { }
            }
        }

        public void SetAppSite(IsaDb22AppSite pAppSite)
        {
            this.m_AppSite = pAppSite;
            if (m_SqlEnv != null) m_SqlEnv.SetAppSite(this.GetAppSite());
            if (m_TempEnv != null) m_TempEnv.SetAppSite(this.GetAppSite());
        }
        public IsaDb22AppSite GetAppSite()
        {
            return this.m_AppSite;
        }

        /// <summary>
        /// Virtual tables are not forwarded to either inner environment; this always reports
        /// failure.
        /// </summary>
        public bool OpenVTable(string bsAlias, object pVtObject)
        {
            return false;
        }
        /// <summary>
        /// Only the SQL environment opens file-based tables; the temporary side is never asked.
        /// </summary>
        public bool OpenTable(string bsAlias, string bsFileName)
        {
            if (m_SqlEnv != null)
            {
                return m_SqlEnv.OpenTable(bsAlias, bsFileName);
            }
            return false;
        }

        /// <summary>
        /// Temporary tables come only from the temporary environment, which builds them from the
        /// structure string and returns its result string.
        /// </summary>
        public string OpenTempTable(string bsStrukture)
        {
            if (m_TempEnv != null)
            {
                return m_TempEnv.OpenTempTable(bsStrukture);
            }
            return "";
        }
        
        /// <summary>
        /// Each side is tested on its own, so an alias present in both environments is closed in
        /// both.
        /// </summary>
        public void CloseTable(String bsAlias)
        {
            if ((m_SqlEnv != null) && m_SqlEnv.TestTable(bsAlias)) m_SqlEnv.CloseTable(bsAlias);
            if ((m_TempEnv != null) && m_TempEnv.TestTable(bsAlias)) m_TempEnv.CloseTable(bsAlias);
        }
        public bool TestTable(string bsAlias)
        {
            if (m_SqlEnv != null)
                if (m_SqlEnv.TestTable(bsAlias)) return true;
            if (m_TempEnv != null)
                if (m_TempEnv.TestTable(bsAlias)) return true;
            return false;
        }
        /// <summary>
        /// When both environments hold the alias, the record comes from the SQL side. Null means
        /// neither side knows the alias.
        /// </summary>
        public IsaRecord CreateRecord(string bsAlias)
        {
            if ((m_SqlEnv != null) && m_SqlEnv.TestTable(bsAlias)) return m_SqlEnv.CreateRecord(bsAlias);
            if ((m_TempEnv != null) && m_TempEnv.TestTable(bsAlias)) return m_TempEnv.CreateRecord(bsAlias);
            return null;
        }
        /// <summary>
        /// The SQL side is renamed first. The temporary side is then tested for the old alias, so
        /// it is renamed only if it also holds that alias.
        /// </summary>
        public void ChangeTableAlias(string bsOld, string bsNew)
        {
            if ((m_SqlEnv != null) && m_SqlEnv.TestTable(bsOld)) m_SqlEnv.ChangeTableAlias(bsOld, bsNew);
            if ((m_TempEnv != null) && m_TempEnv.TestTable(bsOld)) m_TempEnv.ChangeTableAlias(bsOld, bsNew);
        }
        public bool CreateTable(string bsAlias, string bsFileName)
        {
            if (m_SqlEnv != null)
            {
                return m_SqlEnv.CreateTable(bsAlias, bsFileName);
            }
            return false;
        }

        /// <summary>
        /// All blob operations go to the SQL environment only. They return 0 or false before
        /// Connect.
        /// </summary>
        public int Blob_InsertFromFile(string bsFileName)
        {
            if (m_SqlEnv != null)
            	return this.m_SqlEnv.Blob_InsertFromFile(bsFileName);
            return 0;
        }

        public bool Blob_UpdateFromFile(string bsFileName, int lRecId)
        {
            if (m_SqlEnv != null)
            	return this.m_SqlEnv.Blob_UpdateFromFile(bsFileName, lRecId);
            return false;
        }

        public bool Blob_SelectToFile(string bsFileName, int lRecId)
        {
            if (m_SqlEnv != null)
            	return this.m_SqlEnv.Blob_SelectToFile(bsFileName, lRecId);
            return false;
        }
        
        public bool Blob_Delete(int lRecId)
        {
            if (m_SqlEnv != null)
            	return this.m_SqlEnv.Blob_Delete(lRecId);
            return false;
        }
    }
}
