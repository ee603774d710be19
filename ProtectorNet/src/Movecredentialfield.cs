/*
 * Moves the non-null Disabled flag from dbo.Credentials to dbo.Cards with a default of false;
 * stored values are not copied, so every card starts at false. Down reverses the move the same
 * way.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Movecredentialfield : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Cards", "Disabled", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
            DropColumn("dbo.Credentials", "Disabled");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Credentials", "Disabled", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
            DropColumn("dbo.Cards", "Disabled");
        }
    }
}
