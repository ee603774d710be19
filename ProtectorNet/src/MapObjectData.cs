/*
 * Entity Framework migration that adds a nullable string column Data to MapObjects, and drops it
 * on rollback.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class MapObjectData : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MapObjects", "Data", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.MapObjects", "Data");
        }
    }
}
