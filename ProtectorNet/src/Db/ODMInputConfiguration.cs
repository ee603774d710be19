using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace ProtectorNet.Db
{
    /// <summary>
    /// An input of a door panel. The enum properties are views over the stored values of the base
    /// class.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ODMInputConfiguration : PanelInputConfiguration
    {
        [NotMapped]
        [DataMember]
        public IOInputUsageOld InputUsage
        {
            get { return (IOInputUsageOld)inputUsage; }
            set { inputUsage = (Int32)value; }
        }

        [NotMapped]
        [DataMember]
        public IOInputUsageOld DefaultInputUsage
        {
            get { return (IOInputUsageOld)(inputDefaultUsage ?? 0); }
            set { inputDefaultUsage = (Int32)value; }
        }

        [NotMapped]
        [DataMember]
        public InputActionCodeOld InputActionCode
        {
            get { return (InputActionCodeOld)(inputActionCode ?? 0); }
            set { inputActionCode = (Int32)value; }
        }

        /// <summary>
        /// Index of the relay an Aux input acts on.
        /// </summary>
        [DataMember]
        public Int32? InputTarget { get; set; }

        [DataMember]
        public Int32? DoorIndex { get; set; }
    }
}
