/*
 * Adds a non-null Indala37BitFormat flag to dbo.HardwarePanels, with existing panels defaulting to
 * 0 (false); Down drops it again.
 */
namespace ProtectorNet 
{
	using System; 
	using System.Data.Entity.Migrations;
	 
	public partial class AddIndala37bitformattopanel : DbMigration
	{ 
		public override void Up() 
		{ 
			AddColumn("dbo.HardwarePanels", "Indala37BitFormat", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0")); 
		} 
		 
		public override void Down() 
		{ 
			DropColumn("dbo.HardwarePanels", "Indala37BitFormat"); 
		} 
	} 
} 
