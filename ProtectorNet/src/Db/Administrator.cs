/*
 * Database and data-contract model of an administrator and its Credential. The login name lives on
 * the Credential, and Administrator.Username reads and writes through it, creating the Credential
 * on first set. The password and salt are set with SetCredentialInfo. FullName is built from the
 * names and also serves as DisplayName and Name, and a set DeletedOn marks the record as
 * soft-deleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// A person who logs in to manage a customer's system, locally (Credentials) or through LDAP.
    /// </summary>
    [DataContract]
    public class Administrator : ISoftDeletable, IActor, IBelongToACustomer
    {
        [Key]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [StringLength(60)]
        public string FirstName { get; set; }

        [DataMember]
        [StringLength(60)]
        public string LastName { get; set; }

        [DataMember]
        public bool SystemAdmin { get; set; }

        [DataMember]
        public AuthenticationMethod AuthenticationMethod { get; set; }

        [DataMember]
        public bool FFR { get; set; }

        [DataMember]
        public bool PlaySoundOnAlert { get; set; }

        [DataMember]
        public int? LoginAttempts { get; set; }

        [DataMember]
        public DateTime? LastLoginAttempt { get; set; }

        [DataMember]
        public DateTime? LastLoginTime { get; set; }

        [DataMember]
        public DateTime? LastNotifiedAboutExpiry { get; set; }

        [DataMember]
        public DateTime? LastNotifiedAboutLDAPConflict { get; set; }

        /// <summary>
        /// The login name is kept with the credentials.
        /// </summary>
        [NotMapped]
        [DataMember]
        public string Username
        {
            // A null Credential reads as a null user name. Setting a name creates the Credential
            // first, so the setter does not fail on a missing one.
            get { return Credentials == null ? null : Credentials.Username; }
            set { if (Credentials == null) Credentials = new Credential(); Credentials.Username = value; }
        }

        [NotMapped]
        [DataMember]
        public string FullName
        {
            // Trim removes the stray space when a name is missing. FirstName Ann with no LastName
            // gives Ann, and an LDAP administrator created without names gives an empty string.
            get { return string.Format("{0} {1}", FirstName, LastName).Trim(); }
        }

        public string DisplayName
        {
            get { return FullName; }
        }

        [NotMapped]
        public string Name
        {
            get { return FullName; }
        }

        /// <summary>
        /// Computed from DeletedOn, and neither stored nor serialised.
        /// </summary>
        [IgnoreDataMember]
        [NotMapped]
        public bool Deleted
        {
            get { return DeletedOn != null; }
        }

        [DataMember]
        public DateTime? DeletedOn { get; set; }

        public virtual Credential Credentials { get; set; }

        public virtual Customer Customer { get; set; }

        [DataMember]
        [ForeignKey("Customer")]
        public int CustomerId { get; set; }

        public virtual ICollection<AdministratorPartitionPrivilege> PartitionPrivileges { get; set; }

        public virtual ICollection<AdministratorMonitoringTemplate> MonitoringTemplates { get; set; }

        /// <summary>
        /// Both collections start empty, so a new administrator can take privileges and templates
        /// before it is saved.
        /// </summary>
        public Administrator()
        {
            PartitionPrivileges = new List<AdministratorPartitionPrivilege>();
            MonitoringTemplates = new List<AdministratorMonitoringTemplate>();
        }

        /// <summary>
        /// An LDAP administrator: the directory supplies the name and checks the password.
        /// </summary>
        public Administrator(string username, bool systemAdmin) : this()
        {
            // FirstName and LastName stay null here, so FullName is empty until they are set.
            AuthenticationMethod = AuthenticationMethod.Ldap;
            Credentials = new Credential { Username = username };
            SystemAdmin = systemAdmin;
        }

        public Administrator(string firstName, string lastName, string username, bool systemAdmin) : this()
        {
            FirstName = firstName;
            LastName = lastName;
            AuthenticationMethod = AuthenticationMethod.Local;
            Credentials = new Credential { Username = username };
            SystemAdmin = systemAdmin;
        }

        /// <summary>
        /// Sets the local password hash and the salt it was made with.
        /// </summary>
        public void SetCredentialInfo(string password, int salt)
        {
            // Credentials must already exist, as made by the constructors that take a user name or
            // by the Username setter; with a null Credential this throws. The password string is
            // stored as given.
            Credentials.SetPassword(password);
            Credentials.Salt = salt;
        }
    }

    /// <summary>
    /// Login name and salted password hash of an administrator.
    /// </summary>
    [DataContract]
    public class Credential
    {
        [Key]
        public int Id { get; set; }

        [DataMember]
        [Required]
        [StringLength(60)]
        public string Username { get; set; }

        /// <summary>
        /// Password and Salt are not part of the data contract, so they are left out when a
        /// Credential is serialised.
        /// </summary>
        [IgnoreDataMember]
        public string Password { get; set; }

        [IgnoreDataMember]
        public int? Salt { get; set; }

        public void SetPassword(string password)
        {
            Password = password;
        }
    }
}
