using System.ComponentModel;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    /// <summary>
    /// Reader Info
    /// </summary>
    public class ReaderInfo
    {
        /// <summary>
        /// Name of the reader
        /// </summary>
        [Description("Name of the reader")]
        public string Name { get; set; }

        /// <summary>
        /// Unique id of the reader
        /// </summary>
        [Description("Unique id of the reader")]
        public int Id { get; set; }

        /// <summary>
        /// Unique identifier of the readers parent panel
        /// </summary>
        [Description("Unique identifier of the readers parent panel")]
        public int ParentPanelId { get; set; }

        /// <summary>
        /// Name of the parent door
        /// </summary>
        [Description("Name of the parent door")]
        public string ParentName { get; set; }

        /// <summary>
        /// Unique identifer of the door that the reader is attached to
        /// </summary>
        [Description("Unique identifer of the door that the reader is attached to")]
        public int DoorId { get; set; }

    }
}
