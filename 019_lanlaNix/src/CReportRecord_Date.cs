/*
 * Provides a virtual calendar table as an IReportRecord: each record is one day held in m_Date.
 * Its fields expose that day as day number, text, year, month, day, calendar week and weekday, and
 * the write methods throw. The key chooses the key string (day number, yyyyMMdd, or year plus
 * week). An optional prefix filter bounds the walk: GoTop and Find derive a start date from the
 * filter or search text, and GoNext adds one day. Eof compares the current key's prefix with the
 * filter, or, without a filter, tests for a date past 31.12.2199.
 */
using System;

using lanlaNix.Interfaces;

using craftsMgt;

namespace lanlaNix
{
    /// <summary>
    /// Beschreibt eine craftsdata Datenbankdatei.
    /// </summary>
    internal class CReportRecord_Date : IReportRecord
    {
        #region Lokal 
        /// <summary>
        /// The current day; every field value and the key are computed from it on demand.
        /// </summary>
        private DateTime m_Date;
        private int m_Key;
        private int     m_FilterLen;
        private String  m_bsFilter;
        #endregion

        #region Darstellung des Datums auf verschiedene Arten
        /// <summary>
        /// Field descriptions in the form "Name,Type,Length,Decimals"; a field's 1-based index is
        /// its position here, and GetI returns values in the same order.
        /// </summary>
        private static String[] m_FieldDesc = new String[]
            {
            "Tagzahl,N,5,0",    // Tagzahl (15000 = dMaxTagzahl,  0 = 31.12.1899) Seit Delphi-freier Zeit benutzt.
            "Text,C,10,0",      // Text ('31.12.1899' - '99.99.9999', sonst spezielle)
            "Jahr,N,4,0",       // Jahr    
            "Monat,N,2,0",      // Monat    0 = Spezial
            "Tag,N,2,0",        // Tag      0 = Spezial
            "Kalenderwo,N,2,0", // Kalenderwoche
            "Kalenderjahr,N,4,0",//Kalnderjahr
            "NWochentag,N,1,0", // Numerischer Wochentag
            "TWochentag,C,10,0" // Textlicher Wochentag
            };

        /// <summary>
        /// Key 0 gives the day number right-aligned in 5 characters. Key 1 gives year, month and
        /// day zero-padded to yyyyMMdd, so year 2013, month 4, day 5 gives "20130405". Key 2 gives
        /// year plus week, and any other key an empty string.
        /// </summary>
        private string EvalKey()
        {
            switch (m_Key)
            {
                case 0:
                    return Tagzahl.ToString().PadLeft(5);
                case 1:
                    return Jahr.ToString().PadLeft(4, '0') + Monat.ToString().PadLeft(2, '0') + Tag.ToString().PadLeft(2, '0');
                case 2:
                    return Kalenderjahr.ToString().PadLeft(4, '0') + Kalenderwoche.ToString().PadLeft(2, '0');
                default: return "";
            }
        }

        private int Tagzahl { get { return craftsMgtTools.DateToTagzahl(m_Date); } }

        private int Jahr { get { return m_Date.Year; } }

        private int Monat { get { return m_Date.Month; } }

        private int Tag { get { return m_Date.Day; } }

        private int Kalenderjahr { get { throw new NotImplementedException("CReportRecord_Date.Kalenderjahr"); } }

        private int Kalenderwoche { get { return craftsMgtTools.TagzahlToKalenderwoche(Tagzahl); } }

        private int NWochentag { get { return craftsMgtTools.TagzahlToWochentag(Tagzahl); } }

        private String TWochentag
        {
            get
            {
                // The index from TagzahlToWochentag is used directly, so position 0 is Montag.
                String[] vasWochentag = "Montag;Dienstag;Mittwoch;Donnerstag;Freitag;Samstag;Sonntag".Split(';');
                return vasWochentag[NWochentag];
            }
        }

        #endregion


        internal CReportRecord_Date( int nKey, int nKeyFilterLen, String bsFilter)
        {
            m_Key = nKey;
            m_FilterLen = nKeyFilterLen;
            m_bsFilter = bsFilter.PadRight(m_FilterLen).Substring(0, nKeyFilterLen);
            GoTop();
        }

        #region IReportRecord Members
        /// <summary>
        /// Computed on every read rather than stored, so it follows m_Date after GoNext, Find or
        /// SetEof.
        /// </summary>
        public Boolean Eof
        {
            get
            {
                if (m_FilterLen > 0)
                {
                    // With a filter, Eof is true as soon as the current key's first m_FilterLen
                    // characters differ from the filter.
                    return m_bsFilter.PadRight(m_FilterLen).Substring(0, m_FilterLen) != EvalKey().PadRight(m_FilterLen).Substring(0, m_FilterLen);
                }
                else
                {
                    return m_Date > craftsMgtTools.DateFromString("31.12.2199");
                }
            }
        }

        public int FieldIndex(String bsName)
        {
            int i = 1;
            foreach (String bsDesc in m_FieldDesc)
            {
                String[] elements = bsDesc.Split(',');
                // Names compare case-sensitively and must match the description exactly, e.g.
                // "Kalenderwo" rather than the longer property name.
                if (elements[0] == bsName) { return i; }
                i++;
            }
            return 0;
        }

        public int FieldType(int nIndex)
        {
            if (nIndex > 0 && nIndex <= m_FieldDesc.Length)
            {
                String[] elements = m_FieldDesc[nIndex - 1].Split(',');
                // Returns the character code of the type letter, 'N' (78) for numeric and 'C' (67)
                // for text; 0 for an index outside 1..9.
                return elements[1][0];
            }
            return 0;
        }

