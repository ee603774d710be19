/*
 * Builds a three-level status tree of sites, their installed panels and each panel's
 * status-relevant inputs. One LINQ-to-Entities projection is narrowed by soft deletion, partition
 * access and an optional partition list, then run once. Its result is copied into StatusNode and
 * PanelStatusNode objects. Panel and input online flags come from checking the panel's upper-cased
 * MAC address against the caller's onlineMac list.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Policy;
using System.Transactions;
using System.Web;
using System.Web.WebSockets;
using System.Xml.Serialization;
using DataAnnotationsExtensions;
using log4net;
using Microsoft.AspNet.SignalR;
using ProtectorNet.Db;
using ServiceStack.OrmLite;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface.ServiceModel;
using Dapper;
using ServiceStack.Common.Web;
using System.Data.Entity;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using Newtonsoft.Json;

namespace ProtectorNet.WebServices.CustomerService {
    #region CustomerSvc
    public partial class CustomerService : HCServiceBase {

        #region Status
        private static StatusTree BuildInputStatusQuery(Db.Permissions permission, IAdminSession session, MainDatabaseContext db, List<string> onlineMac, List<int> partitionIds, bool onlyIO = false) {
            // Input usage codes differ by panel family: IO64 panels mark the relevant inputs with
            // 16, all other panel types with 5.
            var inputFilter = 16;
            var inputFilterODM = 5;

            var dbq = db.Sites
                .FilterSoftDeleted()
                .FilterByPartitionAccess(session, permission);

            // A null or empty partitionIds list adds no filter, so sites from every accessible
            // partition are returned.
            if (partitionIds != null && partitionIds.Count > 0)
                dbq = dbq.Where(e => partitionIds.Contains(e.PartitionId));
            
            // When onlyIO is true only IOPanel panels are kept; otherwise every installed,
            // non-deleted panel is. An input's StatusId is its panel MAC, then "::Input::", then
            // its index: MAC "AB12" with index 3 gives "AB12::Input::3". StringConvert pads the
            // number with spaces, so Trim is needed for the key to come out exactly like this.
            var qry = dbq.Select(a => new {
                Id = a.Id,
                Name = a.Name + " - " + a.Partition.Name,
                PartitionName = a.Partition.Name,
                Type = "Site",
                Nodes = a.Panels
                    .Where(b => ((onlyIO && b is IOPanel) || !onlyIO) && b.DeletedOn == null && b.Installed == true)
                    .Select(c => new {
                        Id = c.Id,
                        Name = c.Name,
                        StatusId = c.PanelMacAddress,
                        Type = "Panel",
                        Online = onlineMac.Contains(c.PanelMacAddress.ToUpper()),
                        FirmwareDeviceType = c.PanelModel.FirmwareDeviceType,
                        FirmwareOutOfDate = c.FirmwareOutOfDate,
                        Nodes = c.InputConfigurationItems.Where(e => ((int)c.PanelModel.FirmwareDeviceType == (int)FirmwareVersion.FirmwareDeviceType.IO64 &&
                           (int)e.InputUsageVal == inputFilter) ||
                           (
                           (int)c.PanelModel.FirmwareDeviceType != (int)FirmwareVersion.FirmwareDeviceType.IO64 &&
                           (int)e.InputUsageVal == inputFilterODM)).OrderBy(e=>e.Name).Select(d => new {
                                Id = d.Id,
                                Name = d.Name,
                                StatusId = d.ParentPanel.PanelMacAddress + "::Input::" +
                                           SqlFunctions.StringConvert((double?) d.IndexOnPanel).Trim(),
                                Type = "Input",
                                Online = onlineMac.Contains(d.ParentPanel.PanelMacAddress.ToUpper())
                            }).ToList()
                    })
                    .OrderBy(m => m.Name)
                    .ToList()
            })
            .OrderBy(a => a.PartitionName)
            .ThenBy(a => a.Name);

            // The query runs here, including the nested ToList calls inside the projection, so the
            // loops below work only on the materialized results.
            var itz = qry.ToList();

            var retVal = new StatusTree() { Nodes = new List<StatusNode>() };

            itz.ForEach(k => {
                // Site nodes carry their Type string ("Site") as StatusId and get no ComStatusId;
                // only panels and inputs get the MAC-based key there.
                var s = new StatusNode() { Nodes = new List<StatusNode>(), StatusId = k.Type, EntityId = k.Id, Name = k.Name };
                retVal.Nodes.Add(s);

                k.Nodes.ForEach(m => {
                    var p = new PanelStatusNode() { Nodes = new List<StatusNode>(), FirmwareDeviceType = m.FirmwareDeviceType, StatusId = m.Type, EntityId = m.Id, Name = m.Name, FirmwareOutOfDate = m.FirmwareOutOfDate, Online = m.Online, ComStatusId = m.StatusId};
                    s.Nodes.Add(p);

                    m.Nodes.ForEach(n => {
                        // Input nodes are leaves: Nodes is null rather than an empty list, and
                        // FirmwareOutOfDate is always false, so code walking the tree must check
                        // for null.
                        StatusNode q = new StatusNode() { Nodes = null, StatusId = n.Type, EntityId = n.Id, Name = n.Name, FirmwareOutOfDate = false, Online = n.Online, ComStatusId = n.StatusId };
                        p.Nodes.Add(q);
                    });
                });
            });

            // Sites are ordered by partition name, then by site name; panels and inputs are each
            // ordered by name.
            return retVal;
        }
        #endregion
    }

    #endregion
}
