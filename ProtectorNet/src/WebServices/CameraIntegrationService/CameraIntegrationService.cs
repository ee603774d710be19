/*
 * Exposes camera-integration endpoints over ServiceStack: read queries for integrators and
 * cameras, camera lists for doors and elevators, an HTTP pass-through to an integrator, and
 * commands to add, update, delete, link, enable and synchronize. Every handler takes the admin
 * session and opens its own MainDatabaseContext in a using block. It narrows the entity set by
 * partition access before looking up the requested id, and returns a ReturnValidationError result
 * when that lookup finds nothing. Read handlers pass a wider permission list to
 * FilterByPartitionAccessWithFailover, while writing handlers pass only
 * Manage_Cameras_And_Integration to FilterByPartitionAccess. Writing handlers build up tracked
 * changes and commit them with one SaveChanges at the end; raw SQL is used only to clear
 * MapObjects rows of removed cameras.
 */
using Newtonsoft.Json;
using ProtectorNet.CameraIntegration;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.Db.ModelBinder;
using ProtectorNet.Licensing;
using ServiceStack;
using ServiceStack.ServiceInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using ServiceStack.Common.Web;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;

namespace ProtectorNet.WebServices.CameraIntegrationService
{
    [Authenticate]
    [ServiceDescription("Camera Integration Service", "Manage third party camera integration with VAX")]
    public class CameraIntegrationService : HCServiceBase
    {

        /// <summary>
        /// Resolved from the IOC container when the service instance is built, and read only by the
        /// SetCameraState handler to learn how many cameras the customer's license allows.
        /// </summary>
        ILicenseManager licenseManager = IOC.R<ILicenseManager>(true);

        /// <summary>
        /// Pages the integrators the caller may see, with the optional request filter and an
        /// optional partition restriction, sorted by Name ascending. An integrator outside every
        /// accessible partition is simply absent from the page rather than reported as an error.
        /// </summary>
        [ServiceMethodDescription("Query Camera Integrators")]
        [ServiceReturnType(typeof(GenericPagedResponse<CameraIntegrator>))]
        public object Get(QueryCameraIntegrators request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                IQueryable<Db.CameraIntegrator> query =
                    db.CameraIntegrators.FilterByPartitionAccessWithFailover(session,
                    new Permissions[]
                        {
                            Permissions.Manage_Cameras_And_Integration,
                            Permissions.Manage_Doors,
                            Permissions.Manage_Elevators,
                            Permissions.View_Cameras
                        }).OptionalFilter<Db.CameraIntegrator>(request.Filter);
                // The nullable PartitionId is copied into a plain int before the lambda, so the
                // expression compares two non-null ints; when PartitionId is null no partition
                // restriction is added. Example: PartitionId 7 keeps only integrators whose
                // PartitionId is 7, while null leaves every accessible partition in the result.
                if (request.PartitionId != null)
                {
                    var pid = (int)request.PartitionId;
                    query = query.Where(a => a.PartitionId == pid);
                }
                // The query is still unexecuted here; DefaultPagedResponse applies paging and the
                // Name ascending order before it runs, all while the context is still open.
                return DefaultPagedResponse(query, request,
                new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        /// <summary>
        /// Lists the enabled cameras that could be linked to one elevator. The elevator is found
        /// through its elevator panel, and cameras are drawn from the panel's partition and the
        /// elevator's integrator. Each camera is flagged with whether it is already linked to this
        /// elevator and with the preset of that link.
        /// </summary>
        [ServiceMethodDescription("Query Cameras for elevator")]
        [ServiceReturnType(typeof(GenericPagedResponse<CameraAssociationViewModel>))]
        public object Get(QueryCamerasForElevator request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {

                // Starting from elevator panels puts the partition check on the panel, so an
                // elevator is found only when its panel passes the access filter. Soft-deleted
                // panels and elevators are both excluded, and ParentPanel is included so its
                // PartitionId is already loaded when the camera query below reads it.
                var elevator = db.Panels.OfType<ElevatorPanel>().FilterByPartitionAccessWithFailover(session,
                     new Permissions[]
                        {
                            Permissions.Manage_Cameras_And_Integration,                            
                            Permissions.Manage_Elevators,
                            Permissions.View_Cameras
                        }).FilterSoftDeleted().SelectMany(a => a.Elevators).FilterSoftDeleted().IncludeProperties(new string[] { "ParentPanel" })
                    .Where(a => a.Id == request.Id).
                    FirstOrDefault();

                if (elevator == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Elevator Found", new string[] { "Id" }) });
                }

                // An elevator with no integrator maps to 0 instead of casting a null, so the
                // camera query matches only cameras whose CameraIntegratorId is 0 and the call
                // still returns a page.
                var integratorId = elevator.CameraIntegratorId != null ? (int)elevator.CameraIntegratorId : 0;

                // Cameras must share the panel's partition, be enabled and belong to the
                // elevator's integrator. IsAssigned is true when any association links the camera
                // to this elevator. Preset takes the first such association's CameraPreset but
                // reports a stored "0" as "1", so a stored "5" shows as "5" and a stored "0" as
                // "1". The optional filter is applied to Db.Camera before the projection, which
                // runs in the database.
                IQueryable<CameraAssociationViewModel> query =
                    db.Cameras.Where(a => a.PartitionId == elevator.ParentPanel.PartitionId
                        && a.Enable == true && a.CameraIntegratorId == integratorId)
                        .OptionalFilter<Db.Camera>(request.Filter)
                        .Select(a => new CameraAssociationViewModel
                        {
                            Name = a.Name,
                            CameraType = a.CameraType,
                            Id = a.Id,
                            CameraAddress1 = a.CameraAddress1,
                            CameraAddress2 = a.CameraAddress2,
                            CameraAddress3 = a.CameraAddress3,
                            CameraAddress4 = a.CameraAddress4,
                            IsAssigned = a.Associations.Where(b => b.ElevatorId == elevator.Id).Any(),
                             Preset = a.Associations.Where(b => b.ElevatorId == elevator.Id).Select(c=>c.CameraPreset).FirstOrDefault() != "0" ? a.Associations.Where(b => b.ElevatorId == elevator.Id).Select(c => c.CameraPreset).FirstOrDefault() : "1",
                            CameraInfo1 = a.CameraInfo1,
                            CameraInfo2 = a.CameraInfo2,
                            CameraInfo3 = a.CameraInfo3,
                            CameraInfo4 = a.CameraInfo4,
                            CameraIntegratorId = a.CameraIntegratorId,
                            PartitionId = a.PartitionId
                        });

                return DefaultPagedResponse(query, request,
                new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }


        /// <summary>
        /// Forwards the incoming call to an integrator whose HTTPSProxy flag is set, mirroring the
        /// HTTP method and copying headers and, for non-GET calls, the body. It blocks until the
        /// reply arrives and turns it into an HttpResult through FormatHttpProxyResponse. The
        /// integrator must pass the same read permission list as the query handlers.
        /// </summary>
        [NotDocumented]
        public object Any(HttpsProxy request)
        {
            IAdminSession session = this.AdminSession;
            Console.Write(request.Data == null ? 0 : request.Data.ToString().Length);
            using (var db = new MainDatabaseContext(session))
            {
                // Filtering by Id before the partition filter still means an integrator in an
                // inaccessible partition comes back null and is reported as not found, exactly
                // like a missing id.
                var integrator = db.CameraIntegrators.Where(a => a.Id == request.Id).
                    FilterByPartitionAccessWithFailover(session,
                    new Permissions[]
                        {
                            Permissions.Manage_Cameras_And_Integration,
                            Permissions.Manage_Doors,
                            Permissions.Manage_Elevators,
                            Permissions.View_Cameras
                        }).FirstOrDefault();
                if (integrator == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("Integrator Not Found", new string[] { "Id" }) });
                }
                // Integrators without the HTTPSProxy flag are refused before any outbound request
                // is built.
                if (!integrator.HTTPSProxy)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("HTTPS Proxy not supported on this integrator", new string[] { "Id" }) });
                }
                // The target is plain string concatenation of the integrator's Address and the
                // requested Url, with no separator added, so Url must carry whatever joins it to
                // Address, such as a leading slash. The Uri constructor below throws if the
                // combined string is not an absolute URI.
                var proxyUrl = integrator.Address + request.Url;
                var httpClient = new HttpClient();
                var httpRequest = new System.Net.Http.HttpRequestMessage();
                // The outbound method comes from the incoming HTTP request, not from the DTO, so a
                // POST to this endpoint is forwarded as a POST and a GET as a GET.
                httpRequest.Method = new HttpMethod(base.Request.HttpMethod);
                httpRequest.RequestUri = new Uri(proxyUrl);
                // Headers are copied one at a time. HttpRequestMessage.Headers throws for names
                // that belong on content, such as Content-Type, and for values it cannot parse;
                // each such header is dropped and the rest are still copied.
                foreach (string key in Request.Headers.AllKeys)
                {
                    try
                    {
                        httpRequest.Headers.Add(key, Request.Headers[key]);
                    }
                    catch (Exception e)
                    {
                    }
                }

                // A body is attached only when the method is not GET and Data renders to a
                // non-empty string. The content type comes from the incoming Content-Type with
                // everything from the first semicolon removed, so "application/json;
                // charset=utf-8" becomes "application/json".
                if (base.Request.HttpMethod.ToUpper() != "GET" && request.Data != null && !string.IsNullOrEmpty(request.Data.ToString()))
                {
                    
                    httpRequest.Content = new StringContent(request.Data.ToString());
                    httpRequest.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(this.Request.ContentType.Split(';').First());
                    httpRequest.Content.Headers.ContentEncoding.Add("UTF8");
                }

                // Reading Result blocks the handler thread until the integrator's full reply
                // arrives; a failed send surfaces from Result as an AggregateException.
                var result = httpClient.SendAsync(httpRequest);
                var response = result.Result;                    

                return FormatHttpProxyResponse(response);
            }
        }

