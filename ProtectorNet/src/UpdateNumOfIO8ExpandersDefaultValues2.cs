/*
 * Applies the same non-null, default-0 definition to HardwarePanels.NumberOfIO8Expanders as
 * UpdateNumOfIO8ExpandersDefaultValues.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class UpdateNumOfIO8ExpandersDefaultValues2 : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.HardwarePanels", "NumberOfIO8Expanders", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            // Unlike that migration, this rollback reverts the column to a plain int that allows
            // nulls.
            AlterColumn("dbo.HardwarePanels", "NumberOfIO8Expanders", c => c.Int());
        }
    }
}