        public int FieldLen(int nIndex)
        {
            if (nIndex > 0 && nIndex <= m_FieldDesc.Length)
            {
                String[] elements = m_FieldDesc[nIndex - 1].Split(',');
                return craftsMgtTools.StringToInt(elements[2]);
            }
            return 0;
        }

        public int FieldDec(int nIndex)
        {
            return 0; 
        }

        public void GoTop()
        {
            // Without a filter the walk covers every day from 01.01.1900 on.
            if (m_FilterLen == 0) { m_Date = craftsMgtTools.DateFromString("01.01.1900"); return; }
            int nKey = m_Key;

            // m_bsFilter was padded to m_FilterLen, so its length is the filter length chosen by
            // the caller. Key 0 needs exactly 5 digits, key 1 accepts 4, 6 or 8 characters, and
            // anything else throws.
            if (nKey == 0 && m_bsFilter.Length == 5)
            {
                m_Date = craftsMgtTools.TagzahlToDate(craftsMgtTools.StringToInt(m_bsFilter.Substring(0, 5)));
            }
            else if (nKey == 1)
            {
                // The filter is read as yyyy, yyyyMM or yyyyMMdd and the walk starts on the first
                // day it covers. "201304" starts at 01.04.2013, and GoNext runs until 01.05.2013,
                // whose key "20130501" no longer starts with "201304".
                switch (m_bsFilter.Length)
                {
                    case 4: // Jahr.
                        m_Date = craftsMgtTools.DateFromString("01.01." + m_bsFilter.Substring(0, 4));
                        break;
                    case 6: // Monat.
                        m_Date = craftsMgtTools.DateFromString("01." + m_bsFilter.Substring(4, 2) + "." + m_bsFilter.Substring(0, 4));
                        break;
                    case 8: // Tag.
                        m_Date = craftsMgtTools.DateFromString(m_bsFilter.Substring(6, 2) + "." + m_bsFilter.Substring(4, 2) + "." + m_bsFilter.Substring(0, 4));
                        break;
                    default:
                        throw new NotImplementedException("CReportRecord_Date.GoTop() m_Key == " + m_Key + ", m_bsFilter == " + m_bsFilter);
                }
            }
            else
            {
                throw new NotImplementedException("CReportRecord_Date.GoTop() m_Key == " + m_Key + ", m_bsFilter == " + m_bsFilter);
            }
        }

        public void GoNext()
        {
           // There is no filter check here; the Eof property compares the new day's key with the
           // filter.
           m_Date = m_Date.AddDays(1);
        }

        public void Update()
        {
            throw new NotImplementedException("CReportRecord_Date.Update()");
        }

        public void Insert()
        {
            throw new NotImplementedException("CReportRecord_Date.Insert()");
        }

        public void Delete()
        {
            throw new NotImplementedException("CReportRecord_Date.Delete()");
        }

        public object Get(String bsFieldName)
        {
            return GetI(FieldIndex(bsFieldName));
        }

        /// <summary>
        /// Index 0 (an unknown name from FieldIndex) and any index above 9 give an empty string.
        /// </summary>
        public object GetI(int nFieldIndex)
        {
            switch (nFieldIndex)
            {
                case 1: return Tagzahl;
                case 2: return craftsMgtTools.DateToString(m_Date, false);
                case 3: return Jahr;
                case 4: return Monat;
                case 5: return Tag;
                case 6: return Kalenderwoche;
                case 7: return Kalenderjahr;
                case 8: return NWochentag;
                case 9: return TWochentag;
                default:
                    return "";
            }
        }

        public void Set(String bsFieldName, Object pValue)
        {
            SetI(FieldIndex(bsFieldName), pValue);
        }

        public void SetI(int nFieldIndex, Object pValue)
        {
            throw new NotImplementedException("CReportRecord_Date.SetI()");
        }

        public void SetEof()
        {
           // 01.01.2200 is past the unfiltered limit, so Eof becomes true when no filter is set.
           m_Date = craftsMgtTools.DateFromString("01.01.2200");
        }


        /// <summary>
        /// Only key 1 is searchable. The filter prefix plus the search text must form 4, 6 or 8
        /// characters, read as yyyy, yyyyMM or yyyyMMdd: filter "2013" and search "09" give
        /// "201309" and the first day of that month. Other keys or lengths throw.
        /// </summary>
        public void Find(String bsSearch)
        {
            // bsSearch ist mindestens 4 Zeichen (Jahr), kann aber bis 06.09.2013 reichen.
            if (m_FilterLen != 0) { bsSearch = m_bsFilter.Substring(0, m_FilterLen) + bsSearch; }

            if (m_Key == 1)
            {
                switch (bsSearch.Length)
                {
                    case 4: // Jahr.
                        m_Date = craftsMgtTools.DateFromString("01.01." + bsSearch.Substring(0, 4));
                        return;
                    case 6: // Monat.
                        m_Date = craftsMgtTools.DateFromString("01." + bsSearch.Substring(4, 2) + "." + bsSearch.Substring(0, 4));
                        return;
                    case 8: // Tag.
                        m_Date = craftsMgtTools.DateFromString(bsSearch.Substring(6, 2) + "." + bsSearch.Substring(4, 2) + "." + bsSearch.Substring(0, 4));
                        return;
                }
            }
            throw new NotImplementedException("CReportRecord_Date.Find('" + bsSearch + "')");
        }

        public void Seek(int Recno)
        {
            throw new NotImplementedException("CReportRecord_Date.Seek");
        }
        #endregion
    }
}
