/*
 * Synchronizes an integrator's cameras with a remote video server over HTTP and XML, and lists the
 * server's camera groups. Each public entry point creates a new cookie container, logs in, then
 * issues GET requests that reuse the container, so cookies set by the login response go with them;
 * since the container is an instance field, overlapping calls on one instance would share it. A
 * sync run fetches devices by chosen group IDs or else site by site, adds or updates Camera
 * entities keyed by device URI, stamps them with a fresh sync ID and flags unreported cameras as
 * failed. Every fetch retries only on the connect-failure code.
 */
using log4net;
using ProtectorNet.Db;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace ProtectorNet.CameraIntegration.ValnebexV1
{
    public class ValnebexV2CameraSyncronizer : ICameraSyncronizer
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ValnebexV2CameraSyncronizer));

        /// <summary>
        /// Reported as true because the server can be queried by group: GetGroups lists the groups
        /// and SyncronizeCameras accepts a list of group IDs.
        /// </summary>
        public bool SupportsGroups { get { return true; } }

        /// <summary>
        /// Returns (group name, group URI) pairs from every group in every cluster collection,
        /// sorted by name. Any failure ends as SyncronizeFailedException; other exceptions, such as
        /// a WebException from the request or an XML error, are wrapped with the code InternalError
        /// and kept as InnerException.
        /// </summary>
        public List<KeyValuePair<string, string>> GetGroups(Db.CameraIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000)
        {
            // A new container per call drops cookies from any earlier call before logging in.
            cookieContainer = new CookieContainer();
            try
            {
                var loginResponse = DoLogin(integrator, maxAttemptsOnFalied, delayBetweenFailed);
                // DoLogin returns null only when maxAttemptsOnFalied is below 1, since its loop
                // then never runs.
                if (loginResponse == null)
                {
                    // The single-argument constructor puts this text into the default template,
                    // giving 'Failed to syncronize with integrator. Error Code: Login to Valnebex
                    // Nucleus failed'.
                    throw new SyncronizeFailedException("Login to Valnebex Nucleus failed");
                }

                var groupResponse = GetRemoteGroups(integrator, maxAttemptsOnFalied, delayBetweenFailed);
                if (groupResponse.Header.Result == ValnebexReturnCodes.RequestSucceeded)
                {
                    List<KeyValuePair<string, string>> groupNamesAndIds = new List<KeyValuePair<string, string>>();
                    foreach (var grpCollection in groupResponse.Data)
                    {
                        foreach (var grp in grpCollection.Groups)
                            groupNamesAndIds.Add(new KeyValuePair<string, string>(grp.Name, grp.Uri));
                    }
                    // OrderBy is stable and keeps duplicates: groups B and A from one cluster plus
                    // another A from a second cluster come back as A, A, B, with the two A entries
                    // in their original order.
                    return groupNamesAndIds.OrderBy(a => a.Key).ToList();
                }
                else
                {
                    log.WarnFormat("Failed to Get Group List. Error {0}", groupResponse.Header.Result);
                    // Enum values format by name when defined, so a result of 4 gives '...Error
                    // Code: Failed to Get Group List. Error UserNotAuthorized', while a code
                    // missing from the enum prints as its number.
                    throw new SyncronizeFailedException(string.Format("Failed to Get Group List. Error {0}", groupResponse.Header.Result));
                }
            }
            catch (SyncronizeFailedException ex)
            {
                // Rethrown unchanged so it is not wrapped again by the general catch below.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new SyncronizeFailedException("InternalError", ex);
            }
        }

        /// <summary>
        /// Logs in, fetches devices by the given group IDs or, when groups is null or empty, by
        /// every site, then updates Camera entities through db and integrator.Cameras. No changes
        /// are saved in this class. Throws SyncronizeFailedException on login failure, a failed
        /// site list, or any unexpected exception.
        /// </summary>
        public SyncronizerResult SyncronizeCameras(Db.MainDatabaseContext db, CameraIntegrator integrator, int maxAttemptsOnFalied = 3, int delayBetweenFailed = 1000, List<string> groups = null)
        {
            cookieContainer = new CookieContainer();
            // A new GUID per run: ProcessDeviceResults writes it to every camera it touches, and
            // the loop after fetching uses it to find cameras that this run did not report.
            string syncId = Guid.NewGuid().ToString();

            log.DebugFormat("Attempting to syncronize integrator {0} of type {1}", integrator.Name, integrator.IntegratorType);
            try
            {
                //Do Login
                var loginResponse = DoLogin(integrator, maxAttemptsOnFalied, delayBetweenFailed);
                // DoLogin returns a non-null response even when the last attempt failed, so the
                // login Header.Result is checked as well before the requests that follow.
                if (loginResponse == null || loginResponse.Header.Result != ValnebexReturnCodes.RequestSucceeded)
                {
                    throw new SyncronizeFailedException("Login to Valnebex Nucleus failed");
                }


                //Get Camera Groups    
                if (groups != null && groups.Count > 0)
                {
                    // An empty group list counts as no list, so the run falls back to every site.
                    DoRequestByGroups(db, integrator, maxAttemptsOnFalied, delayBetweenFailed, syncId, groups);
                }
                else
                {
                    DoRequestBySite(db, integrator, maxAttemptsOnFalied, delayBetweenFailed, syncId);
                }

                //Anything here which has not currently been sycronized must be flagged as failed
                foreach (var camera in integrator.Cameras)
                {
                    // Example: the integrator holds cameras X and Y and only X was reported; X
                    // carries this syncId, so only Y gets SyncFailed = true. In this class
                    // SyncFailed goes back to false only when a later run reports the camera
                    // again.
                    if (camera.LastSyncId != syncId)
                    {
                        camera.SyncFailed = true;
                    }
                }

                // The integrator object passed in is returned, carrying the changed cameras.
                return new SyncronizerResult() { Integrator = integrator, SyncId = syncId };
            }
            catch (SyncronizeFailedException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Covers web errors, XML deserialization errors and null dereferences alike; the
                // cause stays in InnerException.
                throw new SyncronizeFailedException("InternalError", ex);
            }
        }

        /// <summary>
        /// Fetches and processes devices group by group. GroupHasNoDevices is skipped without
        /// logging; any other failure is only logged and the loop continues, so one bad group does
        /// not abort the run, and cameras reported only by that group end up flagged as failed.
        /// </summary>
        private void DoRequestByGroups(MainDatabaseContext db, CameraIntegrator integrator, int maxAttemptsOnFalied, int delayBetweenFailed, string syncId, List<string> groupIds)
        {
            foreach (var grpId in groupIds)
            {
                var deviceResult = GetDevicesByGroup(integrator, grpId, maxAttemptsOnFalied, delayBetweenFailed);
                if (deviceResult.Header.Result == ValnebexReturnCodes.RequestSucceeded)
                {
                    // A null site name makes ParseDeviceResults use each device's own SiteName,
                    // and the group ID is stored where a site URI would go.
                    var deviceResults = ParseDeviceResults(null, grpId, deviceResult);
                    ProcessDeviceResults(db, integrator, syncId, deviceResults);
                }
                else if (deviceResult.Header.Result != ValnebexReturnCodes.GroupHasNoDevices)
                {
                    log.WarnFormat("Failed to Get Device List for Group {0}. Error {1}", grpId, deviceResult.Header.Result);
                }
            }
        }

        /// <summary>
        /// Lists every site, then fetches devices per site URI. Unlike the group path, a failed
        /// site list throws, while a failed device list for one site is only logged.
        /// </summary>
        private void DoRequestBySite(MainDatabaseContext db, CameraIntegrator integrator, int maxAttemptsOnFalied, int delayBetweenFailed, string syncId)
        {
            var siteResult = GetSites(integrator, maxAttemptsOnFalied, delayBetweenFailed);
            //Get Camera Sites            
            if (siteResult.Header.Result == ValnebexReturnCodes.RequestSucceeded)
            {
                // A success code with no Data element processes nothing, so every existing camera
                // of the integrator is flagged as failed afterwards.
                if (siteResult.Data != null)
                {
                    // Kollector and Transmitter sites are handled the same way.
                    foreach (var site in siteResult.Data.Sites)
                    {
                        var deviceResult = GetDevices(integrator, site.Uri, maxAttemptsOnFalied, delayBetweenFailed);
                        //Get Camera Devices
                        if (deviceResult.Header.Result == ValnebexReturnCodes.RequestSucceeded)
                        {
                            var deviceResults = ParseDeviceResults(site.Name, site.Uri, deviceResult);
                            ProcessDeviceResults(db, integrator, syncId, deviceResults);
                        }
                        else
                        {
                            log.WarnFormat("Failed to Get Device List for Site {0} with Uri {1}. Error {2}", site.Name, site.Uri, deviceResult.Header.Result);
                        }
                    }
                }
            }
            else
            {
                log.WarnFormat("Failed to Get Site List. Error {0}", siteResult.Header.Result);
                // This propagates out of SyncronizeCameras before its flagging loop, so no camera
                // is flagged when the site list itself fails.
                throw new SyncronizeFailedException(string.Format("Failed to Get Site List. Error {0}", siteResult.Header.Result));
            }
        }

        /// <summary>
        /// Adds or updates one Camera per reported device, matching CameraAddress1 against the
        /// device URI among the cameras already loaded in integrator.Cameras rather than by
        /// querying db. An existing camera reported more than once in a run, such as through two
        /// groups, is written again with the same syncId and the values of its last report.
        /// </summary>
        private void ProcessDeviceResults(MainDatabaseContext db, CameraIntegrator integrator,  string syncId, IEnumerable<ICameraFromIntegrator> deviceResults)
        {
            foreach (var result in deviceResults)
            {
                //Try and find the Camera in the database (note that this camera can be in more than one group!)
                var existingCamera = integrator.Cameras.Where(a => a.CameraAddress1 == result.UniqueId).FirstOrDefault();
                if (existingCamera == null)
                {
                    // New cameras start in state New with this integrator's partition;
                    // CameraAddress1 keeps the device URI that later runs match on.
                    db.Cameras.Add(new Camera()
                    {
                        Name = result.DisplayName.Sanitize(new char[] { '<', '>' }),
                        CameraInfo1 = result.CameraType,
                        CameraType = result.CameraType,
                        CameraInfo2 = result.ConnectionState,
                        CameraIntegrator = integrator,
                        PartitionId = integrator.PartitionId,
                        LastSynced = System.DateTime.Now,
                        SyncFailed = false,
                        LastSyncId = syncId,
                        CameraAddress1 = result.UniqueId,
                        CameraAddress2 = result.SiteName,
                        CameraAddress3 = result.SiteUri,
                        CameraState = CameraStates.New
                    });
                }
                else
                {
                    existingCamera.Name = result.DisplayName.Sanitize(new char[] { '<', '>' });
                    existingCamera.CameraInfo1 = result.CameraType;
                    existingCamera.CameraInfo2 = result.ConnectionState;
                    existingCamera.CameraType = result.CameraType;
                    existingCamera.LastSynced = System.DateTime.Now;
                    existingCamera.SyncFailed = false;
                    existingCamera.LastSyncId = syncId;
                    // CameraAddress1 stays as the match key; the site fields are overwritten
                    // because a camera can be reported through a different site or group than
                    // before.
                    existingCamera.CameraAddress2 = result.SiteName;
                    existingCamera.CameraAddress3 = result.SiteUri;
                    // Updated is set on every matched camera, whether or not any value changed.
                    existingCamera.CameraState = CameraStates.Updated;
                }
            }
        }

        /// <summary>
        /// Maps each device element to a ValnebexCamera. CameraType comes from the element name
        /// through the subclass: PtzCamera gives 'PTZ Camera', SimpleCamera 'Simple Camera' and
        /// Microphone 'Microphone', so microphones are stored as cameras too.
        /// </summary>
        private List<ICameraFromIntegrator> ParseDeviceResults(string siteName, string siteUri,ValnebexXmlResponse<ValnebexDeviceDataCollection> deviceData)
        {
            List<ICameraFromIntegrator> retVal = new List<ICameraFromIntegrator>();
            // Data must be present; a response without it throws NullReferenceException here,
            // which SyncronizeCameras wraps as InternalError.
            foreach (var device in deviceData.Data.Devices)
            {
                retVal.Add(new ValnebexCamera()
                {
                    CameraType = device.CameraType,
                    DisplayName = device.Name,
                    UniqueId = device.Uri,
                    ConnectionState = device.ConnectionState,
                    SiteName = siteName ?? device.SiteName,
                    SiteUri = siteUri
                });
            }
            return retVal;
        }

        /// <summary>
        /// Posts the credentials up to maxAttemptsOnFalied times and returns the response for the
        /// caller to check. Exceptions from the request, such as a WebException, are not retried
        /// and go straight to the caller.
        /// </summary>
        ValnebexXmlResponse<LoginResponse> DoLogin(CameraIntegrator integrator, int maxAttemptsOnFalied, int delayBetweenFailed)
        {
            for (int attempt = 1; attempt <= maxAttemptsOnFalied; attempt++)
            {
                // The stored password is Base64-decoded and read as UTF-8. The credentials are
                // URL-encoded and sent as form data.
                var retVal = this.DoRequest<LoginResponse>(GetLoginURI(integrator), attempt > 1, "POST",
                      string.Format("username={0}&password={1}", WebUtility.UrlEncode(integrator.Username), string.IsNullOrEmpty(integrator.Password) ? "" : WebUtility.UrlEncode(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(integrator.Password)))));

                // The success-or-last check comes first, so the final attempt returns whatever it
                // got, even the connect failure, and no sleep follows it. Example with 3 attempts:
                // codes 5 then 1002 return the 1002 response from attempt 2; codes 5, 5, 5 return
                // the third response.
                if (retVal.Header.Result == ValnebexReturnCodes.RequestSucceeded || attempt == maxAttemptsOnFalied)
                {
                    return retVal;
                }
                else if (retVal.Header.Result == ValnebexReturnCodes.FailedToConnectToVideoServer)
                {
                    if (delayBetweenFailed > 0)
                    {
                        // Blocks the calling thread; with the defaults of 3 attempts and 1000 ms,
                        // a lasting connect failure adds about 2 seconds of waiting to each fetch,
                        // and a sync run makes one fetch per site or group.
                        Thread.Sleep(delayBetweenFailed);
                    }
                }
                else
                {
                    // Any other failure code, such as InvalidPassword, is returned at once without
                    // another attempt.
                    return retVal;
                }
            }
            return null;
        }

        /// <summary>
        /// Same retry rule as DoLogin for the group list, going through DoGroupsRequest because
        /// that response has a different XML shape.
        /// </summary>
        GroupsListResponse GetRemoteGroups(CameraIntegrator integrator, int maxAttemptsOnFalied, int delayBetweenFailed)
        {
            for (int attempt = 1; attempt <= maxAttemptsOnFalied; attempt++)
            {
                // isRetry is always false here, so retries are logged as 'Doing' rather than
                // 'Retrying'.
                var retVal = DoGroupsRequest(GetGroupURI(integrator), false, "GET");

                if (retVal.Header.Result == ValnebexReturnCodes.RequestSucceeded || attempt == maxAttemptsOnFalied)
                {
                    return retVal;
                }
                else if (retVal.Header.Result == ValnebexReturnCodes.FailedToConnectToVideoServer)
                {
                    if (delayBetweenFailed > 0)
                    {
                        Thread.Sleep(delayBetweenFailed);
                    }
                }
                else
                {
                    return retVal;
                }
            }
            return null;
        }

        /// <summary>
        /// Same retry rule as DoLogin, fetching the list of sites.
        /// </summary>
        ValnebexXmlResponse<ValnebexSiteDataCollection> GetSites(CameraIntegrator integrator, int maxAttemptsOnFalied, int delayBetweenFailed)
        {
            //Get Camera Sites            
            for (int attempt = 1; attempt <= maxAttemptsOnFalied; attempt++)
            {
                var retVal = this.DoRequest<ValnebexSiteDataCollection>(GetSiteURI(integrator), false, "GET");

                if (retVal.Header.Result == ValnebexReturnCodes.RequestSucceeded || attempt == maxAttemptsOnFalied)
                {
                    return retVal;
                }
                else if (retVal.Header.Result == ValnebexReturnCodes.FailedToConnectToVideoServer)
                {
                    if (delayBetweenFailed > 0)
                    {
                        Thread.Sleep(delayBetweenFailed);
                    }
                }
                else
                {
                    return retVal;
                }
            }
            return null;
        }

        /// <summary>
        /// Same retry rule; a GroupHasNoDevices reply is returned at once, and DoRequestByGroups
        /// treats it as an empty group.
        /// </summary>
        ValnebexXmlResponse<ValnebexDeviceDataCollection> GetDevicesByGroup(CameraIntegrator integrator, string grpId, int maxAttemptsOnFalied, int delayBetweenFailed)
        {
            for (int attempt = 1; attempt <= maxAttemptsOnFalied; attempt++)
            {
                var retVal = this.DoRequest<ValnebexDeviceDataCollection>(GetGroupDeviceURI(integrator, grpId), false, "GET");
                if (retVal.Header.Result == ValnebexReturnCodes.RequestSucceeded || attempt == maxAttemptsOnFalied)
                {
                    return retVal;
                }
                else if (retVal.Header.Result == ValnebexReturnCodes.FailedToConnectToVideoServer)
                {
                    if (delayBetweenFailed > 0)
                    {
                        Thread.Sleep(delayBetweenFailed);
                    }
                }
                else
                {
                    return retVal;
                }
            }
            return null;
        }

        /// <summary>
        /// Same retry rule for one site; siteUri is inserted between /sites/ and /devices as given.
        /// </summary>
        ValnebexXmlResponse<ValnebexDeviceDataCollection> GetDevices(CameraIntegrator integrator, string siteUri, int maxAttemptsOnFalied, int delayBetweenFailed)
        {
            for (int attempt = 1; attempt <= maxAttemptsOnFalied; attempt++)
            {
                var retVal = this.DoRequest<ValnebexDeviceDataCollection>(GetCameraURI(integrator, siteUri), false, "GET");

                if (retVal.Header.Result == ValnebexReturnCodes.RequestSucceeded || attempt == maxAttemptsOnFalied)
                {
                    return retVal;
                }
                else if (retVal.Header.Result == ValnebexReturnCodes.FailedToConnectToVideoServer)
                {
                    if (delayBetweenFailed > 0)
                    {
                        Thread.Sleep(delayBetweenFailed);
                    }
                }
                else
                {
                    return retVal;
                }
            }
            return null;
        }




        private string GetRoolURI(CameraIntegrator integrator)
        {
            bool addPrefix = integrator.Address != null && !integrator.Address.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase) && !integrator.Address.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase);
            return string.Format("{0}{1}", addPrefix ? "http://" : "",  integrator.Address);
        }

        private string GetLoginURI(CameraIntegrator integrator)
        {
            return string.Format("{0}/session?type=mobile", GetRoolURI(integrator));
        }

        private string GetGroupURI(CameraIntegrator integrator)
        {
            return string.Format("{0}/groups", GetRoolURI(integrator));
        }

        private string GetGroupDeviceURI(CameraIntegrator integrator, string grpId)
        {
            return string.Format("{0}/groups/{1}/devices", GetRoolURI(integrator), grpId);
        }

        private string GetSiteURI(CameraIntegrator integrator)
        {
            return string.Format("{0}/sites", GetRoolURI(integrator));
        }

        private string GetCameraURI(CameraIntegrator integrator, string siteUri)
        {
            return string.Format("{0}/sites/{1}/devices", GetRoolURI(integrator), siteUri);
        }

        /// <summary>
        /// Created afresh by GetGroups and SyncronizeCameras and attached to each request, so
        /// cookies from the login response are sent with later requests of the same call.
        /// </summary>
        private CookieContainer cookieContainer;


        /// <summary>
        /// Same flow as DoRequest, but reads the body straight into GroupsListResponse, whose Data
        /// holds a list of ClusterCollection elements. A non-success HTTP status or connection
        /// error surfaces as a WebException from GetResponse.
        /// </summary>
        private GroupsListResponse DoGroupsRequest(string url, bool isRetry = false, string type = "GET", string postData = null)
        {
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            log.DebugFormat("{0} Web Request to {1}", isRetry ? "Retrying" : "Doing", url);

            System.Net.WebRequest req = System.Net.WebRequest.Create(url);
            req.Method = type;
            ((HttpWebRequest)req).CookieContainer = cookieContainer;

            // A body is written only for non-GET requests. The text is ASCII-encoded, so any
            // credentials in it must already be URL-encoded.
            if (!string.IsNullOrEmpty(postData) && type != "GET")
            {
                var encoding = new System.Text.ASCIIEncoding();
                var byte1 = encoding.GetBytes(postData);

                var stream = req.GetRequestStream();
                stream.Write(byte1, 0, byte1.Length);
                stream.Close();
            }

            XmlSerializer serializer = new XmlSerializer(typeof(GroupsListResponse));

            // The response and its stream are disposed once the body has been read.
            using (var res = req.GetResponse())
            {
                sw.Stop();
                log.DebugFormat("Completed Web Request to {0} in {1} milliseconds", url, sw.ElapsedMilliseconds);

                // Ignoring DTDs with no resolver set means no external DTD or entity is fetched
                // while reading the response.
                return (GroupsListResponse)serializer.Deserialize(XmlReader.Create(res.GetResponseStream(), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
            }
        }

        /// <summary>
        /// Sends one request and reads the body as a Response root with Header and Data.
        /// Deserialize throws InvalidOperationException when the body does not match that shape.
        /// </summary>
        private ValnebexXmlResponse<T> DoRequest<T>(string url, bool isRetry = false, string type = "GET", string postData = null)
        {
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            log.DebugFormat("{0} Web Request to {1}", isRetry ? "Retrying" : "Doing", url);

            System.Net.WebRequest req = System.Net.WebRequest.Create(url);            
            req.Method = type;
            ((HttpWebRequest)req).CookieContainer = cookieContainer;

            if (!string.IsNullOrEmpty(postData) && type != "GET")
            {
                var encoding = new System.Text.ASCIIEncoding();
                var byte1 = encoding.GetBytes(postData);

                var stream = req.GetRequestStream();
                stream.Write(byte1, 0, byte1.Length);
                stream.Close();
            }

            XmlSerializer serializer = new XmlSerializer(typeof(ValnebexXmlResponse<T>));
            
            using (var res = req.GetResponse())
            {
                sw.Stop();
                log.DebugFormat("Completed Web Request to {0} in {1} milliseconds", url, sw.ElapsedMilliseconds);

                return (ValnebexXmlResponse<T>)serializer.Deserialize(XmlReader.Create(res.GetResponseStream(), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
            }
        }



        #region Helper Classes

        public class ValnebexResponseHeader
        {
            /// <summary>
            /// Bound to an int because XmlSerializer reads enum elements by member name, while the
            /// Result element holds a number; codes missing from the enum still deserialize.
            /// </summary>
            [XmlElement("Result")]
            public int ResultInt { get; set; }
            /// <summary>
            /// Cast from the raw integer. Codes not listed in ValnebexReturnCodes still cast and
            /// compare as unequal to every named member.
            /// </summary>
            public ValnebexReturnCodes Result { get { return (ValnebexReturnCodes)ResultInt; } }
            [XmlElement]
            public string Description { get; set; }
            [XmlElement]
            public int Context { get; set; }
        }

        /// <summary>
        /// Envelope for every request except the group list; T types the content of the Data
        /// element.
        /// </summary>
        [XmlRoot("Response")]
        public class ValnebexXmlResponse<T>
        {
            [XmlElement]
            public ValnebexResponseHeader Header { get; set; }
            [XmlElement]
            public T Data { get; set; }
        }

        /// <summary>
        /// Group-list envelope: Data is an array of ClusterCollection items, each read as a
        /// ValnebexGroupDataCollection.
        /// </summary>
        [XmlRoot("Response")]
        public class GroupsListResponse
        {
            [XmlElement]
            public ValnebexResponseHeader Header { get; set; }
            [XmlArray]
            [XmlArrayItem("ClusterCollection", typeof(ValnebexGroupDataCollection))]
            public List<ValnebexGroupDataCollection> Data { get; set; }
        }

        /// <summary>
        /// Only Header.Result of the login response is used in this class.
        /// </summary>
        public class LoginResponse
        {
            [XmlElement]
            public string ServerTime { get; set; }
            [XmlElement]
            public string ServerVersion { get; set; }
        }

        /// <summary>
        /// Kollector and Transmitter sites share ValnebexSite's fields; separate subclasses let
        /// XmlSerializer map each element name in Sites to its own type.
        /// </summary>
        public class KollectorSite : ValnebexSite
        {
        }

        public class TransmitterSite : ValnebexSite
        {
        }

        public class ValnebexSite
        {
            [XmlAttribute]
            public string Name { get; set; }
            [XmlAttribute]
            public string Uri { get; set; }
        }

        public class ValnebexSiteDataCollection
        {
            /// <summary>
            /// Elements in Sites with names other than these two are skipped by XmlSerializer.
            /// </summary>
            [XmlArrayItem("Kollector", IsNullable = false, Type = typeof(KollectorSite))]
            [XmlArrayItem("Transmitter", IsNullable = false, Type = typeof(TransmitterSite))]
            public List<ValnebexSite> Sites { get; set; }
            /// <summary>
            /// Starting with an empty list keeps Sites non-null when the response has no site
            /// items.
            /// </summary>
            public ValnebexSiteDataCollection()
            {
                Sites = new List<ValnebexSite>();
            }
        }


        public class ValnebexGroup
        {
            [XmlAttribute]
            public string Name { get; set; }
            [XmlAttribute]
            public string Uri { get; set; }
        }

        /// <summary>
        /// One cluster collection: a Name attribute plus a Groups element holding Group items.
        /// </summary>
        public class ValnebexGroupDataCollection
        {
            [XmlArrayItem("Group", typeof(ValnebexGroup))]
            [XmlArray("Groups")]
            public List<ValnebexGroup> Groups { get; set; }
            [XmlAttribute("Name")]
            public string Name { get; set; }
            public ValnebexGroupDataCollection()
            {
                Groups = new List<ValnebexGroup>();
            }
        }

        public class ValnebexGroupDataCollectionWrapper
        {
            [XmlArray("ClusterCollection")]
            [XmlArrayItem("Groups", typeof(ValnebexGroupDataCollection))]
            public List<ValnebexGroupDataCollection> ClusterCollection { get; set; }
            public ValnebexGroupDataCollectionWrapper()
            {
                ClusterCollection = new List<ValnebexGroupDataCollection>();
            }
        }

        public class ValnebexPTZCamera : ValnebexDevice
        {
            public ValnebexPTZCamera() : base("PTZ Camera") { }
        }

        public class ValnebexSimpleCamera : ValnebexDevice
        {
            public ValnebexSimpleCamera() : base("Simple Camera") { }
        }
        public class ValnebexMicrophone : ValnebexDevice
        {
            public ValnebexMicrophone() : base("Microphone") { }
        }


        /// <summary>
        /// CameraType is ignored by XmlSerializer and fixed by the subclass chosen from the element
        /// name; each concrete subclass supplies the parameterless constructor the serializer
        /// needs.
        /// </summary>
        public abstract class ValnebexDevice
        {
            [XmlAttribute]
            public string Name { get; set; }
            [XmlAttribute]
            public string Uri { get; set; }
            [XmlAttribute]
            public string ConnectionState { get; set; }
            [XmlIgnore]
            public string CameraType { get; private set; }
            /// <summary>
            /// Used for the camera's site name when devices come from a group, where no site name
            /// is passed in.
            /// </summary>
            [XmlAttribute]
            public string SiteName { get; set; }
            public ValnebexDevice(string cameraType)
            {
                CameraType = cameraType;
            }
        }

        public class ValnebexDeviceDataCollection
        {
            /// <summary>
            /// The element name picks the subclass; device elements with other names are skipped.
            /// </summary>
            [XmlArrayItem("PtzCamera", IsNullable = false, Type = typeof(ValnebexPTZCamera))]
            [XmlArrayItem("SimpleCamera", IsNullable = false, Type = typeof(ValnebexSimpleCamera))]
            [XmlArrayItem("Microphone", IsNullable = false, Type = typeof(ValnebexMicrophone))]
            public List<ValnebexDevice> Devices { get; set; }
            public ValnebexDeviceDataCollection()
            {
                Devices = new List<ValnebexDevice>();
            }
        }


        /// <summary>
        /// Numeric codes of the Header Result element. Only RequestSucceeded,
        /// FailedToConnectToVideoServer and GroupHasNoDevices steer control flow in this class; the
        /// others appear only in log and exception text.
        /// </summary>
        public enum ValnebexReturnCodes
        {
            #region General
            /// <summary>
            ///  Request was processed successfully by the Nucleus server.
            /// </summary>
            RequestSucceeded = 0,

            /// <summary>
            ///  Request timed out.
            /// </summary>
            RequestTimedOut = 1,

            /// <summary>
            ///  Valnebex server is too busy serving requests.
            /// </summary>
            ServerBusy = 2,

            /// <summary>
            ///  Undefined Error.
            /// </summary>
            UndefinedError = 3,

            /// <summary>
            ///  User is not authorized to work with dso for this site.
            /// </summary>
            UserNotAuthorized = 4,

            /// <summary>
            ///  Failed to connect to the video server.
            /// </summary>
            FailedToConnectToVideoServer = 5,

            /// <summary>
            /// General exception executing a request.
            /// </summary>
            ExceptionWhenExecutingRequest = 100,

            /// <summary>
            /// The response from the server is not valid.
            /// </summary>
            ResponseIsEmpty = 101,
            #endregion


            #region Application
            /// <summary>
            ///  Application failed to retrieve the site list.
            /// </summary>
            SiteListIsEmpty = 1000,

            /// <summary>
            ///  No devices found in site.
            /// </summary>
            SiteHasNoDevices = 1001,

            /// <summary>
            ///  Either the password you have given is incorrect or a user with the given username for this site does not exist.
            /// </summary>
            InvalidPassword = 1002,

            /// <summary>
            ///  A user with the given username for this site does not exist.
            /// </summary>
            InvalidUser = 1003,

            /// <summary>
            ///  Stream context for the source was not found.
            /// </summary>
            StreamContextNotFound = 1004,

            /// <summary>
            ///  Requested site is not connected to the nucleus.
            /// </summary>
            SiteIsNotConnected = 1005,

            /// <summary>
            ///  Requested site is not found in nucleus.
            /// </summary>
            SiteIsNotFound = 1006,

            /// <summary>
            ///  Playback device was not found for this kollector/source.
            /// </summary>
            PlaybackNotFoundForThisDevice = 1007,

            /// <summary>
            ///  Group was not found for this site.
            /// </summary>
            GroupHasNoDevices = 1008,

            /// <summary>
            ///  Either user is not authorized to view the site list or session is not valid anymore.
            /// </summary>
            NoAuthorizationToViewSiteList = 1009,

            /// <summary>
            ///  Video format of the requested player is not supported.
            /// </summary>
            VideoFormatNotSupported = 1010,

            /// <summary>
            ///  Site has no stored macros for site assistant.
            /// </summary>
            SiteAssistantHasNoStoredMacros = 1011,

            /// <summary>
            ///  Site has no groups.
            /// </summary>
            SiteHasNoGroups = 1012,

            /// <summary>
            ///  Login failed since maximum number of logins per license have been reached.
            /// </summary>
            LoginFailedLicenseLimitReached = 1013,

            /// <summary>
            ///  Starting the stream failed since maximum number of streams for all logged in clients combined have already been reached.
            /// </summary>
            StartingTheStreamFailedLicenseLimitReached = 1014,

            /// <summary>
            ///  No data was recorded for given start and end time(s).
            /// </summary>
            RecordedDataNotFound = 1015,

            /// <summary>
            ///  View requested extends beyond what is supported on the iPad.
            /// </summary>
            ValnebexAppOutOfData = 1016,
            #endregion

            #region Client
            /// <summary>
            ///  Internal connectivity error.
            /// </summary>
            InternalConnectivityError = 2000,

            /// <summary>
            ///  Username/password has to be supplied with this request.
            /// </summary>
            NoUsernameOrPasswordSupplied = 2001,

            /// <summary>
            ///  Client is not logged in.
            /// </summary>
            ClientNotLoggedIn = 2002,

            /// <summary>
            ///  Site has to be supplied in login request.
            /// </summary>
            UserDidNotSupplySiteName = 2003,

            /// <summary>
            ///  To be deprecated.
            /// </summary>
            FailedToSerializeDataForResponse = 2004,

            /// <summary>
            ///  To be deprecated.
            /// </summary>
            FailedToDeserializeDataFromResponse = 2005,
            #endregion
        }
        #endregion
    }
}
