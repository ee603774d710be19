/*
 * Makes dbo.Sites.APBTimeOut nullable, so a site can hold no timeout value.
 */
namespace ProtectorNet 
{
	using System.Data.Entity.Migrations;
	 
	public partial class MakeAPBTimeoutOptional : DbMigration
	{ 
		public override void Up() 
		{
			AlterColumn("dbo.Sites", "APBTimeOut", c => c.Int(nullable: true));
		} 
		 
		public override void Down() 
		{ 
		} 
	} 
} 
