/*
 * Adds two non-null boolean columns, InputsInverted and OutputsNormallyClosed, to dbo.Elevators,
 * both defaulting to false so existing elevator rows stay valid; Down removes them.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddIONormallyClosedoptiontoelevator : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Elevators", "InputsInverted", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
            AddColumn("dbo.Elevators", "OutputsNormallyClosed", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            // Columns are dropped in reverse order of creation.
            DropColumn("dbo.Elevators", "OutputsNormallyClosed");
            DropColumn("dbo.Elevators", "InputsInverted");
        }
    }
}
