/*
 * Contract for a receiver that is handed each new Alarm as it arrives.
 */
using Valnebex.Web.Silverlight.Core.DomainModel.Alarms;

namespace Valnebex.Web.Silverlight.Core.Events
{
    public interface IEventHandler
    {
        void HandleNewAlarm(Alarm alarm);
    }
}
