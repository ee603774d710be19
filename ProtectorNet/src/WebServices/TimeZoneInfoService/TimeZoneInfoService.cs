/*
 * Reports the host's clock and time zones. GET /api/TimeZoneInfo returns a dictionary built in
 * GetListResponse's constructor, keyed by each system zone's standard name and valued by its
 * display name. GET /api/CurrentTime returns the server's local time of day.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceInterface.ServiceModel;

namespace ProtectorNet.WebServices.TimeZoneInfoService
{
    [Route("/api/TimeZoneInfo", "GET")]
    [IgnoreLicenseRequestFilter]
    [NotDocumented]
    public class GetList
    {
    }

    [Serializable]
    public class GetListResponse : Dictionary<string, string>
    {
        public ResponseStatus ResponseStatus { get; set; }

        public GetListResponse()
        {
            string localName = System.TimeZoneInfo.Local.StandardName;
            foreach (TimeZoneInfo info in System.TimeZoneInfo.GetSystemTimeZones())
            {
                // The zone whose StandardName equals the local zone's standard name gets six
                // asterisks prepended to its key, so a client can spot the server's zone. The
                // comparison is by StandardName only, so any other zone with the same standard
                // name is marked too.
                string tzname = (localName == info.StandardName ? "******" + info.StandardName : info.StandardName);
                // Dictionary.Add throws ArgumentException if two system zones produce the same
                // key.
                this.Add(tzname, info.DisplayName);
            }
        }
    }

    [Route("/api/CurrentTime", "GET")]
    [IgnoreLicenseRequestFilter]
    [NotDocumented]
    public class GetTime
    {
    }

    public class GetTimeResponse
    {
        public string Time { get; set; }
    }
    
    [ServiceDescription("System Time Zone Info Service", "Provides information regarding the time zones supported by the host operating system.")]
    public class TimeZoneInfoService : Service
    {
        [ServiceMethodDescription("Gets a list of available system time zones")]
        [ServiceReturnType(typeof(GetListResponse))]
        public object Get(GetList request)
        {
            return new GetListResponse();
        }

        public object Get(GetTime request)
        {
            // Uses the server's local time in 24-hour form with no date, for example "14:05:09".
            return new GetTimeResponse() { Time = DateTime.Now.ToString("HH:mm:ss") };
        }
    }
}
