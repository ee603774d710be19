/*
 * Seeds an area numbered 0 for each site lacking one, then fills each door's null inside or
 * outside area with its panel's site's area 0; Down is empty, so the seeded rows stay.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class SetupDefaultAreas : DbMigration
    {
        public override void Up()
        {
            // The left join keeps only sites without an area 0, so a rerun adds nothing; with
            // sites 1 and 2 where only site 2 has one, a single row is inserted for site 1.
            Sql(@"INSERT INTO Areas (Name, Description,AreaNumber,SiteId,PartitionId)
	                Select 
		                'No Area',
		                'Represents the area outside user defined anti-passback areas',
		                0,
		                Sites.Id,
		                Sites.PartitionId 
	                from Sites LEFT JOIN
	                     Areas on areas.SiteId = Sites.Id and Areas.AreaNumber = 0
	                where Areas.Id is null");

            // A door changes only if its panel, site and area 0 all join, and a side that already
            // has an area keeps it.
            Sql(@"MERGE INTO DOORS
                    USING (
	                    Select
		                    d.Id as DoorId,
		                    case when d.InsideAreaId is not null then d.InsideAreaId else a.Id end as InsideAreaId,
		                    case when d.OutsideAreaId is not null then d.OutsideAreaId else a.Id end as OutsideAreaId
	                    FROM 
		                    Doors d INNER JOIN
		                    HardwarePanels p ON p.Id = d.ParentPanelId INNER JOIN
		                    Sites s ON s.Id = p.SiteId INNER JOIN
		                    Areas a ON a.AreaNumber = 0 and a.SiteId = s.Id
	                    Where
		                    d.InsideAreaId is null or
		                    d.OutsideAreaId is null) as iq
                    ON iq.DoorId = Doors.Id
                    WHEN MATCHED THEN
	                    UPDATE SET
		                    InsideAreaId = iq.InsideAreaId,
		                    OutsideAreaId = iq.OutsideAreaId;");
        }
        
        public override void Down()
        {
        }
    }
}
