namespace Resto.Front.Api.ZatcaCashRegSA.DAL
{
    /// <summary>How full the database is against its size limit (DBSizeHandler's bands).</summary>
    public enum DbSizeState
    {
        Ok,
        Warning,
        OverLimit
    }
}
