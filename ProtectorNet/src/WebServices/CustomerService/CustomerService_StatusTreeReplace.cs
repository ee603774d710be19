/*
 * Builds a three-level status tree of sites, their installed panels and each panel's relay
 * outputs, limited to sites the session may see under the given permission. One database
 * projection loads the sites, already sorted, and the loops then copy them into StatusTree,
 * PanelStatusNode and StatusNode objects.
 */
using System.Web;
using ServiceStack.ServiceInterface;
using ServiceStack.WebHost.Endpoints;
using ServiceStack.ServiceInterface.Auth;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity.SqlServer;
using ProtectorNet;
using ProtectorNet.Db;
using System.Linq;

namespace ProtectorNet.WebServices.CustomerService
{
	public partial class CustomerService : HCServiceBase
	{
		static StatusTree BuildRelayStatusQuery (ProtectorNet.Db.Permissions permission, IAdminSession session, MainDatabaseContext db, List<string> onlineMac,
		                                         List<int> partitionIds)
		{
			// IO8 panels list relays whose usage is Controller, and every other panel model lists
			// relays whose usage is Output.
			var relayFilterOld = (int)PanelRelayConfiguration.RelayUsage.Output;
			var relayFilter = (int)PanelRelayConfiguration.RelayUsage.Controller;


			IQueryable<Site> sites = db.Sites.FilterSoftDeleted ().FilterByPartitionAccess (session, permission);
			// A null or empty partitionIds list adds no further filter, so all accessible sites
			// are kept.
			if (partitionIds != null && partitionIds.Count > 0) {
				sites = sites.Where (e => partitionIds.Contains (e.PartitionId));
			}
			// Online is set by upper-casing the panel's MAC before looking it up in onlineMac. An
			// output's StatusId joins the MAC, "::Output::" and its index, so index 3 gives
			// "MAC::Output::3"; StringConvert pads the number, hence the Trim.
			var newData = sites.Select (a => new {
				Id = a.Id,
				Name = a.Name + " - " + a.Partition.Name,
				PartitionName = a.Partition.Name,
				Type = "Site",
				Nodes = a.Panels.Where (b => b.DeletedOn == null && b.Installed == true).Select (b => new {
					Id = b.Id,
					Name = b.Name,
					StatusId = b.PanelMacAddress,
					Type = "Panel",
					FirmwareDeviceType = b.PanelModel.FirmwareDeviceType,
					FirmwareOutOfDate = b.FirmwareOutOfDate,
					Online = onlineMac.Contains (b.PanelMacAddress.ToUpper ()),
					Nodes = b.RelayConfigurationItems.Where (c => b.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.IO8 ? c.RelayUsageVal == relayFilter : c.RelayUsageVal == relayFilterOld)
						.OrderBy (c => c.Name)
						.Select (c => new {
						Id = c.Id,
						StatusId = c.ParentPanel.PanelMacAddress + "::Output::" + SqlFunctions.StringConvert ((double)c.IndexOnPanel).Trim (),
						Name = c.Name,
						Type = "Output",
						Online = onlineMac.Contains (c.ParentPanel.PanelMacAddress.ToUpper ())
					}).ToList ()
				}).OrderBy (m => m.Name).ToList ()
			}).OrderBy (a => a.PartitionName).ThenBy (a => a.Name).ToList ();

			var tree = new StatusTree ();
			foreach (var item in newData) {
				// Site nodes are always created as offline.
				var node = new StatusNode (item.Type, item.Id, item.Name, false);
				tree.Nodes.Add (node);
				foreach (var p in item.Nodes) {
					var panel = new PanelStatusNode (p.Type, p.Id, p.Name, p.FirmwareDeviceType, p.FirmwareOutOfDate, p.Online, p.StatusId);
					node.Nodes.Add (panel);
					foreach (var o in p.Nodes) {
						var output = new StatusNode (o.Type, o.Id, o.Name, o.Online, 0, o.StatusId);
						panel.Nodes.Add (output);
					}
				}
			}
			return tree;
		}

	}
}
