/*
 * Builds a site-by-door status tree for the caller. It includes sites that are not soft-deleted,
 * that the session may access with the given permission, and optionally only those in the listed
 * partitions. Managed doors come from installed, undeleted door panels. Unmanaged doors come from
 * I/O panels whose input is used as a door contact, and are added only when onlyManaged is false.
 * Each door node carries a status key built from its panel MAC and index, an online flag from the
 * supplied MAC list, and its association count.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.SqlServer;
using System.Linq;
using log4net;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

namespace ProtectorNet.WebServices.CustomerService {

  /// <summary>
  /// Responder class for 'customer' requests.
  /// </summary>
  public partial class CustomerService : HCServiceBase {
    /// <summary>
    /// Build a hardware status query.
    /// </summary>
    /// <param name="permission">Access permission on the request.</param>
    /// <param name="session">Caller's session.</param>
    /// <param name="db">Database context.</param>
    /// <param name="onlyManaged">Map unmanaged I/O points only when <c>false</c>.</param>
    /// <param name="onlineMac">List of mac addresses of the online hardware.</param>
    /// <param name="partitionIds">List of partition IDs to return status for.</param>
    /// <returns>Hardware status tree.</returns>
    static StatusTree BuildDoorStatusQuery(Permissions permission, IAdminSession session, MainDatabaseContext db, bool onlyManaged, 
      List<string> onlineMac, List<int> partitionIds) {
      
      // Held as a plain int so the query can compare it directly with InputUsageVal.
      var inputType = (int)IOInputUsage.Door_Contact;
      var query = db.Sites
        .FilterSoftDeleted()
        .FilterByPartitionAccess(session, permission);
      // A null or empty list applies no partition filter, so every accessible site is kept.
      if (partitionIds != null && partitionIds.Count > 0) {
        query = query.Where(e => partitionIds.Contains(e.PartitionId));
      }
      
      // Runs at ToList. For a panel MAC of "AB12" and door index 3, StatusId is "AB12::Door::3",
      // because Trim strips the padding StringConvert adds. Online compares the upper-cased MAC,
      // so onlineMac entries must be upper case to match.
      var mgQuery = query.Select(a => new {
          Id = a.Id,
          Name = a.Name + " - " + a.Partition.Name,
          Type = "Site",
          PartitionName = a.Partition.Name,
          Nodes = a.Panels.Where(b => b.DeletedOn == null && b.Installed == true)
        .OfType<DoorPanel>().SelectMany(c => c.Doors)
        .OfType<Door>().Where(d => d.DeletedOn == null)
        .OrderBy(c => c.Name)
        .Select(c => new {
          Id = c.Id,
          Name = c.Name,
          StatusId = c.ParentPanel.PanelMacAddress + "::Door::" + SqlFunctions.StringConvert((double)c.IndexOnPanel).Trim(),
          Type = "Door",
          Online = onlineMac.Contains(c.ParentPanel.PanelMacAddress.ToUpper()),
          // get the assoc cameras count on the door
          Cameras = c.Associations.Count()
        }).ToList()
      }).OrderBy(a => a.PartitionName).ThenBy(a => a.Name).ToList();

      // Uses the same site shape as mgQuery so both lists share one anonymous type for Union. Here
      // the index comes from the door's input, not the door, and nothing runs until the list is
      // built below.
      var unmanagedSitesQuery = query.Select(a => new {
          Id = a.Id,
          Name = a.Name + " - " + a.Partition.Name,
          Type = "Site",
          PartitionName = a.Partition.Name,
          Nodes = a.Panels.Where(b => b.DeletedOn == null && b.Installed == true)
        .OfType<IOPanel>().SelectMany(c => c.Doors)
        .OfType<UnmanagedDoor>()
        .Where(c => c.Input.InputUsageVal == inputType)
        .OrderBy(c => c.Name)
        .Select(c => new {
          Id = c.Id,
          Name = c.Name,
          StatusId = c.ParentPanel.PanelMacAddress + "::UnmanagedDoor::" + SqlFunctions.StringConvert((double)c.Input.IndexOnPanel).Trim(),
          Type = "UnmanagedDoor",
          Online = onlineMac.Contains(c.ParentPanel.PanelMacAddress.ToUpper()),
          Cameras = c.Associations.Count()
        }).ToList()
      });
      
      // The unmanaged query is only executed when unmanaged doors are wanted; null marks the
      // managed-only case.
      var unManagedDoors = !onlyManaged ? unmanagedSitesQuery.OrderBy(a => a.PartitionName).ThenBy(a => a.Name).ToList() : null;
      
      var status = new StatusTree();
      if (unManagedDoors != null) {
        // The merged lists are ordered by partition name, then by site name.
        var results = mgQuery.Union(unManagedDoors).OrderBy(a => a.PartitionName).ThenBy(a => a.Name);
        foreach (var site in results) {
          var siteNode = new StatusNode(site.Type, site.Id, site.Name);
          status.Nodes.Add(siteNode);
          foreach (var door in site.Nodes) {
            // Door nodes use the longer constructor carrying online state, camera count and status
            // key; site nodes carry none of these.
            var doorNode = new StatusNode(door.Type, door.Id, door.Name, door.Online, door.Cameras, door.StatusId);
            siteNode.Nodes.Add(doorNode);
          }
        }
      } else {
        foreach (var site in mgQuery.OrderBy(a => a.PartitionName).ThenBy(a => a.Name)) {
          var siteNode = new StatusNode(site.Type, site.Id, site.Name);
          status.Nodes.Add(siteNode);
          foreach (var door in site.Nodes) {
            var doorNode = new StatusNode(door.Type, door.Id, door.Name, door.Online, door.Cameras, door.StatusId);
            siteNode.Nodes.Add(doorNode);
          }
        }
      }
      
      // The top level holds site nodes, each with its door nodes; the tree is empty when no site
      // matches.
      return status;
    }
  }
}
