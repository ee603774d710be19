/*
 * Makes the InsideAreaId and OutsideAreaId columns on Doors required while keeping both as foreign
 * keys to Areas; Down makes them nullable again.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class MakeAreaIdRequiredonDoor : DbMigration
    {
        public override void Up()
        {
            // Up fails if any door still has a null area; SetupDefaultAreas, whose Id sorts
            // earlier, fills those in first for doors whose panel's site has an area 0.
            DropForeignKey("dbo.Doors", "InsideAreaId", "dbo.Areas");
            DropForeignKey("dbo.Doors", "OutsideAreaId", "dbo.Areas");
            AlterColumn("dbo.Doors", "InsideAreaId", c => c.Int(nullable: false));
            AlterColumn("dbo.Doors", "OutsideAreaId", c => c.Int(nullable: false));
            AddForeignKey("dbo.Doors", "InsideAreaId", "dbo.Areas", "Id");
            AddForeignKey("dbo.Doors", "OutsideAreaId", "dbo.Areas", "Id");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Doors", "OutsideAreaId", "dbo.Areas");
            DropForeignKey("dbo.Doors", "InsideAreaId", "dbo.Areas");
            AlterColumn("dbo.Doors", "OutsideAreaId", c => c.Int());
            AlterColumn("dbo.Doors", "InsideAreaId", c => c.Int());
            AddForeignKey("dbo.Doors", "OutsideAreaId", "dbo.Areas", "Id");
            AddForeignKey("dbo.Doors", "InsideAreaId", "dbo.Areas", "Id");
        }
    }
}
