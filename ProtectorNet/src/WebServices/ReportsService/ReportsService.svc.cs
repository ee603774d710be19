/*
 * Builds the user-list report query: partitions the admin session may access for the user-list
 * report are narrowed to users, filtered by the request, then expanded to one row per non-deleted
 * card. Every filter is added to an IQueryable, so it is translated into the database query.
 * Custom-field filtering is done by BuildCustomFieldFilter and sorting by HandleOrderBy, in that
 * order.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServer;
using System.Linq;
using Microsoft.AspNet.SignalR;
using ProtectorNet.Db;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;



namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsService : HCServiceBase
    {
        private IEnumerable<UserListView> BuildUserListQuery(UserListReport request, IAdminSession session, MainDatabaseContext db)
        {
            var canSee = Permissions.Reporting_UserList.ToString();
            List<string> kwp = new List<string>();

            List<UserDescriptionField> allUserDescriptionFields = new List<UserDescriptionField>();
            // Partitions are read with AsNoTracking because the report only reads them, and
            // FilterPartitionByAccess limits them to those the session holds Reporting_UserList
            // on.
            IQueryable<Partition> partitionFilter = db.Partitions.AsNoTracking().FilterPartitionByAccess(session, Permissions.Reporting_UserList); 

            if (request.PartitionId.HasValue)
            {
                partitionFilter = partitionFilter.Where(a => a.Id == request.PartitionId);
            }
            // Users are reached through their partitions, so the partition filters above also
            // decide which users can appear.
            IQueryable<User> iq = partitionFilter.SelectMany(a => a.Users).FilterSoftDeleted();
            if (request.UserSource.HasValue)
            {
                iq = iq.Where(a => a.UserSource == request.UserSource.Value);
            }
            if (kwp.Count > 0)
            {
                iq = iq.IncludeProperties(kwp.ToArray());
            }
            if (request.AccessGroupId.HasValue)
            {
                // Keeps a user only if one of their access privilege groups has the requested id.
                iq = from a in iq
                     where a.AccessPrivillegeGroups.Where(b => b.Id == request.AccessGroupId).Any()
                     select a;
            }

            // Only the date part of the local time is kept, so start and expiry dates are compared
            // against today's midnight.
            DateTime now = DateTime.Now.Date;


            // When both active and expired are requested, or neither is, no date filter is
            // applied. A user whose ExpiresOn equals today matches neither branch.
            if (request.Include.IncludeActiveUsers && !request.Include.IncludeExpiredUsers)
            {

                iq = from a in iq
                     where (a.ExpiresOn == null || a.ExpiresOn > now) && (a.StartedOn == null || a.StartedOn <= now)
                     select a;

            }
            else if (!request.Include.IncludeActiveUsers && request.Include.IncludeExpiredUsers)
            {
                // Expired here also covers users whose start date is still in the future.
                iq = from a in iq
                     where (a.ExpiresOn != null && a.ExpiresOn < now) || (a.StartedOn != null && a.StartedOn > now)
                     select a;
            }
            // Applied after the date filter, so OnlyDisabled narrows whatever the active/expired
            // choice left.
            if (request.Include.OnlyDisabled)
            {
                iq = from a in iq
                     where a.Disabled == true
                     select a;
            }

            // iq is passed by ref so the method can replace it with a further-filtered query.
            BuildCustomFieldFilter(ref iq, request.CustomField);

            // Distinct stops a user reached more than once from contributing their cards twice.
            // The result has one row per card, so a user with two cards appears twice and a user
            // without cards does not appear.
            IQueryable<UserListView> query = from card in iq.Distinct().SelectMany(a => a.Cards).Where(a => a.DeletedOn == null)
                                             select new UserListView
                                             {
                                                 // The Include flags are tested inside the
                                                 // projection, so turning off access groups or custom
                                                 // fields yields empty sequences rather than null.
                                                 FirstName = card.User.FirstName
                                                 ,
                                                 LastName = card.User.LastName
                                                 ,
                                                 CrisisLevel = card.User.SecurityLevel.Name
                                                 ,
                                                 StartWorkingDate = card.User.StartedOn
                                                 ,
                                                 LastWorkingDate = card.User.ExpiresOn
                                                 ,
                                                 IsMaster = card.User.IsMaster
                                                 ,
                                                 IsSupervisor = card.User.IsSupervisor
                                                 ,
                                                 IsSecurity = card.User.IsSecurity
                                                 ,
                                                 CanTripleSwipe = card.User.CanTripleSwipe
                                                 ,
                                                 CanDisengageEmergencyAlarm = card.User.CanDisengageEmergencyAlarm
                                                 ,
                                                 AutoOpenerEnabled = card.User.HandicapOpener
                                                 ,
                                                 FirstCardInEnabled = card.User.FirstCardInEnabled
                                                 ,
                                                 UserId = card.User.Id
                                                 ,
                                                 UserDisabled = card.User.Disabled
                                                 ,
                                                 CardDisabled = card.Disabled
                                                 ,

                                                 AccessGroups = (from a in card.User.AccessPrivillegeGroups.Where(a => request.Include.IncludeAccessGroups == true && a.DeletedOn == null) select a.Name).OrderBy(a => a)
                                                 ,
                                                 CustomFields = from cf in card.User.CustomFieldValues.Where(a => request.Include.IncludeCustomFields == true)
                                                                select new UserListView.CustomFieldView
                                                                {
                                                                    // The field label comes from the related description
                                                                    // field, so each value carries its field's name.
                                                                    Name = cf.DescriptionField.Name,
                                                                    Value = cf.Value
                                                                }
                                                 ,
                                                 SiteCode = (card.PinOnly ? "Pin Only" : SqlFunctions.StringConvert((double)card.SiteCode).Trim()),
                                                 CardNumber = (card.PinOnly ? "Pin Only" : SqlFunctions.StringConvert((double)card.CardNumber).Trim()),
                                                 PinNumber = SqlFunctions.StringConvert((double)card.PinNumber).Trim()
                                             };

            // Sorting by the requested order is applied last, over the full projected rows.
            return HandleOrderBy(query, request.OrderBy);

        }
    }
}
