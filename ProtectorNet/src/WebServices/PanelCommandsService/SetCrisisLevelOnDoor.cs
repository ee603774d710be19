/*
 * Sets a crisis level on doors chosen by site or by door ids, reusing the door request and
 * response bases and echoing the level back.
 */
namespace ProtectorNet.WebServices.PanelCommandsService
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;

    using ProtectorNet.StatusManager;

    using ServiceStack.ServiceHost;
    using ServiceStack.ServiceInterface.ServiceModel;

    [Route("/api/PanelCommands/SetCrisisLevel", "POST")]
    [Route("/api/PanelCommands/{SiteId}/SetCrisisLevel", "POST")]
    [IgnoreLicenseRequestFilter]
    public class SetCrisisLevelOnDoor : AffectDoorsRequestBase
    {
        /// <summary>
        /// Range is inclusive, so the values 0 through 15, sixteen levels in all, pass. An omitted
        /// CrisisLevel defaults to 0, which is inside the range.
        /// </summary>
        [Description("Crisis level numeric value")]
        [Range(0, 15)]
        public int CrisisLevel { get; set; }
    }

    public class SetCrisisLevelOnDoorResponse : AffectDoorsResponseBase
    {
        [Description("Crisis level numeric value")]
        public int CrisisLevel { get; set; }
    }
}
