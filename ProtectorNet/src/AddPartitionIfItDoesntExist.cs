/*
 * Seeds one partition named 'Default Partition' for the first customer row the query returns, only
 * when no partitions exist and at least one customer does; Down does nothing.
 */
namespace ProtectorNet
{
    using System.Data.Entity.Migrations;
    
    public partial class AddPartitionIfItDoesntExist : DbMigration
    {
        public override void Up()
        {
            Sql("if ((select count(*) from partitions) = 0 and (select count(*) from customers) > 0) INSERT INTO partitions (name, customerId) Values ('Default Partition', (select top 1 id from customers))");
        }
        
        public override void Down()
        {
        }
    }
}
