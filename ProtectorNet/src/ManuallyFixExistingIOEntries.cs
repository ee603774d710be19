/*
 * Fills null or empty Discriminator values, marking input configuration rows as
 * ODMInputConfiguration and relay configuration rows as ODMRelayConfiguration.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class ManuallyFixExistingIOEntries : DbMigration
    {
        public override void Up()
        {
            Sql("Update dbo.PanelInputConfigurations set Discriminator = 'ODMInputConfiguration' where Discriminator is null or Discriminator = ''");
            Sql("Update dbo.PanelRelayConfigurations set Discriminator = 'ODMRelayConfiguration' where Discriminator is null or Discriminator = ''");
        }
        
        /// <summary>
        /// Down is empty, because which rows were null or empty is not recorded.
        /// </summary>
        public override void Down()
        {
        }
    }
}
