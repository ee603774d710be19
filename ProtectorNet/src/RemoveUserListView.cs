/*
 * Entity Framework migration that drops the vwUserList view on Up and, on Down, creates an object
 * with that name as a table keyed on UserId and CardId.
 */
namespace ProtectorNet
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class RemoveUserListView : DbMigration
    {
        public override void Up()
        {
            // The INFORMATION_SCHEMA check makes the drop a no-op when the view is absent, so Up
            // does not fail on databases that lack it.
            Sql(@"IF EXISTS (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_NAME = 'vwUserList') DROP VIEW vwUserList; ");
        }
        
        public override void Down()
        {
            // The composite key lets each UserId and CardId pair appear only once in the recreated
            // table.
            CreateTable(
                "dbo.vwUserList",
                c => new
                    {
                        UserId = c.Int(nullable: false),
                        CardId = c.Int(nullable: false),
                        EmployeeNumber = c.Int(nullable: false),
                        WorkLocation = c.String(),
                        DeviceName = c.String(),
                        CardTime = c.DateTime(),
                        FingerTime = c.DateTime(),
                        HasFace = c.Boolean(nullable: false),
                        HasFinger = c.Boolean(nullable: false),
                        HasCard = c.Boolean(nullable: false),
                        HasRFID = c.Boolean(nullable: false),
                        HasBarcode = c.Boolean(nullable: false),
                        CardType = c.String(maxLength: 100),
                        SubKey = c.String(),
                        AssignUserNumber = c.String(),
                        AssignDevice = c.String(),
                        AssignTime = c.String(),
                    })
                .PrimaryKey(t => new { t.UserId, t.CardId });
            
        }
    }
}
