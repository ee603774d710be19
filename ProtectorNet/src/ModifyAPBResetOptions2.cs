/*
 * Adds an EnableAPBTimeOut flag to both doors and sites; Down drops both.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ModifyAPBResetOptions2 : DbMigration
    {
        public override void Up()
        {
            // Non-nullable with default 0, so every existing door and site row starts with false.
            AddColumn("dbo.Doors", "EnableAPBTimeOut", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
            AddColumn("dbo.Sites", "EnableAPBTimeOut", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            // Drops in the reverse order of Up.
            DropColumn("dbo.Sites", "EnableAPBTimeOut");
            DropColumn("dbo.Doors", "EnableAPBTimeOut");
        }
    }
}
