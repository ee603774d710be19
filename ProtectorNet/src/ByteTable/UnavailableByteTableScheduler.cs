// Stand-in: ByteTableScheduler (ByteTableScheduler.cs, out of the build), which generates the door,
// elevator and IO panel tables. The commit holds neither the layouts of those tables nor their SQL,
// so for each panel this reports TableUpdateProcess_TableCreationError as an error, as
// ByteTableScheduler does when generation fails, and sends no table. Tables already in .prt files
// still go to a panel when it logs in.
using System;
using System.Threading.Tasks;
using log4net;
using ProtectorNet.CommServer;
using ProtectorNet.Db;

namespace ProtectorNet.ByteTable
{
    public class UnavailableByteTableScheduler : IByteTableScheduler
    {
        static readonly ILog log = LogManager.GetLogger(typeof (UnavailableByteTableScheduler));

        const string Reason = "Table generation is not part of this server";

        readonly IRealtimeNotificationReporter realtimeReporter = IOC.R<IRealtimeNotificationReporter>();

        public async Task GenerateTables(ITenantConfig config, uint verionNumber, params HardwarePanel[] panels)
        {
            foreach (HardwarePanel panel in panels)
            {
                log.ErrorFormat("No tables generated for panel {0}: {1}", panel.PanelMacAddress, Reason);
                await realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                    String.Format(TableUpdateMessages.TableUpdateProcess_TableCreationError, Reason), true);
            }
        }
    }
}
