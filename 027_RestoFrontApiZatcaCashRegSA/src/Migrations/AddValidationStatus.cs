namespace Resto.Front.Api.ZatcaCashRegSA.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.5.1")]
    public sealed class AddValidationStatus : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AddValidationStatus));

        string IMigrationMetadata.Id => "202608210909220_AddValidationStatus";

        string IMigrationMetadata.Source => null;

        string IMigrationMetadata.Target => Resources.GetString("Target");

        public override void Up()
        {
            AddColumn("dbo.EInvoices", "ValidationStatus", c => c.String(maxLength: 4000));
        }
        
        public override void Down()
        {
            DropColumn("dbo.EInvoices", "ValidationStatus");
        }
    }
}
