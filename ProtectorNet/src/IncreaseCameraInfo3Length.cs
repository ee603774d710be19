/*
 * Migration widening dbo.Cameras.CameraInfo3 from 2048 to 8096 characters, still nullable; Down
 * restores the old limit.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class IncreaseCameraInfo3Length : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Cameras", "CameraInfo3", c => c.String(nullable: true, maxLength: 8096));
        }
        
        public override void Down()
        {
            // Shrinking to 2048 can fail if longer values were stored since Up.
            AlterColumn("dbo.Cameras", "CameraInfo3", c => c.String(maxLength: 2048));
        }
    }
}
