/*
 * Builds a two-level status tree of sites and their panels that the session may see under the
 * given permission. Soft-deleted sites are skipped, and sites can be limited to given partitions.
 * One query projects each site with its installed, non-deleted panels, sorted by partition name
 * and then display name. A loop then turns each site into a StatusNode holding one PanelStatusNode
 * leaf per panel.
 */
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using ProtectorNet.WebServices.CustomerService;
using ProtectorNet.Db;

using ServiceStack.Common.Web;
using ServiceStack.OrmLite;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using System.Linq.Expressions;
using Dapper;
using DataAnnotationsExtensions;

namespace ProtectorNet.WebServices.CustomerService
{
    public partial class CustomerService : HCServiceBase
    {

        private static StatusTree BuildPanelStatusQuery(Permissions permission, IAdminSession session,
            MainDatabaseContext db, List<string> onlineMac, List<int> partitionIds)
        {

            var query = db.Sites
                .FilterByPartitionAccess(session, permission)
                .FilterSoftDeleted();

            // A null or empty list applies no partition filter.
            if (partitionIds != null && partitionIds.Count > 0)
            {
                query = query.Where(a => partitionIds.Contains(a.PartitionId));
            }

            // A panel is Online when its upper-cased MAC is in onlineMac, so entries there must be
            // upper case to match. For example, "aa:bb" is looked up as "AA:BB".
            var output = query
                .Select(a => new { a.Id, Name = a.Name + " - " + a.Partition.Name, Type = "Site", PartitionName = a.Partition.Name, Nodes = a.Panels.Where(b => b.DeletedOn == null && b.Installed == true).Select(c => new { c.Id, c.Name, StatusId = c.PanelMacAddress, Type = "Panel", FirmwareOutOfDate = c.FirmwareOutOfDate, Online = onlineMac.Contains(c.PanelMacAddress.ToUpper()), FirmwareDeviceType = c.PanelModel.FirmwareDeviceType }).ToList() })
                .OrderBy(a => a.PartitionName).ThenBy(a => a.Name).ToList();

            StatusTree statusTree = new StatusTree();
            foreach (var mainNode in output)
            {
                var thisNode = new StatusNode(mainNode.Type, mainNode.Id, mainNode.Name, false, 0, null);
                statusTree.Nodes.Add(thisNode);
                // Panel leaves keep the query's order within their site.
                foreach (var za in mainNode.Nodes)
                {
                    PanelStatusNode leaf = new PanelStatusNode(za.Type, za.Id, za.Name, za.FirmwareDeviceType, za.FirmwareOutOfDate, za.Online, za.StatusId);
                    thisNode.Nodes.Add(leaf);
                }

            }

            return statusTree;
        }
    }
}
