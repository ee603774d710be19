/*
 * Gives every partition fixed limits, since the UPDATE has no WHERE clause: MaxTimeZones 255 and
 * MaxHolidayGroups 50.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class UpdatePartitionMaxValues : DbMigration
    {
        public override void Up()
        {
            const int holidayGroupMax = 50;
            const int tzMax = 255;
            this.Sql(string.Format("Update dbo.Partitions Set MaxTimeZones={0}, MaxHolidayGroups={1}", tzMax, holidayGroupMax));
        }
        
        /// <summary>
        /// Down is empty, so rolling back keeps the values that were set.
        /// </summary>
        public override void Down()
        {
        }
    }
}
