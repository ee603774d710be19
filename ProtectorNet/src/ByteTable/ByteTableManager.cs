/*
 * Stores per-panel tables as binary .prt files and reads them back. FormatAndWriteTable validates
 * a table collection, builds a formatter by reflection and writes its packets through
 * WriteTableToFile. ReadTableFromFile and GetVersionInfo parse the same layout: a 16-byte file
 * header, then for each packet a 32-byte header followed by its data. Files live under
 * PathToByteTableDirectory, in a TenantId subfolder when the tenant Id is not empty, and are named
 * panelId-tableId.prt, so the name alone identifies panel and table. ClearTableData deletes the
 * files for one panel or for all panels.
 */
using log4net;
using log4net.Layout;
using Microsoft.AspNet.SignalR;
using ProtectorNet.ByteTools;
using ProtectorNet.Db;
using ProtectorNet.Resources;
using ProtectorNet.CommServer;
using ProtectorNet.RealTime;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ProtectorNet.ByteTable
{
    public class ByteTableManager : IByteTableManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ByteTableManager));

        /// <summary>
        /// Used to report an IO failure when a table file can't be written.
        /// </summary>
        private IRealtimeNotificationReporter realtimeReporter = IOC.R<IRealtimeNotificationReporter>(true);
        private IPanelDataManager panelDataManager = IOC.R<IPanelDataManager>(true);

        private const string BYTE_TABLE_DIR = "WebServer/Data";
        /// <summary>
        /// File header: panel Id (4 bytes at offset 0), table type (2 at 4), packet count (4 at 6),
        /// version (4 at 10), then 2 padding bytes, 16 in all.
        /// </summary>
        private const int FILE_HEADER_LENGTH = 16;
        /// <summary>
        /// Packet header: number, bank, sector and size (4 bytes each at 0, 4, 8 and 12), then
        /// packet type, requires-response flag, success and failed response codes (one byte each at
        /// 16 to 19), then 12 padding bytes.
        /// </summary>
        private const int PACKET_HEADER_LENGTH = 32;
        private const byte EMPTY_BYTE = 0xFF;

        private IHubContext realtimeContext;
        public IHubContext RealtimeContext
        {
            get
            {
                // Fetched on first access and then cached for later calls.
                if (realtimeContext == null)
                {
                    realtimeContext = GlobalHost.ConnectionManager.GetHubContext<NotificationHub>();
                }
                return realtimeContext;
            }
        }

        public string PathToInstallation { get; set; }
        /// <summary>
        /// PathToInstallation must be set before this is read, because Path.Combine throws on null.
        /// </summary>
        public string PathToByteTableDirectory { get { return Path.Combine(PathToInstallation, BYTE_TABLE_DIR); } }

        public ByteTableManager(string pathToInstallation)
        {
            PathToInstallation = pathToInstallation;
        }

        /// <summary>
        /// Returns null when the folder is missing or holds no file for the panel. Panel Id and
        /// version come only from the first matching file's header, while every matching file adds
        /// an entry keyed by its table id.
        /// </summary>
        public async Task<PanelTableVersionInfo> GetVersionInfo(IPanelSession session)
        {
            var verInfo = new PanelTableVersionInfo();
            var count = 0;
            string pathToDir = PathToByteTableDirectory;

            if (session.Tenant.Id != Guid.Empty)
                pathToDir = Path.Combine(pathToDir, session.TenantId);

            if (!Directory.Exists(pathToDir))
            {
                return null;
            }

            // The pattern for panel 12 is "12-*.prt", so it matches "12-3.prt" but not
            // "120-3.prt".
            foreach(var file in Directory.EnumerateFiles(pathToDir, string.Format("{0}-*.prt", session.PanelId)))
            {
                //Get Key From First File to Verify Hardware
                var fileName = Path.GetFileName(file);
                if (count == 0)
                {
                    using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        var header = new byte[FILE_HEADER_LENGTH];
                        await fs.ReadAsync(header, 0, FILE_HEADER_LENGTH);
                        uint pID = BitConverter.ToUInt32(header, 0);
                        var tID = BitConverter.ToUInt16(header, 4);
                        var packetCount = BitConverter.ToInt32(header, 6);
                        uint versionNumber = BitConverter.ToUInt32(header, 10);

                        verInfo.PanelId = pID;
                        verInfo.VersionNumber = versionNumber;
                    }
                }
                // Splitting "12-3.prt" on '-' and '.' gives ["12", "3", "prt"], so index 1 is
                // table id 3; a middle part that isn't a number throws here.
                var tableId = Convert.ToUInt16(fileName.Split('-', '.')[1]);
                verInfo.TableInfo.Add(tableId, new PanelSpecificTableInfo() { PathToTable = file });

                count++;
            }
            if (count == 0)
                return null;

            return verInfo;
        }

        /// <summary>
        /// Each overload casts its enum to the ushort table type used in the file name.
        /// </summary>
        public async Task<ByteTableData> GetTableData(IPanelSession session, DoorPanelTables panelTable)
        {
            return await this.ReadTableFromFile(session, (ushort)panelTable);
        }

        public async Task<ByteTableData> GetTableData(IPanelSession session, IOPanelTables panelTable)
        {
            return await this.ReadTableFromFile(session, (ushort)panelTable);
        }

        public async Task<ByteTableData> GetTableData(IPanelSession session, ElevatorPanelTables panelTable)
        {
            return await this.ReadTableFromFile(session, (ushort)panelTable);
        }

        /// <summary>
        /// Validates first, and on any failed result writes nothing and returns those results. FT
        /// needs a public constructor taking a uint, called with the panel Id. Exceptions from
        /// formatting or writing are caught and returned as one ValidationResult holding the
        /// message.
        /// </summary>
        public async Task<PanelSpecificTableInfo> FormatAndWriteTable<FT, DT, TT>(ITenantConfig config, Customer customer, HardwarePanel panel, uint versionNumber, DT data, ushort tableType)
            where FT : TableFormatter<TT, DT> where DT : TableCollection<TT> where TT : IValidatableObject
        {
            var results = new PanelSpecificTableInfo();

            var ctx = new ValidationContext(this);
            var validationResult = data.Validate(ctx);
            // ValidationResult.Success is null, so this checks that every result is Success.
            if (!validationResult.Where(a => a != ValidationResult.Success).Any())
            {
                var constructor = typeof(FT).GetConstructor(new[] { typeof(uint) });
                if (constructor == null)
                {
                    // Thrown outside the try, so it reaches the caller instead of becoming a
                    // validation result.
                    throw new InvalidOperationException("Type " + typeof(FT).Name + " does not contain an appropriate constructor");
                }

                try
                {
                    var formatter = constructor.Invoke(new object[] { (uint)panel.Id }) as FT;
                    formatter.PopulateDataArray(customer, data);

                    // A path comes back even when the write hit an IOException, because
                    // WriteTableToFile reports that error and doesn't rethrow it.
                    results.PathToTable = await WriteTableToFile(config, panel, tableType, versionNumber, formatter.GetTablePackets());
                    return results;
                }
                catch (Exception ex)
                {
                    results.ValidationResults.Add(new ValidationResult(ex.Message));
                    return results;
                }
            }
            results.ValidationResults = validationResult.ToList();
            return results;
        }

        /// <summary>
        /// Deletes this panel's files in the tenant folder, each on its own task. Errors from a
        /// single delete or from a missing folder are swallowed, so the call doesn't throw.
        /// </summary>
        public async Task ClearTableData(ITenantConfig config, uint panelId)
        {
            try
            {
                var pathToDir = PathToByteTableDirectory;
                if (config.Tenant.Id != Guid.Empty)
                    pathToDir = Path.Combine(pathToDir, config.TenantId);
                var dir = new DirectoryInfo(pathToDir);
                foreach (var file in dir.EnumerateFiles(string.Format("{0}-*.prt", panelId)))
                {
                    try
                    {
                        await Task.Factory.StartNew(() => file.Delete());
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Only .prt files directly in the base folder are deleted; EnumerateFiles with a pattern
        /// searches the top folder only, so tenant subfolders are left as they are.
        /// </summary>
        public async Task ClearTableData()
        {
            try
            {
                var dir = new DirectoryInfo(PathToByteTableDirectory);
                foreach (var file in dir.EnumerateFiles("*.prt"))
                {
                    try
                    {
                        await Task.Factory.StartNew(() => file.Delete());
                    }
                    catch { }
                }
            }
            catch { }
        }


        #region Private Members

        /// <summary>
        /// Logs a warning and returns null when the file is absent. Otherwise it reads the header
        /// and then packetCount records one after another, each record starting right after the
        /// previous one's data, as WriteTableToFile lays them out.
        /// </summary>
        private async Task<ByteTableData> ReadTableFromFile(IPanelSession session, ushort tableType)
        {
            // The session picks the tenant folder, the same way GetVersionInfo does.
            var path = GetFullFilePath(session, tableType, session.PanelId);
            if (!File.Exists(path))
            {
                log.WarnFormat("Attempted to open file {0} for panel {1} but no file was found", path, session.PanelId);
                return null;
            }

            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                var result = new ByteTableData();
                var header = new byte[FILE_HEADER_LENGTH];
                await fs.ReadAsync(header, 0, FILE_HEADER_LENGTH);
                var pID = BitConverter.ToUInt32(header, 0);
                var tID = BitConverter.ToUInt16(header, 4);
                var packetCount = BitConverter.ToInt32(header, 6);
                var versionNumber = BitConverter.ToUInt32(header, 10);

                result.PanelId = pID;
                result.TableType = tID;
                result.Packets = new List<TablePacket>(packetCount);
                result.Verison = versionNumber;

                for (var i = 0; i < packetCount; i++)
                {
                    var packetHeader = new byte[PACKET_HEADER_LENGTH];
                    await fs.ReadAsync(packetHeader, 0, PACKET_HEADER_LENGTH);
                    var packetNumber = BitConverter.ToUInt32(packetHeader, 0);
                    var bankNumber = BitConverter.ToUInt32(packetHeader, 4);
                    var sectorNumber = BitConverter.ToUInt32(packetHeader, 8);
                    var packetSize = BitConverter.ToInt32(packetHeader, 12);
                    var packetType = (ServerPacketType)packetHeader[16];
                    var requiresResponse = packetHeader[17];
                    // A zero byte maps to null; any other value is cast to PanelPacketType.
                    var successResponse = packetHeader[18] == 0 ? (PanelPacketType?)null : (PanelPacketType)packetHeader[18];
                    var failedResponse = packetHeader[19] == 0 ? (PanelPacketType?)null : (PanelPacketType)packetHeader[19];

                    var packetData = new byte[packetSize];
                    await fs.ReadAsync(packetData, 0, packetSize);
                    // Every packet gets the panel Id from the file header.
                    result.Packets.Add(new TablePacket(packetData, bankNumber, sectorNumber, pID, packetType, successResponse, failedResponse, packetNumber));
                }
                return result;
            }
        }


        /// <summary>
        /// Call For Realtime Notification
        /// </summary>
        private void TableUpdateRealtimeNotification(HardwarePanel panel, string message, bool isError = false)
        {
            // Sends tableUpdateStatus to the partition and customer groups with the MAC address in
            // upper case; the dynamic call is resolved by SignalR at run time.
            RealtimeContext.Clients.Groups(new List<string>() { "partition::" + panel.PartitionId, "customer::" + panel.CustomerId }).tableUpdateStatus(panel.PanelMacAddress.ToUpper(), message, isError);
        }

        private async Task<string> WriteTableToFile(ITenantConfig config, HardwarePanel panel, ushort tableType, uint versionNumber, IEnumerable<TablePacket> packets)
        {
            var pathToWrite = GetFullFilePath(config, tableType, (uint)panel.Id);

            var pathToDir = PathToByteTableDirectory;
            if (config.Tenant.Id != Guid.Empty)
                pathToDir = Path.Combine(pathToDir, config.TenantId);

            // Creates the tenant folder the first time a table is written for it.
            if (!Directory.Exists(pathToDir))
            {
                Directory.CreateDirectory(pathToDir);
            }


            try
            {
                // FileMode.Create truncates an existing file, so a rewrite replaces the old table
                // in full.
                using (var fs = new FileStream(pathToWrite, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    // With autoDispose false the writer only flushes, and the using block here
                    // closes the stream.
                    ByteWriter.WriteTo(this, fs, false, writer =>
                    {
                        // Header is 4+2+4+4+2 = 16 bytes, with padding in the writer's default
                        // 0xFF. packets is enumerated here and again below, so it must give the
                        // same packets both times or the count won't match the records.
                        writer.WriteInt(panel.Id)
                            .WriteShort(tableType)
                            .WriteInt(packets.Count())
                            .WriteInt(versionNumber)
                            .WritePadding(2);

                        foreach (var p in packets)
                        {
                            // 4 ints (16 bytes), 4 single bytes and 12 padding bytes make the
                            // 32-byte packet header.
                            writer
                                .WriteInt(p.PacketNumber)
                                .WriteInt(p.BankNumber)
                                .WriteInt(p.SectorNumber)
                                .WriteInt(p.PacketSize)
                                .WriteByte((byte)p.PacketType)
                                .WriteByte((byte)(p.RequiresReponse ? 1 : 0))
                                .WriteByte((byte)(p.SuccessfullResponse ?? PanelPacketType.NullPacket))
                                .WriteByte((byte)(p.FailedResponse ?? PanelPacketType.NullPacket))
                                .WritePadding(12);
                            // Exactly PacketSize bytes are copied, so PacketData must hold at
                            // least that many.
                            for (var i = 0; i < p.PacketSize; i++)
                            {
                                writer.WriteByte(p.PacketData[i]);
                            }
                        }


                    });

                    return pathToWrite;
                }
            }
            catch (IOException ioEx)
            {
                log.Error("Table Create Error", ioEx);
                // The failure goes to real-time clients with isError set, and the exception isn't
                // rethrown.
                await realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, string.Format(TableUpdateMessages.TableUpdateProcess_TableCreateFailedIOError), isError: true);
            }

            return pathToWrite;
        }


        private string GetFileName(ushort tableId, uint panelId)
        {
            // Panel 12 and table 3 give "12-3.prt".
            return string.Format("{0}-{1}.prt", panelId, tableId);
        }

        /// <summary>
        /// Adds the tenant subfolder only when the tenant Id is not empty, the same folder rule
        /// that the rest of the class uses.
        /// </summary>
        private string GetFullFilePath(ITenantConfig config, ushort tableId, uint panelId, uint versionNumber = 0)
        {
            if (config.Tenant.Id == Guid.Empty)
                return Path.Combine(PathToByteTableDirectory, GetFileName(tableId, panelId));

            return Path.Combine(PathToByteTableDirectory, config.TenantId, GetFileName(tableId, panelId));
        }
        #endregion
    }
}
