/*
 * Adds two non-null settings to Partitions, and the defaults fill existing rows: EnableAutoUpdate
 * becomes true and AutoUpdateTimer becomes 15. Down drops both columns in reverse order of
 * creation.
 */
using System;
using System.Data.Entity.Migrations;

namespace ProtectorNet
{
    /// <summary>
    /// Add fields for Partition auto-update
    /// </summary>
    public partial class Addadditionalpartitioncolumns : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Partitions", "EnableAutoUpdate", c => c.Boolean(nullable: false, defaultValue: true));
            AddColumn("dbo.Partitions", "AutoUpdateTimer", c => c.Int(nullable: false, defaultValue: 15));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Partitions", "AutoUpdateTimer");
            DropColumn("dbo.Partitions", "EnableAutoUpdate");
        }
    }
}
