using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace ProtectorNet.CameraIntegration.DWSpectrumV1
{
    /// <summary>
    /// Helpers for the video server's login: an MD5 hex hash and a token derived, digest-style,
    /// from the user, the password and the realm and time of a gettime reply.
    /// </summary>
    public class DWSpectrumV1CameraSyncronizer : UnavailableCameraSyncronizer
    {
        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text.
        /// </summary>
        public static string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// The server's time is the nonce: md5(md5(user:realm:password):nonce:md5("GET:")),
        /// sent as base64 of "user:nonce:digest".
        /// </summary>
        public static string GenerateToken(string username, string password, GetTimeResponse timeResponse)
        {
            string nonce = timeResponse.Reply.UtcTime;
            string digest = GetMD5Hash(string.Format("{0}:{1}:{2}", GetMD5Hash(string.Format("{0}:{1}:{2}", username.ToLower(), timeResponse.Reply.Realm, password)), nonce, GetMD5Hash("GET:")));
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}:{2}", username.ToLower(), nonce, digest)));
        }

        [DataContract]
        public class GetTimeResponse
        {
            [DataMember(Name = "reply")]
            public TimeReply Reply { get; set; }

            [DataContract]
            public class TimeReply
            {
                [DataMember(Name = "realm")]
                public string Realm { get; set; }

                [DataMember(Name = "utcTime")]
                public string UtcTime { get; set; }
            }
        }
    }
}
