namespace Valnebex.Web.Silverlight.Core.Services.ServiceModel
{
    /// <summary>
    /// Header results as the client reads them: 0 is the server's "request succeeded"; Failed is the
    /// server's "the response from the server is not valid", set by the client when a reply can't be read.
    /// </summary>
    public enum ReportResults
    {
        Success = 0,
        Failed = 101,
    }

    public static class ResultCodes
    {
        /// <summary>
        /// Command results: OK is the server's "request succeeded"; CommandFailed is its "general
        /// exception executing a request", set by the client when a command got no reply.
        /// </summary>
        public enum Types
        {
            OK = 0,
            CommandFailed = 100,
        }
    }
}
