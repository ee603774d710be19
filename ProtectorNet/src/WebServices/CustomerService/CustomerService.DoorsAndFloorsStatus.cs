/*
 * Builds the status tree for doors and floors: sites, their installed panels, and under those the
 * doors, unmanaged doors, elevators and floors, each with an online flag and a status key.
 * BuildDoorsAndFloorsStatusQuery runs four projections from one site query filtered by soft delete
 * and partition access, and each is materialized with ToList. The first pass creates a node for
 * every site and its door panels. Later passes look up existing site and panel nodes by Type and
 * Id, add only what is missing, then hang their children under them. Online comes from checking
 * the caller's list of MAC addresses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using log4net;
using ProtectorNet.Db;
using ServiceStack;
using ServiceStack.ServiceHost;
using System.Data.Entity;
using Microsoft.AspNet.SignalR;
using System.Xml.Serialization;

//Cloud Sync
using System.Data.Entity.SqlServer;

namespace ProtectorNet.WebServices.CustomerService
{
    public partial class CustomerService : HCServiceBase
    {
        /// <summary>
        /// onlineMac is compared against upper-cased panel MAC addresses, so its entries must be
        /// upper case to match. partitionIds narrows the sites further only when it has at least
        /// one entry.
        /// </summary>
        private static StatusTree BuildDoorsAndFloorsStatusQuery(ProtectorNet.Db.Permissions permission, IAdminSession session, MainDatabaseContext db, List<string> onlineMac, List<int> partitionIds)
        {
            var result = new StatusTree();

            // The query is composed here but not run; each of the four Select calls below runs it
            // again as its own database round trip.
            var query = db.Sites
                .FilterSoftDeleted<Site>()
                .FilterByPartitionAccess(session, permission);

            // A null or empty list leaves only the permission filter. Contains over the list is
            // translated into an IN filter in SQL.
            if (partitionIds != null && partitionIds.Count > 0)
            {
                query = query.Where(e => partitionIds.Contains(e.PartitionId));
            }

            // Door panels with their managed doors. A site name gets its partition appended, so
            // site "Main" in partition "East" shows as "Main - East", and sites are ordered by
            // partition, then by that combined name. Door keys use the door's index on its panel,
            // e.g. MAC + "::Door::3"; StringConvert pads the number, so Trim strips the leading
            // spaces. The projection is over sites, so every site in the query appears here even
            // if it has no door panels.
            var rootNodes = query.Select(a => new
            {
                Id = a.Id,
                Name = a.Name + " - " + a.Partition.Name,
                Type = "Site",
                PartitionName = a.Partition.Name,
                Nodes = a.Panels.Where(b => b.DeletedOn == null && b.Installed == true).OfType<DoorPanel>().OrderBy(b => b.Name).Select(b => new
                {
                    Id = b.Id,
                    Name = b.Name,
                    StatusId = b.PanelMacAddress,
                    Type = "Panel",
                    Online = onlineMac.Contains(b.PanelMacAddress.ToUpper()),
                    FirmwareDeviceType = b.PanelModel.FirmwareDeviceType,
                    FirmwareOutOfDate = b.FirmwareOutOfDate,
                    Nodes = b.Doors.OfType<Door>().Where(c => c.DeletedOn == null).OrderBy(c => c.Name).Select(c => new
                    {
                        Id = c.Id,
                        Name = c.Name,
                        StatusId = c.ParentPanel.PanelMacAddress + "::Door::" + SqlFunctions.StringConvert((double)c.IndexOnPanel).Trim(),
                        Type = "Door",
                        Online = onlineMac.Contains(c.ParentPanel.PanelMacAddress.ToUpper()),
                        Cameras = c.Associations.Count()
                    }).ToList()
                }).ToList()
            }).OrderBy(a => a.PartitionName).ThenBy(a => a.Name).ToList();

            // Same site shape, but IO panels with their unmanaged doors. The status key uses the
            // door's Id rather than a panel index.
            var unmanagedRootNodes = query.Select(a => new
            {
                Id = a.Id,
                Name = a.Name + " - " + a.Partition.Name,
                Type = "Site",
                PartitionName = a.Partition.Name,
                Nodes = a.Panels.Where(b => b.DeletedOn == null && b.Installed == true).OfType<IOPanel>().OrderBy(b => b.Name).Select(b => new
                {
                    Id = b.Id,
                    Name = b.Name,
                    StatusId = b.PanelMacAddress,
                    Type = "Panel",
                    Online = onlineMac.Contains(b.PanelMacAddress.ToUpper()),
                    FirmwareDeviceType = b.PanelModel.FirmwareDeviceType,
                    FirmwareOutOfDate = b.FirmwareOutOfDate,
                    Nodes = b.Doors.OfType<UnmanagedDoor>().Where(c => c.DeletedOn == null).OrderBy(c => c.Name).Select(c => new
                    {
                        Id = c.Id,
                        Name = c.Name,
                        StatusId = c.ParentPanel.PanelMacAddress + "::UnmanagedDoor::" + SqlFunctions.StringConvert((double)c.Id).Trim(),
                        Type = "UnmanagedDoor",
                        Online = onlineMac.Contains(c.ParentPanel.PanelMacAddress.ToUpper()),
                        Cameras = c.Associations.Count()
                    }).ToList()
                }).ToList()
            }).OrderBy(a => a.PartitionName).ThenBy(a => a.Name).ToList();

            // IO panels only, with no child nodes projected.
            var ioRootNodes = query.Select(a => new
            {
                Id = a.Id,
                Name = a.Name + " - " + a.Partition.Name,
                Type = "Site",
                PartitionName = a.Partition.Name,
                Nodes = a.Panels.Where(b => b.DeletedOn == null && b.Installed == true).OfType<IOPanel>().OrderBy(b => b.Name).Select(b => new
                {
                    Id = b.Id,
                    Name = b.Name,
                    StatusId = b.PanelMacAddress,
                    FirmwareOutOfDate = b.FirmwareOutOfDate,
                    Type = "Panel",
                    Online = onlineMac.Contains(b.PanelMacAddress.ToUpper()),
                    FirmwareDeviceType = b.PanelModel.FirmwareDeviceType
                })
            }).OrderBy(a => a.PartitionName).ThenBy(a => a.Name).ToList();

            // Elevator panels with their elevators and enabled floors, ordered by floor number. A
            // floor's key comes from its expander and relay indexes: ExpanderIndex 2 and
            // RelayIndex 3 give (2-1)*8 + (3-1) = 10, so the key is MAC + "::Floor::10". Elevator
            // keys use the elevator's Id.
            var elevatorRootNodes = query.Select(a => new
            {
                Id = a.Id,
                Name = a.Name + " - " + a.Partition.Name,
                Type = "Site",
                PartitionName = a.Partition.Name,
                Nodes = a.Panels.Where(b => b.DeletedOn == null && b.Installed == true).OfType<ElevatorPanel>().OrderBy(b => b.Name).Select(b => new
                {
                    Id = b.Id,
                    Name = b.Name,
                    StatusId = b.PanelMacAddress,
                    FirmwareOutOfDate = b.FirmwareOutOfDate,
                    Type = "Panel",
                    Online = onlineMac.Contains(b.PanelMacAddress.ToUpper()),
                    FirmwareDeviceType = b.PanelModel.FirmwareDeviceType,
                    Nodes = b.Elevators.Where(c => c.DeletedOn == null).OrderBy(c => c.Name).Select(c => new
                    {
                        Id = c.Id,
                        Name = c.Name,
                        StatusId = c.ParentPanel.PanelMacAddress + "::Elevator::" + SqlFunctions.StringConvert((double)c.Id).Trim(),
                        Type = "Elevator",
                        Online = onlineMac.Contains(c.ParentPanel.PanelMacAddress.ToUpper()),
                        Cameras = c.Associations.Count(),
                        Nodes = c.Floors.Where(d => d.DeletedOn == null && d.Disabled == false).OrderBy(d => d.FloorNumber).Select(d => new
                        {
                            Id = d.Id,
                            Name = d.Name,
                            StatusId = d.Parent.ParentPanel.PanelMacAddress + "::Floor::" + SqlFunctions.StringConvert((double)((d.ExpanderIndex - 1) * 8 + (d.RelayIndex - 1))).Trim(),
                            Type = "Floor",
                            Online = onlineMac.Contains(c.ParentPanel.PanelMacAddress.ToUpper())
                        }).ToList()
                    }).ToList()
                }).ToList()
            }).OrderBy(a => a.PartitionName).ThenBy(a => a.Name).ToList();

            //Manually transfer the data over from old to new, done this way to improve performance
            foreach (var rootNode in rootNodes)
            {
                // Site nodes carry no online state, camera count or status key of their own.
                var sNode = new StatusNode(rootNode.Type, rootNode.Id, rootNode.Name, false, 0, null);
                result.Nodes.Add(sNode);

                foreach (var pNode in rootNode.Nodes)
                {
                    // Panel nodes keep the firmware device type and out-of-date flag, with the MAC
                    // as their status key.
                    var pNodeA = new PanelStatusNode(pNode.Type, pNode.Id, pNode.Name, pNode.FirmwareDeviceType, pNode.FirmwareOutOfDate, pNode.Online, pNode.StatusId);
                    sNode.Nodes.Add(pNodeA);

                    foreach (var dNode in pNode.Nodes)
                    {
                        var dNodeA = new StatusNode(dNode.Type, dNode.Id, dNode.Name, dNode.Online, dNode.Cameras, dNode.StatusId);
                        pNodeA.Nodes.Add(dNodeA);
                    }
                }
            }

            // Unmanaged doors are merged into the tree built above, so no site or panel is added
            // twice.
            foreach (var rootNode in unmanagedRootNodes)
            {
                // Sites match on Type and Id. The first pass added a node for each site, so this
                // normally finds one; the null branch covers a site absent from that pass.
                var sNode = result.Nodes.Where(a => a.Type == rootNode.Type && a.Id == rootNode.Id).FirstOrDefault();
                if (sNode == null)
                {
                    sNode = new StatusNode(rootNode.Type, rootNode.Id, rootNode.Name, false, 0, null);
                    result.Nodes.Add(sNode);
                }

                foreach (var pNode in rootNode.Nodes)
                {
                    // The panel is searched under every site, not only sNode. Type is "Panel" for
                    // every kind, so the match rests on Id, which comes from the one Panels set.
                    // IO panels are not in the first pass, which holds only door panels, so they
                    // are created here under their site.
                    var pNodeA = result.Nodes.SelectMany(a => a.Nodes).OfType<PanelStatusNode>().Where(a => a.Type == pNode.Type && a.Id == pNode.Id).FirstOrDefault();
                    if (pNodeA == null)
                    {
                        pNodeA = new PanelStatusNode(pNode.Type, pNode.Id, pNode.Name, pNode.FirmwareDeviceType, pNode.FirmwareOutOfDate, pNode.Online, pNode.StatusId);
                        sNode.Nodes.Add(pNodeA);
                    }

                    foreach (var dNode in pNode.Nodes)
                    {
                        // Each unmanaged door takes the panel's online flag, which comes from the
                        // same MAC check as its own.
                        var dNodeA = new StatusNode(dNode.Type, dNode.Id, dNode.Name, pNode.Online, dNode.Cameras, dNode.StatusId);
                        pNodeA.Nodes.Add(dNodeA);
                    }
                }
            }

            // Elevator panels go in after the IO panels, so within a site they follow the door and
            // IO panels.
            foreach (var rootNode in elevatorRootNodes)
            {
                var sNode = result.Nodes.Where(a => a.Type == rootNode.Type && a.Id == rootNode.Id).FirstOrDefault();
                if (sNode == null)
                {
                    sNode = new StatusNode(rootNode.Type, rootNode.Id, rootNode.Name, false, 0, null);
                    result.Nodes.Add(sNode);
                }

                foreach (var pNode in rootNode.Nodes)
                {
                    // An elevator panel is not among the door or IO panels, so it is normally
                    // created here.
                    var pNodeA = result.Nodes.SelectMany(a => a.Nodes).OfType<PanelStatusNode>().Where(a => a.Type == pNode.Type && a.Id == pNode.Id).FirstOrDefault();
                    if (pNodeA == null)
                    {
                        pNodeA = new PanelStatusNode(pNode.Type, pNode.Id, pNode.Name, pNode.FirmwareDeviceType, pNode.FirmwareOutOfDate, pNode.Online, pNode.StatusId);
                        sNode.Nodes.Add(pNodeA);
                    }

                    foreach (var eNode in pNode.Nodes)
                    {
                        // Elevator nodes get no status key and take their online flag from the
                        // panel; their floors carry the keys.
                        var eNodeA = new StatusNode(eNode.Type, eNode.Id, eNode.Name, pNode.Online, eNode.Cameras, null);
                        pNodeA.Nodes.Add(eNodeA);

                        foreach (var fNode in eNode.Nodes)
                        {
                            // Floors have no camera count, so it is passed as 0.
                            var fNodeA = new StatusNode(fNode.Type, fNode.Id, fNode.Name, fNode.Online, 0, fNode.StatusId);
                            eNodeA.Nodes.Add(fNodeA);
                        }
                    }
                }
            }

            // The IO panels were normally added with their unmanaged doors, so this pass only adds
            // a site or panel that is still missing, and it attaches no children.
            foreach (var rootNode in ioRootNodes)
            {
                var sNode = result.Nodes.Where(a => a.Type == rootNode.Type && a.Id == rootNode.Id).FirstOrDefault();
                if (sNode == null)
                {
                    sNode = new StatusNode(rootNode.Type, rootNode.Id, rootNode.Name, false, 0, null);
                    result.Nodes.Add(sNode);
                }

                foreach (var pNode in rootNode.Nodes)
                {
                    // A match leaves the existing node untouched, including its name and firmware
                    // fields.
                    var pNodeA = result.Nodes.SelectMany(a => a.Nodes).OfType<PanelStatusNode>().Where(a => a.Type == pNode.Type && a.Id == pNode.Id).FirstOrDefault();
                    if (pNodeA == null)
                    {
                        pNodeA = new PanelStatusNode(pNode.Type, pNode.Id, pNode.Name, pNode.FirmwareDeviceType, pNode.FirmwareOutOfDate, pNode.Online, pNode.StatusId);
                        sNode.Nodes.Add(pNodeA);
                    }
                }
            }

            // Sites keep the first pass's partition-then-name order. Within a site, door panels
            // come first, then IO panels, then elevator panels.
            return result;
        }
    }
}
