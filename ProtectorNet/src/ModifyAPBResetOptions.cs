/*
 * Adds a ResetAPBDaily flag to dbo.Doors, makes Doors.APBTimeOut nullable, and removes
 * ResetAPBAtMidnight from dbo.HardwarePanels.
 */
namespace ProtectorNet 
{
	using System; 
	using System.Data.Entity.Migrations;
	 
	public partial class ModifyAPBResetOptions : DbMigration
	{ 
		public override void Up() 
		{ 
			AddColumn("dbo.Doors", "ResetAPBDaily", c => c.Boolean(nullable: false)); 
			AlterColumn("dbo.Doors", "APBTimeOut", c => c.Int(nullable: true)); 
			DropColumn("dbo.HardwarePanels", "ResetAPBAtMidnight"); 
		} 
		 
		public override void Down() 
		{
			// The re-added column is nullable, so every existing panel gets null there.
			AddColumn("dbo.HardwarePanels", "ResetAPBAtMidnight", c => c.Boolean());
			DropColumn("dbo.Doors", "ResetAPBDaily"); 
		} 
	} 
} 
