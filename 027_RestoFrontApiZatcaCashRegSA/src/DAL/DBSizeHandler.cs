/*
 * Classifies how full the plugin database is. It opens a context, reads the file size and compares
 * the percentage against the warning and over-limit thresholds.
 */
namespace Resto.Front.Api.ZatcaCashRegSA.DAL;

public class DBSizeHandler : IDBSizeHandler
{
    private const int WarningPercent = 75;
    private const int OverLimitPercent = 95;

    public DbSizeState CheckDBSizeState(out DBFileState dbSizeState)
    {
        using var context = new PluginDbContext();
        var state = context.GetDatabaseSizeInMB();
        dbSizeState = state;

        // Below 75 gives Ok, 75 up to but not including 95 gives Warning, and 95 or more gives
        // OverLimit.
        if (state.LimitInPercent < WarningPercent)
        {
            return DbSizeState.Ok;
        }
        else if (state.LimitInPercent < OverLimitPercent)
        {
            return DbSizeState.Warning;
        }
        else
        {
            return DbSizeState.OverLimit;
        }
    }
}
