namespace Resto.Front.Api.ZatcaCashRegSA.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    /// <summary>
    /// The first schema: the queued orders and their e-invoices (one invoice per order, sharing its key). The
    /// later migrations add the QR storage, the validation status and the stop-retry flag.
    /// </summary>
    public sealed class Initial : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Initial));

        string IMigrationMetadata.Id => "202606010000000_Initial";

        string IMigrationMetadata.Source => null;

        string IMigrationMetadata.Target => Resources.GetString("Target");

        public override void Up()
        {
            CreateTable(
                "dbo.Orders",
                c => new
                {
                    Id = c.Int(nullable: false, identity: true),
                    CompletedAt = c.DateTime(),
                    CreatedAt = c.DateTime(nullable: false),
                    OrderId = c.Guid(nullable: false),
                    IsRefund = c.Boolean(nullable: false),
                    PIH = c.String(maxLength: 4000),
                    Data = c.Binary(),
                    ChequeTask = c.Binary(),
                    Completed = c.Boolean(nullable: false),
                })
                .PrimaryKey(t => t.Id);

            CreateTable(
                "dbo.EInvoices",
                c => new
                {
                    Id = c.Int(nullable: false),
                    IsSent = c.Boolean(nullable: false),
                })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Orders", t => t.Id)
                .Index(t => t.Id);
        }

        public override void Down()
        {
            DropForeignKey("dbo.EInvoices", "Id", "dbo.Orders");
            DropIndex("dbo.EInvoices", new[] { "Id" });
            DropTable("dbo.EInvoices");
            DropTable("dbo.Orders");
        }
    }
}
