/*
 * Makes HardwarePanels.NumberOfIO8Expanders a non-null int that defaults to 0.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class UpdateNumOfIO8ExpandersDefaultValues : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.HardwarePanels", "NumberOfIO8Expanders", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
        }
        
        /// <summary>
        /// Down is empty, so a rollback leaves the column non-nullable with its default.
        /// </summary>
        public override void Down()
        {
        }
    }
}
