/*
 * Registers a migration whose Up and Down make no schema change.
 */
using System.Data.Entity.Migrations;

namespace ProtectorNet
{
    public partial class MakeHTZGIDonapgrequired : DbMigration
    {
        public override void Up()
        {
            
        }
        
        public override void Down()
        {
        
        }
    }
}
