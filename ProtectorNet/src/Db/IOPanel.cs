/*
 * IOPanel is a HardwarePanel that the ServiceStack Alias maps to the HardwarePanels table, and it
 * is serializable through DataContract. Both constructors first apply defaults through
 * DefaultsModelManager. The full constructor then overwrites properties from its arguments. Both
 * end by giving the panel empty input, relay and door lists.
 */
#region

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtectorNet.Data;
using ProtectorNet.Db;
using ProtectorNet.PanelChangeTracker;
using ServiceStack.DataAnnotations;

#endregion

namespace ProtectorNet.Db
{
    [Alias("HardwarePanels")]
    [Serializable]
    [DataContract]
    public class IOPanel : HardwarePanel, IAffectPanelChanges
    {
        public IOPanel(Customer customer, Partition partition, PanelModel model, Site site, string name,
            string description,
            string macAddress, int password, int numberOfExpanders)
        {
            // Defaults run first so that the argument values assigned below win over any default
            // for the same property.
            SetDefaults();
            Customer = customer;
            Partition = partition;
            Name = name;
            PanelMacAddress = macAddress;
            Description = description;
            PanelModel = model;
            Site = site;
            PanelPassword = password;
            NumberOfIO8Expanders = numberOfExpanders;

            // Empty lists rather than null, so callers can add configuration items and doors to a
            // new panel right away.
            InputConfigurationItems = new List<PanelInputConfiguration>();
            RelayConfigurationItems = new List<PanelRelayConfiguration>();
            Doors = new List<DoorBase>();
        }

        public IOPanel()
        {
            SetDefaults();
            InputConfigurationItems = new List<PanelInputConfiguration>();
            RelayConfigurationItems = new List<PanelRelayConfiguration>();
            Doors = new List<DoorBase>();
        }

        public override void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }
    }
}
