/*
 * Builds the per-panel byte tables for a batch of hardware panels, reports each panel's progress
 * as it goes, and then clears pending panel changes. For each panel, GenerateTables calls
 * StartTableGeneration, which checks the panel's runtime type and calls the matching GetPanelData
 * overload for door, elevator or IO panels. Each overload reads all of the panel's source rows in
 * one multi-statement Dapper query. It then formats and writes the tables one at a time, in the
 * order given by TableUpdateHelper, and stops at the first table that fails validation. Only when
 * every table that was written is valid does StartTableGeneration pass the resulting version info
 * to the web server link. Every step sends a status message through the shared realtime reporter,
 * keyed by the panel's customer, partition and MAC address.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using log4net;
using ProtectorNet.BiDirectionalLink;
using ProtectorNet.CommServer;
using ProtectorNet.Db;
using ProtectorNet.PanelChangeTracker;
using ProtectorNet.Resources;
using ServiceStack.OrmLite;

namespace ProtectorNet.ByteTable
{
    /// <summary>
    /// Every panel type follows the same sequence: report a start status, run a batched query, wrap
    /// each result set in a collection carrying the panel id, then write the tables in order and
    /// validate them. The three GetPanelData overloads differ only in which statements, collections
    /// and formatters they use.
    /// </summary>
    public class ByteTableScheduler : IByteTableScheduler
    {
        /// <summary>
        /// The logger is used only in the catch blocks, which log an exception before it is
        /// rethrown or reported.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(typeof (ByteTableScheduler));

        /// <summary>
        /// This reporter is set once per instance from IOC.R, and every method here shares it to
        /// send progress and failure messages for the panel being processed.
        /// </summary>
        readonly IRealtimeNotificationReporter realtimeReporter = IOC.R<IRealtimeNotificationReporter>();

        /// <summary>
        /// Processes the panels one after another on the calling thread and returns a task that has
        /// already completed, so by the time a caller sees the task, every panel has been handled
        /// and the change tracker pass has run. The result value false carries no meaning of its
        /// own.
        /// </summary>
        public Task GenerateTables(ITenantConfig config, uint verionNumber, params HardwarePanel[] panels)
        {
            // IOC.R is called with false here, and the result is checked for null before use. When
            // it is null, tables are still generated and the change clearing pass is skipped.
            IPanelChangeTracker changeTracker = IOC.R<IPanelChangeTracker>(false);

            // Panels are processed strictly in array order. An empty array does no generation work
            // and clears nothing.
            foreach (HardwarePanel panel in panels)
            {
                // Wait blocks until this panel's generation finishes before the next one starts.
                // StartTableGeneration catches and reports its own errors, so a failing panel does
                // not stop the loop unless sending that error report also throws.
                StartTableGeneration(config, verionNumber, panel).Wait();
            }

            // Clearing happens after every panel has been processed, whether each one succeeded,
            // failed validation or hit an error.
            if (changeTracker != null)
            {
                // Anonymous types compare by value, so Distinct gives one entry per customer and
                // partition pair. For example, panels with (1, 5), (1, 5) and (1, 7) produce two
                // pairs, and each partition is checked once.
                foreach (var part in panels.Select(a => new {a.CustomerId, a.PartitionId}).Distinct())
                {
                    // The pending check takes only the partition id, while the clear call also
                    // takes the customer id.
                    if (changeTracker.ChangesPending(config, part.PartitionId))
                    {
                        changeTracker.ClearChanges(config, part.CustomerId, part.PartitionId);
                    }
                }
            }
            // All work has finished above, so a completed task is returned.
            return Task.FromResult(false);
        }

        /// <summary>
        /// Elevator panel version of the table build. It reads nine result sets, builds a combined
        /// device config from the panel entity loaded through Entity Framework, and writes each
        /// table in the order TableUpdateHelper gives. It returns version info holding every table
        /// written before it stopped, including an invalid one if the loop broke on it.
        /// </summary>
        private async Task<PanelTableVersionInfo> GetPanelData(ITenantConfig config, ElevatorPanel panel, uint versionNumber)
        {
            // These services are obtained on every call, not kept in fields.
            IDbConnectionFactory connectionFactory = IOC.R<IDbConnectionFactory>();
            IPanelDataManager panelDataManager = IOC.R<IPanelDataManager>();
            IByteTableManager byteTableManager = IOC.R<IByteTableManager>();

            // StartTableGeneration has already sent this same Start message for the panel, so the
            // message appears twice for each elevator panel.
            await realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, TableUpdateMessages.TableUpdateProcess_Start);

            // This order decides which tables are written first. A validation failure stops the
            // loop, so tables later in the order are not written.
            var tableUpdatesOrdered = TableUpdateHelper.GetElevatorPanelTablesToUpdateInOrder();

            // Each statement is formatted with the panel id and placed on its own line of a single
            // batch. Their order must match the order of the ReadAsync calls below, because Dapper
            // returns result sets in the order the statements run.
            string sql = String.Empty;
            sql += $"{String.Format(SQL.dtGetElevatorUserConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetElevatorUserTimeZoneConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetElevatorUserHolidayGroupConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetElevatorUserHolidayTimeZoneConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetFloorTimeZoneConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetFloorHolidayGroupConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetFloorHolidayTimeZoneConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetFloorOTRTimeZoneConfig, panel.Id)}{Environment.NewLine}";
            // The panel config statement is last, so the panel config collection must be the last
            // result set read.
            sql += String.Format(SQL.dtGetPanelConfig, panel.Id);

            // The connection is declared outside the try block so that the finally block can close
            // it even when opening or querying fails partway through.
            IDbConnection dbConnection = null;
            try
            {
                // The connection is opened before the gathering status is sent, so an open failure
                // skips that message and goes straight to the catch block.
                dbConnection = TenantDBHelpers.Open(connectionFactory, config);

                await realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, TableUpdateMessages.TableUpdateProcess_GatheringDataStarted);

                // A single round trip returns all nine result sets. Disposing the reader at the
                // end of this block happens before the finally block closes the connection.
                using (var multi = await dbConnection.QueryMultipleAsync(sql))
                {
                    // The panel id is cast to uint once and shared by every collection and by the
                    // version info.
                    uint panelId = (uint) panel.Id;

                    // Each ReadAsync consumes the next result set in sequence, so reordering these
                    // lines without also reordering the SQL above would map rows to the wrong
                    // table types.
                    ELE8UserTableCollection user = new ELE8UserTableCollection(panelId, await multi.ReadAsync<ELE8UserTable>());
                    ELE8UserTimeZoneTableCollection utz = new ELE8UserTimeZoneTableCollection(panelId, await multi.ReadAsync<ELE8UserTimeZoneTable>());
                    ELE8UserHolidayGroupTableCollection uhg = new ELE8UserHolidayGroupTableCollection(panelId, await multi.ReadAsync<ELE8UserHolidayGroupTable>());
                    ELE8UserHolidayTimeZoneTableCollection uhtz = new ELE8UserHolidayTimeZoneTableCollection(panelId, await multi.ReadAsync<ELE8UserHolidayTimeZoneTable>());
                    ELE8DeviceTimeZoneTableCollection ftz = new ELE8DeviceTimeZoneTableCollection(panelId, await multi.ReadAsync<ELE8DeviceTimeZoneTable>());
                    ELE8DeviceHolidayGroupTableCollection fhg = new ELE8DeviceHolidayGroupTableCollection(panelId, await multi.ReadAsync<ELE8DeviceHolidayGroupTable>());
                    ELE8DeviceHolidayTimeZoneTableCollection fhtz = new ELE8DeviceHolidayTimeZoneTableCollection(panelId, await multi.ReadAsync<ELE8DeviceHolidayTimeZoneTable>());
                    ELE8DeviceOTRTableCollection otz = new ELE8DeviceOTRTableCollection(panelId, await multi.ReadAsync<ELE8DeviceOTRTable>());
                    ELE8PanelConfigTableCollection panelCfg = new ELE8PanelConfigTableCollection(panelId, await multi.ReadAsync<ELE8PanelConfigTable>());

                    // This Entity Framework context is separate from the Dapper connection and is
                    // disposed when this block ends, including when the method returns from inside
                    // it.
                    using (var db = new MainDatabaseContext(config, -1))
                    {
                        // The Include calls eager-load the elevators, their floors and their
                        // reader in the same query. OfType keeps only elevator panels, and
                        // FirstOrDefaultAsync returns null if no row with this id matches.
                        var ep = await db.Panels.Include("Elevators").Include("Elevators.Floors").Include("Elevators.Reader").Where(a => a.Id == panel.Id).OfType<ElevatorPanel>().FirstOrDefaultAsync();
                        // The combined config is built from the loaded entity together with the
                        // floor time zone and floor holiday group collections, which are also
                        // written as tables of their own below.
                        ELE8CombinedConfigTable combinedTable = ELE8CombinedConfigTable.FromElevatorPanel(ep, ftz, fhg);
                        // The customer is looked up once and passed to every table write.
                        Customer cust = await panelDataManager.FindCustomer(config, panel.CustomerId);
                        Customer customer = cust;

                        // The version info starts empty. Each write below adds one entry to it,
                        // keyed by the table's numeric enum value.
                        PanelTableVersionInfo verInfo = new PanelTableVersionInfo() { PanelId = panelId, VersionNumber = versionNumber };

                        // Each table value is matched against a chain of branches. A value that
                        // matches no branch leaves tableInfo null, so nothing is added and the
                        // validation step is skipped for it.
                        foreach (ElevatorPanelTables table in tableUpdatesOrdered)
                        {
                            // The result is reset on every pass so that a later unmatched table is
                            // not validated with an earlier table's result.
                            PanelSpecificTableInfo tableInfo = null;

                            // The device config table is the only one built from the Entity
                            // Framework entity and not directly from a result set.
                            if (table == ElevatorPanelTables.DeviceConfigTable)
                            {
                                // FormatAndWriteTable takes a collection, so the single combined
                                // table is placed in a new collection with one item.
                                var combinedCollection = new ELE8CombinedConfigTableCollection();
                                combinedCollection.Add(combinedTable);

                                // The assignment inside the call both records the result in the
                                // version info and keeps it for the validation check after the
                                // branch chain.
                                verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ELE8DeviceConfigTableFormatter, ELE8CombinedConfigTableCollection, ELE8CombinedConfigTable>(config, customer, panel, versionNumber, combinedCollection, (ushort)table));
                            }
                            else if (table == ElevatorPanelTables.FloorHolidayGroupTable)
                            {
                                verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ELE8DeviceHolidayGroupTableFormatter, ELE8DeviceHolidayGroupTableCollection, ELE8DeviceHolidayGroupTable>(config, customer, panel, versionNumber, fhg, (ushort)table));

                            }
                            else if (table == ElevatorPanelTables.FloorHolidayTimeZoneTable)
                            {
                                verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ELE8DeviceHolidayTimeZoneTableFormatter, ELE8DeviceHolidayTimeZoneTableCollection, ELE8DeviceHolidayTimeZoneTable>(config, customer, panel, versionNumber, fhtz, (ushort)table));

                            }
                            else if (table == ElevatorPanelTables.FloorOTZTable)
                            {
                                verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ELE8DeviceOTRTableFormatter, ELE8DeviceOTRTableCollection, ELE8DeviceOTRTable>(config, customer, panel, versionNumber, otz, (ushort)table));
                            }
                            else if (table == ElevatorPanelTables.FloorTimeZoneTable)
                            {
                                verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ELE8DeviceTimeZoneTableFormatter, ELE8DeviceTimeZoneTableCollection, ELE8DeviceTimeZoneTable>(config, customer, panel, versionNumber, ftz, (ushort)table));
                            }
                            else if (table == ElevatorPanelTables.PanelConfigTable)
                            {
                                verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ELE8PanelConfigTableFormatter, ELE8PanelConfigTableCollection, ELE8PanelConfigTable>(config, customer, panel, versionNumber, panelCfg, (ushort)table));
                            }
                            else if (table == ElevatorPanelTables.UserHolidayGroupTable)
                            {
                                verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ELE8UserHolidayGroupFormatter, ELE8UserHolidayGroupTableCollection, ELE8UserHolidayGroupTable>(config, customer, panel, versionNumber, uhg, (ushort)table));
                            }
                            else if (table == ElevatorPanelTables.UserHolidayTimeZoneTable)
                            {
                                verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ELE8UserHolidayTimeZoneTableFormatter, ELE8UserHolidayTimeZoneTableCollection, ELE8UserHolidayTimeZoneTable>(config, customer, panel, versionNumber, uhtz, (ushort)table));
                            }
                            else if (table == ElevatorPanelTables.UserTable)
                            {
                                verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ELE8UserTableFormatter, ELE8UserTableCollection, ELE8UserTable>(config, customer, panel, versionNumber, user, (ushort)table));
                            }
                            else if (table == ElevatorPanelTables.UserFloorTable)
                            {
                                // The user floor table is written from the same user collection as
                                // the user table, using a different formatter, so both tables come
                                // from one result set.
                                verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ELE8UserFloorTableFormatter, ELE8UserTableCollection, ELE8UserTable>(config, customer, panel, versionNumber, user, (ushort)table));
                            }
                            else if (table == ElevatorPanelTables.UserTimeZoneTable)
                            {
                                verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ELE8UserTimeZoneTableFormatter, ELE8UserTimeZoneTableCollection, ELE8UserTimeZoneTable>(config, customer, panel, versionNumber, utz, (ushort)table));
                            }

                            // A null result means no branch matched this table, so there is
                            // nothing to report.
                            if (tableInfo != null)
                            {
                                // An invalid table ends the build for this panel. Its entry stays
                                // in the version info, and StartTableGeneration finds it there.
                                if (!tableInfo.IsValid)
                                {
                                    // ValidationResult.Success is null, so this filter skips the
                                    // successful entries. First then takes the earliest real
                                    // error, and it throws if there is none, which sends control
                                    // to the catch block. The last argument marks this status
                                    // message as an error.
                                    await realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_TableValidateFailed, table, tableInfo.ValidationResults.Where(a => a != ValidationResult.Success).First().ErrorMessage), true);
                                    // Breaking ends the loop, so no later tables in the order are
                                    // written, and the method returns the version info gathered so
                                    // far.
                                    break;
                                }
                                else
                                {
                                    // A success message is sent for each table as soon as it
                                    // passes validation.
                                    await realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_TableValidated, table));
                                }
                            }
                        }
                        // This return runs inside both using blocks and the try block, so the
                        // context, the reader and then the connection are all released on the way
                        // out.
                        return verInfo;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged here, then rethrown to StartTableGeneration, which logs
                // it again and reports it as a table creation error.
                log.Error(ex);
                throw ex;
            }
            finally
            {
                // The connection is null only if opening failed, so this check avoids calling
                // Close on a connection that was never opened.
                if (dbConnection != null)
                {
                    dbConnection.Close();
                    dbConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// IO panel version of the table build. It follows the same flow as the elevator version,
        /// with eight result sets and a combined config built from the input and relay
        /// configuration items together with several of the collections that were read.
        /// </summary>
        private async Task<PanelTableVersionInfo> GetPanelData(ITenantConfig config, IOPanel panel, uint versionNumber)
        {
            IDbConnectionFactory connectionFactory = IOC.R<IDbConnectionFactory>();
            IPanelDataManager panelDataManager = IOC.R<IPanelDataManager>();
            IByteTableManager byteTableManager = IOC.R<IByteTableManager>();

            await realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, TableUpdateMessages.TableUpdateProcess_Start);

            // The table order comes from the IO panel list. A table that fails validation stops
            // every table after it.
            var tableUpdatesOrdered = TableUpdateHelper.GetIOPanelTablesToUpdateInOrder();

            // The result set order here must match the eight ReadAsync calls below, which read the
            // holiday time zones first and the panel config last.
            string sql = String.Empty;
            sql += $"{String.Format(SQL.dtGetIOInputHolidayTimeZone, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetIOOutputHolidayTimeZone, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetIOInputConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetIORelayConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetInputTimeZoneConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetOutputTimeZoneConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetIOHolidayGroupConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetPanelConfig, panel.Id)}";

            IDbConnection dbConnection = null;
            try
            {
                dbConnection = TenantDBHelpers.Open(connectionFactory, config);

                await realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, TableUpdateMessages.TableUpdateProcess_GatheringDataStarted);

                // All eight result sets are returned from this one batch and read in statement
                // order.
                using (var multi = await dbConnection.QueryMultipleAsync(sql))
                {
                    uint panelId = (uint)panel.Id;

                    // The input and output config collections read here are used both for the
                    // combined config and for the tables written below.
                    IO64InputHolidayTimeZoneTableCollection inputHtz = new IO64InputHolidayTimeZoneTableCollection(panelId, await multi.ReadAsync<IO64InputHolidayTimeZoneTable>());
                    IO64OutputHolidayTimeZoneTableCollection outputHtz = new IO64OutputHolidayTimeZoneTableCollection(panelId, await multi.ReadAsync<IO64OutputHolidayTimeZoneTable>());
                    IO64InputConfigTableCollection inputCfg = new IO64InputConfigTableCollection(panelId, await multi.ReadAsync<IO64InputConfigTable>());
                    IO64OutputConfigTableCollection outputCfg = new IO64OutputConfigTableCollection(panelId, await multi.ReadAsync<IO64OutputConfigTable>());
                    IO64InputTimeZoneTableCollection inputTzCfg = new IO64InputTimeZoneTableCollection(panelId, await multi.ReadAsync<IO64InputTimeZoneTable>());
                    IO64OutputTimeZoneTableCollection outputTzCfg = new IO64OutputTimeZoneTableCollection(panelId, await multi.ReadAsync<IO64OutputTimeZoneTable>());
                    IO64DeviceHolidayGroupTableCollection hgCfg = new IO64DeviceHolidayGroupTableCollection(panelId, await multi.ReadAsync<IO64DeviceHolidayGroupTable>());
                    IO64PanelConfigTableCollection panelCfg = new IO64PanelConfigTableCollection(panelId, await multi.ReadAsync<IO64PanelConfigTable>());

                    // The Entity Framework context supplies only the panel entity and its
                    // configuration items. Every other collection comes from the Dapper result
                    // sets.
                    using (var db = new MainDatabaseContext(config, -1))
                    {
                        // The input and relay configuration items are eager-loaded, and OfType
                        // limits the match to IO panels. If nothing matches, ep is null.
                        var ep = await db.Panels.Include("InputConfigurationItems").Include("RelayConfigurationItems")
                            .Where(a => a.Id == panel.Id).OfType<IOPanel>().FirstOrDefaultAsync();
                        // The combined config takes five of the eight collections: input config,
                        // output config, input time zones, output time zones and holiday groups.
                        IO64CombinedConfigTable combinedTable = IO64CombinedConfigTable.FromIOPanel(ep, inputCfg,
                            outputCfg, inputTzCfg, outputTzCfg, hgCfg);
                        Customer cust = await panelDataManager.FindCustomer(config, panel.CustomerId);
                        Customer customer = cust;

                        PanelTableVersionInfo verInfo = new PanelTableVersionInfo() {PanelId = panelId, VersionNumber = versionNumber};

                        foreach (IOPanelTables table in tableUpdatesOrdered)
                        {
                            PanelSpecificTableInfo tableInfo = null;

                            // As in the elevator build, the single combined config is wrapped in a
                            // collection with one item before it is written.
                            if (table == IOPanelTables.DeviceConfigTable)
                            {
                                var combinedCollection = new IO64CombinedConfigTableCollection();
                                combinedCollection.Add(combinedTable);

                                verInfo.TableInfo.Add((ushort) table,
                                    tableInfo =
                                        await
                                            byteTableManager.FormatAndWriteTable<IO64DeviceConfigTableFormatter, IO64CombinedConfigTableCollection, IO64CombinedConfigTable
                                            >(config, customer, panel, versionNumber, combinedCollection, (ushort) table));
                                
                            }
                            else if (table == IOPanelTables.DeviceHolidayGroupTable)
                            {
                                verInfo.TableInfo.Add((ushort) table,
                                    tableInfo =
                                        await
                                            byteTableManager.FormatAndWriteTable<IO64DeviceHolidayGroupTableFormatter, IO64DeviceHolidayGroupTableCollection, IO64DeviceHolidayGroupTable
                                            >(config, customer, panel, versionNumber, hgCfg, (ushort) table));
                            }
                            else if (table == IOPanelTables.InputHTZTable)
                            {
                                verInfo.TableInfo.Add((ushort) table,
                                    tableInfo =
                                        await byteTableManager.FormatAndWriteTable<IO64InputHolidayTimeZoneTableFormatter, IO64InputHolidayTimeZoneTableCollection, IO64InputHolidayTimeZoneTable
                                        >(config, customer, panel, versionNumber, inputHtz, (ushort) table));
                                
                            }
                            else if (table == IOPanelTables.OutputHTZTable)
                            {
                                verInfo.TableInfo.Add((ushort) table,
                                    tableInfo =
                                        await
                                            byteTableManager.FormatAndWriteTable<IO64OutputHolidayTimeZoneTableFormatter, IO64OutputHolidayTimeZoneTableCollection, IO64OutputHolidayTimeZoneTable
                                            >(config, customer, panel, versionNumber, outputHtz, (ushort) table));
                            }
                            else if (table == IOPanelTables.InputTZTable)
                            {
                                verInfo.TableInfo.Add((ushort) table,
                                    tableInfo =
                                        await byteTableManager.FormatAndWriteTable<IO64InputTimeZoneTableFormatter, IO64InputTimeZoneTableCollection, IO64InputTimeZoneTable
                                        >(config, customer, panel, versionNumber, inputTzCfg, (ushort) table));
                            }
                            else if (table == IOPanelTables.OutputTZTable)
                            {
                                verInfo.TableInfo.Add((ushort) table,
                                    tableInfo =
                                        await byteTableManager.FormatAndWriteTable<IO64OutputTimeZoneTableFormatter, IO64OutputTimeZoneTableCollection, IO64OutputTimeZoneTable
                                        >(config, customer, panel, versionNumber, outputTzCfg, (ushort) table));
                            }
                            else if (table == IOPanelTables.PanelConfigTable)
                            {
                                verInfo.TableInfo.Add((ushort) table,
                                    tableInfo =
                                        await
                                            byteTableManager.FormatAndWriteTable<IO64PanelConfigTableFormatter, IO64PanelConfigTableCollection, IO64PanelConfigTable
                                            >(config, customer, panel, versionNumber, panelCfg, (ushort) table));
                            }

                            // The validation handling matches the elevator build: the first
                            // invalid table reports its first real error and ends the loop, and a
                            // valid table sends a success message.
                            if (tableInfo != null)
                            {
                                if (!tableInfo.IsValid)
                                {
                                    await realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_TableValidateFailed, table, tableInfo.ValidationResults.Where(a => a != ValidationResult.Success).First().ErrorMessage), true);
                                    break;
                                }
                                else
                                {
                                    await realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_TableValidated, table));
                                }
                            }
                        }

                        // The returned version info may end with an invalid table.
                        // StartTableGeneration checks for that before any result is sent on.
                        return verInfo;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // The rethrown exception reaches the catch block in StartTableGeneration, which
                // reports it for this panel.
                throw ex;
            }
            finally
            {
                // The connection is closed and disposed whether the method returns normally or
                // throws.
                if (dbConnection != null)
                {
                    dbConnection.Close();
                    dbConnection.Dispose();
                }
            }


        }

        /// <summary>
        /// Door panel version of the table build. It reads twelve result sets and writes every
        /// table straight from them, with no Entity Framework entity or combined config. Unlike the
        /// other two versions, it throws when it meets a table value it does not handle.
        /// </summary>
        private async Task<PanelTableVersionInfo> GetPanelData(ITenantConfig config, DoorPanel panel, uint versionNumber)
        {
            IDbConnectionFactory connectionFactory = IOC.R<IDbConnectionFactory>();
            IPanelDataManager panelDataManager = IOC.R<IPanelDataManager>();
            IByteTableManager byteTableManager = IOC.R<IByteTableManager>();

            await realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, TableUpdateMessages.TableUpdateProcess_Start);

            // The door table order decides which tables are written, and in what order, before any
            // validation failure stops the loop.
            var tableUpdatesOrdered = TableUpdateHelper.GetDoorPanelTablesToUpdateInOrder();

            // Twelve statements are batched. The door holiday time zone result comes first and the
            // panel config result last, matching the ReadAsync calls below.
            string sql = String.Empty;
            sql += $"{String.Format(SQL.dtGetDoorHolidayTimeZoneConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetDoorTimeZoneConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetUserHolidayTimeZoneConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetUserTimeZoneConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetDoorHolidayGroupConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetUserHolidayGroupConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetIOConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetReaderConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetDoorConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetUserConfig, panel.Id)}{Environment.NewLine}";
            sql += $"{String.Format(SQL.dtGetDoorOTRTimeZoneConfig, panel.Id)}{Environment.NewLine}";
            // This last statement also ends with a newline. The line break only separates
            // statements, so it does not change which result sets come back.
            sql += $"{String.Format(SQL.dtGetPanelConfig, panel.Id)}{Environment.NewLine}";

            IDbConnection dbConnection = null;
            try
            {
                dbConnection = TenantDBHelpers.Open(connectionFactory, config);

                await realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, TableUpdateMessages.TableUpdateProcess_GatheringDataStarted);

                // The reader stays open for all twelve reads and for the table writes that follow,
                // and is disposed when this block ends.
                using (var multi = await dbConnection.QueryMultipleAsync(sql))
                {
                    uint panelId = (uint)panel.Id;

                    // Each line takes the next result set in sequence, so this order has to stay
                    // matched to the statement order above.
                    ODMDoorHolidayTimeZoneTableCollection dhtz = new ODMDoorHolidayTimeZoneTableCollection(panelId, await multi.ReadAsync<ODMDoorHolidayTimeZoneTable>());
                    ODMDoorTimeZoneTableCollection dtz = new ODMDoorTimeZoneTableCollection(panelId, await multi.ReadAsync<ODMDoorTimeZoneTable>());
                    ODMUserHolidayTimeZoneTableCollection uhtz = new ODMUserHolidayTimeZoneTableCollection(panelId, await multi.ReadAsync<ODMUserHolidayTimeZoneTable>());
                    ODMUserTimeZoneTableCollection utz = new ODMUserTimeZoneTableCollection(panelId, await multi.ReadAsync<ODMUserTimeZoneTable>());
                    ODMDoorHolidayGroupTableCollection dhg = new ODMDoorHolidayGroupTableCollection(panelId, await multi.ReadAsync<ODMDoorHolidayGroupTable>());
                    ODMUserHolidayGroupTableCollection uhg = new ODMUserHolidayGroupTableCollection(panelId, await multi.ReadAsync<ODMUserHolidayGroupTable>());
                    ODMIOConfigTableCollection io = new ODMIOConfigTableCollection(panelId, await multi.ReadAsync<ODMIOConfigTable>());
                    ODMReaderConfigTableCollection reader = new ODMReaderConfigTableCollection(panelId, await multi.ReadAsync<ODMReaderConfigTable>());
                    ODMDoorConfigTableCollection door = new ODMDoorConfigTableCollection(panelId, await multi.ReadAsync<ODMDoorConfigTable>());
                    ODMUserTableCollection user = new ODMUserTableCollection(panelId, await multi.ReadAsync<ODMUserTable>());
                    ODMDoorOTRTableCollection doorOtr = new ODMDoorOTRTableCollection(panelId, await multi.ReadAsync<ODMDoorOTRTable>());
                    ODMPanelConfigTableCollection panelCfg = new ODMPanelConfigTableCollection(panelId, await multi.ReadAsync<ODMPanelConfigTable>());

                    // Only the door build sends this message, once every result set has been read
                    // and before any table is written.
                    await realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, TableUpdateMessages.TableUpdateProcess_GatheringTableComplete);

                    // The customer lookup happens after the data is gathered and before any write,
                    // and the customer is shared by every table.
                    Customer cust = await panelDataManager.FindCustomer(config, panel.CustomerId);
                    Customer customer = cust;

                    PanelTableVersionInfo verInfo = new PanelTableVersionInfo() { PanelId = panelId, VersionNumber = versionNumber };

                    // Every table value must match one of the branches below, otherwise the else
                    // branch throws and ends generation for this panel.
                    foreach (DoorPanelTables table in tableUpdatesOrdered)
                    {
                        PanelSpecificTableInfo tableInfo = null;
                        // The branch order here is independent of the write order, which comes
                        // only from the ordered list.
                        if (table == DoorPanelTables.UserHolidayGroupTable)
                        {
                            verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ODMUserHolidayGroupFormatter, ODMUserHolidayGroupTableCollection, ODMUserHolidayGroupTable>(config, customer, panel, versionNumber, uhg, (ushort)table));
                        }
                        else if (table == DoorPanelTables.IOConfigTable)
                        {
                            verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ODMIOConfigTableFormatter, ODMIOConfigTableCollection, ODMIOConfigTable>(config, customer, panel, versionNumber, io, (ushort)table));
                        }
                        else if (table == DoorPanelTables.ReaderConfigTable)
                        {
                            verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ODMReaderConfigTableFormatter, ODMReaderConfigTableCollection, ODMReaderConfigTable>(config, customer, panel, versionNumber, reader, (ushort)table));
                        }
                        else if (table == DoorPanelTables.UserTimeZoneTable)
                        {
                            verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ODMUserTimeZoneTableFormatter, ODMUserTimeZoneTableCollection, ODMUserTimeZoneTable>(config, customer, panel, versionNumber, utz, (ushort)table));
                        }
                        else if (table == DoorPanelTables.DoorHolidayGroupTable)
                        {
                            verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ODMDoorHolidayGroupTableFormatter, ODMDoorHolidayGroupTableCollection, ODMDoorHolidayGroupTable>(config, customer, panel, versionNumber, dhg, (ushort)table));
                        }
                        else if (table == DoorPanelTables.UserHolidayTimeZoneTable)
                        {
                            verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ODMUserHolidayTimeZoneTableFormatter, ODMUserHolidayTimeZoneTableCollection, ODMUserHolidayTimeZoneTable>(config, customer, panel, versionNumber, uhtz, (ushort)table));
                        }
                        else if (table == DoorPanelTables.DoorConfigTable)
                        {
                            verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ODMDoorConfigTableFormatter, ODMDoorConfigTableCollection, ODMDoorConfigTable>(config, customer, panel, versionNumber, door, (ushort)table));
                        }
                        else if (table == DoorPanelTables.DoorTimeZoneTable)
                        {
                            verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ODMDoorTimeZoneTableFormatter, ODMDoorTimeZoneTableCollection, ODMDoorTimeZoneTable>(config, customer, panel, versionNumber, dtz, (ushort)table));
                        }
                        else if (table == DoorPanelTables.DoorHolidayTimeZoneTable)
                        {
                            verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ODMDoorHolidayTimeZoneTableFormatter, ODMDoorHolidayTimeZoneTableCollection, ODMDoorHolidayTimeZoneTable>(config, customer, panel, versionNumber, dhtz, (ushort)table));
                        }
                        else if (table == DoorPanelTables.UserTable)
                        {
                            verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ODMUserTableFormatter, ODMUserTableCollection, ODMUserTable>(config, customer, panel, versionNumber, user, (ushort)table));
                        }
                        else if (table == DoorPanelTables.UserNameTable)
                        {
                            // The user name table is written from the same user collection as the
                            // user table, using its own formatter.
                            verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ODMUserNameTableFormatter, ODMUserTableCollection, ODMUserTable>(config, customer, panel, versionNumber, user, (ushort)table));
                        }
                        else if (table == DoorPanelTables.PanelConfigTable)
                        {
                            verInfo.TableInfo.Add((ushort) table, tableInfo = await byteTableManager.FormatAndWriteTable<ODMPanelConfigTableFormatter, ODMPanelConfigTableCollection, ODMPanelConfigTable>(config, customer, panel, versionNumber, panelCfg, (ushort)table));
                        }
                        else if (table == DoorPanelTables.DoorOTZTable)
                        {
                            verInfo.TableInfo.Add((ushort)table, tableInfo = await byteTableManager.FormatAndWriteTable<ODMDoorOTRTableFormatter, ODMDoorOTRTableCollection, ODMDoorOTRTable>(config, customer, panel, versionNumber, doorOtr, (ushort)table));
                        }
                        else
                        {
                            // The message includes the panel name and the table value. The
                            // exception is logged and rethrown by the catch block below, then
                            // reported by StartTableGeneration.
                            throw new InvalidOperationException($"Unknown table type for panel {panel.Name} of {table}");
                        }

                        // Every matched branch sets tableInfo, so this check fails only if
                        // FormatAndWriteTable returns null.
                        if (tableInfo != null)
                        {
                            if (!tableInfo.IsValid)
                            {
                                await realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_TableValidateFailed, table, tableInfo.ValidationResults.Where(a => a != ValidationResult.Success).First().ErrorMessage), true);
                                // Stopping here leaves the failed table as the last entry in the
                                // version info, and no later door tables are written.
                                break;
                            }
                            else
                            {
                                await realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress, String.Format(TableUpdateMessages.TableUpdateProcess_TableValidated, table));
                            }
                        }
                    }
                    // The return exits the reader's using block, and the finally block then closes
                    // the connection.
                    return verInfo;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // This rethrow, like the ones in the other builds, passes the failure up to the
                // caller that reports it.
                throw ex;
            }
            finally
            {
                if (dbConnection != null)
                {
                    dbConnection.Close();
                    dbConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs one panel's generation inside Task.Run and awaits it. The panel's type picks the
        /// GetPanelData overload, and the version info is passed on only when no table in it is
        /// invalid. Every exception from inside is logged and reported as a table creation error,
        /// not passed back to the caller.
        /// </summary>
        private async Task StartTableGeneration(ITenantConfig config, uint versionNumber, HardwarePanel panel)
        {
            // Task.Run unwraps a lambda that returns a task, so awaiting this waits for the whole
            // async body, including the GetPanelData call and the UpdatePanel call.
            await Task.Run(async () =>
            {
                try
                {
                    // The web server link and the byte table manager are obtained inside the try
                    // block, so a failure to get them is reported through the catch block.
                    IWebServerLink webLink = IOC.R<IWebServerLink>();
                    IByteTableManager byteTableManager = IOC.R<IByteTableManager>();
                 
                    // This Start message comes before the type check, so a panel that is not a
                    // door, elevator or IO panel gets only this message and nothing else.
                    await
                        realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                            TableUpdateMessages.TableUpdateProcess_Start);

                    // Each type test casts the panel so that overload resolution picks the
                    // matching GetPanelData version at compile time.
                    if (panel is DoorPanel)
                    {
                        var verInfo = await GetPanelData(config, (DoorPanel) panel, versionNumber);
                        // GetPanelData may stop early, so this checks every recorded entry for an
                        // invalid table before anything is sent on.
                        if (verInfo.TableInfo.Where(a => !a.Value.IsValid).Any())
                        {
                            // The results are collected from all invalid tables, and
                            // ValidationResult.Success entries, which are null, are dropped. Each
                            // member name that is not empty gets the panel name as a prefix, so a
                            // member named Floor on a panel named Lobby becomes Lobby - Floor.
                            var validationResults =
                                verInfo.TableInfo.Where(a => !a.Value.IsValid)
                                    .SelectMany(i => i.Value.ValidationResults,
                                        (i, vr) => new {i, vr})
                                    .Where(a => a.vr != ValidationResult.Success)
                                    .Select(a => a.vr)
                                    .Select(a => new ValidationResult(a.ErrorMessage, a.MemberNames.Where(b => (!String.IsNullOrEmpty(b))).Select(b => panel.Name + " - " + b)))
                                    .ToList();

                            // Only the first collected error message is sent, and it is flagged as
                            // an error. The rebuilt member names are not part of this message.
                            await
                                realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId,
                                    panel.PanelMacAddress, validationResults.First().ErrorMessage, true);
                            // Returning here skips UpdatePanel, so a panel with any invalid table
                            // is never sent its new version info.
                            return;
                        }
                        else
                        {
                            // This message is sent just before the version info goes to the web
                            // server link.
                            await
                                realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId,
                                    panel.PanelMacAddress,
                                    TableUpdateMessages.TableUpdateProcess_NotifyingCommServer);

                            // The version info sent here has an entry for every table that was
                            // written, keyed by table number.
                            webLink.UpdatePanel(config, panel.CustomerId, panel.PanelMacAddress, verInfo);
                        }
                    }
                    else if (panel is ElevatorPanel)
                    {
                        // The elevator build goes through the same validation gate as the door
                        // build.
                        var verInfo = await GetPanelData(config, (ElevatorPanel) panel, versionNumber);
                        // Any invalid entry blocks the update. The loop in GetPanelData breaks on
                        // the first invalid table, so at most one entry is invalid.
                        if (verInfo.TableInfo.Where(a => !a.Value.IsValid).Any())
                        {
                            var validationResults =
                                verInfo.TableInfo.Where(a => !a.Value.IsValid)
                                    .SelectMany(i => i.Value.ValidationResults,
                                        (i, vr) => new {i, vr})
                                    .Where(a => a.vr != ValidationResult.Success)
                                    .Select(a => a.vr)
                                    .Select(a => new ValidationResult(a.ErrorMessage, a.MemberNames.Where(b => (!String.IsNullOrEmpty(b))).Select(b => panel.Name + " - " + b)))
                                    .ToList();

                            await
                                realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId,
                                    panel.PanelMacAddress, validationResults.First().ErrorMessage, true);
                            return;
                        }
                        else
                        {
                            await
                                realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                                    TableUpdateMessages.TableUpdateProcess_NotifyingCommServer);
                            // The elevator panel's version info is sent only after every written
                            // table has passed validation.
                            webLink.UpdatePanel(config, panel.CustomerId, panel.PanelMacAddress, verInfo);
                        }
                    }
                    else if (panel is IOPanel)
                    {
                        // The IO build goes through the same gate, using the IO panel overload.
                        var verInfo = await GetPanelData(config, (IOPanel) panel, versionNumber);
                        if (verInfo.TableInfo.Where(a => !a.Value.IsValid).Any())
                        {
                            var validationResults =
                                verInfo.TableInfo.Where(a => !a.Value.IsValid)
                                    .SelectMany(i => i.Value.ValidationResults,
                                        (i, vr) => new {i, vr})
                                    .Where(a => a.vr != ValidationResult.Success)
                                    .Select(a => a.vr)
                                    .Select(a => new ValidationResult(a.ErrorMessage, a.MemberNames.Where(b => (!String.IsNullOrEmpty(b))).Select(b => panel.Name + " - " + b)))
                                    .ToList();

                            await
                                realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId,
                                    panel.PanelMacAddress, validationResults.First().ErrorMessage, true);
                            return;
                        }
                        else
                        {
                            await
                                realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                                    TableUpdateMessages.TableUpdateProcess_NotifyingCommServer);
                            // As with the other panel types, the update is sent only when the
                            // check above found no invalid table.
                            webLink.UpdatePanel(config, panel.CustomerId, panel.PanelMacAddress, verInfo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors from any GetPanelData call, including the unknown door table
                    // exception, end up here. The exception message is sent as a status message
                    // and the exception is not rethrown, so the loop in GenerateTables moves on to
                    // the next panel.
                    log.Error(ex);
                    await
                        realtimeReporter.TableUpdateStatus(config, panel.CustomerId, panel.PartitionId, panel.PanelMacAddress,
                            String.Format(TableUpdateMessages.TableUpdateProcess_TableCreationError, ex.Message));
                }
            });
        }
    }
}
