/*
 * Data-only migration that derives each site's new 36-bit and 37-bit card format bytes from the
 * old boolean flags on that site's panels, so the next migration can drop those flags.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class Migrateoldcardformatsettings : DbMigration
    {
        public override void Up()
        {
            // Only panels whose DeletedOn is null are counted. CardFormat36Bit becomes 1 when any
            // counted panel has the Vertex flag set. For 37 bits the Fairway test runs first: one
            // Fairway panel plus one Indala panel gives 1, Indala alone gives 2, and a site with
            // neither flag or no panels gives 0.
            Sql(@"
                    Update Sites
	                    set CardFormat36Bit =  case when 
		                    (SELECT COUNT(*) FROM HardwarePanels
		                     WHERE DeletedOn is null and SiteId = Sites.Id and
		                     Vertex36BitFormat = 1) > 0 then 1 else 0 end,
	                        CardFormat37Bit =  
		                    case when 
			                    (SELECT COUNT(*) FROM HardwarePanels
			                    WHERE DeletedOn is null and SiteId = Sites.Id and
			                    Fairway37BitFormat = 1) > 0 then 1 
		                    when
			                    (SELECT COUNT(*) FROM HardwarePanels
			                    WHERE DeletedOn is null and SiteId = Sites.Id and
			                    Indala37BitFormat = 1) > 0 then 2
		                    else 0 end
        ");
        }
        
        /// <summary>
        /// Empty, so a rollback leaves the site values as they are. Undoing the column-adding
        /// migration drops those columns anyway.
        /// </summary>
        public override void Down()
        {
        }
    }
}
