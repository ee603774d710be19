using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// An output relay of a door panel. The enum properties are views over the stored values of
    /// the base class.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ODMRelayConfiguration : PanelRelayConfiguration
    {
        [NotMapped]
        [DataMember]
        public IORelayUsageOld RelayUsage
        {
            get { return (IORelayUsageOld)relayUsage; }
            set { relayUsage = (byte)value; }
        }

        [NotMapped]
        [DataMember]
        public IORelayUsageOld DefaultRelayUsage
        {
            get { return (IORelayUsageOld)relayDefaultUsage; }
            set { relayDefaultUsage = (byte)value; }
        }
    }
}
