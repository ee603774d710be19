using ServiceStack.ServiceHost;

namespace ProtectorNet.WebServices.OutputHolidayTimeZonesService
{
   // ReSharper disable once InconsistentNaming
   [Route("/api/OutputHolidayTimeZones", HttpMethods.Delete)]
   [Route("/api/OutputHolidayTimeZones/{Id}", HttpMethods.Delete)]
   public class DeleteOutputHolidayTimeZones : GenericDeleteRequest
   {
   }
}
