/*
 * Maps a key's filter expression to one of a fixed set of filter kinds, then tests that kind
 * against a raw record. GetTempTableIndexFilterType runs once per index, when TempTableIndex is
 * built. CalcFilter runs for each appended or updated row and reads fields by name through
 * TableDefinition. Expressions are matched as exact strings after removing spaces, not parsed. An
 * unlisted expression resolves only through the table-and-key naming rule, or else to
 * unknown_filter after a log message.
 */
using zennoTro.EventLog;
using zennoTro.TableDef;
using System;

namespace zennoTro.Temp
{
    internal enum TempTableIndexFilterType
    {
        /// <summary>
        /// CalcFilter has no case for this value and returns false, so an index with it admits no
        /// rows.
        /// </summary>
        unknown_filter,
        allways_true,

        //--Artikel
        Not_Dropped,
        Not_Dropped_And_Visible,
        //--Master
        Not_Dropped_And_SatzArt17,
        Not_Saved,
        //--Buha
        Not_IsFeed,
        Status_LagerThen_0,
        Status_LessThen_2,
        Not_VERBUCHT,
        //--Auftrag, Bestellung
        Not_Exclude,
        //--Kunde, Lieferant
        Vkz_LessThen_3,

        /// <summary>
        /// Reached by name rather than by filter text: an unlisted filter maps here when the table
        /// alias and key name form Table_AllTypes_Key02, compared ignoring case.
        /// </summary>
        Table_AllTypes_Key02,
    };

    internal static class TempTableIndexFilter
    {

        public static bool CalcFilter(TableDefinition m_TD, TableDefinition_Key m_KeyDef, byte[] rec, TempTableIndexFilterType FilterType)
        {
            // Values without a case here fall through to the final false.
            switch (FilterType)
            {
                case TempTableIndexFilterType.allways_true:
                    return true;

                case TempTableIndexFilterType.Not_Dropped:
                    return !TableDefinition.ObjectToBool(m_TD.GetFieldByName("Dropped", rec));

                case TempTableIndexFilterType.Not_Dropped_And_Visible:
                    return !TableDefinition.ObjectToBool(m_TD.GetFieldByName("Dropped", rec)) && TableDefinition.ObjectToBool(m_TD.GetFieldByName("Visible", rec));

                case TempTableIndexFilterType.Not_Dropped_And_SatzArt17:
                    return !TableDefinition.ObjectToBool(m_TD.GetFieldByName("Dropped", rec)) && TableDefinition.ObjectToInt(m_TD.GetFieldByName("SatzArt", rec)) == 17;

                case TempTableIndexFilterType.Not_Saved:
                    return !TableDefinition.ObjectToBool(m_TD.GetFieldByName("Saved", rec));

                case TempTableIndexFilterType.Not_IsFeed:
                    return !TableDefinition.ObjectToBool(m_TD.GetFieldByName("IsFeed", rec));

                case TempTableIndexFilterType.Not_VERBUCHT:
                    return !TableDefinition.ObjectToBool(m_TD.GetFieldByName("VERBUCHT", rec));

                case TempTableIndexFilterType.Not_Exclude:
                    return !TableDefinition.ObjectToBool(m_TD.GetFieldByName("Exclude", rec));

                case TempTableIndexFilterType.Status_LagerThen_0:
                    // Status_LagerThen_0 keeps values above 0, and Status_LessThen_2 keeps
                    // anything below 2; a status of 1 passes both.
                    return TableDefinition.ObjectToInt(m_TD.GetFieldByName("Status", rec)) > 0;

                case TempTableIndexFilterType.Status_LessThen_2:
                    return TableDefinition.ObjectToInt(m_TD.GetFieldByName("Status", rec)) < 2;

                case TempTableIndexFilterType.Vkz_LessThen_3:
                    return TableDefinition.ObjectToInt(m_TD.GetFieldByName("Vkz", rec)) < 3;

                case TempTableIndexFilterType.Table_AllTypes_Key02:
                    return !TableDefinition.ObjectToBool(m_TD.GetFieldByName("FBool", rec));

            }//switch(FilterType)

            return false;
        }

        public static TempTableIndexFilterType GetTempTableIndexFilterType(string bsTableName, string bsKeyName, string bsKeyFilter)
        {
            // A null or empty filter admits every row.
            if (string.IsNullOrEmpty(bsKeyFilter))
            {
                return TempTableIndexFilterType.allways_true;
            }

            TempTableIndexFilterType ret;

            // Only spaces are removed, so case and parentheses must match exactly. "( \-Dropped )
            // \& ( \+Visible )" matches, but "\-dropped" does not.
            string s = bsKeyFilter.Replace(" ", "");
            switch (s)
            {
                case @"\-Dropped":
                    return TempTableIndexFilterType.Not_Dropped;

                case @"(\-Dropped)\&(\+Visible)":
                    return TempTableIndexFilterType.Not_Dropped_And_Visible;

                case @"(\-Dropped)\&(SatzArt=17)":
                    return TempTableIndexFilterType.Not_Dropped_And_SatzArt17;

                case @"\-Saved":
                    return TempTableIndexFilterType.Not_Saved;

                case @"\-IsFeed":
                    return TempTableIndexFilterType.Not_IsFeed;

                case @"\-VERBUCHT":
                    return TempTableIndexFilterType.Not_VERBUCHT;

                case @"\-Exclude":
                    return TempTableIndexFilterType.Not_Exclude;

                case @"Status>0":
                    return TempTableIndexFilterType.Status_LagerThen_0;

                case @"Status<2":
                    return TempTableIndexFilterType.Status_LessThen_2;

                case @"(Vkz<3)":
                    return TempTableIndexFilterType.Vkz_LessThen_3;

                default:
                    //iterating filters and look if the name is segregable
                    string ss1 = ("Table_" + bsTableName + "_" + bsKeyName).ToLowerInvariant();
                    foreach (int x1 in Enum.GetValues(typeof(TempTableIndexFilterType)))
                    {
                        ret = (TempTableIndexFilterType)x1;

                        if (ret.ToString().ToLowerInvariant() == ss1)
                        {
                            return ret;
                        }
                    }
                    EventLogWriter.WriteMessage("Der Filterausdruck kann nicht aufgelöst werden.\r\n" + bsTableName + "." + bsKeyName + ": " + bsKeyFilter, "TempTableIndexFilter.GetTempTableIndexFilterType", true);
                    return TempTableIndexFilterType.unknown_filter;
            }
        }
    }
}
