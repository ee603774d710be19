/*
 * Stores named report-setting templates for each administrator and lets that administrator list,
 * add, rename or replace, and delete them. Every handler reads AdminSession once and opens its own
 * MainDatabaseContext for that administrator. Every query filters on that AdministratorId, so an
 * Id owned by another administrator comes back as "Record Not Found". Post stores the request's
 * ReportName in the ReportType column, and Get filters on that column. The Settings dictionary is
 * kept as a JSON string produced by JsonConvert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtectorNet.Db;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;
using Newtonsoft.Json;
using ServiceStack.Common.Web;
using System.ComponentModel.DataAnnotations;

namespace ProtectorNet.WebServices.ReportTemplatesService
{
    [Authenticate]
    [ServiceDescription("Report Templates Service","View and manage report setting templates")]
    public class ReportTemplatesService : HCServiceBase
    {
        /// <summary>
        /// The cap check rejects an add once this administrator already has 9 or more templates of
        /// the type (count &gt; 9), so 10 is the most that can be stored.
        /// </summary>
        const int Max_Per_Type_Per_User = 10;
        [ServiceReturnType(typeof(GetReportTemplatesReponse))]
        [NotDocumented]
        public object Get(GetReportTemplates request)
        {
            var thisAdmin = AdminSession;
            using (var ormSession = new MainDatabaseContext(thisAdmin))
            {
                // The query stays deferred, so the optional type filter below joins the same
                // database query before ToList runs it.
                var templates = ormSession.ReportTemplateSettings.Where(a=>a.AdministratorId == thisAdmin.AdministratorId);
                // A null ReportType, as on the bare route, returns all of this administrator's
                // templates across every type.
                if(request.ReportType != null)
                {
                    templates = templates.Where(a=>a.ReportType == request.ReportType);
                }
                // ToList runs the query while the context is still open; a lazy query returned
                // here would be enumerated after the using block disposes the context.
                return new GetReportTemplatesReponse(templates.ToList());
            }
        }

        [ServiceReturnType(typeof(GenericAddResponse))]
        [NotDocumented]
        public object Post(AddReportSettingsTemplate request)
        {
            var thisAdmin = AdminSession;
            using (var ormSession = new MainDatabaseContext(thisAdmin))
            {
                // Names are compared without regard to case within this administrator's templates
                // of the report type, so "Daily" and "daily" count as the same name. This check runs
                // before the cap, so a duplicate is reported against the Name field.
                if (ormSession.ReportTemplateSettings.Where(a => a.AdministratorId == thisAdmin.AdministratorId && a.ReportType == request.ReportName && a.Name.ToLower() == request.Name.ToLower()).ToList().Count > 0)
                {
                    return ReturnValidationError(Request,Response, request, new ValidationResult("A duplicate entry exists with this name", new string[] { NameOf<AddReportSettingsTemplate>(a => a.Name) }));
                }
                // Example: with 10 templates of this type stored, 10 > 9 and the add is refused;
                // with 9 stored, it passes and the new row makes 10.
                if(ormSession.ReportTemplateSettings.Where(a => a.AdministratorId == thisAdmin.AdministratorId && a.ReportType == request.ReportName).Count() > (Max_Per_Type_Per_User - 1))
                {
                    return ReturnValidationError(Request,Response, request, new ValidationResult(string.Format("A maximum of {0} reports per user is allowed for each report type",Max_Per_Type_Per_User)));
                }
                // A null Settings dictionary is stored as the JSON text null rather than an empty
                // object.
                var settings = JsonConvert.SerializeObject(request.Settings);
                var newObject = ormSession.ReportTemplateSettings.Add(new ReportTemplateSettings()
                {
                    AdministratorId = thisAdmin.AdministratorId,
                    ReportType = request.ReportName,
                    Name = request.Name,
                    Settings = settings
                });
                // The new row's Id is read only after SaveChanges, so a key assigned by the
                // database appears in the response.
                ormSession.SaveChanges();
                return new GenericAddResponse() { Id = newObject.Id };
            }
        }

        [ServiceReturnType(typeof(GenericUpdateResponse))]
        [NotDocumented]
        public object Put(UpdateReportSettingsTemplate request)
        {
            var thisAdmin = AdminSession;
            using (var ormSession = new MainDatabaseContext(thisAdmin))
            {
                // The Id lookup also matches the administrator, so it cannot touch another
                // administrator's row.
                var setting = ormSession.ReportTemplateSettings.Where(a => a.AdministratorId == thisAdmin.AdministratorId && a.Id == request.Id).FirstOrDefault();
                if(setting == null)
                {
                    return ReturnValidationError(Request,Response, request, new ValidationResult("Record Not Found", new[] { NameOf<UpdateReportSettingsTemplate>(a => a.Id) }));
                }
                // A null or empty Name leaves the stored name unchanged. Unlike Post, this path
                // checks neither for duplicate names nor for the cap.
                if(!String.IsNullOrEmpty(request.Name))
                {
                    setting.Name = request.Name;
                }
                // A non-null dictionary replaces the whole stored JSON, with no merging of keys; a
                // null one keeps the old settings.
                if(request.Settings != null)
                {
                    var settings = JsonConvert.SerializeObject(request.Settings);
                    setting.Settings = settings;
                }
                // One SaveChanges writes both field changes together.
                ormSession.SaveChanges();
                return new GenericUpdateResponse() { Id = setting.Id };
            }
        }

        [ServiceReturnType(typeof(GenericDeleteResponse))]
        [NotDocumented]
        public object Delete(RemoveReportSettingsTemplate request)
        {
            var thisAdmin = AdminSession;
            using (var ormSession = new MainDatabaseContext(thisAdmin))
            {
                // Deletion uses the same owner-scoped lookup, so only the current administrator's
                // rows can be removed.
                var setting = ormSession.ReportTemplateSettings.Where(a => a.AdministratorId == thisAdmin.AdministratorId && a.Id == request.Id).FirstOrDefault();
                if (setting == null)
                {
                    return ReturnValidationError(Request, Response, request, new ValidationResult("Record Not Found", new[] { NameOf<UpdateReportSettingsTemplate>(a => a.Id) }));
                }
                ormSession.ReportTemplateSettings.Remove(setting);
                ormSession.SaveChanges();
                // The response repeats the Id from the request, which matches the deleted row's
                // Id.
                return new GenericDeleteResponse() { Id = request.Id };
            }
        }

    }


    /// <summary>
    /// On the first route ReportType stays null, and Get then returns every type.
    /// </summary>
    [Route("/api/ReportsSettingsTemplates", "GET")]
    [Route("/api/ReportsSettingsTemplates/{ReportType}", "GET")]
    [LiceningBlockedGetRequestFilter]
    public class GetReportTemplates
    {
        public string ReportType { get; set; }
    }

    /// <summary>
    /// The parameterless constructor sets Results to an empty list, so a response built that way
    /// never holds a null Results.
    /// </summary>
    public class GetReportTemplatesReponse
    {
        public IEnumerable<ReportTemplateSettings> Results { get; private set; }
        public ResponseStatus ResponseStatus { get; set; }

        public GetReportTemplatesReponse()
        {
            Results = new List<ReportTemplateSettings>();
        }
        public GetReportTemplatesReponse(IEnumerable<ReportTemplateSettings> results)
        {
            Results = results;
        }
    }

    [Route("/api/ReportsSettingsTemplates", "POST")]
    [LiceningBlockedGetRequestFilter]
    public class AddReportSettingsTemplate 
    {
        /// <summary>
        /// Name is required, and Post calls ToLower on it in its duplicate check.
        /// </summary>
        [Required]
        public string Name { get; set; }
        /// <summary>
        /// Free-form key/value settings; Post and Put serialize the whole dictionary to JSON for
        /// storage.
        /// </summary>
        public Dictionary<string,object> Settings { get; set; }
        [Required]
        public string ReportName { get; set; }
    }

    /// <summary>
    /// Id is bound from the route path. Name and Settings are optional partial-update fields.
    /// </summary>
    [Route("/api/ReportsSettingsTemplates/{Id}", "PUT")]
    public class UpdateReportSettingsTemplate
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Dictionary<string,object> Settings { get; set; }
    }

    [Route("/api/ReportsSettingsTemplates/{Id}", "DELETE")]
    public class RemoveReportSettingsTemplate
    {
        public int Id { get; set; }
    }

}
