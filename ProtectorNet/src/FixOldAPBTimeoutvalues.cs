namespace ProtectorNet
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class FixOldAPBTimeoutvalues : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(FixOldAPBTimeoutvalues));
        
        string IMigrationMetadata.Id
        {
            get { return "201607041855029_Fix Old APB Timeout values"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            Sql("Update Doors set APBTimeOut = 30 where APBTimeOut is not null and APBTimeOut < 30");
        }
        
        public override void Down()
        {
        }
    }
}
