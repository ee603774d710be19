/*
 * Notifier settings stored as a complex type on an entity, with validation ranges and declared
 * defaults; SetDefaults passes the instance to DefaultsModelManager.SetToDefaults.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Runtime.Serialization;
using ProtectorNet.Db;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Xml.Serialization;
using System;
using ProtectorNet.Data;

namespace ProtectorNet.CommServer.Components.Notifier
{
    [DataContract]
    [ComplexType]
    public class NotifierConfiguration : ISupportDefaultValues
    {
        [DataMember]
        [Required]
        [Range(2, 2000)]
        [DefaultValue(10)]
        public int BufferSize { get; set; }
        /// <summary>
        /// Nullable and not Required, unlike the other two; Range only checks it when a value is
        /// present.
        /// </summary>
        [DataMember]
        [Range(1000, 120000)]
        [DefaultValue(60000)]
        public int? TimeBeforeAutoSend { get; set; }
        [DataMember]
        [Range(500, 120000)]
        [DefaultValue(2000)]
        public int TimeBeforeStatusInvalid { get; set; }

        public void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
