/*
 * Adds a ResetAPBAtMidnight flag to hardware panels; Down removes it.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddAPBColumntoDoorPanel : DbMigration
    {
        public override void Up()
        {
            // The default 0 gives existing rows false, as the column is non-nullable.
            AddColumn("dbo.HardwarePanels", "ResetAPBAtMidnight", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.HardwarePanels", "ResetAPBAtMidnight");
        }
    }
}
