/*
 * Holds one customer's SMTP settings, keyed by CustomerId, and builds an SmtpClient from them.
 * GetClient passes the host, port and SSL flag through. It adds credentials only when both
 * username and password are present. The stored password is Base64 text, which GetPassword decodes
 * to UTF-8 before it goes into the credential.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Net;
using System.Net.Mail;
using System.Runtime.Serialization;
using System.Text;
using DataAnnotationsExtensions;
using ServiceStack.DataAnnotations;
using log4net;
using DataRequired = System.ComponentModel.DataAnnotations.RequiredAttribute;

namespace ProtectorNet.Db
{
    [Alias("EmailConfigurations")]
    public class EmailConfiguration
    {
        /// <summary>
        /// Default SMTP port, used until HostPort is assigned.
        /// </summary>
        private int port = 25;

        [DataRequired]
        [DataMember]
        [Bindable(false)]
        public string Name { get; set; }

        [DataMember]
        public string Username { get; set; }

        /// <summary>
        /// Excluded from data-contract serialization, so it is not sent with the other members; the
        /// 512-character limit applies to the stored Base64 form.
        /// </summary>
        [StringLength(512)]
        [IgnoreDataMember]
        public string Password { get; set; }

        [DataRequired]
        [DataMember]
        [Email]
        [DisplayName("Reply Address")]
        public string ReplyAddress { get; set; }

        [DataMember]
        [DataRequired]
        [StringLength(255)]
        [DisplayName("SMTP Server")]
        public string HostAddress { get; set; }

        [DataRequired]
        [DisplayName("SMTP Port")]
        [Range(1, 65536)]
        public int HostPort
        {
            get { return port;}
            set { port = value; }
        }

        [DataRequired]
        [DisplayName("Enable SSL")]
        public bool EnableSSL { get; set; }

        /// <summary>
        /// CustomerId is the key, so each customer has at most one configuration.
        /// </summary>
        [DataRequired]
        [Bindable(false)]
        [DataMember]
        [Key]
        [DisplayName("Customer")]
        [ForeignKey("Customer")]        
        public int CustomerId { get; set; }

        [Ignore]
        [IgnoreDataMember]
        [Bindable(false)]
        public virtual Customer Customer { get; set; }

        public EmailConfiguration()
        {
            // Gives the required Name a value, so a new configuration passes that check without
            // the caller setting it.
            Name = "Default";
        }

        public SmtpClient GetClient()
        {
            // If either value is empty no credentials are attached and GetPassword is never
            // called, so an empty Password never reaches the Base64 decoder.
            bool useCredentials = !(string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password));

            // Initializers run in the order listed; setting UseDefaultCredentials resets
            // Credentials, so it must come before Credentials is assigned.
            return new SmtpClient(HostAddress, HostPort)
            {
                EnableSsl = EnableSSL,                
                UseDefaultCredentials = false,
                Credentials = useCredentials ? new NetworkCredential(Username, GetPassword()) : null
            };
        }

        private string GetPassword()
        {
            // Throws FormatException when Password is not valid Base64; for example, a stored
            // value of cGFzcw== decodes to the bytes of "pass".
            byte[] password = Convert.FromBase64String(Password);
            return Encoding.UTF8.GetString(password);
        }
    }
}
