namespace Resto.Front.Api.ZatcaCashRegSA.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.5.1")]
    public sealed class Add_QR_storage : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Add_QR_storage));

        string IMigrationMetadata.Id => "202607011353087_Add_QR_storage";

        string IMigrationMetadata.Source => null;

        string IMigrationMetadata.Target => Resources.GetString("Target");

        public override void Up()
        {
            CreateTable(
                "dbo.QRRecords",
                c => new
                {
                    Id = c.Int(nullable: false, identity: true),
                    OrderId = c.Guid(nullable: false),
                    Content = c.String(maxLength: 4000),
                })
                .PrimaryKey(t => t.Id);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.QRRecords");
        }
    }
}
