/*
 * Makes ResetAPBAtMidnight on hardware panels nullable, keeping its default of 0.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class FixAPBResetDefaultValues : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.HardwarePanels", "ResetAPBAtMidnight", c => c.Boolean(nullable: true, defaultValue: false, defaultValueSql: "0"));
        }
        
        /// <summary>
        /// Left empty, so a rollback keeps the column nullable.
        /// </summary>
        public override void Down()
        {
        }
    }
}
