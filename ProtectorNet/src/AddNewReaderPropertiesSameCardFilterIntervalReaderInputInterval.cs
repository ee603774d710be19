/*
 * Entity Framework migration that adds two non-null integer columns to the Readers table, and on
 * rollback removes them again in reverse order.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class AddNewReaderPropertiesSameCardFilterIntervalReaderInputInterval : DbMigration
    {
        public override void Up()
        {
            // Existing reader rows need a value for a non-null column, so they get 0 here and 5000
            // in ReaderInputInterval.
            AddColumn("dbo.Readers", "SameCardFilterInterval", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AddColumn("dbo.Readers", "ReaderInputInterval", c => c.Int(nullable: false, defaultValue: 5000, defaultValueSql: "5000"));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Readers", "ReaderInputInterval");
            DropColumn("dbo.Readers", "SameCardFilterInterval");
        }
    }
}
