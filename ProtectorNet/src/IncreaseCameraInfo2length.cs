/*
 * Migration lifting the length limit on dbo.Cameras.CameraInfo2; Down restores the 512-character
 * cap.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IncreaseCameraInfo2length : DbMigration
    {
        public override void Up()
        {
            // String() without maxLength maps to nvarchar(max) by default.
            AlterColumn("dbo.Cameras", "CameraInfo2", c => c.String());
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Cameras", "CameraInfo2", c => c.String(maxLength: 512));
        }
    }
}
