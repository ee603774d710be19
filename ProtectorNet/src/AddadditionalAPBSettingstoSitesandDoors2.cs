/*
 * Adds APB settings: a per-door override flag on dbo.Doors, and a timeout plus several option
 * flags on dbo.Sites, all non-null; Down removes them again.
 */
namespace ProtectorNet 
{
	using System; 
	using System.Data.Entity.Migrations;
	 
	public partial class AddadditionalAPBSettingstoSitesandDoors2 : DbMigration
	{ 
		public override void Up() 
		{ 
			// Unlike the Sites columns below, this column is declared without a default value.
			AddColumn("dbo.Doors", "OverrideSiteAPBSettings", c => c.Boolean(nullable: false)); 
			// Each Sites column carries a default of 0, so existing sites start with a timeout of
			// 0 and every APB flag off.
			AddColumn("dbo.Sites", "APBTimeOut", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0")); 
			AddColumn("dbo.Sites", "EnableAPB", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0")); 
			AddColumn("dbo.Sites", "APBReportUserLocation", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0")); 
			AddColumn("dbo.Sites", "APBIgnoreDoorContact", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0")); 
			AddColumn("dbo.Sites", "APBSoft", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0")); 
			AddColumn("dbo.Sites", "APBExcludeSecurity", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0")); 
			AddColumn("dbo.Sites", "APBExcludeSupervisor", c => c.Boolean(nullable: false, defaultValue: false, defaultValueSql: "0")); 
		} 
		 
		public override void Down() 
		{ 
			// Drops run in the exact reverse of the adds in Up, with the Sites columns first and
			// the Doors column last.
			DropColumn("dbo.Sites", "APBExcludeSupervisor"); 
			DropColumn("dbo.Sites", "APBExcludeSecurity"); 
			DropColumn("dbo.Sites", "APBSoft"); 
			DropColumn("dbo.Sites", "APBIgnoreDoorContact"); 
			DropColumn("dbo.Sites", "APBReportUserLocation"); 
			DropColumn("dbo.Sites", "EnableAPB"); 
			DropColumn("dbo.Sites", "APBTimeOut"); 
			DropColumn("dbo.Doors", "OverrideSiteAPBSettings"); 
		} 
	} 
} 
