/*
 * Adds an integer IntegratorFlags column defaulting to 0 to dbo.CameraIntegrators, and switches
 * CameraAssociations.CameraPreset between int and string by copying through a temporary column.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CameraPresetandIntegratorFlags : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.CameraIntegrators", "IntegratorFlags", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));

            // The type change goes add, copy, drop, rename so preset values survive; for example
            // 12 becomes '12'. CONVERT to VARCHAR without a length allows 30 characters.
            AddColumn("dbo.CameraAssociations", "CameraPresetTemp", c => c.String());
            Sql("UPDATE dbo.CameraAssociations SET CameraPresetTemp = CONVERT(VARCHAR, CameraPreset)");
            DropColumn("dbo.CameraAssociations", "CameraPreset");
            RenameColumn("dbo.CameraAssociations", "CameraPresetTemp", "CameraPreset");
        }
        
        public override void Down()
        {
            DropColumn("dbo.CameraIntegrators", "IntegratorFlags");

            AddColumn("dbo.CameraAssociations", "CameraPresetTemp", c => c.Int());
            // CONVERT to INT fails on any preset text that is not a whole number, which stops the
            // downgrade.
            Sql("UPDATE dbo.CameraAssociations SET CameraPresetTemp = CONVERT(INT, CameraPreset)");
            DropColumn("dbo.CameraAssociations", "CameraPreset");
            RenameColumn("dbo.CameraAssociations", "CameraPresetTemp", "CameraPreset");
        }
    }
}
