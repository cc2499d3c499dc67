/*
 * Keeps an in-memory set of tables, keyed by lower-cased alias, and exposes them through the
 * IsaDb22Env interface. OpenTable and OpenTempTable find a .ods structure file for a given data
 * file name, build a TableDefinition from it and register a new empty TempTable. CreateRecord then
 * wraps a registered table in a TempTableRecord. Lookups, renaming and closing all go through the
 * same dictionary, so aliases match without regard to case. Connect does nothing, and CreateTable,
 * OpenVTable and the Blob_ members only return fixed values.
 */
using saRecordLib;
using zennoTro.EventLog;
using System;
using System.Collections.Generic;
using System.IO;

namespace zennoTro.Temp
{
    public class TempDbEnv : IsaDb22Env
    {
        /// <summary>
        /// SetAppSite stores this and GetAppSite hands it back; nothing else in this class reads
        /// it.
        /// </summary>
        private IsaDb22AppSite m_AppSite;

        /// <summary>
        /// Looks for a .ods file with the same base name, first in the folder of the given file and
        /// then in a sql folder beside that folder. For example x/db/t1.dat tries x/db/t1.ods, then
        /// the full path of x/sql/t1.ods; null when neither exists.
        /// </summary>
        public static string GetStructureFileName(string bsNameParam)
        {
            string bsDir = Path.GetDirectoryName(bsNameParam);
            string bsFile = Path.GetFileNameWithoutExtension(bsNameParam);
            
            var fsTarget = Path.Combine(bsDir, bsFile) + ".ods";
            if (File.Exists(fsTarget))
            {
                 return fsTarget;
            }
            
            // GetFullPath resolves the ".." so the second candidate is an absolute path.
            bsDir = Path.GetFullPath(Path.Combine(bsDir, "..", "sql"));
            
            fsTarget = Path.Combine(bsDir, bsFile) + ".ods";
            if (File.Exists(fsTarget))
            {
                return fsTarget;
            }

            return null;
        }

        /// <summary>
        /// Every key is stored lower-cased, so each lookup must lower-case the alias first, as
        /// GetTable, CloseTable and ChangeTableAlias do.
        /// </summary>
        private Dictionary<string, TempTable> m_Tables = new Dictionary<string, TempTable>();

        public TempTable GetTable(string bsAlias)
        {
            string bsTableAlias = bsAlias.ToLowerInvariant();
            if (!m_Tables.ContainsKey(bsTableAlias))
            {
                return null;
            }
            return m_Tables[bsTableAlias];
        }

        public void Connect(string bsConnect)
        {
        }
        public void Close()
        {
            // Each table is closed before the dictionary is emptied; afterwards every alias lookup
            // returns null.
            foreach (TempTable item in m_Tables.Values)
            {
                item.Close();
            }
            m_Tables.Clear();
        }
        public void SetAppSite(IsaDb22AppSite pAppSite)
        {
            m_AppSite = pAppSite;
        }
        public IsaDb22AppSite GetAppSite()
        {
            return m_AppSite;
        }
        public bool OpenVTable(string bsAlias, object pVtObject)
        {
            return false;
        }
        public bool OpenTable(string bsAlias, string bsFileName)
        {
            // An alias already registered makes the call return false and keeps the existing
            // table; a missing structure file also gives false.
            if (!TestTable(bsAlias))
            {
                var abBytes = GetStructureFileName(bsFileName);
                if (abBytes != null)
                {
                    // The variable holds the path of the structure file, and TableDefinition is
                    // built from that path.
                    zennoTro.TableDef.TableDefinition TD = new zennoTro.TableDef.TableDefinition(abBytes);
                    TempTable tbbl = new TempTable(TD);

                    // The table keeps the alias with its original case, while the dictionary key
                    // is lower-cased.
                    tbbl.TableName = bsAlias;

                    m_Tables.Add(bsAlias.ToLowerInvariant(), tbbl);

                    return true;
                }
            }
            return false;
        }

        public string OpenTempTable(string bsFileName)
        {
            // A new GUID string serves as the alias, and the caller must keep the returned value
            // to reach the table; an empty string signals that no structure file was found.
            string bsAlias = Guid.NewGuid().ToString();

            var abBytes = GetStructureFileName(bsFileName);
            if (abBytes != null)
            {
                zennoTro.TableDef.TableDefinition TD = new zennoTro.TableDef.TableDefinition(abBytes);
                TempTable tbbl = new TempTable(TD);

                tbbl.TableName = bsAlias;

                m_Tables.Add(bsAlias.ToLowerInvariant(), tbbl);

                return bsAlias;
            }

            EventLogWriter.WriteMessage(bsFileName + "\r\n" + abBytes, "OpenTempTable", true);
            return "";
        }

        public bool CreateTable(string bsAlias, string bsFileName)
        {
            return false;

        }
        public void CloseTable(string bsAlias)
        {
            // An unknown alias is ignored.
            var bsKey = bsAlias.ToLowerInvariant();
            if (m_Tables.ContainsKey(bsKey))
            {
                m_Tables[bsKey].Close();
                m_Tables.Remove(bsKey);
            }
        }

        public bool TestTable(string bsAlias)
        {
            return GetTable(bsAlias) != null;
        }

        public IsaRecord CreateRecord(string bsTable)
        {
            // An unknown alias yields null instead of a record.
            var Table = GetTable(bsTable);
            if (Table == null)
            {
                return null;
            }
            
            return new TempTableRecord(Table);
        }

        /// <summary>
        /// Moves a table to a new key and sets its TableName to bsNew with the caller's case.
        /// Nothing happens if bsOld is not registered. If the lower-cased bsNew is already present,
        /// Dictionary.Add throws after the old entry has been removed.
        /// </summary>
        public void ChangeTableAlias(string bsOld, string bsNew)
        {
            var tbOld = bsOld.ToLowerInvariant();
            var tbNew = bsNew.ToLowerInvariant();

            if (m_Tables.ContainsKey(tbOld))
            {
                var v = m_Tables[tbOld];
                v.TableName = bsNew;

                m_Tables.Remove(tbOld);
                m_Tables.Add(tbNew, v);
            }
        }

        public int Blob_InsertFromFile(string bsFileName)
        {
            return 0;
        }
        public bool Blob_UpdateFromFile(string bsFileName, int lRecId)
        {
            return false;
        }
        public bool Blob_SelectToFile(string bsFileName, int lRecId)
        {
            return false;
        }
        public bool Blob_Delete(int lRecId)
        {
            return false;
        }
    }
}
