/*
 * Forms-type IIdentity that answers authentication state and user name from a wrapped ServiceStack
 * session.
 */
using System.Security.Principal;
using ServiceStack.ServiceInterface.Auth;

namespace ProtectorNet.WebServices
{
    public class CustomIdentity : IIdentity
    {
        private AuthUserSession session;
        public CustomIdentity(AuthUserSession session)
        {
            this.session = session;
        }
        /// <summary>
        /// Leaves session null, and IsAuthenticated and Name read through it. Only the
        /// session-taking constructor makes them usable.
        /// </summary>
        public CustomIdentity()
        { 
        }
        public string AuthenticationType
        {
            get { return "Forms"; }
        }

        public bool IsAuthenticated
        {
            get { return session.IsAuthenticated; }
        }

        public string Name
        {
            get { return session.UserName; }
        }
    }
}
