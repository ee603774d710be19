using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// A saved add-user request (JSON in Template) that an administrator can start new users
    /// from; global templates are shared with every administrator.
    /// </summary>
    [DataContract]
    public class UserTemplate : ISoftDeletable
    {
        [Key]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        [StringLength(255)]
        public string Name { get; set; }

        [DataMember]
        public string Template { get; set; }

        [DataMember]
        public bool Global { get; set; }

        [DataMember]
        public int AdministratorId { get; set; }

        [IgnoreDataMember]
        public bool Deleted
        {
            get { return DeletedOn != null; }
        }

        [DataMember]
        public DateTime? DeletedOn { get; set; }
    }

    /// <summary>
    /// Saved settings (JSON) of one report for one administrator.
    /// </summary>
    [DataContract]
    public class ReportTemplateSettings
    {
        [Key]
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int AdministratorId { get; set; }

        [DataMember]
        public string ReportType { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Settings { get; set; }
    }
}
