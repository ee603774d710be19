#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtectorNet.Data;
using ProtectorNet.PanelChangeTracker;
using ServiceStack.DataAnnotations;

#endregion

namespace ProtectorNet.Db
{
    /// <summary>
    /// A panel that drives up to 4 elevators; every floor takes one relay of its IO8 expanders.
    /// </summary>
    [Alias("HardwarePanels")]
    [Serializable]
    [DataContract]
    public class ElevatorPanel : HardwarePanel, IAffectPanelChanges
    {
        public virtual ICollection<Elevator> Elevators { get; set; }

        public ElevatorPanel(Customer customer, Partition partition, PanelModel model, Site site, string name,
            string description,
            string macAddress, int password, int numberOfExpanders)
        {
            // Defaults go first so every argument assigned below overrides them.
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

            InputConfigurationItems = new List<PanelInputConfiguration>();
            RelayConfigurationItems = new List<PanelRelayConfiguration>();
            Doors = new List<DoorBase>();
            Elevators = new List<Elevator>();
        }

        public ElevatorPanel()
        {
            SetDefaults();
            InputConfigurationItems = new List<PanelInputConfiguration>();
            RelayConfigurationItems = new List<PanelRelayConfiguration>();
            Doors = new List<DoorBase>();
            Elevators = new List<Elevator>();
        }

        public override void SetDefaults()
        {
            DefaultsModelManager.SetToDefaults(this);
        }

        /// <summary>
        /// Maps every relay of the panel's expanders to the floor that uses it. Floors of deleted
        /// elevators, and deleted floors, hold their relay only when includeDeleted is true.
        /// </summary>
        public ElevatorRelayMap CreateRelayMap(bool includeDeleted = true)
        {
            var map = new ElevatorRelayMap(NumberOfIO8Expanders);

            foreach (var elevator in Elevators ?? new List<Elevator>())
            {
                if (!includeDeleted && elevator.DeletedOn != null)
                    continue;

                foreach (var floor in elevator.Floors ?? new List<Floor>())
                {
                    if (!includeDeleted && floor.DeletedOn != null)
                        continue;

                    var relay = map.Relays.FirstOrDefault(a => a.ExpanderIndex == floor.ExpanderIndex && a.RelayIndex == floor.RelayIndex);
                    if (relay != null)
                    {
                        relay.ElevatorId = elevator.Id;
                        relay.ElevatorName = elevator.Name;
                        relay.FloorId = floor.Id;
                        relay.FloorName = floor.Name;
                    }
                }
            }

            return map;
        }
    }

    /// <summary>
    /// The relays of an elevator panel (8 per IO8 expander, both counted from 1) and the floor on
    /// each.
    /// </summary>
    public class ElevatorRelayMap
    {
        public const int RELAYS_PER_EXPANDER = 8;

        public List<ElevatorRelay> Relays { get; set; }

        public ElevatorRelayMap(int numberOfExpanders)
        {
            Relays = new List<ElevatorRelay>();
            for (int expander = 1; expander <= numberOfExpanders; expander++)
            {
                for (int relay = 1; relay <= RELAYS_PER_EXPANDER; relay++)
                {
                    Relays.Add(new ElevatorRelay { ExpanderIndex = expander, RelayIndex = relay });
                }
            }
        }

        /// <summary>
        /// The first free relay (expander index, relay index) for a new floor, or null when all
        /// are taken.
        /// </summary>
        public Tuple<int, int> FindNextAvailableFloorForElevator(int elevatorId)
        {
            var relay = Relays.FirstOrDefault(a => a.FloorId == null);
            return relay == null ? null : new Tuple<int, int>(relay.ExpanderIndex, relay.RelayIndex);
        }

        public class ElevatorRelay
        {
            public int ExpanderIndex { get; set; }
            public int RelayIndex { get; set; }
            public int? ElevatorId { get; set; }
            public string ElevatorName { get; set; }
            public int? FloorId { get; set; }
            public string FloorName { get; set; }
        }
    }
}
