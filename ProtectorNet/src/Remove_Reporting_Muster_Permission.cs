/*
 * Up and Down are both empty, so applying or reverting it changes neither schema nor data.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class Remove_Reporting_Muster_Permission : DbMigration
    {
        public override void Up()
        {
           
        }
        
        public override void Down()
        {
        }
    }
}