        /// <summary>
        /// Reads the whole upstream body into memory and wraps it with the upstream status code.
        /// With no Content-Type the raw bytes are returned as read. Otherwise a gzip
        /// Content-Encoding is undone, "text/json" is renamed to "application/json", and the
        /// charset is appended to the media type. No other upstream headers are copied onto the
        /// result.
        /// </summary>
        private object FormatHttpProxyResponse(HttpResponseMessage httpResponse)
        {
            byte[] buffer;
            using (var stream = new MemoryStream())
            {
                if (httpResponse.Content.Headers.ContentType == null)
                {
                    httpResponse.Content.CopyToAsync(stream).Wait();
                    return new HttpResult(stream.GetBuffer()) { StatusCode = httpResponse.StatusCode };
                }

                // A gzip body is first buffered in output and rewound to position 0 so GZipStream
                // reads from its start, then decompressed into stream, so the bytes returned are
                // the decompressed body. Any other encoding is copied through as received.
                if (httpResponse.Content.Headers.ContentEncoding.Any(x => x == "gzip"))
                {
                    using (var output = new MemoryStream())
                    {
                        httpResponse.Content.CopyToAsync(output).Wait();
                        output.Position = 0;
                        using (var gs = new GZipStream(output, CompressionMode.Decompress))
                        {
                            gs.CopyToAsync(stream).Wait();
                        }
                    }
                }
                else
                {
                    httpResponse.Content.CopyToAsync(stream).Wait();
                }

                // This line runs only when ContentType is non-null, so MediaType can be read
                // directly. The comparison ignores case, so "TEXT/JSON" is renamed as well.
                string mediaType = httpResponse.Content.Headers.ContentType.MediaType;
                if (String.Equals(mediaType, "text/json", StringComparison.CurrentCultureIgnoreCase))
                    mediaType = "application/json";
                // After the copy, stream.Position equals the number of bytes written. Take limits
                // the result to that count, because GetBuffer returns the whole internal array,
                // which may be longer; a 300-byte body held in a 512-byte buffer returns 300
                // bytes. The content type is the media type followed by "; " and CharSet.
                return new HttpResult(stream.GetBuffer().Take((int)stream.Position).ToArray(), mediaType + "; " + httpResponse.Content.Headers.ContentType.CharSet) { StatusCode = httpResponse.StatusCode };
            }
        }

