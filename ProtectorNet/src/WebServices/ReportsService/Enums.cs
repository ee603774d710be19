/*
 * Declares integer enums for report time zone kinds and user profile image slots.
 */
namespace ProtectorNet.WebServices.ReportsService
{
    public enum TimeZoneType
    {
        /// <summary>
        /// Each holiday variant sits one above its base kind.
        /// </summary>
        Door = 0,
        DoorHoliday = 1,
        Floor = 2,
        FloorHoliday = 3,
        User = 4,
        UserHoliday = 5
    }
}

namespace ProtectorNet.WebServices.UsersService
{
    public enum ProfileImageType
    {
        CardHolderImage = 0,
        AccessoryImage1 = 1,
        AccessoryImage2 = 2,
    }
}
