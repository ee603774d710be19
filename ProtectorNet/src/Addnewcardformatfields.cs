/*
 * Schema migration that gives both Sites and HardwarePanels one byte setting for each card bit
 * length (26, then 32 through 37), plus a boolean flag on each panel. Up adds the columns and Down
 * drops the same set in reverse order. The designer part of the class supplies the migration Id
 * and the stored target model.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Addnewcardformatfields : DbMigration
    {
        /// <summary>
        /// Every column is NOT NULL, so the explicit default is what lets the add succeed on tables
        /// that already hold rows. All existing sites and panels start at 0 or false.
        /// </summary>
        public override void Up()
        {
            // These are site-level values. The data migration with the next Id fills
            // CardFormat36Bit and CardFormat37Bit from the old panel flags, and the other five
            // stay 0.
            AddColumn("dbo.Sites", "CardFormat26Bit", c => c.Byte(nullable: false, defaultValue: (byte)0));
            AddColumn("dbo.Sites", "CardFormat32Bit", c => c.Byte(nullable: false, defaultValue: (byte)0));
            AddColumn("dbo.Sites", "CardFormat33Bit", c => c.Byte(nullable: false, defaultValue: (byte)0));
            AddColumn("dbo.Sites", "CardFormat34Bit", c => c.Byte(nullable: false, defaultValue: (byte)0));
            AddColumn("dbo.Sites", "CardFormat35Bit", c => c.Byte(nullable: false, defaultValue: (byte)0));
            AddColumn("dbo.Sites", "CardFormat36Bit", c => c.Byte(nullable: false, defaultValue: (byte)0));
            AddColumn("dbo.Sites", "CardFormat37Bit", c => c.Byte(nullable: false, defaultValue: (byte)0));
            // Boolean flag added beside each panel's own copies of the seven byte columns,
            // starting false on every existing panel.
            AddColumn("dbo.HardwarePanels", "OverrideSitesCardFormats", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.HardwarePanels", "CardFormat26Bit", c => c.Byte(nullable: false, defaultValue: (byte)0));
            AddColumn("dbo.HardwarePanels", "CardFormat32Bit", c => c.Byte(nullable: false, defaultValue: (byte)0));
            AddColumn("dbo.HardwarePanels", "CardFormat33Bit", c => c.Byte(nullable: false, defaultValue: (byte)0));
            AddColumn("dbo.HardwarePanels", "CardFormat34Bit", c => c.Byte(nullable: false, defaultValue: (byte)0));
            AddColumn("dbo.HardwarePanels", "CardFormat35Bit", c => c.Byte(nullable: false, defaultValue: (byte)0));
            AddColumn("dbo.HardwarePanels", "CardFormat36Bit", c => c.Byte(nullable: false, defaultValue: (byte)0));
            AddColumn("dbo.HardwarePanels", "CardFormat37Bit", c => c.Byte(nullable: false, defaultValue: (byte)0));
        }
        
        /// <summary>
        /// Drops exactly the fifteen columns that Up added, panels first and then sites, and
        /// discards whatever values they hold.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.HardwarePanels", "CardFormat37Bit");
            DropColumn("dbo.HardwarePanels", "CardFormat36Bit");
            DropColumn("dbo.HardwarePanels", "CardFormat35Bit");
            DropColumn("dbo.HardwarePanels", "CardFormat34Bit");
            DropColumn("dbo.HardwarePanels", "CardFormat33Bit");
            DropColumn("dbo.HardwarePanels", "CardFormat32Bit");
            DropColumn("dbo.HardwarePanels", "CardFormat26Bit");
            DropColumn("dbo.HardwarePanels", "OverrideSitesCardFormats");
            DropColumn("dbo.Sites", "CardFormat37Bit");
            DropColumn("dbo.Sites", "CardFormat36Bit");
            DropColumn("dbo.Sites", "CardFormat35Bit");
            DropColumn("dbo.Sites", "CardFormat34Bit");
            DropColumn("dbo.Sites", "CardFormat33Bit");
            DropColumn("dbo.Sites", "CardFormat32Bit");
            DropColumn("dbo.Sites", "CardFormat26Bit");
        }
    }
}