        /// <summary>
        /// Door counterpart of the elevator camera query. The door is found through any panel's
        /// Doors collection, with soft-deleted panels and doors excluded. Enabled cameras in the
        /// panel's partition and on the door's integrator are then listed, with IsAssigned and
        /// Preset computed against DoorId.
        /// </summary>
        [ServiceMethodDescription("Query Cameras for door")]
        [ServiceReturnType(typeof(GenericPagedResponse<CameraAssociationViewModel>))]
        public object Get(QueryCamerasForDoor request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {

                var door = db.Panels.FilterByPartitionAccessWithFailover(session,
                     new Permissions[]
                        {
                            Permissions.Manage_Cameras_And_Integration,
                            Permissions.Manage_Doors,
                            Permissions.View_Cameras
                        }).FilterSoftDeleted().SelectMany(a => a.Doors).FilterSoftDeleted().IncludeProperties(new string[] { "ParentPanel" })
                    .Where(a => a.Id == request.Id).
                    FirstOrDefault();

                if (door == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Door Found", new string[] { "Id" }) });
                }

                // Same null-to-0 mapping as the elevator query: a door without an integrator
                // yields only cameras whose CameraIntegratorId is 0.
                var integratorId = door.CameraIntegratorId != null ? (int)door.CameraIntegratorId : 0;

                // Preset follows the elevator rule: the first linked CameraPreset, with "0"
                // reported as "1". Only associations with this DoorId count, so a camera linked to
                // other doors but not to this one shows IsAssigned false.
                IQueryable<CameraAssociationViewModel> query =
                    db.Cameras.Where(a => a.PartitionId == door.ParentPanel.PartitionId
                        && a.Enable == true && a.CameraIntegratorId == integratorId)
                        .OptionalFilter<Db.Camera>(request.Filter)
                        .Select(a => new CameraAssociationViewModel
                        {
                            Name = a.Name,
                            CameraType = a.CameraType,
                            Id = a.Id,
                            CameraAddress1 = a.CameraAddress1,
                            CameraAddress2 = a.CameraAddress2,
                            CameraAddress3 = a.CameraAddress3,
                            CameraAddress4 = a.CameraAddress4,
                            IsAssigned = a.Associations.Where(b => b.DoorId == door.Id).Any(),
                            Preset = a.Associations.Where(b => b.DoorId == door.Id).Select(c => c.CameraPreset).FirstOrDefault() != "0" ? a.Associations.Where(b => b.DoorId == door.Id).Select(c => c.CameraPreset).FirstOrDefault() : "1",
                            CameraInfo1 = a.CameraInfo1,
                            CameraInfo2 = a.CameraInfo2,
                            CameraInfo3 = a.CameraInfo3,
                            CameraInfo4 = a.CameraInfo4,
                            CameraIntegratorId = a.CameraIntegratorId,
                            PartitionId = a.PartitionId
                        });

                return DefaultPagedResponse(query, request,
                new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }


        /// <summary>
        /// Pages every camera of one integrator, disabled ones included, reached through the
        /// integrator so the partition check applies to the integrator rather than to each camera.
        /// The optional filter is typed to Db.CameraIntegrator, so it narrows integrators before
        /// SelectMany, not cameras.
        /// </summary>
        [ServiceMethodDescription("Query All Cameras")]
        [ServiceReturnType(typeof(GenericPagedResponse<Db.Camera>))]
        public object Get(QueryAllCamerasByIntegrator request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var query = db.CameraIntegrators.FilterByPartitionAccessWithFailover(session,
                    new Permissions[]
                        {
                             Permissions.Manage_Cameras_And_Integration,
                             Permissions.View_Cameras
                        }).Where(a => a.Id == request.Id).OptionalFilter<Db.CameraIntegrator>(request.Filter).
                    SelectMany(a => a.Cameras);

                return DefaultPagedResponse(query, request,
                new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        /// <summary>
        /// Here request.Id is a partition id, not an integrator id. Cameras of every accessible
        /// integrator in that partition are flattened and only enabled ones are kept. Example: two
        /// integrators in partition 3 with 4 and 2 enabled cameras give a page drawn from 6
        /// cameras.
        /// </summary>
        [ServiceMethodDescription("Query All Cameras In Partition")]
        [ServiceReturnType(typeof(GenericPagedResponse<Db.Camera>))]
        public object Get(QueryAllCamerasByPartition request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var query = db.CameraIntegrators.FilterByPartitionAccessWithFailover(session,
                    new Permissions[]
                        {
                             Permissions.Manage_Cameras_And_Integration,
                             Permissions.View_Cameras
                        }).Where(a => a.PartitionId == request.Id).OptionalFilter<Db.CameraIntegrator>(request.Filter).
                    SelectMany(a => a.Cameras).Where(e => e.Enable);

                return DefaultPagedResponse(query, request,
                new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        /// <summary>
        /// Same path as QueryAllCamerasByIntegrator, except that disabled cameras are dropped after
        /// flattening, so the page holds only cameras with Enable true.
        /// </summary>
        [ServiceMethodDescription("Query Cameras")]
        [ServiceReturnType(typeof(GenericPagedResponse<Db.Camera>))]
        public object Get(QueryCamerasByIntegrator request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var query = db.CameraIntegrators.FilterByPartitionAccessWithFailover(session,
                    new Permissions[]
                        {
                             Permissions.Manage_Cameras_And_Integration,
                             Permissions.View_Cameras
                        }).Where(a => a.Id == request.Id).OptionalFilter<Db.CameraIntegrator>(request.Filter).
                    SelectMany(a => a.Cameras).Where(a=>a.Enable == true)
                    ;

                return DefaultPagedResponse(query, request,
                new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }

        /// <summary>
        /// Returns the first camera the caller may see where any of the four address fields equals
        /// the given address. No ordering is applied, so with several matches the database decides
        /// which one comes back, and no match yields a response wrapping null.
        /// </summary>
        [ServiceMethodDescription("Find Camera ny its vendor address")]
        [ServiceReturnType(typeof(GenericFindResponse<Db.Camera>))]
        public object Get(FindCameraByAddress request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var query = db.Cameras.FilterByPartitionAccessWithFailover(session,
                     new Permissions[]
                        {
                             Permissions.Manage_Cameras_And_Integration,
                             Permissions.View_Cameras
                        }).Where(a => a.CameraAddress1 == request.Address || a.CameraAddress2 == request.Address
                || a.CameraAddress3 == request.Address || a.CameraAddress4 == request.Address)
                        .FirstOrDefault();

                return new GenericFindResponse<Db.Camera>(query);
            }
        }

        /// <summary>
        /// Looks up one camera by Id through the camera set's own partition filter. A missing or
        /// inaccessible camera comes back as a response wrapping null, not as a validation error.
        /// </summary>
        [ServiceMethodDescription("Find Camera")]
        [ServiceReturnType(typeof(GenericFindResponse<Db.Camera>))]
        public object Get(FindCamera request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                return new GenericFindResponse<Db.Camera>(db.Cameras.FilterByPartitionAccessWithFailover(session,
                     new Permissions[]
                        {
                             Permissions.Manage_Cameras_And_Integration,
                             Permissions.View_Cameras
                        }).Where(a => a.Id == request.Id).FirstOrDefault());
            }
        }

        /// <summary>
        /// Returns one camera shaped like the door camera list, found by DoorId and CameraId
        /// together. A missing door gives "No Door Found". A camera that is disabled, in another
        /// partition or on a different integrator than the door yields a response wrapping null.
        /// </summary>
        [ServiceMethodDescription("Find Door Camera")]
        [ServiceReturnType(typeof(GenericPagedResponse<CameraAssociationViewModel>))]
        public object Get(FindDoorCamera request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var door = db.Panels.FilterByPartitionAccessWithFailover(session,
                                     new Permissions[]
                        {
                            Permissions.Manage_Cameras_And_Integration,
                            Permissions.Manage_Doors,
                            Permissions.View_Cameras
                        }).FilterSoftDeleted().SelectMany(a => a.Doors).FilterSoftDeleted().IncludeProperties(new string[] { "ParentPanel" })
                    .Where(a => a.Id == request.DoorId).
                    FirstOrDefault();

                if (door == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Door Found", new string[] { "Id" }) });
                }

                var integratorId = door.CameraIntegratorId != null ? (int)door.CameraIntegratorId : 0;

                IQueryable<CameraAssociationViewModel> query =
                    db.Cameras.Where(a => a.PartitionId == door.ParentPanel.PartitionId
                        && a.Enable == true && a.CameraIntegratorId == integratorId && a.Id == request.CameraId)
                        .Select(a => new CameraAssociationViewModel
                        {
                            Name = a.Name,
                            CameraType = a.CameraType,
                            Id = a.Id,
                            CameraAddress1 = a.CameraAddress1,
                            CameraAddress2 = a.CameraAddress2,
                            CameraAddress3 = a.CameraAddress3,
                            CameraAddress4 = a.CameraAddress4,
                            IsAssigned = a.Associations.Where(b => b.DoorId == door.Id).Any(),
                            Preset = a.Associations.Where(b => b.DoorId == door.Id).Select(c => c.CameraPreset).FirstOrDefault()  != "0" ? a.Associations.Where(b => b.DoorId == door.Id).Select(c => c.CameraPreset).FirstOrDefault() : "1",
                            CameraInfo1 = a.CameraInfo1,
                            CameraInfo2 = a.CameraInfo2,
                            CameraInfo3 = a.CameraInfo3,
                            CameraInfo4 = a.CameraInfo4,
                            CameraIntegratorId = a.CameraIntegratorId,
                            PartitionId = a.PartitionId
                        });

                return new GenericFindResponse<CameraAssociationViewModel>(query.FirstOrDefault());
            }
        }

        /// <summary>
        /// Like QueryCameraIntegrators but narrowed to one IntegratorType and checked against the
        /// shorter read permission list, which leaves out door and elevator management.
        /// </summary>
        [ServiceMethodDescription("Query Camera Integrators of a specific type")]
        [ServiceReturnType(typeof(GenericPagedResponse<CameraIntegrator>))]
        public object Get(QueryCameraIntegratorsByType request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                IQueryable<Db.CameraIntegrator> query =
                    db.CameraIntegrators.FilterByPartitionAccessWithFailover(session,
                    new Permissions[]
                        {
                            Permissions.Manage_Cameras_And_Integration,
                            Permissions.View_Cameras
                        }).Where(a => a.IntegratorType == request.IntegratorType).OptionalFilter<Db.CameraIntegrator>(request.Filter);
                if (request.PartitionId != null)
                {
                    var pid = (int)request.PartitionId;
                    query = query.Where(a => a.PartitionId == pid);
                }
                return DefaultPagedResponse(query, request,
                new OrderByDefinition(OrderByDirection.Asc, "Name"));
            }
        }




        /// <summary>
        /// Builds the camera view payload for one elevator. The cameras linked to it are loaded
        /// with their integrators and grouped by integrator, and each integrator becomes one result
        /// entry. Only entries of the ValnebexNet type get a per-camera list; other types appear
        /// with an empty Cameras list, carrying just their Id, Name and Type.
        /// </summary>
        [ServiceMethodDescription("Build html camera view for a specific elevator")]
        [ServiceReturnType(typeof(CameraViewResponse))]
        public object Get(ElevatorCameraList request)
        {
            IAdminSession session = this.AdminSession;
            var response = new CameraViewResponse();
            using (var db = new MainDatabaseContext(session))
            {
                // The elevator is found through an accessible elevator panel, so an elevator whose
                // panel is outside the caller's partitions gives "No Elevator Found".
                var elevator = db.Panels.OfType<ElevatorPanel>().FilterByPartitionAccessWithFailover(session,
                     new Permissions[]
                        {
                            Permissions.Manage_Cameras_And_Integration,                            
                            Permissions.View_Cameras
                        }).SelectMany(a => a.Elevators)
                    .Where(a => a.Id == request.Id).
                    FirstOrDefault();

                if (elevator == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Elevator Found", new string[] { "Id" }) });
                }

                // The cameras come from the association rows of this elevator. CameraIntegrator is
                // included so the grouping below can read each integrator's fields without another
                // query. An elevator with no links returns a validation error naming the elevator
                // instead of an empty view.
                var cams = db.CameraAssociations.Where(a => a.ElevatorId == elevator.Id).Select(a => a.Camera).IncludeProperties(new string[] {
                    "CameraIntegrator"
                }).ToList();

                if (cams == null || cams.Count == 0)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No cameras associated with elevator " + elevator.Name, new string[] { "Id" }) });
                }

                // Grouping is by the CameraIntegrator entity itself. Within one context each
                // integrator row is materialized as a single object, so cameras of the same
                // integrator land in one group. Example: three cameras on integrator A and one on
                // B give two keys, holding three cameras and one camera.
                var gidcam = cams.GroupBy(a => a.CameraIntegrator).Select(grped => grped).
                                    ToDictionary(a => a.Key, a => a.ToList());

                foreach (var ci in gidcam.Keys)
                {
                    var intg = new CameraViewResponse.Integrator
                    {
                        Id = ci.Id,
                        Name = ci.Name,
                        Type = ci.IntegratorType,
                        Cameras = new List<CameraViewResponse.IntegratorCameras>()
                    };
                    // For this type each camera contributes CameraAddress1 as the camera address
                    // and CameraAddress3 as the site address; the other two address fields are not
                    // sent.
                    if (ci.IntegratorType == CameraIntegratorType.ValnebexNet)
                    {
                        foreach (var cam in gidcam[ci])
                        {
                            intg.Cameras.Add(
                                new CameraViewResponse.IntegratorCameras
                                {
                                    CameraAddress = cam.CameraAddress1,
                                    SiteAddress = cam.CameraAddress3 // VicoNet only
                                });
                        }
                    }
                    response.Results.Add(intg);
                }


                return response;
            }
        }

        /// <summary>
        /// Door counterpart of ElevatorCameraList, with the same grouping and per-type rules. The
        /// door is found through any accessible panel's Doors collection, and the error messages
        /// name the door.
        /// </summary>
        [ServiceMethodDescription("Build html camera view for a specific door")]
        [ServiceReturnType(typeof(CameraViewResponse))]
        public object Get(DoorCameraList request)
        {
            IAdminSession session = this.AdminSession;
            var response = new CameraViewResponse();
            using (var db = new MainDatabaseContext(session))
            {
                var door = db.Panels.FilterByPartitionAccessWithFailover(session,
                     new Permissions[]
                        {
                             Permissions.Manage_Cameras_And_Integration,                            
                             Permissions.View_Cameras
                        }).SelectMany(a => a.Doors)
                    .Where(a => a.Id == request.Id).
                    FirstOrDefault();

                if (door == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Door Found", new string[] { "Id" }) });
                }

                var cams = db.CameraAssociations.Where(a => a.DoorId == door.Id).Select(a => a.Camera).IncludeProperties(new string[] {
                    "CameraIntegrator"
                }).ToList();

                if (cams == null || cams.Count == 0)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No cameras associated with door " + door.Name, new string[] { "Id" }) });
                }

                var gidcam = cams.GroupBy(a => a.CameraIntegrator).Select(grped => grped).
                                    ToDictionary(a => a.Key, a => a.ToList());

                foreach (var ci in gidcam.Keys)
                {
                    var intg = new CameraViewResponse.Integrator
                    {
                        Id = ci.Id,
                        Name = ci.Name,
                        Type = ci.IntegratorType,
                        Cameras = new List<CameraViewResponse.IntegratorCameras>()
                    };
                    if (ci.IntegratorType == CameraIntegratorType.ValnebexNet)
                    {
                        foreach (var cam in gidcam[ci])
                        {
                            intg.Cameras.Add(
                                new CameraViewResponse.IntegratorCameras
                                {
                                    CameraAddress = cam.CameraAddress1,
                                    SiteAddress = cam.CameraAddress3 // VicoNet only
                                });
                        }
                    }
                    response.Results.Add(intg);
                }


                return response;
            }
        }

        /// <summary>
        /// Converts a UTC instant to the integrator's configured time zone and formats it as
        /// wall-clock text with no offset. When Time is omitted the current UTC time is used, and
        /// an optional TimeOffset in seconds is then added to the converted value.
        /// </summary>
        [ServiceMethodDescription("Find the time according to camera integrator time zone")]
        [ServiceReturnType(typeof(GenericFindResponse<QueryCameraIntegratorTimeResponse>))]
        public object Get(QueryCameraIntegratorTime request)
        {
            IAdminSession session = this.AdminSession;

            using (var db = new MainDatabaseContext(session))
            {
                var integrator = db.CameraIntegrators.Where(a => a.Id == request.Id).
                FilterByPartitionAccessWithFailover(session,
                new Permissions[]
                        {
                            Permissions.Manage_Cameras_And_Integration,
                            Permissions.View_Cameras
                        }).IncludeProperties(new string[] { "Cameras" }).FirstOrDefault();


                if (integrator == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Camera Integrator Found", new string[] { "Id" }) });
                }

                // TimeZone holds a standard zone name, the same form AddCameraIntegrator checks
                // against TimeZoneInfo.StandardName, and the helper maps that name to a
                // TimeZoneInfo.
                var zoneInfo = SystemTimeZoneHelper.FindTimeZoneByStandardName(integrator.TimeZone);

                // ConvertTimeFromUtc applies the zone's offset, including daylight saving at that
                // instant, and throws if the supplied DateTime has Kind Local. Example: 12:00:00
                // UTC in a zone two hours ahead gives 14:00:00.
                var converedTime = TimeZoneInfo.ConvertTimeFromUtc(request.Time != null ? ((DateTime)request.Time) : DateTime.UtcNow, zoneInfo);

                // The offset is added after conversion, in whole seconds, and may be negative:
                // starting from 14:00:00, 90 gives 14:01:30 and -30 gives 13:59:30.
                if (request.TimeOffset != null)
                {
                    int aint = (int)request.TimeOffset;
                    converedTime = converedTime.AddSeconds(aint);
                }


                // The pattern uses HH for a 24-hour clock and fff for milliseconds and has no zone
                // suffix, so 14:01:30 is written as its date followed by "T14:01:30.000". The
                // caller must know the integrator's zone to interpret it.
                return new QueryCameraIntegratorTimeResponse
                {
                    Time = converedTime.ToString("yyyy-MM-ddTHH:mm:ss.fff")
                };
            }

        }


        /// <summary>
        /// Returns one integrator with its Cameras loaded. Unlike FindCamera, a missing or
        /// inaccessible integrator is a validation error rather than a null result.
        /// </summary>
        [ServiceMethodDescription("Find a specific camera integrator")]
        [ServiceReturnType(typeof(GenericFindResponse<Db.CameraIntegrator>))]
        public object Get(FindCameraIntegrator request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var res = db.CameraIntegrators.Where(a => a.Id == request.Id).
                    FilterByPartitionAccessWithFailover(session,
                     new Permissions[]
                        {
                             Permissions.Manage_Cameras_And_Integration,
                             Permissions.View_Cameras
                        }).IncludeProperties(new string[] { "Cameras" }).FirstOrDefault();

                if (res == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Camera Integrator Found", new string[] { "Id" }) });
                }

                return new GenericFindResponse<CameraIntegrator>(res);
            }
        }

