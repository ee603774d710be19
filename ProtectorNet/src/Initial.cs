/*
 * An Entity Framework migration whose Up and Down make no schema changes. It only supplies
 * migration metadata: a fixed id, plus source and target model snapshots read from the resources
 * tied to this class.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace ProtectorNet
{
    public sealed class Initial : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Initial));

        string IMigrationMetadata.Id
        {
            // Entity Framework orders migrations by id, so the leading timestamp digits place this
            // one before later migrations.
            get { return "201309191931355_Initial"; }
        }

        string IMigrationMetadata.Source
        {
            get { return Resources.GetString("Source"); }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
        }

        public override void Down()
        {
        }
    }
}
