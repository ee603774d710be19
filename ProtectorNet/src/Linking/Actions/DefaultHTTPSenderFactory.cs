/*
 * Sends one HTTP request through a fresh handler and client, with the caller's cookies and
 * credentials. The caller may also choose to relax certificate checks. The factory hands out a new
 * sender on every call, and no state is shared between sends.
 */
using ProtectorNet.Linking.ContentWrappers;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using ProtectorNet.Linking.ActionVariables;
using ProtectorNet.Resources;

namespace ProtectorNet.Linking.Actions
{
    public class DefaultHTTPSenderFactory : IHTTPSenderFactory
    {
        public IHTTPSender Create()
        {
            return new HTTPSender();
        }

        public class HTTPSender : IHTTPSender
        {
            public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CookieContainer container, bool allowSelfSignedCert, ICredentials credentials = null)
            {
                var requestHandler = new WebRequestHandler()
                {
                    CookieContainer = container,
                    Credentials = credentials,
                    PreAuthenticate = credentials != null
                };
                using (var handler = requestHandler)
                {
                    if (allowSelfSignedCert)
                    {
                        // SslPolicyErrors is a flags value and this is an exact match, so only a
                        // clean result or chain errors alone pass. A name mismatch, or chain
                        // errors combined with anything else, is still rejected.
                        handler.ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) =>
                        {
                            return sslPolicyErrors == SslPolicyErrors.None
                                || sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors;
                        };
                    }
                    // The handler and client are built and disposed on every call, so cookies
                    // survive between calls only through the container the caller passes.
                    using (var client = new HttpClient(handler))
                    {
                        return await client.SendAsync(request);
                    }
                }
            }
        }
    }
}
