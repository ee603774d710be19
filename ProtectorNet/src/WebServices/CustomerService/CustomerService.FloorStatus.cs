/*
 * Builds a tree of sites, elevator panels, elevators and floors with online and status data. A
 * single LINQ to Entities query loads the sites the session may see under the given permission,
 * optionally limited to some partitions. The nested panels, elevators and floors come back already
 * filtered and sorted. A second pass copies those anonymous results into StatusTree and node
 * objects. Online flags are set by matching each panel's upper-cased MAC address against the
 * caller's onlineMac list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.Entity;
using System.Data.Entity.SqlServer;

using ServiceStack.ServiceInterface;
using ProtectorNet.Db;

namespace ProtectorNet.WebServices.CustomerService
{
    public partial class CustomerService : HCServiceBase
    {
        /// <summary>
        /// onlineMac is tested against upper-cased MAC addresses, so only upper-case entries can
        /// match.
        /// </summary>
        private static StatusTree BuildFloorStatusQuery(Permissions permission, IAdminSession session, MainDatabaseContext db, List<string> onlineMac, List<int> partitionIds)
        {
            var sites = db.Sites.FilterSoftDeleted().FilterByPartitionAccess(session, permission);

            // A null or empty partitionIds list applies no extra filter and keeps every site that
            // passed the access check.
            if (partitionIds != null && partitionIds.Count > 0)
            {
                sites = sites.Where(e => partitionIds.Contains(e.PartitionId));
            }

            // Panels must be non-deleted, installed and of type ElevatorPanel; elevators must be
            // non-deleted; floors must be neither deleted nor disabled. SqlFunctions.StringConvert
            // turns numbers into strings inside SQL and pads them on the left, which is why Trim
            // follows. A floor's id is (ExpanderIndex - 1) * 8 + (RelayIndex - 1). For example,
            // expander 2 and relay 3 give 8 + 2 = 10, so the StatusId is the panel MAC followed by
            // "::Floor::10". Elevator StatusIds end in "::Elevator::" plus the elevator Id. Sites
            // are sorted by partition name and then by the combined site and partition name.
            var query = sites.Select(a =>
                                            new
                                                {
                                                    Id = a.Id,
                                                    Name = a.Name + " - " + a.Partition.Name,
                                                    Type = "Site",
                                                    PartitionName = a.Partition.Name,
                                                    Nodes = a.Panels.Where(b => b.DeletedOn == null && b.Installed == true).OfType<ElevatorPanel>().OrderBy(b => b.Name).
                                                        Select(b =>
                                                                    new
                                                                    {
                                                                        Id = b.Id,
                                                                        Name = b.Name,
                                                                        StatusId = b.PanelMacAddress,
                                                                        Type = "Panel",
                                                                        Online = onlineMac.Contains(b.PanelMacAddress.ToUpper()),
                                                                        FirmwareOutOfDate = b.FirmwareOutOfDate,
                                                                        FirmwareDeviceType = b.PanelModel.FirmwareDeviceType,
                                                                        Nodes = b.Elevators.Where(z => z.DeletedOn == null).OrderBy(z => z.Name)
                                                                                    .Select(c =>
                                                                                                new
                                                                                                {
                                                                                                    Id = c.Id,
                                                                                                    Name = c.Name,
                                                                                                    StatusId = c.ParentPanel.PanelMacAddress + "::Elevator::" + SqlFunctions.StringConvert((double)c.Id).Trim(),
                                                                                                    Type = "Elevator",
                                                                                                    Online = onlineMac.Contains(c.ParentPanel.PanelMacAddress.ToUpper()),
                                                                                                    Cameras = c.Associations.Count(),
                                                                                                    Nodes = c.Floors.Where(d => d.DeletedOn == null && d.Disabled == false).OrderBy(d => d.FloorNumber).Select(
                                                                                                                d => new { Id = d.Id, Name = d.Name, StatusId = d.Parent.ParentPanel.PanelMacAddress + "::Floor::" + SqlFunctions.StringConvert((double?)(((d.ExpanderIndex - 1) * 8) + ((d.RelayIndex - 1)))).Trim(), Type = "Floor", Online = onlineMac.Contains(c.ParentPanel.PanelMacAddress.ToUpper()) }
                                                                                                            ).ToList()
                                                                                                }).ToList()
                                                                    }).ToList()
                                            }).OrderBy(a => a.PartitionName).ThenBy(a => a.Name).ToList();

            // The final ToList has already run the query, so this loop works only on results held
            // in memory and sends no more database calls.
            var returnJson = new StatusTree();
            foreach (var site in query)
            {
                var s = new StatusNode(site.Type, site.Id, site.Name);
                returnJson.Nodes.Add(s);
                foreach (var panel in site.Nodes)
                {
                    // Panel nodes carry the firmware device type, the out-of-date flag, the online
                    // state and the MAC StatusId.
                    var p = new PanelStatusNode(panel.Type, panel.Id, panel.Name, panel.FirmwareDeviceType,
                                                panel.FirmwareOutOfDate, panel.Online, panel.StatusId);

                    s.Nodes.Add(p);
                    foreach (var elevator in panel.Nodes)
                    {
                        // Elevator nodes take their online state from the enclosing panel's flag
                        // and their camera count from the number of Associations, and get no
                        // StatusId.
                        var e = new StatusNode(elevator.Type, elevator.Id, elevator.Name, panel.Online, elevator.Cameras);
                        p.Nodes.Add(e);
                        foreach (var floor in elevator.Nodes)
                        {
                            // Floors always get a camera count of 0 and carry the relay-based
                            // StatusId built in the query.
                            var f = new StatusNode(floor.Type, floor.Id, floor.Name, floor.Online, 0, floor.StatusId);
                            e.Nodes.Add(f);
                        }
                    }
                }
            }
            // An empty result, or one with no accessible sites, returns a tree with no nodes
            // instead of null.
            return returnJson;
        }
}

}
