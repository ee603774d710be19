using System.Collections.Generic;

namespace ProtectorNet.WebServices.CustomerService
{
    /// <summary>
    /// Status overview: sites, then panels, then their doors, floors, inputs or outputs.
    /// </summary>
    public class StatusTree
    {
        public List<StatusNode> Nodes { get; set; }

        public StatusTree()
        {
            Nodes = new List<StatusNode>();
        }
    }

    public class StatusNode
    {
        public string Type { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Online { get; set; }
        public int Cameras { get; set; }
        /// <summary>
        /// The key realtime status updates are sent under, e.g. "MAC::Door::3".
        /// </summary>
        public string StatusId { get; set; }
        /// <summary>
        /// Used by the input tree, which keeps the node type in StatusId, the entity id here and
        /// the live status key in ComStatusId.
        /// </summary>
        public int EntityId { get; set; }
        public string ComStatusId { get; set; }
        public bool FirmwareOutOfDate { get; set; }
        public List<StatusNode> Nodes { get; set; }

        public StatusNode()
        {
        }

        public StatusNode(string type, int id, string name, bool online = false, int cameras = 0, string statusId = null)
        {
            Type = type;
            Id = id;
            Name = name;
            Online = online;
            Cameras = cameras;
            StatusId = statusId;
            Nodes = new List<StatusNode>();
        }
    }

    public class PanelStatusNode : StatusNode
    {
        public FirmwareVersion.FirmwareDeviceType FirmwareDeviceType { get; set; }

        public PanelStatusNode()
        {
        }

        public PanelStatusNode(string type, int id, string name, FirmwareVersion.FirmwareDeviceType firmwareDeviceType, bool firmwareOutOfDate, bool online, string statusId)
            : base(type, id, name, online, 0, statusId)
        {
            FirmwareDeviceType = firmwareDeviceType;
            FirmwareOutOfDate = firmwareOutOfDate;
        }
    }
}
