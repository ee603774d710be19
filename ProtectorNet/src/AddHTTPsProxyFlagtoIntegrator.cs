/*
 * Entity Framework migration adding a required HTTPSProxy flag to camera integrators; Down removes
 * it.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddHTTPsProxyFlagtoIntegrator : DbMigration
    {
        public override void Up()
        {
            // The SQL default of 0 fills existing rows, so the NOT NULL column can be added.
            AddColumn("dbo.CameraIntegrators", "HTTPSProxy", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.CameraIntegrators", "HTTPSProxy");
        }
    }
}
