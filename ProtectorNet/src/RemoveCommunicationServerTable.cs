/*
 * Moves each customer's communication server address and port onto the Customers table, then
 * removes the CommunicationServers table. Up adds the two columns as nullable, fills them from the
 * server rows, makes them non-null, and only then drops the table's keys, indexes and the table
 * itself. Down rebuilds the table and its keys but copies no values back, so the recreated table
 * starts empty.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemoveCommunicationServerTable : DbMigration
    {
        /// <summary>
        /// The order matters here: the customer columns must exist and be filled before the table
        /// their values come from is dropped.
        /// </summary>
        public override void Up()
        {
            // The column starts nullable so it can be added to rows that already exist without a
            // default value; the change to non-null comes after the copy.
            AddColumn("dbo.Customers", "ServerAddress", c => c.String(nullable: true, maxLength: 64));
            // Existing rows take 9876 when the column is added. The copy below then overwrites it,
            // keeping 9876 if no server row is found.
            AddColumn("dbo.Customers", "ServerPort", c => c.Int(nullable: true, defaultValue: 9876, defaultValueSql: "9876"));

			// Every customer gets the address from its own non-deleted server row, matched on
			// CustomerId. If no such row exists, the address becomes empty and the port keeps
			// its current value, so the non-null change below succeeds.
			Sql("Update Customers Set ServerAddress = isnull((select top 1 cs.ServerAddress from dbo.CommunicationServers cs where cs.CustomerId = Customers.Id and cs.DeletedOn is null), '')");
			// For example, a customer whose server row has port 1234 gets 1234, and a customer
			// with no matching row keeps 9876.
			Sql("Update Customers Set ServerPort = isnull((select top 1 cs.ServerPort from dbo.CommunicationServers cs where cs.CustomerId = Customers.Id and cs.DeletedOn is null), ServerPort)");

			// Making a column non-null fails if any row still holds NULL, and the two updates
			// above leave none. With no maxLength given, the 64-character limit set when the
			// column was added is not kept.
			AlterColumn("dbo.Customers", "ServerAddress", c => c.String(nullable: false));
			AlterColumn("dbo.Customers", "ServerPort", c => c.Int(nullable: false));

			// The foreign keys and their indexes are removed before the table, the reverse of the
			// order Down adds them in.
			DropForeignKey("dbo.CommunicationServers", "CredentialsId", "dbo.Credentials");
            DropForeignKey("dbo.CommunicationServers", "CustomerId", "dbo.Customers");
            DropIndex("dbo.CommunicationServers", new[] { "CredentialsId" });
            DropIndex("dbo.CommunicationServers", new[] { "CustomerId" });
            DropTable("dbo.CommunicationServers");
        }
        
        public override void Down()
        {
            // The table is created with only its primary key, and its indexes and foreign keys are
            // added later in this method.
            CreateTable(
                "dbo.CommunicationServers",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ProtectionStatus = c.String(nullable: false, maxLength: 60),
                        ServerAddress = c.String(maxLength: 255),
                        ServerPort = c.Int(nullable: false),
                        ForceInterval = c.Int(nullable: false),
                        DateTimeSyncInterval = c.Int(nullable: false),
                        UpdateDownloadInterval = c.Int(nullable: false),
                        KeepAliveInterval = c.Int(nullable: false),
                        UploadClockInClockOut = c.Boolean(nullable: false),
                        ICMPInterval = c.Int(nullable: false),
                        MaintenanceUser = c.String(maxLength: 15),
                        UpdateVersion = c.Int(nullable: false),
                        MessageBoxTitle = c.Int(),
                        MessageBoxText = c.Int(nullable: false),
                        CommunicationId = c.Int(nullable: false),
                        UpdateId = c.Int(nullable: false),
                        UpdatePullDownload = c.Int(nullable: false),
                        CustomerId = c.Int(nullable: false),
                        Name = c.String(nullable: false, maxLength: 64),
                        ServerType = c.Int(nullable: false),
                        DeletedOn = c.DateTime(),
                        Timestamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                        CredentialsId = c.Int(),
                        Revision = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            DropColumn("dbo.Customers", "ServerPort");
            DropColumn("dbo.Customers", "ServerAddress");
            // Each index on a foreign key column is created before the constraint on that column.
            CreateIndex("dbo.CommunicationServers", "CustomerId");
            CreateIndex("dbo.CommunicationServers", "CredentialsId");
            AddForeignKey("dbo.CommunicationServers", "CustomerId", "dbo.Customers", "Id");
            AddForeignKey("dbo.CommunicationServers", "CredentialsId", "dbo.Credentials", "Id");
        }
    }
}
