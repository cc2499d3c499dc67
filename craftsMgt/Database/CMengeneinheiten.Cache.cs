namespace craftsMgt.Database
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The unit table as a lookup from unit text to unit number.
    /// </summary>
    public partial class CMengeneinheiten
    {
        Dictionary<string, int> m_Cache;

        /// <summary>
        /// Reads all units (again when bReload); a text maps to BASISNR, or to NR when BASISNR is 0.
        /// </summary>
        public void InitCache(bool bReload)
        {
            if (m_Cache != null && !bReload) return;
            m_Cache = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            CurrentKey = 0;
            for (GoTop(); Recno != 0; GoNext())
            {
                string bsName = m_NAME.Trim();
                if (bsName.Length > 0 && !m_Cache.ContainsKey(bsName))
                    m_Cache[bsName] = m_BASISNR != 0 ? m_BASISNR : m_NR;
            }
        }

        /// <summary>
        /// The unit number of a unit text (case ignored), -1 when the text is unknown.
        /// </summary>
        public int GetBaseNrFromText(string bsText)
        {
            InitCache(false);
            int nNr;
            return m_Cache.TryGetValue((bsText ?? "").Trim(), out nNr) ? nNr : -1;
        }

        /// <summary>
        /// Asks whether an unknown unit text is to be added as a new unit; true when it was added.
        /// </summary>
        public bool AssignInteractive(string bsText)
        {
            if (craftsMgtTools.Confirm2("YesNo", "Mengeneinheit", "Die Mengeneinheit \"" + bsText + "\" ist nicht bekannt.\r\nAls neue Mengeneinheit anlegen?") != "Yes")
                return false;
            InitCache(false);
            int nNr = 1;
            CurrentKey = 0;
            GoBottom();
            if (Recno != 0) nNr = m_NR + 1;
            Init();
            m_NR = nNr;
            m_NAME = bsText.Trim();
            Insert();
            m_Cache[bsText.Trim()] = nNr;
            return true;
        }
    }
}
