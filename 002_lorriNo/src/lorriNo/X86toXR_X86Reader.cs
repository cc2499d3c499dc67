using System;
using galveRa;
using saDtaConvert2;

namespace lorriNo
{
    public class X86toXR_X86Reader
    {
        #region Attribute
        // Das Erbebni nach der Konvertierung
        IsaGaeb2kHandler m_G2k;

        string m_bsMessages;
        #endregion

        #region Motoden

        /// <summary>
        /// Loads a GAEB file in any format the loader accepts and converts it to GAEB-2000; only
        /// data phases 86 and 89 are accepted.
        /// </summary>
        public Boolean loadFile(String bsFileName, X86toXR_Settings settings)
        {
            // Messages are reset on every call, but m_G2k is not, so after a failed load Success
            // can still reflect an earlier successful file.
            m_bsMessages = null;


            // 1. Die Einstellungen für die GAEB-Übertragung
            IsaGaebSettings gaebSettings = new saGaebTransferSettings();
            gaebSettings.SetTransferImages2Gaeb2k(false);
            gaebSettings.SetIgnoreStlbBauInfos(true);
            gaebSettings.SetIgnoreCtlgInfos(true);
            gaebSettings.SetIgnoreQtySplit(true);
            gaebSettings.SetGaeb2000PlainTextAllways(true);
            gaebSettings.SetGaeb90ZA86ReplaceLangtext(true);


            // 2. Das LV laden
            saLVLoader loader = new saLVLoader();
            if (!loader.LoadFile(bsFileName))
            {
                m_bsMessages = "Fehler beim Laden\r\n" + loader.GetMessages();
                return false;
            }

            // 4. Wir bekommen die Gaeb-2000-Struktur aus dem GAEB
            IsaLVReader reader = loader.GetLVReader();

            //5. Prüfung ob es ein korrektenr x86-Typ ist
            if (reader.GetOrgDP() != 86 && reader.GetOrgDP() != 89)
            {
                m_bsMessages = "Die Datenphase " + reader.GetOrgDP() + " wird nicht unterstützt";
                return false;
            }
           

            // The message text is replaced here, so only messages from this load remain;
            // conversion errors are appended after it.
            m_bsMessages = bsFileName + "\r\n\r\nUrsprungsformat ist " + ( reader.GetOrgType()).ToString() + "\r\n\r\n" + reader.GetMessages();

            // 6. Die eigentliche Konvertierung wird im Reader ausgeführt
            IsaGaeb2kHandler lgaeb2k = reader.KonvertToGaeb2k();
            if (lgaeb2k == null)
            {
                m_bsMessages += "\r\nDie Konvertierung in GAEB-2000 ist fehlgeschlagen.";
                return false;
            }
            else
            {
                m_G2k = lgaeb2k;
                return true;
            }
            
        }

        #endregion

        #region Eigenschaften
        /// <summary>
        /// Gibt die Meldungen zur Ausgabe an den Anwender zurück.
        /// </summary>
        public String Messages
        {
            get
            {
                return m_bsMessages;
            }
        }

        /// <summary>
        /// Gibt an, ob das Laden und das Konvertieren in die Standard-Gaeb-2000-Struktur erfolgreich war.
        /// </summary>
        public bool Success
        {
            get
            {
                // Success is based only on whether a result exists, not on the outcome of the
                // latest call.
                return m_G2k != null;
            }
        }

        /// <summary>
        /// Gibt im Erfolgsfall das Root-Element des Gaeb-2000-Ergebnisses zurück
        /// </summary>
        public IsaGaeb2kStructure Gaeb2000Root
        {
            get 
            {
                // Returns null until a load has succeeded, which X86toXR_X89B reports as missing
                // input data.
                if (m_G2k == null)
                {
                    return null;
                }
                else
                {
                    return m_G2k.GetGAEB();
                }
                
            }
        }

        #endregion
    }
}
