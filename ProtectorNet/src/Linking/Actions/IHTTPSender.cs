/*
 * Sends one HTTP request asynchronously with a cookie container, a self-signed certificate option
 * and optional credentials.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net;

namespace ProtectorNet.Linking.Actions
{
    public interface IHTTPSender
    {
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CookieContainer container, Boolean allowSelfSignedCert, ICredentials credentials = null);
    }
}
