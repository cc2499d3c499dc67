/*
 * Configures Entity Framework migrations for PluginDbContext, with automatic migrations on and a
 * fixed context key naming its history rows. Seed adds no data.
 */
namespace Resto.Front.Api.ZatcaCashRegSA.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<DAL.PluginDbContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            ContextKey = "Resto.Front.Api.ZatcaCashRegSA.DAL.PluginDbContext";
        }

        protected override void Seed(DAL.PluginDbContext context)
        {
        }
    }
}
