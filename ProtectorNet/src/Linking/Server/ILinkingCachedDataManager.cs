/*
 * Groups the action plan and trigger managers behind one object.
 */
namespace ProtectorNet.Linking.Server
{
    public interface ILinkingCachedDataManager
    {
        IActionPlanCachedDataManger ActionPlans { get; }
        IActionTriggerCachedDataManager Triggers { get; }
    }
}