        /// <summary>
        /// Deletes one camera, looked up through the given integrator, so both IntegratorId and Id
        /// must match and the integrator must be in an accessible partition. The camera's
        /// association rows are removed first, then the camera, then the MapObjects rows that refer
        /// to it.
        /// </summary>
        [RequiresAccessToAnyPartition(
            Permissions.Manage_Cameras_And_Integration)]
        [ServiceMethodDescription("Delete a camera and any association to the camera")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeleteCamera request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var dbCamera = db.CameraIntegrators.FilterByPartitionAccess(session,
                              new Permissions[]
                            {
                            Permissions.Manage_Cameras_And_Integration                                
                            }).Where(a => a.Id == request.IntegratorId)
                            .SelectMany(a => a.Cameras).Where(a => a.Id == request.Id).IncludeProperties(new string[] { "Associations" }).FirstOrDefault();

                if (dbCamera == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Camera Found", new string[] { "Id" }) });
                }

                // ToList copies the collection before the loop, because removing an association
                // from the context can also take it out of dbCamera.Associations while that
                // collection is being enumerated.
                foreach (var assoc in dbCamera.Associations.ToList())
                {
                    db.CameraAssociations.Remove(assoc);
                }

                db.Cameras.Remove(dbCamera);

                // ExecuteSqlCommand runs this DELETE at once, with dbCamera.Id bound to @p0,
                // before SaveChanges deletes the tracked rows. The camera's Id is still readable
                // here because Remove only marks the entity as deleted.
                db.Database.ExecuteSqlCommand("DELETE FROM MapObjects WHERE CameraId = @p0", dbCamera.Id);

                // The tracked removals of the associations and the camera are all sent in this
                // single SaveChanges.
                db.SaveChanges();

                return new GenericDeleteResponse();
            }
        }

        /// <summary>
        /// Deletes an integrator and everything tied to it. Doors and elevators that point at it
        /// are detached by nulling their CameraIntegratorId, every association of its cameras is
        /// removed, and each camera is removed along with its MapObjects rows. The integrator
        /// itself goes last, and the log call and all tracked changes are committed by one
        /// SaveChanges.
        /// </summary>
        [RequiresAccessToAnyPartition(
            Permissions.Manage_Cameras_And_Integration)]
        [ServiceMethodDescription("Delete a integrator, any cameras that belong to it and their associations")]
        [ServiceReturnType(typeof(GenericDeleteResponse))]
        public object Delete(DeleteIntegrator request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var dbCameraIn = db.CameraIntegrators.Where(a => a.Id == request.Id).IncludeProperties(new string[] {
                    "Cameras", "Doors", "Elevators"
                    }).FilterByPartitionAccess(session,
                             new Permissions[]
                            {
                             Permissions.Manage_Cameras_And_Integration
                            }).FirstOrDefault();

                if (dbCameraIn == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Camera Integrator Found", new string[] { "Id" }) });
                }

                // The navigations are copied to lists before the loops, since nulling
                // CameraIntegratorId can take a door or elevator out of dbCameraIn.Doors or
                // Elevators during enumeration.
                var dbDoors = dbCameraIn.Doors.ToList();
                var dbElevs = dbCameraIn.Elevators.ToList();

                // Doors and elevators stay in place and only lose their integrator; the
                // camera-list queries then map them to integrator id 0.
                foreach (var dr in dbDoors)
                {
                    dr.CameraIntegratorId = null;
                }

                foreach (var elv in dbElevs)
                {
                    elv.CameraIntegratorId = null;
                }

                // Associations are found by camera id in one query for all cameras, rather than
                // through each camera's navigation; Contains on the id list becomes an IN
                // condition. An integrator with no cameras gives an empty list, and no
                // associations are removed.
                var camIdList = dbCameraIn.Cameras.Select(a => a.Id).ToList();
                foreach (var assoc in db.CameraAssociations.Where(a=>camIdList.Contains(a.CameraId)).ToList())
                {
                    db.CameraAssociations.Remove(assoc);
                }

                // Inside the loop, each camera's MapObjects rows are deleted immediately by raw
                // SQL, one statement per camera.
                foreach (var dbCamera in dbCameraIn.Cameras.ToList())
                {
                    db.Cameras.Remove(dbCamera);

                    db.Database.ExecuteSqlCommand("DELETE FROM MapObjects WHERE CameraId = @p0", dbCamera.Id);
                }

                // The integrator is only marked for deletion here; its Id and fields remain
                // readable on the object until SaveChanges runs.
                db.CameraIntegrators.Remove(dbCameraIn);

                // The log call receives the same context and runs before SaveChanges, so anything
                // it adds to the context is saved together with the deletion.
                AdminLogFactory.CameraIntegratorActivity(db, ActivityType.Delete, session, dbCameraIn);

                db.SaveChanges();

                return new GenericDeleteResponse();
            }
        }

        /// <summary>
        /// Removes every association between the given camera and the given elevator. The elevator
        /// must sit on an accessible, non-deleted elevator panel and must not be deleted itself. A
        /// camera that is not linked is not an error: nothing is removed and the ids are echoed
        /// back.
        /// </summary>
        [RequiresAccessToAnyPartition(
            Permissions.Manage_Cameras_And_Integration)]
        [ServiceMethodDescription("Remove a link between a camera and a Elevator")]
        [ServiceReturnType(typeof(RemoveElevatorAssociationResponse))]
        public object Delete(RemoveElevatorAssociation request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var panel = db.Panels.OfType<ElevatorPanel>().FilterSoftDeleted().
                              FilterByPartitionAccess(session,
                              new Permissions[]
                            {
                            Permissions.Manage_Cameras_And_Integration
                            }).SelectMany(a => a.Elevators).FilterSoftDeleted().IncludeProperties(new string[] { "Associations" })
                            .Where(a => a.Id == request.ElevatorId).FirstOrDefault();

                if (panel == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Elevator Found", new string[] { "ElevatorId" }) });
                }

                // Associations were included in the lookup, so this filter runs in memory on the
                // loaded links; ToList copies the matches before removal changes the collection.
                foreach (var association in panel.Associations.Where(a => a.CameraId == request.Id).ToList())
                {
                    db.CameraAssociations.Remove(association);
                }

                db.SaveChanges();

                return new RemoveElevatorAssociationResponse
                {
                    ElevatorId = request.ElevatorId,
                    Id = request.Id
                };
            }
        }

        /// <summary>
        /// Door counterpart of RemoveElevatorAssociation, matching links by CameraId among the
        /// door's loaded Associations. An unlinked camera again returns success with the ids echoed
        /// back.
        /// </summary>
        [RequiresAccessToAnyPartition(
            Permissions.Manage_Cameras_And_Integration)]
        [ServiceMethodDescription("Remove a link between a camera and a Door")]
        [ServiceReturnType(typeof(RemoveDoorAssociationResponse))]
        public object Delete(RemoveDoorAssociation request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var panel = db.Panels.FilterSoftDeleted().
                              FilterByPartitionAccess(session,
                              new Permissions[]
                            {
                            Permissions.Manage_Cameras_And_Integration
                            }).SelectMany(a => a.Doors).FilterSoftDeleted().IncludeProperties(new string[] { "Associations" })
                            .Where(a => a.Id == request.DoorId).FirstOrDefault();

                if (panel == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Door Found", new string[] { "DoorId" }) });
                }

                foreach (var association in panel.Associations.Where(a => a.CameraId == request.Id).ToList())
                {
                    db.CameraAssociations.Remove(association);
                }

                db.SaveChanges();

                return new RemoveDoorAssociationResponse
                {
                    DoorId = request.DoorId,
                    Id = request.Id
                };
            }
        }

        /// <summary>
        /// Links a camera to an elevator or, when that link already exists, only updates its
        /// IsPrimary flag. A new link requires the camera to be accessible and the elevator to hold
        /// fewer links than the maximum declared for the camera's integrator type.
        /// </summary>
        [RequiresAccessToAnyPartition(
            Permissions.Manage_Cameras_And_Integration)]
        [ServiceMethodDescription("Create a link between a camera and a Elevator")]
        [ServiceReturnType(typeof(AddElevatorAssociationResponse))]
        public object Post(AddElevatorAssociation request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {

                var panel = db.Panels.OfType<ElevatorPanel>().FilterSoftDeleted().
                            FilterByPartitionAccess(session,
                             new Permissions[]
                            {
                            Permissions.Manage_Cameras_And_Integration
                            }).SelectMany(a => a.Elevators).FilterSoftDeleted().IncludeProperties(new string[] { "Associations" })
                           .Where(a => a.Id == request.ElevatorId).
                           FirstOrDefault();

                if (panel == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Elevator Found", new string[] { "ElevatorId" }) });
                }

                // An existing link skips everything after this point: IsPrimary is overwritten,
                // the stored preset stays unchanged, and the association limit is not checked
                // because no link is added.
                var dbExist = panel.Associations.Where(a => a.CameraId == request.Id).FirstOrDefault();

                if (dbExist != null)
                {
                    dbExist.IsPrimary = request.IsPrimary;
                    db.SaveChanges();
                    return new AddElevatorAssociationResponse
                    {
                        ElevatorId = request.ElevatorId,
                        Id = request.Id
                    };
                }

                // CameraIntegrator is included so its IntegratorType can be read for the limit
                // lookup. The camera's own partition must be accessible, which is checked
                // separately from the elevator's.
                var dbCamera = db.Cameras.IncludeProperties(new string[] { "CameraIntegrator" })
                    .FilterByPartitionAccess(session,
                new Permissions[]
                            {
                            Permissions.Manage_Cameras_And_Integration
                            }).Where(a => a.Id == request.Id)
                            .FirstOrDefault();

                if (dbCamera == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Camera Found", new string[] { "Id" }) });
                }

                // The limit comes from the CameraIntegratorConfigurationAttribute on the enum
                // member for the camera's integrator type. ToString gives the member name,
                // GetMember finds that field, and the first such attribute is read.
                var attrib = typeof(CameraIntegratorType).GetMember(dbCamera.CameraIntegrator.IntegratorType.ToString())
                                              .First().GetCustomAttributes(typeof(CameraIntegratorConfigurationAttribute), true)
                                              .Select(a => (CameraIntegratorConfigurationAttribute)a).FirstOrDefault();

                // The count covers every link on the elevator, across all cameras and integrators,
                // and is compared with the limit of the new camera's type. Example: with a limit
                // of 4, an elevator with 3 links accepts a fourth, while one with 4 is refused.
                if (panel.Associations.Count >= attrib.MaxCameraToDeviceAssociatons)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult(string.Format("Maximum Number of device associations {0} has been reached",
                            attrib.MaxCameraToDeviceAssociatons), new string[] { "Id" }) });
                }

                // A requested preset of "0" is stored as "1", matching how the camera lists report
                // presets; IsPrimary is taken from the request as sent.
                dbExist = new CameraAssociation
                {
                    Elevator = panel,
                    Camera = dbCamera,
                    IsPrimary = request.IsPrimary,
                    CameraPreset = request.CameraPreset != "0" ? request.CameraPreset : "1"
                };

                db.CameraAssociations.Add(dbExist);

                db.SaveChanges();

                return new AddElevatorAssociationResponse
                {
                    ElevatorId = request.ElevatorId,
                    Id = request.Id
                };
            }
        }

        /// <summary>
        /// Replaces the preset of an existing elevator-camera link. The elevator and the link must
        /// both exist; nothing is created when the link is missing.
        /// </summary>
        [RequiresAccessToAnyPartition(
            Permissions.Manage_Cameras_And_Integration)]
        [ServiceMethodDescription("Update a elevator to camera links preset")]
        [ServiceReturnType(typeof(UpdateElevatorAssociationPresetResponse))]
        public object Post(UpdateElevatorAssociationPreset request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var panel = db.Panels.OfType<ElevatorPanel>().FilterSoftDeleted().
                              FilterByPartitionAccess(session,
                              new Permissions[]
                            {
                            Permissions.Manage_Cameras_And_Integration
                            }).SelectMany(a => a.Elevators).FilterSoftDeleted().IncludeProperties(new string[] { "Associations" })
                            .Where(a => a.Id == request.ElevatorId).FirstOrDefault();

                if (panel == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Elevator Found", new string[] { "DoorId" }) });
                }

                // The link is found among the elevator's loaded Associations by camera id; when
                // several match, only the first is updated.
                var dbExist = panel.Associations.Where(a => a.CameraId == request.Id).FirstOrDefault();

                if (dbExist == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No association exists between selected elevator and camera", new string[] { "ElevatorId", "Id" }) });
                }

                // The preset is stored exactly as sent, so "0" is kept here, whereas adding a link
                // turns "0" into "1"; the camera lists still report a stored "0" as "1".
                dbExist.CameraPreset = request.CameraPreset;

                db.SaveChanges();

                return new UpdateElevatorAssociationPresetResponse
                {
                    CameraPreset = request.CameraPreset,
                    ElevatorId = request.ElevatorId,
                    Id = request.Id
                };
            }
        }

        /// <summary>
        /// Door counterpart of UpdateElevatorAssociationPreset with the same rules: the door and an
        /// existing link must be found, and the preset is stored as sent and echoed back.
        /// </summary>
        [RequiresAccessToAnyPartition(
            Permissions.Manage_Cameras_And_Integration)]
        [ServiceMethodDescription("Update a door to camera links preset")]
        [ServiceReturnType(typeof(UpdateDoorAssociationPresetResponse))]
        public object Post(UpdateDoorAssociationPreset request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var panel = db.Panels.FilterSoftDeleted().
                              FilterByPartitionAccess(session,
                              new Permissions[]
                            {
                            Permissions.Manage_Cameras_And_Integration
                            }).SelectMany(a => a.Doors).FilterSoftDeleted().IncludeProperties(new string[] { "Associations" })
                            .Where(a => a.Id == request.DoorId).FirstOrDefault();

                if (panel == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Door Found", new string[] { "DoorId" }) });
                }

                var dbExist = panel.Associations.Where(a => a.CameraId == request.Id).FirstOrDefault();

                if (dbExist == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No association exists between selected door and camera", new string[] { "DoorId", "Id" }) });
                }

                dbExist.CameraPreset = request.CameraPreset;

                db.SaveChanges();

                return new UpdateDoorAssociationPresetResponse
                {
                    CameraPreset = request.CameraPreset,
                    DoorId = request.DoorId,
                    Id = request.Id
                };
            }
        }

        /// <summary>
        /// Door counterpart of AddElevatorAssociation. An existing link only has IsPrimary updated.
        /// Otherwise the camera must be accessible, the door's total link count must be below the
        /// limit of the camera's integrator type, and a "0" preset is stored as "1".
        /// </summary>
        [RequiresAccessToAnyPartition(
            Permissions.Manage_Cameras_And_Integration)]
        [ServiceMethodDescription("Create a link between a camera and a door")]
        [ServiceReturnType(typeof(AddDoorAssociationResponse))]
        public object Post(AddDoorAssociation request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {

                var panel = db.Panels.FilterSoftDeleted().
                            FilterByPartitionAccess(session,
                             new Permissions[]
                            {
                            Permissions.Manage_Cameras_And_Integration
                            }).SelectMany(a => a.Doors).FilterSoftDeleted().IncludeProperties(new string[] { "Associations" })
                           .Where(a => a.Id == request.DoorId).
                           FirstOrDefault();

                if (panel == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Door Found", new string[] { "DoorId" }) });
                }

                var dbExist = panel.Associations.Where(a => a.CameraId == request.Id).FirstOrDefault();

                if (dbExist != null)
                {
                    dbExist.IsPrimary = request.IsPrimary;
                    db.SaveChanges();
                    return new AddDoorAssociationResponse
                    {
                        DoorId = request.DoorId,
                        Id = request.Id
                    };
                }

                var dbCamera = db.Cameras.IncludeProperties(new string[] { "CameraIntegrator" })
                    .FilterByPartitionAccess(session,
                             new Permissions[]
                            {
                            Permissions.Manage_Cameras_And_Integration
                            }).Where(a => a.Id == request.Id)
                            .FirstOrDefault();

                if (dbCamera == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Camera Found", new string[] { "Id" }) });
                }

                var attrib = typeof(CameraIntegratorType).GetMember(dbCamera.CameraIntegrator.IntegratorType.ToString())
                                              .First().GetCustomAttributes(typeof(CameraIntegratorConfigurationAttribute), true)
                                              .Select(a => (CameraIntegratorConfigurationAttribute)a).FirstOrDefault();

                if (panel.Associations.Count >= attrib.MaxCameraToDeviceAssociatons)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult(string.Format("Maximum Number of device associations {0} has been reached",
                            attrib.MaxCameraToDeviceAssociatons), new string[] { "Id" }) });
                }

                dbExist = new CameraAssociation
                {
                    Door = panel,
                    Camera = dbCamera,
                    IsPrimary = request.IsPrimary,
                    CameraPreset = request.CameraPreset != "0" ? request.CameraPreset : "1"
                };

                db.CameraAssociations.Add(dbExist);

                db.SaveChanges();

                return new AddDoorAssociationResponse
                {
                    DoorId = request.DoorId,
                    Id = request.Id
                };
            }
        }

        /// <summary>
        /// Enables or disables one camera. Enabling is refused once the customer's count of enabled
        /// cameras reaches the number the license status allows. In both cases every association of
        /// the camera is removed, Enable is set, and the change is logged against the camera's
        /// integrator.
        /// </summary>
        [RequiresAccessToAnyPartition(
            Permissions.Manage_Cameras_And_Integration)]
        [ServiceMethodDescription("Enable/Disable a camera within the system adhering to licensing")]
        [ServiceReturnType(typeof(SetCameraStateResponse))]
        public object Post(SetCameraState request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {

                // The camera is reached through integrators that pass the partition filter.
                // Associations and CameraIntegrator are both loaded because the links are removed
                // and the integrator is logged below.
                var dbCamera = db.CameraIntegrators.FilterByPartitionAccess(session,
                              new Permissions[]
                            {
                            Permissions.Manage_Cameras_And_Integration
                            }).SelectMany(a => a.Cameras)
                            .Where(a => a.Id == request.Id).IncludeProperties(new string[] { "Associations", "CameraIntegrator" }).FirstOrDefault();

                if (dbCamera == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Camera Found", new string[] { "Id" }) });
                }

                // Disabling skips the license check entirely, so a camera that was found can be
                // turned off without any limit applying.
                if (request.Enabled)
                {
                    var customer = db.Customers.Where(a => a.Id == session.CustomerId).FirstOrDefault();
                    if (customer == null)
                    {
                        return ReturnValidationError(base.Request, base.Response, request,
                            new ValidationResult[] { new ValidationResult("Invalid Customer Specified") });
                    }

                    var licenseStatus = licenseManager.Status(customer);

                    // The count covers every enabled camera of the session's customer across all
                    // partitions and integrators, and includes the target camera when it is
                    // already enabled.
                    var enabledCameras = db.Cameras.Where(a => a.CameraIntegrator.Partition.CustomerId == session.CustomerId
                        && a.Enable == true).Count();

                    // The check refuses at equality. Example: a license for 10 cameras with 9
                    // enabled lets a tenth be enabled, but with 10 enabled the request fails, even
                    // when the camera being enabled is one of those 10.
                    if (enabledCameras >= licenseStatus.NumberOfCamerasSupported)
                    {
                        return ReturnValidationError(base.Request, base.Response, request,
                            new ValidationResult[] { new ValidationResult(string.Format("Your VAX license is valid for {0} cameras. " +
                                "This limit has been reached. In order to add additional cameras your license will need to be upgraded.",
                                licenseStatus.NumberOfCamerasSupported)) });
                    }

                }

                // Associations are removed on both enable and disable, so any state change leaves
                // the camera unlinked from every door and elevator.
                if (dbCamera.Associations.Count > 0)
                {
                    foreach (var dbAssociation in dbCamera.Associations.ToList())
                    {
                        db.CameraAssociations.Remove(dbAssociation);
                    }
                }

                dbCamera.Enable = request.Enabled;
                // The log call receives the integrator, not the camera, and runs before
                // SaveChanges so whatever it records is committed with the state change.
                AdminLogFactory.CameraIntegratorActivity(db, ActivityType.Modify, session, dbCamera.CameraIntegrator);
                db.SaveChanges();

                return new SetCameraStateResponse();
            }
        }

        /// <summary>
        /// Creates an integrator in a partition the caller manages. The partition is validated
        /// first and the record is built from the request. The time zone is then checked against
        /// the zones this system knows, a supplied password is stored in Base64, and the record and
        /// its log entry are saved together.
        /// </summary>
        [RequiresAccessToAnyPartition(
            Permissions.Manage_Cameras_And_Integration)]
        [ServiceMethodDescription("Add a camera integrator to the system")]
        [ServiceReturnType(typeof(GenericAddResponse))]
        public object Post(AddCameraIntegrator request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {

                // When ValidatePartitionSelection returns false nothing is created, and the
                // handler returns null at the end of the method.
                if (ValidatePartitionSelection(db, request, session, new int[] { request.PartitionId },
                Permissions.Manage_Cameras_And_Integration))
                {
                    // IntegratorFlags is 1 for exactly the integrator type named in the ternary
                    // and 0 for every other type; HTTPSProxy copies the request flag.
                    var record = new CameraIntegrator
                    {
                        Name = request.Name,
                        Address = request.Address,
                        AddressAdditional = request.AddressAdditional,
                        IntegratorType = request.IntegratorType,
                        PartitionId = request.PartitionId,
                        Username = request.Username,
                        TimeZone = request.TimeZone,
                        EnableGpuAcceleration = request.EnableGpuAcceleration,
                        PlaybackSync = request.PlaybackSync,
                        IntegratorFlags = request.IntegratorType == CameraIntegratorType.ExacqVision ? 1 : 0,
                        HTTPSProxy = request.HTTPSProxy ? true : false
                    };

                    // The zone must exactly match the StandardName of one of this machine's time
                    // zones, which is the form QueryCameraIntegratorTime later resolves. The
                    // record has not been added to the context yet, so a rejected zone leaves
                    // nothing tracked.
                    if (!TimeZoneInfo.GetSystemTimeZones().Where(a => a.StandardName == request.TimeZone).Any())
                    {
                        return ReturnValidationError(base.Request, base.Response, request,
                            new ValidationResult[] { new ValidationResult("Invalid Time Zone Specified", new string[] { "TimeZone" }) });
                    }

                    // The password is kept as Base64 of its UTF-8 bytes, so "ab" becomes "YWI="; a
                    // null or empty password leaves Password unset.
                    if (!string.IsNullOrEmpty(request.Password))
                    {
                        var passwordBytes = Encoding.UTF8.GetBytes(request.Password);
                        record.Password = Convert.ToBase64String(passwordBytes);
                    }

                    db.CameraIntegrators.Add(record);

                    // The log call runs after Add and before SaveChanges, so both are written in
                    // one save, and record.Id is returned only after that save.
                    Data.AdminLogFactory.CameraIntegratorActivity(db, ActivityType.Add, session, record);

                    db.SaveChanges();

                    return new GenericAddResponse() { Id = record.Id };
                }

                return null;
            }
        }


        /// <summary>
        /// Applies a partial update given as name/value properties. A property named Password, in
        /// any letter case, is handled here: stored in Base64 or cleared. All other properties are
        /// bound onto the loaded entity by ModelBinder, and the change is logged with the detected
        /// differences. The save happens only when Validate accepts the entity.
        /// </summary>
        [RequiresAccessToAnyPartition(
            Permissions.Manage_Cameras_And_Integration)]
        [ServiceMethodDescription("Update a camera integrator")]
        [ServiceReturnType(typeof(GenericUpdateResponse))]
        public object Put(UpdateCameraIntegrator request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {

                var dbCameraIn = db.CameraIntegrators.Where(a => a.Id == request.Id).
                    FilterByPartitionAccess(session,
                             new Permissions[]
                            {
                            Permissions.Manage_Cameras_And_Integration
                            }).FirstOrDefault();

                if (dbCameraIn == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Camera Integrator Found", new string[] { "Id" }) });
                }

                // set password specifically
                if (request.Properties.Where(a => a.Name.Equals("Password", StringComparison.CurrentCultureIgnoreCase)).Any())
                {
                    // Only the first Password entry is used when several are sent. A non-null
                    // value is converted with ToString and stored as Base64 of its UTF-8 bytes,
                    // while null clears the stored password; omitting Password leaves the stored
                    // one as it was.
                    var ppassword = request.Properties.Where(a => a.Name.Equals("Password", StringComparison.CurrentCultureIgnoreCase)).First();
                    if (ppassword.Value != null)
                    {
                        var rawPassword = ppassword.Value.ToString();
                        var passwordBytes = Encoding.UTF8.GetBytes(rawPassword);
                        dbCameraIn.Password = Convert.ToBase64String(passwordBytes);
                    }
                    else
                    {
                        dbCameraIn.Password = null;
                    }
                }

                // Password entries are filtered out here, so the binder never writes the raw value
                // over the Base64 form set above.
                ModelBinder.Bind(dbCameraIn, request.Properties.Where(a => !a.Name.Equals("Password", StringComparison.CurrentCultureIgnoreCase)).ToArray(), db);
                
                // FindChanges runs after binding and before SaveChanges, while the bound values
                // are still pending in the context alongside the values that were loaded.
                AdminLogFactory.CameraIntegratorActivity(db, ActivityType.Modify, session, dbCameraIn, FindChanges<CameraIntegrator, int>(db, dbCameraIn.Id, a=>a.Entity.Id));

                // When Validate rejects the entity nothing is saved and null is returned;
                // otherwise Changes carries the count that SaveChanges returns.
                if (Validate(dbCameraIn))
                {                    

                    var result = db.SaveChanges();
                    var returnresult = new GenericUpdateResponse();
                    returnresult.Changes = result;
                    returnresult.Id = request.Id;
                    return returnresult;
                }

                return null;
            }
        }

        /// <summary>
        /// Removes the cameras of one integrator that are flagged SyncFailed, deleting their
        /// MapObjects rows by raw SQL along the way. It then logs the integrator as modified and
        /// returns the ids of the removed cameras.
        /// </summary>
        [RequiresAccessToAnyPartition(
            Permissions.Manage_Cameras_And_Integration)]
        [ServiceMethodDescription("Purge cameras that have failed synronization")]
        [ServiceReturnType(typeof(PurgeCamerasResponse))]
        public object Delete(PurgeCameras request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var dbCameraIn = db.CameraIntegrators.Where(a => a.Id == request.Id).IncludeProperties(new string[] {
                    "Cameras"
                    }).FilterByPartitionAccess(session,
                             new Permissions[]
                            {
                             Permissions.Manage_Cameras_And_Integration
                            }).FirstOrDefault();

                if (dbCameraIn == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Camera Integrator Found", new string[] { "Id" }) });
                }

                // ToList takes a snapshot, so removing cameras does not change the sequence being
                // iterated; an integrator without failed cameras yields an empty list and an empty
                // CamerasPurged.
                var dbCameras = dbCameraIn.Cameras.Where(a => a.SyncFailed).ToList();

                foreach (var camera in dbCameras)
                {
                    db.Cameras.Remove(camera);

                    db.Database.ExecuteSqlCommand("DELETE FROM MapObjects WHERE CameraId = @p0", camera.Id);
                }

                AdminLogFactory.CameraIntegratorActivity(db, ActivityType.Modify, session, dbCameraIn);

                db.SaveChanges();

                // The ids are read from the snapshot after SaveChanges; removed entities keep
                // their key values, so the response lists exactly the cameras purged.
                return new PurgeCamerasResponse
                {
                    CamerasPurged = dbCameras.Select(a => a.Id).ToList()
                };
            }
        }


        /// <summary>
        /// Asks the integrator's synchronizer for its camera groups, choosing the synchronizer by
        /// integrator type. A type with no case in this switch, or one whose SupportsGroups is
        /// false, returns an empty list with SupportsGroups false instead of an error.
        /// </summary>
        [RequiresAccessToAnyPartition(
            Permissions.Manage_Cameras_And_Integration)]
        [ServiceMethodDescription("Get a list of camera groups if the integrator supports it")]
        [ServiceReturnType(typeof(GetGroupsResponse))]
        public object Get(GetGroups request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var dbCameraIn = db.CameraIntegrators.Where(a => a.Id == request.Id).
                    FilterByPartitionAccess(session,
                             new Permissions[]
                            {
                             Permissions.Manage_Cameras_And_Integration
                            }).FirstOrDefault();

                if (dbCameraIn == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Camera Integrator Found", new string[] { "Id" }) });
                }

                ICameraSyncronizer syncronizer = null;
                // This switch covers fewer types than the one in SyncronizeCameras, so a type
                // handled only there reports no group support here.
                switch (dbCameraIn.IntegratorType)
                {
                    case CameraIntegratorType.ValnebexNet:
                        syncronizer = new CameraIntegration.ValnebexV1.ValnebexV2CameraSyncronizer();
                        break;

                    case CameraIntegratorType.Milestone:
                        syncronizer = new CameraIntegration.MilestoneV1.MilestoneV1CameraSyncronizer();
                        break;

                    case CameraIntegratorType.ExacqVision:
                        syncronizer = new CameraIntegration.ExacqV1.ExacqV1CameraSyncronizer();
                        break;

                    case CameraIntegratorType.Valerus:
                        syncronizer = new CameraIntegration.Valerus.ValerusCameraSyncronizer();
                        break;


                    default:
                        syncronizer = null;
                        break;

                }

                if (syncronizer == null || syncronizer.SupportsGroups == false)
                {
                    return new GetGroupsResponse
                    {
                        Groups = new List<System.Collections.Generic.KeyValuePair<string, string>>(),
                        SupportsGroups = false
                    };
                }

                // The loaded integrator is passed to GetGroups together with the fixed arguments 3
                // and 1000, the same values SyncronizeCameras passes.
                List<KeyValuePair<string, string>> groups = syncronizer.GetGroups(dbCameraIn, 3, 1000);

                return new GetGroupsResponse
                {
                    Groups = groups,
                    SupportsGroups = true
                };

            }
        }


        /// <summary>
        /// Brings the stored cameras of one integrator in line with what the integrator reports. A
        /// synchronizer chosen by type does the work on this context. Newly added cameras are then
        /// marked New and cameras flagged SyncFailed are marked NotFound, and the result is logged,
        /// saved and returned sorted by name.
        /// </summary>
        [RequiresAccessToAnyPartition(
            Permissions.Manage_Cameras_And_Integration)]
        [ServiceMethodDescription("Synronize list of camers with camera integrator if the integrator supports it")]
        [ServiceReturnType(typeof(SyncronizeCamerasResponse))]
        public object Post(SyncronizeCameras request)
        {
            IAdminSession session = this.AdminSession;
            using (var db = new MainDatabaseContext(session))
            {
                var dbCameraIn = db.CameraIntegrators.Where(a => a.Id == request.Id).IncludeProperties(new string[] { "Cameras" }).
                    FilterByPartitionAccess(session,
                             new Permissions[]
                            {
                             Permissions.Manage_Cameras_And_Integration
                            }).FirstOrDefault();

                if (dbCameraIn == null)
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No Camera Integrator Found", new string[] { "Id" }) });
                }

                // Every type except ValnebexNet needs a stored password before synchronizing; an
                // integrator of that type may synchronize without one.
                if (dbCameraIn.IntegratorType != CameraIntegratorType.ValnebexNet && string.IsNullOrEmpty(dbCameraIn.Password))
                {
                    return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("No password is set for the selected integrator. " +
                            "Synchronization cannot proceed.") });
                }

                ICameraSyncronizer syncronizer = null;
                switch (dbCameraIn.IntegratorType)
                {
                    case CameraIntegratorType.ValnebexNet:
                        syncronizer = new CameraIntegration.ValnebexV1.ValnebexV2CameraSyncronizer();
                        break;

                    case CameraIntegratorType.Milestone:
                        syncronizer = new CameraIntegration.MilestoneV1.MilestoneV1CameraSyncronizer();
                        break;

                    case CameraIntegratorType.ExacqVision:
                        syncronizer = new CameraIntegration.ExacqV1.ExacqV1CameraSyncronizer();
                        break;

                    case CameraIntegratorType.DWSpectrum:
                        syncronizer = new CameraIntegration.DWSpectrumV1.DWSpectrumV1CameraSyncronizer();
                        break;

                    case CameraIntegratorType.Valerus:
                        syncronizer = new CameraIntegration.Valerus.ValerusCameraSyncronizer();
                        break;


                    // Types without a synchronizer are rejected here with a validation error,
                    // whereas GetGroups answers them with an empty group list.
                    default:
                        return ReturnValidationError(base.Request, base.Response, request,
                        new ValidationResult[] { new ValidationResult("Camera Integrator does not support camera synchronization", 
                            new string[] { "Id" }) });
                }

                // The synchronizer receives the context itself, which is what lets the loop below
                // read db.Entry states for the cameras it returns; request.Groups is passed
                // through as sent.
                var result = syncronizer.SyncronizeCameras(db, dbCameraIn, 3, 1000, request.Groups);

                // A null result is treated as a hard failure and thrown as an Exception, instead
                // of the validation errors used elsewhere.
                if (result == null)
                {
                    throw new Exception("Sync Failed. No Result was returned");
                }

                var dcameras = new List<Camera>();

                // A camera tracked as Added is one the synchronizer created during this call, and
                // it becomes New. An existing camera with SyncFailed becomes NotFound, and every
                // other camera keeps its current CameraState.
                foreach (var cam in result.Integrator.Cameras)
                {
                    if (db.Entry(cam).State == EntityState.Added)
                    {
                        cam.CameraState = CameraStates.New;
                    }
                    else if (cam.SyncFailed)
                    {
                        cam.CameraState = CameraStates.NotFound;
                    }
                    dcameras.Add(cam);
                }

                // The log call and SaveChanges come after the state marking, so the New and
                // NotFound states are saved together with the synchronized rows.
                AdminLogFactory.CameraIntegratorActivity(db, ActivityType.Modify, session, dbCameraIn);
                db.SaveChanges();

                // Sorting by Name happens in memory on the collected cameras, after the save has
                // completed.
                return new SyncronizeCamerasResponse
                {
                    Results = dcameras.OrderBy(a => a.Name).ToList()
                };
            }
        }
    }
}
