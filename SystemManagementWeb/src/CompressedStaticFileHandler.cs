/*
 * Serves .js, .css and .pdf files from a base directory for request paths that begin with a
 * prefix. Factory resolves a path to a file and returns a handler bound to it. It returns null
 * when the path lacks the prefix, resolves outside the base directory, names no existing file or
 * has another extension. ProcessRequest then sends that one file with a 30-day private cache
 * lifetime and Last-Modified, answering 304 when the client's copy is current. It gzips the body
 * whenever the request carries an Accept-Encoding header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using ServiceStack.WebHost.Endpoints.Support;
using ServiceStack.Common;
using ServiceStack.ServiceHost;
using ServiceStack.Common.Web;

namespace SystemManagementWeb
{
    public class CompressedStaticFileHandler : EndpointHandlerBase
    {
        /// <summary>
        /// Set only by the public constructor. Handlers made by Factory leave these null and work
        /// from fi alone.
        /// </summary>
        public string BaseDirectory { get; protected set; }
        public string Prefix { get; protected set; }

        public CompressedStaticFileHandler(string baseDirectory, string prefix)
        {
            this.BaseDirectory = baseDirectory;
            this.Prefix = prefix;
        }

        /// <summary>
        /// Case-insensitive map from extension to content type. It also serves as the list of
        /// extensions Factory accepts.
        /// </summary>
        protected static readonly Dictionary<string, string> ExtensionContentType = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase) { { ".js", "text/javascript" }, { ".css", "text/css" }, { ".pdf", "application/pdf" } };
        protected FileInfo fi;

        private CompressedStaticFileHandler(FileInfo fi)
        {
            this.fi = fi;
        }

        public static CompressedStaticFileHandler Factory(string baseDirectory, string prefix, string pathInfo)
        {
            if (!pathInfo.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
                return null;

            // Normalised to a full path ending in a separator. Without it, a sibling folder whose
            // name starts with the base name, e.g. "web2" next to "web", would pass the StartsWith
            // test below.
            var basePath = Path.GetFullPath(baseDirectory + "/");
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            var fi = new FileInfo(baseDirectory + "/" + pathInfo.Substring(prefix.Length));
            // The file's resolved full name must lie under the base. For example, with prefix "/",
            // the path "/js/app.js" resolves inside the base, while "/../app.js" resolves to the
            // parent folder and yields null.
            if (!fi.FullName.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                return null;

            if (!fi.Exists)
                return null;

            if (!ExtensionContentType.Keys.Contains(fi.Extension.ToLower()))
                return null;

            return new CompressedStaticFileHandler(fi);
        }

        public override void ProcessRequest(IHttpRequest httpReq, IHttpResponse httpRes, string operationName)
        {
            // When the client's cached copy is judged current against the file's last write time,
            // only a 304 status and content type are sent, with no body.
            if (httpReq.HasNotModifiedSince(fi.LastWriteTime))
            {
                httpRes.ContentType = ExtensionContentType.GetValueOrDefault(fi.Extension) ?? "text/plain";
                httpRes.StatusCode = 304; //NotModified
                return;
            }

            // Reads the whole file into memory before anything is written to the response.
            var bytes = File.ReadAllBytes(fi.FullName);

            httpRes.AddHeader("Content-Type", ExtensionContentType.GetValueOrDefault(fi.Extension) ?? "text/plain");
            // 2592000 seconds is 30 days (30 × 86400).
            httpRes.AddHeader("Cache-Control", string.Format("max-age={0}, private", 2592000));
            httpRes.AddHeaderLastModified(fi.LastWriteTime);
            if (httpReq.Headers.AllKeys.Where(a => a.ToLower() == @"accept-encoding").Any())
            {
                httpRes.AddHeader("Content-Encoding", "gzip");
                // Disposing the GZipStream at the end of the block writes the gzip trailer, which
                // the client needs to decode the body.
                using (var zipStream = new System.IO.Compression.GZipStream(httpRes.OutputStream, System.IO.Compression.CompressionMode.Compress))
                {
                    zipStream.Write(bytes, 0, bytes.Length);
                }
            }
            else
            {
                httpRes.OutputStream.Write(bytes, 0, bytes.Length);
            }
            httpRes.AddHeader("Date", DateTime.Now.ToString("R"));
            httpReq.ResponseContentType = ExtensionContentType.GetValueOrDefault(fi.Extension) ?? "text/plain";
            httpRes.EndRequest(false);
        }

        /// <summary>
        /// Builds no request DTO, since all the work happens in ProcessRequest on the file chosen
        /// by Factory.
        /// </summary>
        public override object CreateRequest(ServiceStack.ServiceHost.IHttpRequest request, string operationName)
        {
            return null;
        }

        public override object GetResponse(ServiceStack.ServiceHost.IHttpRequest httpReq, ServiceStack.ServiceHost.IHttpResponse httpRes, object request)
        {
            return null;
        }
    }

}
