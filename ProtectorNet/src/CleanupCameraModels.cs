/*
 * Deletes four panel model rows outright. For eight old model names, it then moves each hardware
 * panel onto the paired new model and deletes the old row. Down is empty, so rolling back leaves
 * these data changes in place.
 */
using System.Data.Entity.Migrations;
using System.Collections.Generic;

namespace ProtectorNet
{
    public partial class CleanupCameraModels : DbMigration
    {
        public override void Up()
        {
            Sql("Delete From PanelModels where name ='POE-ODM-XW'");
            Sql("Delete From PanelModels where name ='POE-ODM-MW'");
            Sql("Delete From PanelModels where name ='VAX-ELV-64'");
            Sql("Delete From PanelModels where name ='VAX-IO-64'");

            var list = new [] {
                new KeyValuePair<string,string>("POE-ODM-X", "VAX-1D"),
                new KeyValuePair<string,string>("POE-ODM-M", "VAX-1D-REX"),
                new KeyValuePair<string,string>("POE-TDM", "VAX-2D"),

                new KeyValuePair<string,string>("POE-Aperio-2D", "VAX-APERIO-2"),
                new KeyValuePair<string,string>("POE-Aperio-4D", "VAX-APERIO-4"),
                new KeyValuePair<string,string>("POE-Aperio-8D", "VAX-APERIO-8"),

                new KeyValuePair<string,string>("POE-Elevator-64", "VAX-ELV-ENC8"),
                new KeyValuePair<string,string>("POE-IO-64", "VAX-IO-ENC8"),
            };

            foreach (var keyValue in list)
            {
                // Panels are repointed before the old model row is deleted, because the update
                // finds the old id by its name; for example, every panel on POE-TDM gets VAX-2D's
                // id. If the old name has no row, the where clause compares with null and no panel
                // changes.
                Sql("Update HardwarePanels set PanelModelId = (select id from PanelModels where name = '" + keyValue.Value + "') where PanelModelId = (select id from PanelModels where name = '" + keyValue.Key + "')");
                Sql("Delete From PanelModels where name = '" + keyValue.Key + "'");
            }
        }

        public override void Down()
        {

        }
    }
}
