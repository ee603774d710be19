using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;

namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class DbCorrection : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AlterColumn("dbo.Credentials", "Username", c => c.String(nullable: false, maxLength: 60));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Credentials", "Username", c => c.String(maxLength: 60));
        }

        string IMigrationMetadata.Id
        {
            get { return "201406021707417_Db Correction"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(DbCorrection));
    }
}
