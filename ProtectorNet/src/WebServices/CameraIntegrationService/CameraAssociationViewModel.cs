/*
 * Flat view model describing one camera with its association state, used as the row type of the
 * paged QueryCamerasForDoor and QueryCamerasForElevator requests.
 */
namespace ProtectorNet.WebServices.CameraIntegrationService
{
    using ProtectorNet.CameraIntegration;
    using ServiceStack.ServiceInterface.ServiceModel;

    public class CameraAssociationViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string CameraType { get; set; }
        /// <summary>
        /// The four address slots and the four info slots are parallel strings with nothing tying
        /// them together, and any of them may be null.
        /// </summary>
        public string CameraAddress1 { get; set; }
        public string CameraAddress2 { get; set; }
        public string CameraAddress3 { get; set; }
        public string CameraAddress4 { get; set; }
        public string CameraInfo1 { get; set; }
        public string CameraInfo2 { get; set; }
        public string CameraInfo3 { get; set; }
        public string CameraInfo4 { get; set; }
        public int PartitionId { get; set; }
        public int CameraIntegratorId { get; set; }
        public bool IsAssigned { get; set; }
        public string Preset { get; set; }
    }


}
