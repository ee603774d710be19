using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ServiceStack;
using ServiceStack.Common;
using ServiceStack.ServiceHost;
using ServiceStack.WebHost.Endpoints;
using ServiceStack.WebHost.Endpoints.Support;


namespace ProtectorNet.WebHelpers
{
    /// <summary>
    /// Handle requests to static files and compress javascripts, css, and html files whenever the client accepts
    /// zipped content
    /// </summary>
    public class CompressedStaticFileHandler : EndpointHandlerBase
    {
        protected static readonly Dictionary<string, string> ExtensionContentType = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
            {
                {".html", "text/html"},
                {".js", "text/javascript"},
                {".css", "text/css"}, 
                {".pdf", "application/pdf"}
            };

        /// <summary>
        /// Physical directory where static files are to be resolved from
        /// </summary>
        public string BaseDirectory { get; protected set; }

        /// <summary>
        /// Virtual Path that needs to be stripped away during resoluton to physical directory. Any file paths components
        /// after this prefix are interpreted as children of the base directory.
        /// Has to be of form '/path' or OR '/path/'. If no prefix is desired use simply ('/')
        /// </summary>
        public string Prefix { get; protected set; }

        /// <summary>
        /// Construct a handler that will handle request at specific prefix route and resolve it to
        /// the given physical directory. Requests outside this prefix will not be processed by this
        /// handler
        /// </summary>
        /// <param name="baseDirectory">Physical directory where the static files are stored</param>
        /// <param name="prefix">Virtual Path in the web URL that requires resolution. Any file path
        /// components after this prefix are interpreted as children of the base directory. Has to 
        /// be of form '/path' OR '/path/'.</param>
        public CompressedStaticFileHandler(string baseDirectory, string prefix)
        {
            BaseDirectory = baseDirectory;
            Prefix = prefix;
        }

        private CompressedStaticFileHandler(FileInfo fi)
        {
            this.fi = fi;
        }

        public static CompressedStaticFileHandler Factory(string baseDirectory, string prefix, string pathInfo)
        {

            // A path outside the prefix returns null so another handler can take the request.
            if (!pathInfo.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }

            // For prefix "/docs" and path "/docs/a.js" this gives baseDirectory + "//a.js", which
            // FileInfo normalises.
            var path = baseDirectory + "/" + pathInfo.Substring(prefix.Length);

            var fi = new FileInfo(path);
            // A path with no extension is treated as a directory and served by its index.html.
            if (string.IsNullOrEmpty(fi.Extension))
            {
                fi = new FileInfo(Path.Combine(path, "index.html"));
            }

            // Containment is checked on the resolved full name before existence, so nothing
            // outside the base directory is ever probed or served.
            if (!IsWithinBaseDirectory(baseDirectory, fi.FullName))
            {
                return null;
            }

            if (!fi.Exists)
            {
                return null;
            }

            // Restrict to html,js,css and pdf files for now
            if (!ExtensionContentType.Keys.Contains(fi.Extension.ToLower()))
            {
                return null;
            }
            
            return new CompressedStaticFileHandler(fi);
        }

        private static bool IsWithinBaseDirectory(string baseDirectory, string fullPath)
        {
            // The trailing slash makes "/base" fail to match a sibling such as "/base2";
            // GetFullPath also resolves ".." so escaped paths are rejected.
            var root = Path.GetFullPath(baseDirectory + "/");
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        protected FileInfo fi;

        /// <summary>
        /// This is the only method in this class that does any real relevant work. Whenever a request to static
        /// content is made, this method will respond by writing back the file contents as is straight to the output
        /// stream. Implementors can customize this to serve the content in any way they deem fit
        /// </summary>
        public override void ProcessRequest(IHttpRequest httpReq, IHttpResponse httpRes, string operationName)
        {

            // A 304 sends no body, only the content type, letting the browser reuse its cached
            // copy.
            if (httpReq.HasNotModifiedSince(fi.LastWriteTime))
            {
                httpRes.ContentType = ExtensionContentType.GetValueOrDefault(this.fi.Extension) ?? "text/plain";
                httpRes.StatusCode = 304;
                return;
            }
            

            var fileContents = File.ReadAllBytes(fi.FullName);
            httpRes.AddHeader("Content-Type", ExtensionContentType.GetValueOrDefault(this.fi.Extension) ?? "text/plain");
            // The max-age comes from the Cache.Expiration.Resource app setting; if it is missing
            // the header carries an empty value.
            httpRes.AddHeader("Cache-Control", string.Format("max-age={0}, private",ConfigurationManager.AppSettings["Cache.Expiration.Resource"]));
            httpRes.AddHeaderLastModified(fi.LastWriteTime);
            // Any Accept-Encoding header triggers gzip, whatever encodings it lists.
            if (httpReq.Headers.AllKeys.Where(a => a.ToLower() == "accept-encoding").Any())
            {
                httpRes.AddHeader("Content-Encoding", "gzip");
                // Disposing the GZipStream writes the gzip trailer, so it must close before the
                // request ends.
                using (var zip = new GZipStream(httpRes.OutputStream, CompressionMode.Compress))
                {
                    zip.Write(fileContents, 0, fileContents.Length);
                }
            }
            else
            {
                httpRes.OutputStream.Write(fileContents, 0, fileContents.Length);
            }
            httpRes.AddHeader("Date", DateTime.Now.ToString("R"));
            httpReq.ResponseContentType = ExtensionContentType.GetValueOrDefault(this.fi.Extension) ?? "text/plain";
            // Ending the request here stops ServiceStack from writing anything further.
            httpRes.EndRequest(false);
        }

        public override object CreateRequest(IHttpRequest request, string operationName)
        {
            return null;
        }

        public override object GetResponse(IHttpRequest httpReq, IHttpResponse httpRes, object request)
        {
            return null;
        }
    }
}
