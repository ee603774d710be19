/*
 * Holds one camera's site, identity, type, connection state, presets and resolution as plain
 * settable strings, with no validation or defaults.
 */
namespace ProtectorNet.CameraIntegration.MilestoneV1
{
    /// <summary>
    /// Camera record for milestone camera.
    /// </summary>
    public class MilestoneCamera : ICameraFromIntegrator
    {
        public string SiteName { get; set; }
        public string SiteUri { get; set; }
        public string UniqueId { get; set; }
        public string DisplayName { get; set; }
        public string CameraType { get; set; }
        public string ConnectionState { get; set; }
        /// <summary>
        /// The preset list is one string, not a collection, so any splitting into separate presets
        /// happens outside this class.
        /// </summary>
        public string PresetList { get; set; }
        public string Resolution { get; set; }
    }
}
