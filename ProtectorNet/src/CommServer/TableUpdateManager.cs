/*
 * Pushes configuration tables down to a connected panel session for door, elevator and IO panels.
 * Each SendUpdateRequestToPanel overload first calls its matching GatherTableDataForPanel. That
 * method loads the packets for every requested table from the byte table manager and, for the
 * panel config table, rewrites the AES mode byte and ciphered key in place and records the key on
 * the session. The overload then walks the ordered table list, builds an update command per table
 * from the gathered packets, sends it, and reports progress through the realtime reporter.
 * Creation and send failures are logged and passed to HandleRefusedCommand, which raises a
 * command-refused notification. A single table-version command follows the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using log4net;
using ProtectorNet.ByteTable;
using ProtectorNet.ByteTools;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ProtectorNet.Resources;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// The services are resolved into the fields at the end of the class when an instance is
    /// constructed. No other state is kept between calls, so each overload works only from its
    /// arguments, the panel session and those services.
    /// </summary>
    public class TableUpdateManager : ITableUpdateManager
    {
        /// <summary>
        /// pull and transmit data for each table we are prepared to send down
        /// 
        /// would like to use ICommand to provide a common interface, however
        /// it isn't quite enough to handle a strongly typed parameter, so what follows is
        /// some overly complicated code to work around the lack of contravariance in generics
        /// 
        /// changed this behavior to send through ICommand interface
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="tablesToUpdate"> table type and version id of the table</param>
        public async Task SendUpdateRequestToPanel(IPanelSession panel, IOrderedEnumerable<DoorPanelTables> tablesToUpdate, uint version)
        {
            // All table data is gathered before any command is built. This means the panel config
            // packet has already been rewritten for AES, and panel.NewKey set, before the first
            // Send. A table whose data could not be loaded is simply absent from this dictionary
            // rather than mapped to null.
            var data = await GatherTableDataForPanel(panel, tablesToUpdate);
            // One customer lookup is shared by every command built in the loop below and by the
            // closing version command.
            var customer = await panelDataManager.FindCustomer(panel, panel.CustomerId);
            // Commands go out in the caller's ordering of tablesToUpdate, one table at a time.
            // Each Send is awaited before the next table is handled.
            foreach (var table in tablesToUpdate)
            {
                IUpdateCommand comm = null;
                // Starts as true in this door path. Each missing-data branch and the creation
                // catch below set it to false, so a table is sent only when its branch built a
                // command without throwing.
                bool commandCreated = true;

                // hack to go around the scoping issue
                // the rest can use the command object for dispatch tho
                try
                {
                    switch (table)
                    {
                        case DoorPanelTables.DoorHolidayTimeZoneTable:
                            // Only tables present in the gathered data get a command. A missing
                            // entry is logged as a warning and skipped, without a refused-command
                            // notification in this door path.
                            if (data.Keys.Contains(table))
                            {
                                // The packets gathered for this table are handed to the command
                                // unchanged. The command carries the customer and panel it was
                                // built for.
                                comm = new UpdateDoorHtzTableCommand(customer, panel, data[table]);
                                // The status report is awaited inside the try, so if the reporter
                                // throws, the catch below runs with comm already set and the
                                // command is not sent.
                                await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            }
                            else
                            {
                                log.WarnFormat("Panel {0} expected to update table {1} but no data was received. skipping", panel.MacAddress, table);
                                commandCreated = false;
                            }
                            break;
                        case DoorPanelTables.DoorTimeZoneTable:
                            if (data.Keys.Contains(table))
                            {
                                comm = new UpdateDoorTzTableCommand(customer, panel, data[table]);
                                await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            }
                            else
                            {
                                log.WarnFormat("Panel {0} expected to update table {1} but no data was received. skipping", panel.MacAddress, table);
                                commandCreated = false;
                            }
                            break;
                        case DoorPanelTables.UserHolidayTimeZoneTable:
                            if (data.Keys.Contains(table))
                            {
                                comm = new UpdateUserHtzTableCommand(customer, panel, data[table]);
                                await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            }
                            else
                            {
                                log.WarnFormat("Panel {0} expected to update table {1} but no data was received. skipping", panel.MacAddress, table);
                                commandCreated = false;
                            }
                            break;
                        case DoorPanelTables.UserTimeZoneTable:
                            if (data.Keys.Contains(table))
                            {
                                comm = new UpdateUserTzTableCommand(customer, panel, data[table]);
                                await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            }
                            else
                            {
                                log.WarnFormat("Panel {0} expected to update table {1} but no data was received. skipping", panel.MacAddress, table);
                                commandCreated = false;
                            }
                            break;
                        case DoorPanelTables.UserHolidayGroupTable:
                            if (data.Keys.Contains(table))
                            {
                                comm = new UpdateUserHgTableCommand(customer, panel, data[table]);
                                await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            }
                            else
                            {
                                log.WarnFormat("Panel {0} expected to update table {1} but no data was received. skipping", panel.MacAddress, table);
                                commandCreated = false;
                            }
                            break;
                        case DoorPanelTables.DoorHolidayGroupTable:
                            if (data.Keys.Contains(table))
                            {
                                comm = new UpdateDoorHgTableCommand(customer, panel, data[table]);
                                await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            }
                            else
                            {
                                log.WarnFormat("Panel {0} expected to update table {1} but no data was received. skipping", panel.MacAddress, table);
                                commandCreated = false;
                            }
                            break;
                        case DoorPanelTables.DoorConfigTable:
                            if (data.Keys.Contains(table))
                            {
                                comm = new UpdateDoorConfigTableCommand(customer, panel, data[table]);
                                await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            }
                            else
                            {
                                log.WarnFormat("Panel {0} expected to update table {1} but no data was received. skipping", panel.MacAddress, table);
                                commandCreated = false;
                            }
                            break;
                        case DoorPanelTables.IOConfigTable:
                            if (data.Keys.Contains(table))
                            {
                                comm = new UpdateIOConfigTableCommand(customer, panel, data[table]);
                                await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            }
                            else
                            {
                                log.WarnFormat("Panel {0} expected to update table {1} but no data was received. skipping", panel.MacAddress, table);
                                commandCreated = false;
                            }
                            break;
                        case DoorPanelTables.ReaderConfigTable:
                            if (data.Keys.Contains(table))
                            {
                                comm = new UpdateReaderConfigTableCommand(customer, panel, data[table]);
                                await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            }
                            else
                            {
                                log.WarnFormat("Panel {0} expected to update table {1} but no data was received. skipping", panel.MacAddress, table);
                                commandCreated = false;
                            }
                            break;
                        case DoorPanelTables.UserTable:
                            if (data.Keys.Contains(table))
                            {
                                // The user-table command is built from the UserNameTable packets,
                                // which is why the UserNameTable case below sends nothing of its
                                // own. If UserNameTable was not gathered, the indexer throws
                                // KeyNotFoundException and the catch below reports a creation
                                // failure for this table.
                                comm = new UpdateDoorUserTableCommand(customer, panel, data[DoorPanelTables.UserNameTable]);
                                await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            }
                            else
                            {
                                log.WarnFormat("Panel {0} expected to update table {1} but no data was received. skipping", panel.MacAddress, table);
                                commandCreated = false;
                            }
                            break;
                        case DoorPanelTables.PanelConfigTable:
                            if (data.Keys.Contains(table))
                            {
                                comm = new UpdatePanelConfigTableCommand(customer, panel, data[table]);
                                await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            }
                            else
                            {
                                log.WarnFormat("Panel {0} expected to update table {1} but no data was received. skipping", panel.MacAddress, table);
                                commandCreated = false;
                            }
                            break;
                        case DoorPanelTables.UserNameTable:
                            // The name table's data rides with the UserTable command above. Here
                            // only the status is reported, and commandCreated is cleared so no
                            // second command is sent for it.
                            if (data.Keys.Contains(table))
                            {
                                // Nothing to do. Table data already queued up via UserTable above
                                commandCreated = false;
                                await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            }
                            else
                            {
                                log.WarnFormat("Panel {0} expected to update table {1} but no data was received. skipping", panel.MacAddress, table);
                                commandCreated = false;
                            }
                            break;
                        case DoorPanelTables.DoorOTZTable:
                            if (data.Keys.Contains(table))
                            {
                                comm = new UpdateDoorOTRTzTableCommand(customer, panel, data[table]);
                                await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            }
                            else
                            {
                                log.WarnFormat("Panel {0} expected to update table {1} but no data was received. skipping", panel.MacAddress, table);
                                commandCreated = false;
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // comm is non-null here only when the constructor succeeded and a later step
                    // threw, such as the status report. Otherwise the log falls back to naming the
                    // table.
                    var commType = comm != null ? comm.GetType().ToString().Split('.').Last() : "Unknown command for " + table;
                    log.ErrorFormat("Error Creating Command of Type {0}", commType, ex);
                    // The failure is reported to the realtime channel with the table and exception
                    // message before the refused-command notification is raised.
                    await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreateFailed, table, ex.Message));
                    commandCreated = false;
                    // comm may be null here. HandleRefusedCommand then notifies with the Null_Ack
                    // packet type instead of the command's own identifier.
                    await HandleRefusedCommand(panel, comm, CommandDeniedReason.UnknownError);
                    
                }
                // A failure in panel.Send is handled per table, so one failed send does not stop
                // the remaining tables from being tried.
                try
                {
                    // For a table with no matching case commandCreated is still true in this door path,
                    // so Send may receive a null command and the catch below can hit a
                    // NullReferenceException on comm.GetType().
                    if (commandCreated)
                        await panel.Send(comm);
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Error Sending Command of Type {0}", comm.GetType().ToString().Split('.').Last(), ex);
                    // The send failure is reported with the table and the exception message, then
                    // turned into a refused-command notification like a creation failure.
                    await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableSendFailed, table, ex.Message));
                    await HandleRefusedCommand(panel, comm, CommandDeniedReason.UnknownError);
                }
                    
                comm = null;
            }
            // The version command is sent after every table, including tables skipped or failed
            // above, and outside any try, so an exception here reaches the caller. The tables are
            // combined by summing their ushort values and casting the result back to the enum. For
            // example, two tables valued 0x01 and 0x04 give 0x05. A table listed twice is counted
            // twice in the sum.
            await panel.Send(new DoorHeresYourNewTableVersionCommand(customer, panel, (DoorPanelTables)tablesToUpdate.Sum(a => (ushort)a), version));
        }

        /// <summary>
        /// Send Elevator Table Updates, see the doors
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="tablesToUpdate"></param>
        /// <param name="version">The table version for the send tables</param>
        public async Task SendUpdateRequestToPanel(IPanelSession panel, IOrderedEnumerable<ElevatorPanelTables> tablesToUpdate, uint version)
        {
            // Same gather-then-send flow as the door overload, using the elevator table enum and
            // elevator-specific command types for the floor and device tables.
            var data = await GatherTableDataForPanel(panel, tablesToUpdate);
            var customer = await panelDataManager.FindCustomer(panel, panel.CustomerId);

            foreach (var table in tablesToUpdate)
            {
                IUpdateCommand comm = null;
                // Starts as false and is set only after the switch completes. A table with no
                // matching case, or one whose creation threw, therefore reaches the else branch
                // below.
                bool commandCreated = false;
                // hack to go around the scoping issue
                // the rest can use the command object for dispatch tho
                try
                {
                    switch (table)
                    {
                        case ElevatorPanelTables.UserHolidayGroupTable:
                            // Unlike the door path, the data dictionary is indexed without a
                            // Contains check. A table that was not gathered throws
                            // KeyNotFoundException, which the catch reports as a creation failure
                            // for that table.
                            comm = new UpdateUserHgTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                        case ElevatorPanelTables.DeviceConfigTable:
                            comm = new UpdateElevatorDeviceConfigBundleTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                        case ElevatorPanelTables.FloorHolidayGroupTable:
                            comm = new UpdateElevatorDeviceHGTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                        case ElevatorPanelTables.UserTimeZoneTable:
                            comm = new UpdateUserTzTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                        case ElevatorPanelTables.FloorHolidayTimeZoneTable:
                            comm = new UpdateElevatorFloorHTZTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                        case ElevatorPanelTables.UserHolidayTimeZoneTable:
                            comm = new UpdateUserHtzTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                        case ElevatorPanelTables.FloorOTZTable:
                            comm = new UpdateElevatorOTZTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                        case ElevatorPanelTables.FloorTimeZoneTable:
                            comm = new UpdateElevatorFloorTZTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                        case ElevatorPanelTables.PanelConfigTable:
                            comm = new UpdatePanelConfigTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                        case ElevatorPanelTables.UserTable:
                            comm = new UpdateElevatorUserTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                        case ElevatorPanelTables.UserFloorTable:
                            comm = new UpdateElevatorUserFloorTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                    }
                    // comm stays null when the table matched no case, which leaves commandCreated
                    // false.
                    commandCreated = (comm != null);
                }
                catch (Exception ex)
                {
                    // comm is non-null only if construction succeeded and the status report threw.
                    // Otherwise the log names the table instead of a command type.
                    var commType = comm != null ? comm.GetType().ToString().Split('.').Last() : "Unknown command for " + table;
                    log.ErrorFormat("Error Creating Command of Type {0}", commType, ex);
                    await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreateFailed, table, ex.Message));
                    // This notification covers the creation failure itself. Because commandCreated
                    // is still false, the else branch below also calls HandleRefusedCommand for
                    // the same table.
                    await HandleRefusedCommand(panel, comm, CommandDeniedReason.UnknownError);
                }
                try
                {
                    if (commandCreated)
                    {
                        await panel.Send(comm);
                    }
                    else
                    {
                        // Reached for a table with no matching case or a failed creation. comm is
                        // null in both cases, so the notification carries the Null_Ack packet
                        // type.
                        await HandleRefusedCommand(panel, comm, CommandDeniedReason.UnknownError);
                    }
                }
                catch (Exception ex)
                {
                    // Reached only when commandCreated was true, so comm is non-null and its type
                    // name can be read.
                    log.ErrorFormat("Error Sending Command of Type {0}", comm.GetType().ToString().Split('.').Last(), ex);
                    await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableSendFailed, table, ex.Message));
                    await HandleRefusedCommand(panel, comm, CommandDeniedReason.UnknownError);
                }
                comm = null;
            }
            // The elevator tables are summed and cast the same way as in the door path. The
            // version command is sent even if some tables failed, and it is outside any try.
            await panel.Send(new ElevatorHeresYourNewTableVersionCommand(customer, panel, (ElevatorPanelTables)tablesToUpdate.Sum(a => (ushort)a), version));
        }

        /// <summary>
        /// TableUpdateManager to send updated tables to the passed panel, the panel record knows what type of panel it is.
        /// </summary>
        /// <param name="version">The table version of the pending tables</param>
        public async Task SendUpdateRequestToPanel(IPanelSession panel, IOrderedEnumerable<IOPanelTables> tablesToUpdate, uint version)
        {
            // Same flow again for IO panels, with IO command types for the input and output time
            // zone tables and the device tables.
            var data = await GatherTableDataForPanel(panel, tablesToUpdate);
            var customer = await panelDataManager.FindCustomer(panel, panel.CustomerId);

            foreach (var table in tablesToUpdate)
            {
                IUpdateCommand comm = null;
                bool commandCreated = false;
                // hack to go around the scoping issue
                // the rest can use the command object for dispatch tho
                try
                {
                    // As in the elevator path, data[table] is indexed directly, so an ungathered
                    // table throws into the catch below. A table with no case here leaves comm
                    // null and is skipped silently, with no send and no notification.
                    switch (table)
                    {
                        case IOPanelTables.PanelConfigTable:
                            comm = new UpdatePanelConfigTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                        case IOPanelTables.DeviceConfigTable:
                            comm = new UpdateIODeviceConfigBundleTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                        case IOPanelTables.InputTZTable:
                            comm = new UpdateIOInputTZTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                        case IOPanelTables.OutputTZTable:
                            comm = new UpdateIOOutputTZTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                        case IOPanelTables.InputHTZTable:
                            comm = new UpdateIOInputHTZTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                        case IOPanelTables.OutputHTZTable:
                            comm = new UpdateIOOutputHTZTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                        case IOPanelTables.DeviceHolidayGroupTable:
                            comm = new UpdateIOHolidayGroupTableCommand(customer, panel, data[table]);
                            await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreated, table));
                            break;
                    }
                    // This is the only place commandCreated becomes true in this overload. A throw
                    // in the switch leaves it false, so the send step does nothing for that table.
                    commandCreated = comm != null;
                }
                catch (Exception ex)
                {
                    var commType = comm != null ? comm.GetType().ToString().Split('.').Last() : "Unknown command for " + table;
                    log.ErrorFormat("Error Creating Command of Type {0}", commType, ex);
                    await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableCommandCreateFailed, table, ex.Message));
                    await HandleRefusedCommand(panel, comm, CommandDeniedReason.UnknownError);
                }
                try
                {
                    // There is no else branch here. A table without a command produces no
                    // notification beyond any raised in the catch above.
                    if (commandCreated)
                    {
                        await panel.Send(comm);
                    }
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Error Sending Command of Type {0}", comm.GetType().ToString().Split('.').Last(), ex);
                    await realtimeReporter.TableUpdateStatus(panel, panel.CustomerId, panel.PartitionId, panel.MacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_Comm_TableSendFailed, table, ex.Message));
                    // The failed send is treated the same way as a refused command, with
                    // CommandDeniedReason.UnknownError.
                    await HandleRefusedCommand(panel, comm, CommandDeniedReason.UnknownError);
                }
                comm = null;
            }
            // Send here when all tables are updated.
            await panel.Send(new IOHeresYourNewTableVersionCommand(customer, panel, (IOPanelTables)tablesToUpdate.Sum(a => (ushort)a), version));
        }

        /// <summary>
        /// Raises a command-refused notification for the panel. It looks up the panel record by the
        /// session's PanelId cast to int, and the record's site by its SiteId. If the panel record
        /// is not found, nothing is logged or sent. The command's CommandIdentifier is cast to
        /// ServerPacketType for the notification, and a null command falls back to
        /// ServerPacketType.Null_Ack.
        /// </summary>
        private async Task HandleRefusedCommand(IPanelSession panel, ICommand command, CommandDeniedReason reason)
        {
            // send a notification for it since something bad happened
            var panelRecord = await panelDataManager.FindPanel(panel, (int)panel.PanelId);
            // The site lookup and the notification both need the panel record, so a missing record
            // ends the method here.
            if (panelRecord != null)
            {
                var site = await panelDataManager.FindSite(panel, panelRecord.SiteId);
                // The short type name is the last dot-separated segment of the full type name. For
                // example, a type named ProtectorNet.CommServer.UpdateUserTzTableCommand gives
                // UpdateUserTzTableCommand.
                var commName = command != null ? command.GetType().ToString().Split('.').Last() : "Unknown";
                log.ErrorFormat("Handling Refused Command from Panel {0}:{1} of type {2} for {3}. Sending Notification", panel.PanelId, panelRecord.Name, commName, reason);
                if (command != null)
                    await notificationManager.SendNotifications(panel, panelRecord, NotificationFactory.CommServerNotifications.CreatePanelCommandRefusedNotification(site, panelRecord, (ServerPacketType)command.CommandIdentifier, reason));
                else
                    await notificationManager.SendNotifications(panel, panelRecord, NotificationFactory.CommServerNotifications.CreatePanelCommandRefusedNotification(site, panelRecord, ServerPacketType.Null_Ack, reason));
            }
        }

        /// <summary>
        /// Loads each requested IO table from the byte table manager, in the caller's order, into a
        /// dictionary keyed by table. A table for which GetTableData returns null is logged and
        /// left out, so callers must allow for missing keys.
        /// </summary>
        private async Task<Dictionary<IOPanelTables, List<TablePacket>>> GatherTableDataForPanel(IPanelSession panel, IOrderedEnumerable<IOPanelTables> tablesToUpdate)
        {
            var results = new Dictionary<IOPanelTables, List<TablePacket>>();
            foreach (var table in tablesToUpdate)
            {
                // Each table is fetched by its own awaited call. A throw from GetTableData is not
                // caught here and propagates to SendUpdateRequestToPanel before any command is
                // sent.
                var tableData = await byteTableManager.GetTableData(panel, (IOPanelTables)table);
                if (tableData != null)
                {
                    // Dictionary.Add throws ArgumentException if the same table appears twice in
                    // tablesToUpdate.
                    results.Add(table, tableData.Packets);
                    if (table == IOPanelTables.PanelConfigTable)
                    {
                        // The packet list stored above is the same list HandleAESKey reads from.
                        // Its in-place byte changes are therefore what the config command later
                        // sends.
                        HandleAESKey(panel, tableData);
                    }
                }
                else
                    log.WarnFormat("Panel {0} requested table data for table {1} but table was not found. skipping", panel.MacAddress, table);
            }
            return results;
        }

        /// <summary>
        /// Prepares AES for a panel config table. It reads the mode from the first packet at
        /// position 39. When the mode is Enabled256Bit, it reads the key string at position 68,
        /// replaces the byte at 39 with a random byte carrying the mode in its low two bits, writes
        /// the ciphered key back at 68, and stores the plain key on panel.NewKey. Any other mode
        /// sets NewKey to null. An empty packet list returns without touching NewKey.
        /// </summary>
        private void HandleAESKey(IPanelSession panel, ByteTableData tableData)
        {
            var pkt = tableData.Packets.FirstOrDefault();
            // With no packets there is nothing to read, so the session's existing NewKey is left
            // as it was.
            if (pkt == null)
                return;
            var key = default(string);
            // Check for AES mode and ready the panel internal stuff
            using (var parser = new ByteParser( pkt.PacketData ))
            {
                // MoveTo positions the parser and returns it, so the mode is read directly at
                // position 39 of the first packet.
                var mode = parser.MoveTo(39).ReadEnum<AESMode>();
                if(mode == AESMode.Enabled256Bit)
                {
                    // The key is read before anything is written. The writes below overwrite
                    // positions 39 and 68 in the same byte array.
                    key = parser.MoveTo(68).ReadString(32);
                    // A MemoryStream built on an existing byte array writes into that array and
                    // cannot grow. The packet's own data is therefore changed in place, and no new
                    // buffer is stored.
                    using(var writeTo = new MemoryStream(pkt.PacketData))
                    {
                        // A single random byte from the cryptographic generator becomes the new
                        // value at position 39. Its low two bits are then given over to the mode.
                        var randomBuffer = new byte[1];
                        using (var rng = RandomNumberGenerator.Create())
                            rng.GetBytes(randomBuffer);
                        // For example, a random 0xB7 masked with 0xFC gives 0xB4. ORing in the
                        // mode's byte value then sets only the two low bits, so the mode can still
                        // be recovered from the byte.
                        var rndByte = randomBuffer[0];
                        // Clear last 2 bits of first byte
                        rndByte &= 0xFC;
                        // Setup mode in Security Flags
                        rndByte |= (byte)mode;
                        // The lambda moves the writer to position 39 for the mode byte and then to
                        // position 68 for the key. This rewrites the same offsets that were read
                        // above.
                        ByteWriter.WriteTo(this, writeTo, true, (writer) => 
                            {
                                writer
                                    .MoveToPos(39)
                                    .WriteByte(rndByte);
                                // The same random-plus-mode byte written at 39 is passed to
                                // WriteCipheredKey, so the bytes at 68 are produced from both the
                                // key and that byte.
                                AESHelper.WriteCipheredKey(writer.MoveToPos(68), key, rndByte);
                            }
                        );
                    }
                    // NewKey is set only after the packet has been rewritten. A throw during the
                    // rewrite leaves the previous NewKey in place.
                    panel.NewKey = key;
                }
                else
                {
                    // Clearing NewKey records that this config table does not enable 256-bit AES.
                    panel.NewKey = null;
                }
            }
        }

        /// <summary>
        /// Elevator counterpart of the IO gather method. It uses the same null skip, duplicate-key
        /// behaviour, and AES handling for the panel config table.
        /// </summary>
        private async Task<Dictionary<ElevatorPanelTables, List<TablePacket>>> GatherTableDataForPanel(IPanelSession panel, IOrderedEnumerable<ElevatorPanelTables> tablesToUpdate)
        {
            var results = new Dictionary<ElevatorPanelTables, List<TablePacket>>();
            foreach (var table in tablesToUpdate)
            {
                // A null result is treated as table not found and logged. An exception from the
                // byte table manager is left for the caller to see.
                var tableData = await byteTableManager.GetTableData(panel, (ElevatorPanelTables)table);
                if (tableData != null)
                {
                    results.Add(table, tableData.Packets);
                    if (table == ElevatorPanelTables.PanelConfigTable)
                    {
                        HandleAESKey(panel, tableData);
                    }
                }
                else
                    log.WarnFormat("Panel {0} requested table data for table {1} but table was not found. skipping", panel.MacAddress, table);
            }
            return results;
        }

        /// <summary>
        /// Door counterpart of the gather methods. The door overload checks data.Keys before
        /// indexing, so tables left out here are skipped with a warning there.
        /// </summary>
        private async Task<Dictionary<DoorPanelTables, List<TablePacket>>> GatherTableDataForPanel(IPanelSession panel, IOrderedEnumerable<DoorPanelTables> tablesToUpdate)
        {
            var results = new Dictionary<DoorPanelTables, List<TablePacket>>();
            foreach (var table in tablesToUpdate)
            {
                var tableData = await byteTableManager.GetTableData(panel, (DoorPanelTables)table);
                if (tableData != null)
                {
                    // For the door panel, UserTable and UserNameTable are gathered as separate
                    // entries. The send loop then builds the user command from the UserNameTable
                    // entry.
                    results.Add(table, tableData.Packets);
                    if (table == DoorPanelTables.PanelConfigTable)
                    {
                        HandleAESKey(panel, tableData);
                    }
                }
                else
                    log.WarnFormat("Panel {0} requested table data for table {1} but table was not found. skipping", panel.MacAddress, table);
            }
            return results;
        }

        /// <summary>
        /// The four services are resolved from the IOC container by field initializers, so each
        /// TableUpdateManager instance resolves them once at construction. The logger is static and
        /// shared by all instances.
        /// </summary>
        IPanelDataManager panelDataManager = IOC.R<IPanelDataManager>(true);
        IByteTableManager byteTableManager = IOC.R<IByteTableManager>(true);
        INotificationManager notificationManager = IOC.R<INotificationManager>(true);
        IRealtimeNotificationReporter realtimeReporter = IOC.R<IRealtimeNotificationReporter>(true);
        static readonly ILog log = LogManager.GetLogger(typeof(TableUpdateManager));
    }
}
