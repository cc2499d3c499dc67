/*
 * Registers the SQL Server Compact 4.0 provider services for Entity Framework contexts that use
 * this configuration.
 */
using System.Data.Entity;
using System.Data.Entity.SqlServerCompact;

namespace Resto.Front.Api.ZatcaCashRegSA.DAL;

internal class DBContextConfig : DbConfiguration
{
    public DBContextConfig()
    {
        SetProviderServices("System.Data.SqlServerCe.4.0", SqlCeProviderServices.Instance);
    }
}
