using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.OutputHolidayTimeZonesService
{
    // ReSharper disable once InconsistentNaming
    [Route("/api/OutputHolidayTimeZones/{Id}", HttpMethods.Put)]
   public class UpdateOutputHolidayTimeZones : GenericUpdateRequest
   {
   }
}
