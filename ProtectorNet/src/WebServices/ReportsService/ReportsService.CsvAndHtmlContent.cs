/*
 * Builds report files from rows that the service has already collected, as either CSV bytes or
 * complete HTML pages. The CSV writer and the generic HTML writer take a sequence and a list of
 * expressions. Both compile the expressions, then walk the sequence inside a read-uncommitted
 * transaction scope, so any deferred database query runs under that isolation. Each typed
 * GenerateHtmlContent overload writes fixed columns and adds a sub-header row whenever a grouping
 * name changes, so its input must already be sorted by that name. Every HTML overload builds only
 * the table rows and puts them into the page from GetHTMLWrapper by replacing its [[[CONTENT]]]
 * marker, with values passed through Encode first.
 */
using Newtonsoft.Json.Converters;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ServiceStack.DataAnnotations;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Text;
using System.Transactions;
using ProtectorNet.WebServices.UsersService;
using System.ComponentModel.DataAnnotations;
using Dapper;


namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsService : HCServiceBase
    {
        /// <summary>
        /// Writes any sequence as CSV: a header line of the column names joined by commas, then one
        /// line per item with one field per rowData expression. A name or field containing a comma, quote
        /// or line break is wrapped in quotes, with any quote inside it doubled.
        /// </summary>
        private byte[] GenerateCSVContent<T>(string reportName, DateTime? startDate, DateTime? stopDate, TimeZoneInfo timeZone, IEnumerable<T> query, string[] columns, params System.Linq.Expressions.Expression<Func<T, string>>[] rowData)
        {
            // The scope is opened before the sequence is enumerated, so a deferred database query
            // behind it reads under ReadUncommitted and does not wait on locks held by writers.
            using (var scope = new TransactionScope(TransactionScopeOption.Required,
                                                    new TransactionOptions
                                                        {
                                                            IsolationLevel = IsolationLevel.ReadUncommitted
                                                        }))
            {
                // Each expression is compiled once here into a delegate, so the per-row loop below
                // only invokes delegates and does not compile anything per item.
                var rowDataFuncs = new Func<T, string>[rowData.Length];
                

                // The counter i is reused in the row loop below to pair each expression with its
                // compiled delegate by position.
                int i = 0;
                foreach (var rowDataOp in rowData)
                {
                    rowDataFuncs[i] = rowDataOp.Compile();
                    i++;
                }

                // Disposing the writer flushes its buffer into this stream and closes it.
                // MemoryStream.ToArray still returns the contents after the stream is closed, so
                // reading the bytes after the writer's using block works.
                using (var stream = new System.IO.MemoryStream())
                {
                    using (var writer = new System.IO.StreamWriter(stream))
                    {

                        //write the columns first
                        writer.WriteLine(string.Join(",", columns.Select(c => CsvField(c)).ToArray()));

                        // Enumerating the sequence here, inside the scope, is what runs any
                        // deferred query. Each item becomes exactly one output line.
                        foreach (var item in query)
                        {
                            i = 0;
                            // The loop runs over rowData only to keep the count; the value comes
                            // from rowDataFuncs[i]. With three expressions, i runs 0, 1, 2 and a
                            // comma is written after fields 0 and 1 only.
                            foreach (var rowDataOp in rowData)
                            {
                                // When a delegate returns null, CsvField returns null and
                                // StreamWriter.Write writes nothing, so the field is empty but its
                                // comma separators are kept.
                                writer.Write(CsvField(rowDataFuncs[i](item)));
                                if (i < rowData.Length - 1)
                                {
                                    writer.Write(",");
                                }
                                
                                i++;
                            }
                            // Data rows end with a bare "\n", while the header line uses WriteLine
                            // and so gets Environment.NewLine.
                            writer.Write("\n");
                        }
                    }

                    // Complete marks the transaction as successful before the bytes are returned.
                    // The writer is already disposed at this point, so every row has been flushed
                    // into the stream.
                    scope.Complete();
                    return stream.ToArray();
                }
                    
            }

        }

        /// <summary>
        /// Quotes a field only when it must be quoted. For example, Smith, "Jr" contains a comma
        /// and quotes, so it becomes "Smith, ""Jr""", while a plain value such as Door 1 is
        /// returned unchanged.
        /// </summary>
        private static string CsvField(string value)
        {
            if (value == null || value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                // A null value, or one with none of the four special characters, passes through
                // untouched. The caller then writes a null as an empty field.
                return value;
            }
            // Doubling each quote before wrapping lets a CSV reader tell an embedded quote from
            // the closing one.
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Network configuration report with seven columns per panel. Items are expected in site
        /// order, because a new sub-header row starts each time SiteName differs from the previous
        /// item's.
        /// </summary>
        private string GenerateHtmlContent<T>(string reportName, params PanelNetworkConfigurationItem[] configItems)
        {
            string wrapper = GetHTMLWrapper(reportName);
            StringBuilder output = new StringBuilder();
            output.Append("<tr class='header'>");
            output.Append("<th class='left'>Panel</td>");
            output.Append("<th class='left'>Model</td>");
            output.Append("<th class='left'>Connection Mode</td>");
            output.Append("<th class='left'>IP Address</td>");
            output.Append("<th class='left'>Subnet Mask</td>");
            output.Append("<th class='left'>Gateway</td>");
            output.Append("<th class='left'>DNS</td>");
            output.Append("</tr>");
            // currentRow holds the last site that got a sub-header. Because it starts as null, a
            // first item whose SiteName is also null gets no sub-header.
            string currentRow = null;
            foreach (var item in configItems)
            {
                // Only consecutive items are compared. If items for one site are not adjacent,
                // that site's sub-header appears once for each separate run.
                if (item.SiteName != currentRow)
                {
                    output.Append("<tr class='sub-header'>");
                    output.Append("<td colspan='5'>");
                    // The sub-header shows the site together with the partition of the item that
                    // starts the group. Later items in the same site do not update it, even when
                    // their partition differs.
                    output.Append(Encode(item.SiteName) + " - " + Encode(item.PartitionName));
                    output.Append("</td>");
                    output.Append("</tr>");
                    currentRow = item.SiteName;
                }

                output.Append("<tr>");
                output.Append("<td>" + Encode(item.PanelName) + "</td>");
                output.Append("<td>" + Encode(item.PanelModel) + "</td>");
                // Encode goes through Convert.ToString, so the connection mode is printed by its
                // value's name.
                output.Append("<td>" + Encode(item.ConnectionMode) + "</td>");
                // Address, mask, gateway and DNS are printed only in Static mode. In any other
                // mode the stored values are hidden and "auto" is shown instead.
                output.Append("<td>" + Encode((item.ConnectionMode == TCPConnectionMode.Static) ? item.IPAddress : "auto") + "</td>");
                output.Append("<td>" + Encode((item.ConnectionMode == TCPConnectionMode.Static) ? item.SubnetMask : "auto") + "</td>");
                output.Append("<td>" + Encode((item.ConnectionMode == TCPConnectionMode.Static) ? item.Gateway : "auto") + "</td>");
                output.Append("<td>" + Encode((item.ConnectionMode == TCPConnectionMode.Static) ? item.DNSServer : "auto") + "</td>");
                output.Append("</tr>");
            }

            return wrapper.Replace("[[[CONTENT]]]", output.ToString());
        }

        /// <summary>
        /// Time zone schedule report. When byWeek is true each zone gets seven weekday cells,
        /// Sunday through Saturday. Otherwise it gets one cell listing every span, used for holiday
        /// schedules.
        /// </summary>
        private string GenerateHtmlContent<T>(string reportName, bool byWeek, params TimeZoneConfigurationItem[] configItems)
        {
            string wrapper = GetHTMLWrapper(reportName);
            StringBuilder output = new StringBuilder();
            output.Append("<tr class='header'>");
            output.Append("<th class='left'>Time Zone</td>");
            if (byWeek)
            {
                output.Append("<th class='left'>Sunday</td>");
                output.Append("<th class='left'>Monday</td>");
                output.Append("<th class='left'>Tuesday</td>");
                output.Append("<th class='left'>Wednesday</td>");
                output.Append("<th class='left'>Thursday</td>");
                output.Append("<th class='left'>Friday</td>");
                output.Append("<th class='left'>Saturday</td>");
            }
            else
            {
                output.Append("<th class='left'>Holiday Schedule</td>");
            }
            output.Append("</tr>");
            // Grouping is by PartitionName. Items must arrive sorted by partition to get one
            // sub-header per partition.
            string currentRow = null;
            foreach (var configItem in configItems)
            {
                if (configItem.PartitionName != currentRow)
                {
                    output.Append("<tr class='sub-header'>");
                    output.Append("<td colspan='10'>");
                    output.Append(Encode(configItem.PartitionName));
                    output.Append("</td>");
                    output.Append("</tr>");
                    currentRow = configItem.PartitionName;
                }

                output.Append("<tr>");
                output.Append("<td>" + Encode(configItem.Name) + "</td>");
                if (byWeek)
                {
                    // A new cell starts each time DayOfWeek changes. The TimeSpans must therefore
                    // be ordered by day. Days with no spans get an empty cell, so each cell stays
                    // under its own weekday heading.
                    string currentWeekDay = null;
                    // sb stays null until the first span of the row, so a zone with no spans skips
                    // the flush below. nextDay is the index of the next weekday column not yet
                    // written, starting at 0 for Sunday.
                    StringBuilder sb = null;
                    int nextDay = 0;

                    bool first = true;
                    foreach (var tsw in configItem.TimeSpans)
                    {
                        // Comparison uses the day's string form. A null DayOfWeek gives an empty
                        // string, so a run of null-day spans is also grouped into a single cell.
                        if (tsw.DayOfWeek.ToString() != currentWeekDay)
                        {
                            currentWeekDay = tsw.DayOfWeek.ToString();
                            // Finishes the previous day's cell before starting a new one. The
                            // first span has nothing to close, which is why the first flag is
                            // needed.
                            if (!first)
                            {
                                sb.Append("</td>");
                                output.Append(sb);
                            }
                            // The numeric day value is used as the column index, counting from
                            // Sunday as 0. A null day maps to -1, so no empty cells are added
                            // before it.
                            int dayIndex = tsw.DayOfWeek.HasValue ? (int)tsw.DayOfWeek.Value : -1;
                            // Example: spans on Monday and Wednesday only. For Monday, dayIndex is
                            // 1, so one empty Sunday cell is written and nextDay becomes 1. For
                            // Wednesday, dayIndex is 3, so one empty Tuesday cell is written.
                            for (; nextDay < dayIndex; nextDay++)
                            {
                                output.Append("<td></td>");
                            }
                            // Steps past the column that this day's cell is about to fill. In the
                            // Monday case nextDay goes from 1 to 2, so Tuesday is the next column
                            // to pad.
                            nextDay++;
                            sb = new StringBuilder("<td>");

                            first = false;
                        }

                        // Each span is shown as its start and end in 24-hour HH:mm form, followed
                        // by its mode on its own line. Several spans on one day stack inside the
                        // same cell.
                        sb.Append("<strong>" + tsw.StartTime.ToString("HH:mm") + "</strong>- <strong>" + tsw.EndTime.ToString("HH:mm") + "</strong><br/><span>" + tsw.Mode + "</span><br/>");
                    }
                    // Emits the last open cell, which the loop only closes when the day changes.
                    // When the zone has no spans, sb is still null and nothing is added here.
                    if (sb != null)
                    {
                        sb.Append("</td>");
                        output.Append(sb);
                    }
                    // Pads up to Saturday (6). Continuing the Monday and Wednesday example,
                    // nextDay is 4 after Wednesday, so Thursday, Friday and Saturday get empty
                    // cells and the row has seven day cells in all.
                    for (; nextDay <= (int)System.DayOfWeek.Saturday; nextDay++)
                    {
                        output.Append("<td></td>");
                    }
                }
                else
                {
                    // Holiday mode puts every span into a single cell, in the order the TimeSpans
                    // collection gives them, without looking at the day.
                    output.Append("<td>");
                    foreach (var tsw in configItem.TimeSpans)
                    {
                        output.Append("<strong>" + tsw.StartTime.ToString("HH:mm") + "</strong>- <strong>" + tsw.EndTime.ToString("HH:mm") + "</strong><br/><span>" + tsw.Mode + "</span><br/>");
                    }
                    output.Append("</td>");
                }

                output.Append("</tr>");
            }

            return wrapper.Replace("[[[CONTENT]]]", output.ToString());
        }


        /// <summary>
        /// Time tracking report. Each user gets a sub-header row with badge and name, then one row
        /// per entry, then a sub-footer row with that user's total. A final footer row sums all
        /// users.
        /// </summary>
        private string GenerateHtmlContent(string reportName, params UserTimeTrackingEntry[] configItems)
        {
            string wrapper = GetHTMLWrapper(reportName);
            StringBuilder output = new StringBuilder();
            output.Append("<tr class='header'>");
            output.Append("<th class='left'>&nbsp;</th>");
            output.Append("<th class='left'>&nbsp;</th>");
            output.Append("<th class='left'>Entry Time</th>");
            output.Append("<th class='left'>Exit Time</th>");
            output.Append("<th class='center'>Total</th>");
            output.Append("</tr>");

            foreach (var item in configItems)
            {
                output.Append("<tr class='sub-header'>");
                // Shows site code and card number joined by a dash. A missing part becomes an
                // empty string, so a user with neither value shows just "-".
                output.Append("<td class='left'>" + (item.SiteCode.HasValue ? item.SiteCode.ToString() : "") + "-" + (item.CardNumber.HasValue ? item.CardNumber.ToString() : "") + "</td>");
                output.Append("<td class='left'>" + Encode(item.FirstName) + " " + Encode(item.LastName) + "</td>");
                output.Append("<td colspan='3'>&nbsp;</td>");
                output.Append("</tr>");

                // Entry rows leave the first two columns blank so that the times line up under the
                // Entry Time, Exit Time and Total headings.
                foreach (var reportEntry in item.Entries)
                {
                    output.Append("<tr>");
                    output.Append("<td>&nbsp;</td>");
                    output.Append("<td>&nbsp;</td>");
                    output.Append("<td class='left'>" + reportEntry.InTime + "</td>");
                    output.Append("<td class='left'>" + reportEntry.OutTime + "</td>");
                    output.Append("<td class='center'>" + reportEntry.Hours + "</td>");
                    output.Append("</tr>");
                }
                output.Append("<tr class='sub-footer'>");
                output.Append("<td colspan='3'></td>");
                output.Append("<td class='right'>Total</td>");
                // The per-user Total is printed as given. This method does not add it up from the
                // entries.
                output.Append("<td class='center'>" + item.Total + "</td>");
                output.Append("</tr>");
            }


            output.Append("<tr class='footer'>");
            output.Append("<td colspan='3'>&nbsp;</td>");
            output.Append("<td class='right'>All Totals</td>");
            // The grand total sums each user's Total with LINQ Sum. An empty list gives 0.
            output.Append("<td class='center'>" + configItems.Sum(a=>a.Total) + "</td>");
            output.Append("</tr>");

            return wrapper.Replace("[[[CONTENT]]]", output.ToString());
        }

        /// <summary>
        /// Access group device report that flattens partitions, then their access groups, then
        /// devices into one row per device. Within each access group every reader row comes before
        /// every floor row, and a group with no readers or floors produces no rows.
        /// </summary>
        private string GenerateHtmlContent<T>(string reportName, params APGDeviceConfigurationItem[] configItems)
        {
            string wrapper = GetHTMLWrapper(reportName);

            StringBuilder output = new StringBuilder();
            output.Append("<tr class='header'>");
            output.Append("<th class='left'>Partition</th>");
            output.Append("<th class='left'>Access Group</th>");
            output.Append("<th class='left'>Device Type</th>");
            output.Append("<th class='left'>Device Name</th>");
            output.Append("<th class='left'>User TimeZone</th>");
            output.Append("</tr>");

            foreach (var p in configItems)
            {
                foreach (var apg in p.AccessGroups)
                {
                    //readers
                    foreach (var d in apg.Readers)
                    {
                        output.Append("<tr>");
                        output.Append("<td>" + Encode(p.PartitionName) + "</td>");
                        output.Append("<td>" + Encode(apg.Name) + "</td>");
                        output.Append("<td>Reader</td>");
                        // The reader cell also names its door in parentheses, for example "Front
                        // Reader (Lobby Door)".
                        output.Append("<td>" + Encode(d.ReaderName) + " (" + Encode(d.DoorName) + ")</td>");
                        output.Append("<td>" + Encode(d.TimeZoneName) + "</td>");
                        output.Append("</tr>");
                    }

                    //floors
                    foreach (var f in apg.Floors)
                    {
                        output.Append("<tr>");
                        output.Append("<td>" + Encode(p.PartitionName) + "</td>");
                        output.Append("<td>" + Encode(apg.Name) + "</td>");
                        output.Append("<td>Floor</td>");
                        // The floor cell names its elevator in parentheses in the same way as the
                        // reader rows.
                        output.Append("<td>" + Encode(f.FloorName) + " (" + Encode(f.ElevatorName) + ")</td>");
                        output.Append("<td>" + Encode(f.TimeZoneName) + "</td>");
                        output.Append("</tr>");
                    }
                }
            }

            return wrapper.Replace("[[[CONTENT]]]", output.ToString());
        }

        /// <summary>
        /// Elevator report grouped on two levels: a site sub-header, then an "Elevator Cab" row,
        /// then one row per floor. Items are expected sorted by site and then by elevator.
        /// </summary>
        private string GenerateHtmlContent<T>(string reportName, params ElevatorConfigurationEntry[] configItems)
        {
            string wrapper = GetHTMLWrapper(reportName);

            StringBuilder output = new StringBuilder();
            output.Append("<tr class='header'>");
            output.Append("<th class='left'>Floor</th>");
            output.Append("<th class='left'>TimeZone</th>");
            output.Append("<th class='left'>Holiday Group</th>");
            output.Append("<th class='left'>Reader</th>");
            output.Append("<th class='left'>Associated Panel</th>");
            output.Append("</tr>");

            string currentSite = null, currentElevator = null;

            foreach (var item in configItems)
            {
                // A site row is written when SiteName changes from the previous item. As with the
                // other reports, sorting is what keeps one header per site.
                if (item.SiteName != currentSite)
                {
                    output.Append("<tr class='sub-header'>");
                    output.Append("<td colspan='5'>");
                    output.Append(Encode(item.SiteName));
                    output.Append("</td>");
                    output.Append("</tr>");
                    currentSite = item.SiteName;
                }

                // The elevator name is tracked separately from the site and is not reset when the
                // site changes. A new site whose first elevator has the same name as the previous
                // item's elevator therefore gets no new cab row.
                if (item.ElevatorName != currentElevator)
                {
                    output.Append("<tr>");
                    output.Append("<td colspan='5'>Elevator Cab: ");
                    output.Append(Encode(item.ElevatorName));
                    output.Append("</td>");
                    output.Append("</tr>");
                    currentElevator = item.ElevatorName;
                }

                output.Append("<tr>");
                output.Append("<td>" + Encode(item.FloorName) + "</td>");
                output.Append("<td>" + Encode(item.FloorTimeZone) + "</td>");
                output.Append("<td>" + Encode(item.FloorHolidayGroup) + "</td>");
                output.Append("<td>" + Encode(item.ReaderName) + "</td>");
                output.Append("<td>" + Encode(item.PanelName) + "</td>");
                output.Append("</tr>");

            }

            return wrapper.Replace("[[[CONTENT]]]", output.ToString());
        }

        /// <summary>
        /// Input configuration report with one row per input, grouped under a sub-header for each
        /// change of SiteName.
        /// </summary>
        private string GenerateHtmlContent<T>(string reportName, params InputConfigurationEntry[] configItems)
        {
            string wrapper = GetHTMLWrapper(reportName);

            StringBuilder output = new StringBuilder();
            output.Append("<tr class='header'>");
            output.Append("<th class='left'>Panel</th>");
            output.Append("<th class='left'>Input</th>");
            output.Append("<th class='left'>Usage</th>");
            output.Append("<th class='left'>Time Zone</th>");
            output.Append("<th class='left'>Holiday Group</th>");
            output.Append("<th class='left'>Action</th>");
            output.Append("<th class='left'>Affected Outputs</th>");
            output.Append("</tr>");

            string currentSite =  null;
            foreach (var item in configItems)
            {
                if (item.SiteName != currentSite)
                {
                    output.Append("<tr class='sub-header'>");
                    output.Append("<td colspan='6'>");
                    output.Append(Encode(item.SiteName));
                    output.Append("</td>");
                    output.Append("</tr>");
                    currentSite = item.SiteName;
                }

                output.Append("<tr>");
                output.Append("<td>" + Encode(item.PanelName) + "</td>");
                output.Append("<td>" + Encode(item.InputName) + "</td>");
                output.Append("<td>" + Encode(item.InputUsage) + "</td>");
                // Time zone and holiday group are shown only when PanelType is exactly
                // "IOInputConfiguration". Any other panel type shows "N/A" instead of its stored
                // values.
                output.Append("<td>" + Encode((item.PanelType == "IOInputConfiguration") ? item.TimeZone : "N/A") + "</td>");
                output.Append("<td>" + Encode((item.PanelType == "IOInputConfiguration") ? item.HolidayGroup: "N/A") + "</td>");
                output.Append("<td>" + Encode(item.InputActionCode) + "</td>");
                // All target output names go into one cell, separated by commas without spaces. An
                // empty TargetNames gives an empty cell.
                output.Append("<td>" + Encode(string.Join(",", item.TargetNames)) + "</td>");
                output.Append("</tr>");

            }
            return wrapper.Replace("[[[CONTENT]]]", output.ToString());
        }


        /// <summary>
        /// Output configuration report with the same site grouping as the inputs report and a
        /// Protected column in place of action and targets.
        /// </summary>
        private string GenerateHtmlContent<T>(string reportName, params OutputConfigurationEntry[] configItems)
        {
            string wrapper = GetHTMLWrapper(reportName);

            StringBuilder output = new StringBuilder();
            output.Append("<tr class='header'>");
            output.Append("<th class='left'>Panel</th>");
            output.Append("<th class='left'>Output</th>");
            output.Append("<th class='left'>Usage</th>");
            output.Append("<th class='left'>Time Zone</th>");
            output.Append("<th class='left'>Holiday Group</th>");
            output.Append("<th class='left'>Protected</th>");
            output.Append("</tr>");

            string currentSite = null;
            foreach (var item in configItems)
            {
                if (item.SiteName != currentSite)
                {
                    output.Append("<tr class='sub-header'>");
                    output.Append("<td colspan='6'>");
                    output.Append(Encode(item.SiteName));
                    output.Append("</td>");
                    output.Append("</tr>");
                    currentSite = item.SiteName;
                }

                output.Append("<tr>");
                output.Append("<td>" + Encode(item.PanelName) + "</td>");
                output.Append("<td>" + Encode(item.OutputName) + "</td>");
                output.Append("<td>" + Encode(item.OutputUsage) + "</td>");
                // Here the gating type is "IORelayConfiguration". For any other PanelType, time
                // zone and holiday group show as "N/A".
                output.Append("<td>" + Encode((item.PanelType == "IORelayConfiguration") ? item.TimeZone : "N/A") + "</td>");
                output.Append("<td>" + Encode((item.PanelType == "IORelayConfiguration") ? item.HolidayGroup : "N/A") + "</td>");
                // Only a value equal to true prints Yes. Anything else, including false, prints
                // No.
                output.Append("<td>" + ((item.Protected == true) ? "Yes" : "No") + "</td>");
                output.Append("</tr>");
            }

            return wrapper.Replace("[[[CONTENT]]]", output.ToString());
        }

        /// <summary>
        /// Door configuration report, one row per door grouped by site. It shows both reader names
        /// and the panel the door belongs to.
        /// </summary>
        private string GenerateHtmlContent<T>(string reportName, params DoorConfigurationEntry[] configItems)
        {
            string wrapper = GetHTMLWrapper(reportName);

            StringBuilder output = new StringBuilder();
            output.Append("<tr class='header'>");
            output.Append("<th class='left'>Door</th>");
            output.Append("<th class='left'>TimeZone</th>");
            output.Append("<th class='left'>Holiday Group</th>");
            output.Append("<th class='left'>Reader 1</th>");
            output.Append("<th class='left'>Reader 2</th>");
            output.Append("<th class='left'>Associated Panel</th>");
            output.Append("</tr>");

            string currentSite = null;
            foreach (var item in configItems)
            {
                if (item.SiteName != currentSite)
                {
                    output.Append("<tr class='sub-header'>");
                    output.Append("<td colspan='6'>");
                    output.Append(Encode(item.SiteName));
                    output.Append("</td>");
                    output.Append("</tr>");
                    currentSite = item.SiteName;
                }

                output.Append("<tr>");
                output.Append("<td>" + Encode(item.DoorName) + "</td>");
                output.Append("<td>" + Encode(item.DoorTimeZone) + "</td>");
                output.Append("<td>" + Encode(item.DoorHolidayGroup) + "</td>");
                output.Append("<td>" + Encode(item.InsideReaderName) + "</td>");
                output.Append("<td>" + Encode(item.OutsideReaderName) + "</td>");
                output.Append("<td>" + Encode(item.PanelName) + "</td>");
                output.Append("</tr>");
            }

            return wrapper.Replace("[[[CONTENT]]]", output.ToString());
        }

        /// <summary>
        /// Generic table report in which columns supplies the header cells and rowData supplies one
        /// cell per expression, matched by position. Every header and cell value is HTML-encoded.
        /// </summary>
        private string GenerateHtmlContent<T>(string reportName, DateTime? startDate, DateTime? stopDate, TimeZoneInfo timeZone, IEnumerable<T> query, string[] columns,params System.Linq.Expressions.Expression<Func<T,string>>[] rowData)
        {
            // This is the only overload that passes dates and a time zone, so it is the only one
            // whose page can show the time-range line.
            string wrapper = GetHTMLWrapper(reportName, startDate, stopDate, timeZone);

            var output = new StringBuilder();
            output.Append("<tr class='header'>");
            foreach (var c in columns)
            {
                output.AppendFormat("<th class='left'>{0}</th>", Encode(c));
            }
            output.Append("</tr>");

            // The delegates are compiled inside the scope below before any rows are read. This
            // keeps compilation out of the per-row loop, as in the CSV writer.
            var rowDataFuncs = new Func<T, string>[rowData.Length];
            using (var scope = new TransactionScope(TransactionScopeOption.Required,
                                                    new TransactionOptions
                                                        {
                                                            IsolationLevel = IsolationLevel.ReadUncommitted
                                                        }))
            {
                int i = 0;
                foreach (var rowDataOp in rowData)
                {
                    rowDataFuncs[i] = rowDataOp.Compile();
                    i++;
                }

                // Enumerating the sequence runs any deferred query under the ReadUncommitted
                // scope. Each item becomes one table row.
                foreach (var item in query)
                {
                    output.Append("<tr>");
                    i = 0;
                    foreach (var rowDataOp in rowData)
                    {
                        output.Append("<td>");
                        // A null from a row expression becomes an empty cell, because Encode turns
                        // it into an empty string.
                        output.Append(Encode(rowDataFuncs[i](item)));
                        output.Append("</td>");
                        i++;
                    }
                    output.Append("</tr>");
                }

                // The scope is completed only after every row has been read, and the finished page
                // is returned from inside the using block.
                scope.Complete();
                return wrapper.Replace("[[[CONTENT]]]", output.ToString());
            }


        }

        /// <summary>
        /// Checks the flags in a fixed order, so the first one that is set wins. A record that is
        /// both supervisor and security is labelled "Supervisor", and one with no flags set is
        /// "Standard".
        /// </summary>
        private string GetUserListClassification(UserListView record)
        {
            if (record.IsMaster)
                return "Master";
            if (record.IsSupervisor)
                return "Supervisor";
            if (record.IsSecurity)
                return "Security";
            return "Standard";
        }

        /// <summary>
        /// Convert.ToString turns null into an empty string and other values into their string
        /// form. HtmlEncode then escapes characters such as &lt;, &gt; and &amp; so that names
        /// cannot add markup to the page.
        /// </summary>
        private static string Encode(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }

        private string GetHTMLWrapper(string reportName, DateTime? startDate=null, DateTime? stopDate=null, TimeZoneInfo timeZone=null)
        {
            // Because string.Format is used, every literal CSS brace is written doubled ({{ }}).
            // {0} is the encoded report name, used in both the title and the heading, and {1} is
            // the server's local time when the page is built.
            var wrapperOutput = new StringBuilder(
                string.Format(
                           @"<!DOCTYPE html>
                                   <html>
                                   <head>
                                        <title>VAX {0}</title>
    <style>
        body {{ width: 100%; font-size: 10pt; margin: 0; padding: 0; font-family: Arial; font-size: 8pt; }}
        h1 {{ margin-bottom: 5px; text-align: right; font-size: 10pt; padding-right: 0; }}
        div.title {{ clear: both; padding-left: 5px; text-align: right; margin-right: 10px; margin-bottom: 10px; }}
        div.timerange {{ margin-bottom: 2px; text-align: right; padding-right: 10px; font-weight: bold; font-style: italic; }}

        table.report-table {{ border-spacing: 0; width: 100%; float: left; margin: 0; padding: 0 5px 0 5px; }}
            table.report-table td, table.report-table th {{ padding:5px 10px 5px 10px; }}
            table.report-table td.left, table.report-table th.left {{ text-align:left;}}
            table.report-table td.right, table.report-table th.right {{ text-align:right;}}
            table.report-table td.center, table.report-table th.center {{ text-align:center;}}

            table.report-table tr.header {{  }}

                table.report-table tr.header th {{ background: #162d67 !important; color: #fff  !important; font-weight: 300; }}

            table.report-table tr.sub-header {{  }}

            table.report-table tr.sub-header td {{ background:#27407d !important; color:#fff !important; }}

            table.report-table tr.footer {{ }}

                table.report-table tr.footer td {{ font-weight: 300; background: #031032 !important; color: #fff !important;  }}

            table.report-table tr.sub-footer {{  }}

                table.report-table tr.sub-footer td {{ background: #9dbbbc !important; font-weight: bold; }}

            table.report-table tr th {{ background: #666; }}

            table.report-table tr {{ }}

                table.report-table tr td {{ }}

                table.report-table tr:nth-child(odd) {{ }}

                    table.report-table tr:nth-child(odd) td {{ background: #eee; }}

        @media print {{
            body {{ font-size: 10pt; }}
            @page {{ size: landscape; }}
        }}
    </style>
                                   </head>
                                   <body>
                                    <div class='title'>
                                        <h1>VAX {0}</h1>
                                        <span><b>Run On: </b>{1}</span>
                                    </div>",
                           Encode(reportName),
                           DateTime.Now));
            // The time-range line is added only when the start date, stop date and time zone are
            // all given. The dates are printed as passed in, and only the zone's display name is
            // appended.
            if (startDate != null && stopDate != null && timeZone != null)
            {
                wrapperOutput.Append(string.Format("<div class='timerange'>{0} to {1} {2}</div>",
                          startDate.Value
                          ,stopDate.Value
                          ,Encode(timeZone.DisplayName)));

            }

            // Callers replace the [[[CONTENT]]] marker with their table rows, so it must stay
            // inside the table element for the rows to land in the report table.
            wrapperOutput.Append(@"
                          <table class='report-table'>
                          [[[CONTENT]]]
                          </table>
                          </body>
                          </html>");
            return wrapperOutput.ToString();
        }
    }
}
