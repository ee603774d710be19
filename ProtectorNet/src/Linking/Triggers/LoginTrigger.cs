/*
 * Captures a snapshot of an administrator's identity and the kind of login event at the moment the
 * trigger is created.
 */
namespace ProtectorNet.Linking.Triggers
{
    using System;
    using Db;

    public class LoginTrigger
    {
        public LoginTriggers TriggerType { get; set; }
        public int AdminId { get; set; }
        public string AdminFirstName { get; set; }
        public string AdminLastName { get; set; }
        public string Username { get; set; }
        public DateTime StartedOn { get; set; }
        public bool LDAPLogin { get; set; }

        /// <summary>
        /// The admin argument must be non-null. LDAPLogin is true only for
        /// AuthenticationMethod.Ldap, and StartedOn is the server's local time.
        /// </summary>
        public LoginTrigger(LoginTriggers type, Administrator admin)
        {
            this.TriggerType = type;
            this.AdminId = admin.Id;
            this.AdminFirstName = admin.FirstName;
            this.AdminLastName = admin.LastName;
            this.Username = admin.Username;
            this.StartedOn = DateTime.Now;
            this.LDAPLogin = admin.AuthenticationMethod == AuthenticationMethod.Ldap;
        }
    }
}
