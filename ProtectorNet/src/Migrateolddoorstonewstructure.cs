/*
 * Entity Framework migration whose Up sets the Discriminator column of every Doors row to 'Door'.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class Migrateolddoorstonewstructure : DbMigration
    {
        public override void Up()
        {
            Sql("Update Doors set [Discriminator] = 'Door'");
        }
        
        /// <summary>
        /// Reverting runs no SQL, so the Discriminator values written by Up stay.
        /// </summary>
        public override void Down()
        {
        }
    }
}
