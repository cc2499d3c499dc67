/*
 * Numbers the filter kinds a temporary table index may use, from 0 for not initialized to 13 for
 * an unknown filter; every value is set explicitly.
 */
using saRecordLib;

namespace zennoTro.Temp
{
    enum TempTableIndexFilterType
    {
        not_initialized = 0,
        allways_true = 1,
        Not_Dropped = 2,
        Not_Dropped_And_Visible = 3,
        Not_Dropped_And_SatzArt17 = 4,
        Not_Saved = 5,
        Not_IsFeed = 6,
        Status_LagerThen_0 = 7,
        Status_LessThen_2 = 8,
        Not_VERBUCHT = 9,
        Not_Exclude = 10,
        Vkz_LessThen_3 = 11,
        Table_AllTypes_Key02 = 12,

        unknown_filter = 13
    }
}
