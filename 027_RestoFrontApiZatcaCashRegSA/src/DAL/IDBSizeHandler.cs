namespace Resto.Front.Api.ZatcaCashRegSA.DAL
{
    public interface IDBSizeHandler
    {
        DbSizeState CheckDBSizeState(out DBFileState dbSizeState);
    }
}
