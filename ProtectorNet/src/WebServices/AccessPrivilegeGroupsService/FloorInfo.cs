using System.ComponentModel;

namespace ProtectorNet.WebServices.AccessPrivilegeGroupsService
{
    /// <summary>
    /// Floor Info
    /// </summary>
    public class FloorInfo
    {
        /// <summary>
        /// Name of the floor
        /// </summary>
        [Description("Name of the floor")]
        public string Name { get; set; }

        /// <summary>
        /// Unique id of the floor
        /// </summary>
        [Description("Unique id of the floor")]
        public int Id { get; set; }

        /// <summary>
        /// Unique identifier of the floors parent panel
        /// </summary>
        [Description("Unique identifier of the floors parent panel")]
        public int ParentPanelId { get; set; }

        /// <summary>
        /// Name of the parent elevator
        /// </summary>
        [Description("Name of the parent elevator")]
        public string ParentName { get; set; }

        /// <summary>
        /// Floor Number
        /// </summary>
        [Description("Floor Number")]
        public int FloorNumber { get; set; }

        /// <summary>
        /// Unique indentifer of the elevator that the reader is attached to
        /// </summary>
        [Description("Unique indentifer of the elevator that the reader is attached to")]
        public int ElevatorId { get; set; }

    }
}
