/*
 * Entity Framework migration with empty Up and Down; applying or reverting changes no schema.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class RemoveAccessHistoryView : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
