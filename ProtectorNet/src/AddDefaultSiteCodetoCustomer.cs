/*
 * Adds a DefaultSiteCode integer column to Customers, and Down drops it again.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class AddDefaultSiteCodetoCustomer : DbMigration
    {
        public override void Up()
        {
            // No nullability is given, so the column is nullable and existing rows hold null.
            AddColumn("dbo.Customers", "DefaultSiteCode", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Customers", "DefaultSiteCode");
        }
    }
}
