namespace Resto.Front.Api.ZatcaCashRegSA.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.5.1")]
    public sealed class Add_QR_fields : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Add_QR_fields));

        string IMigrationMetadata.Id => "202607201313297_Add_QR_fields";

        string IMigrationMetadata.Source => null;

        string IMigrationMetadata.Target => Resources.GetString("Target");

        public override void Up()
        {
            AddColumn("dbo.QRRecords", "CreatedAt", c => c.DateTime(nullable: false));
            AddColumn("dbo.QRRecords", "IsSent", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.QRRecords", "IsSent");
            DropColumn("dbo.QRRecords", "CreatedAt");
        }
    }
}
