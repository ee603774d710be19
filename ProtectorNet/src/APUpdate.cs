/*
 * Adds a required binary AKey column to Customers and a non-null integer Salt column to
 * ActionPlans (existing rows get 0), filling AKey for existing customers before making it
 * non-nullable.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Security.Cryptography;
    
    public partial class APUpdate : DbMigration
    {
        public override void Up()
        {
           AddColumn("dbo.Customers", "AKey", c => c.Binary(nullable: true));
           AddColumn("dbo.ActionPlans", "Salt", c => c.Int(nullable: false, defaultValue: 0, defaultValueSql: "0"));
           var bytes = new byte[16];
           using (var rng = RandomNumberGenerator.Create())
           {
               rng.GetBytes(bytes);
           }
           // BitConverter gives hyphen-separated hex pairs; removing the hyphens yields a 0x
           // binary literal, so every existing customer row gets the same 16 bytes.
           var sql = "Update Customers Set Akey=0x" + BitConverter.ToString(bytes).Replace("-", "");
           Sql(sql);
           // This must come after the update, since any AKey left null would make the alter fail.
           AlterColumn("dbo.Customers", "AKey", c => c.Binary(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ActionPlans", "Salt");
            DropColumn("dbo.Customers", "AKey");
        }
    }
}
