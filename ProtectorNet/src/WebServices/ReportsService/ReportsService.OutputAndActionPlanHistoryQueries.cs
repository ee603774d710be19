/*
 * Builds the queries behind the output and action plan activity reports. Each method loads into
 * memory the ids the session may report on. It then filters the customer's notifications by type
 * and by the request's inclusive UTC range, and projects them into AccessHistory rows. Finally it
 * keeps only rows whose string id is in the allowed list, narrowed to the request's selection when
 * one is given. The returned IQueryable has not run yet, so callers can still extend it.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using log4net;
using ProtectorNet.Db;
using ProtectorNet.Notifications;
using ServiceStack.Common;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;

#endregion

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsService : HCServiceBase
    {
        private IQueryable<AccessHistory> BuildOutputHistoryQuery(OutputActivityReport request, IAdminSession session, MainDatabaseContext db, List<int> notificationTypes = null)
        {
            var notTypes = notificationTypes ?? outputNotificationTypes.Select(a => (int)a).ToList();
            // Runs now via ToList: relay configuration item ids on non-deleted panels at
            // non-deleted sites the session can reach with Reporting_IO.
            var outputs = db.Sites.FilterByPartitionAccess(session, Permissions.Reporting_IO).FilterSoftDeleted().SelectMany(a => a.Panels).FilterSoftDeleted().SelectMany(a => a.RelayConfigurationItems).Select(a => a.Id).ToList();
            var notifications = db.Notifications.BindCustomer(session.CustomerId);
            // The left join keeps notifications whose source is not a HardwarePanel; they just get
            // no matching panel for PanelName and SiteName.
            var queryable = from n in notifications
                from p in db.Panels.OfType<HardwarePanel>().Where(x => x.Id == n.SourceId && n.SourceType == "HardwarePanel").DefaultIfEmpty()
                where notTypes.Contains(n.NotificationIdentifierValue) && n.UtcTime >= request.StartDate && n.UtcTime <= request.StopDate
                select new AccessHistory { Id = n.Id, CustomerId = n.CustomerId, NotificiationIdentifier = n.NotificationIdentifierValue, EventDescription = "", UtcTime = n.UtcTime, LocalTime = n.LocalTime, Title = n.Title, Message = n.Message, OutputName = n.Data2, OutputId = n.Data3, PanelId = n.SourceId, PanelName = p.Name, SiteName = p.Site.Name };		
            // Selected ids are intersected with the permitted ones, so a selection cannot widen
            // access. For example, selected {5, 9} and permitted {5, 7} leave only "5".
            if (request.SelectedOutputs != null && request.SelectedOutputs.Count > 0)
            {
                var queryableOutputs = outputs.Where(a => request.SelectedOutputs.Contains(a)).Select(a => a.ToString()).ToList();
                // OutputId comes from the text field Data3, so ids are compared as strings.
                queryable = queryable.Where(a => queryableOutputs.Contains(a.OutputId));
            }
            else
            {
                // With no selection every permitted output counts, and an empty permitted list
                // yields no rows.
                var queryableOutputs = outputs.Select(a => a.ToString()).ToList();
                queryable = queryable.Where(a => queryableOutputs.Contains(a.OutputId));
            }

            return queryable;
        }

        private IQueryable<AccessHistory> BuildActionPlanHistoryQuery(ActionPlanActivityReport request, IAdminSession session, MainDatabaseContext db, List<int> notificationTypes = null)
        {
            var notTypes = notificationTypes ?? actionPlanNotificationTypes.Select(a => (int) a).ToList();
            // Ids of non-deleted action plans in partitions the session can reach with
            // Reporting_ActionPlans.
            var actionPlans = db.Partitions.FilterPartitionByAccess(session, Permissions.Reporting_ActionPlans).SelectMany(a => a.ActionPlans).FilterSoftDeleted().Select(a=>a.Id).ToList();
            // ActionPlanId is SourceId as text, so it matches the string id lists built below.
            var notifications = db.Notifications.BindCustomer(session.CustomerId).Where(n => notTypes.Contains(n.NotificationIdentifierValue) && n.UtcTime >= request.StartDate && n.UtcTime <= request.StopDate).Select(n => new AccessHistory() { Id = n.Id, CustomerId = n.CustomerId, NotificiationIdentifier = n.NotificationIdentifierValue, EventDescription = "", UtcTime = n.UtcTime, LocalTime = n.LocalTime, Title = n.Title, Message = n.Message, ActionPlanId = n.SourceId.ToString(), ActionPlanName = n.Data1});
            if (request.SelectedActionPlans != null && request.SelectedActionPlans.Count > 0)
            {
                // Same intersection as for outputs: unpermitted selected plans are dropped.
                var queryableActionPlans = actionPlans.Where(a => request.SelectedActionPlans.Contains(a)).Select(a => a.ToString()).ToList();
                    notifications = notifications.Where(a => queryableActionPlans.Contains(a.ActionPlanId));
            }
            else
            {
                var queryableActionPlans = actionPlans.Select(a => a.ToString()).ToList();
                notifications = notifications.Where(a => queryableActionPlans.Contains(a.ActionPlanId));
            }

            return notifications;
        }
    }	
}
