/*
 * Flat row pairing a user with an area and site, plus UpdatedOn and ExpiresOn times. The area and
 * site fields are nullable, so a row can describe a user with no area. QueryAreasByUser and
 * QueryUsersByArea page this type.
 */
using System;


namespace ProtectorNet.WebServices.AreasService
{
    public class APBUserPositionViewModel
    {
        public int UserId { get; set; }
        public string UserFirstName { get; set; }
        public string UserLastName { get; set; }
        public string AreaName { get; set; }
        public int? AreaId { get; set; } 
        public string SiteName { get; set; }
        public int? SiteId { get; set; }
        public int? AreaNumber { get; set; }
        public DateTime UpdatedOn { get; set; }
        public DateTime? ExpiresOn { get; set; }
    }
}
