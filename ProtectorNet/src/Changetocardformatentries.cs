using System;
using System.Data.Entity.Migrations;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace ProtectorNet
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class Changetocardformatentries : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Changetocardformatentries));

        string IMigrationMetadata.Id
        {
            get { return "201606301532282_Change to card format entries"; }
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
            AlterColumn("dbo.Sites", "CardFormat26Bit", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AlterColumn("dbo.Sites", "CardFormat32Bit", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AlterColumn("dbo.Sites", "CardFormat33Bit", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AlterColumn("dbo.Sites", "CardFormat34Bit", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AlterColumn("dbo.Sites", "CardFormat35Bit", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AlterColumn("dbo.Sites", "CardFormat36Bit", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AlterColumn("dbo.Sites", "CardFormat37Bit", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AlterColumn("dbo.HardwarePanels", "CardFormat26Bit", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AlterColumn("dbo.HardwarePanels", "CardFormat32Bit", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AlterColumn("dbo.HardwarePanels", "CardFormat33Bit", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AlterColumn("dbo.HardwarePanels", "CardFormat34Bit", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AlterColumn("dbo.HardwarePanels", "CardFormat35Bit", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AlterColumn("dbo.HardwarePanels", "CardFormat36Bit", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
            AlterColumn("dbo.HardwarePanels", "CardFormat37Bit", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.HardwarePanels", "CardFormat37Bit", c => c.Byte(nullable: false));
            AlterColumn("dbo.HardwarePanels", "CardFormat36Bit", c => c.Byte(nullable: false));
            AlterColumn("dbo.HardwarePanels", "CardFormat35Bit", c => c.Byte(nullable: false));
            AlterColumn("dbo.HardwarePanels", "CardFormat34Bit", c => c.Byte(nullable: false));
            AlterColumn("dbo.HardwarePanels", "CardFormat33Bit", c => c.Byte(nullable: false));
            AlterColumn("dbo.HardwarePanels", "CardFormat32Bit", c => c.Byte(nullable: false));
            AlterColumn("dbo.HardwarePanels", "CardFormat26Bit", c => c.Byte(nullable: false));
            AlterColumn("dbo.Sites", "CardFormat37Bit", c => c.Byte(nullable: false));
            AlterColumn("dbo.Sites", "CardFormat36Bit", c => c.Byte(nullable: false));
            AlterColumn("dbo.Sites", "CardFormat35Bit", c => c.Byte(nullable: false));
            AlterColumn("dbo.Sites", "CardFormat34Bit", c => c.Byte(nullable: false));
            AlterColumn("dbo.Sites", "CardFormat33Bit", c => c.Byte(nullable: false));
            AlterColumn("dbo.Sites", "CardFormat32Bit", c => c.Byte(nullable: false));
            AlterColumn("dbo.Sites", "CardFormat26Bit", c => c.Byte(nullable: false));
        }
    }
}
