/*
 * Pairs the response status code with the wrapped response body as an action result.
 */
using ProtectorNet.Linking.ContentWrappers;
using System.Net;

namespace ProtectorNet.Linking.Actions
{
    public class HttpRequestActionResult : IActionResult
    {
        public HttpStatusCode StatusCode { get; set; }

        public IContentWrapper Content { get; set; }
    }
}
