/*
 * Adds a non-null PendingChanges flag to Partitions, with existing rows set to false by the
 * default, and Down drops that column again.
 */
using System;
using System.Data.Entity.Migrations;

namespace ProtectorNet
{
    /// <summary>
    /// Add field for pending partition changes
    /// </summary>
    public partial class AddChangesPendingtoPartition : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Partitions", "PendingChanges", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Partitions", "PendingChanges");
        }
    }
}
