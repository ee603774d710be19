/*
 * Migration giving the door and floor one-time-run time zone tables a nullable DeletedOn
 * timestamp, and removing both on Down.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.Entity.SqlServer;
using System.Resources;
    
namespace ProtectorNet
{
    public sealed partial class MakeOTRSoftdeleteable : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.DoorOneTimeRunTimeZones", "DeletedOn", c => c.DateTime());
            AddColumn("dbo.FloorOneTimeRunTimeZones", "DeletedOn", c => c.DateTime());
        }
        
        public override void Down()
        {
            // Down drops the columns in the reverse order of Up, and any stored DeletedOn values
            // are lost.
            DropColumn("dbo.FloorOneTimeRunTimeZones", "DeletedOn");
            DropColumn("dbo.DoorOneTimeRunTimeZones", "DeletedOn");
        }
    }
}
