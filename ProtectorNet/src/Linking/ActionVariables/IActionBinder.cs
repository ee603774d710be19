using System.Collections.Generic;

namespace ProtectorNet.Linking.ActionVariables
{
    /// <summary>
    /// Binds a collection of key-value changes onto an action.
    /// </summary>
    public interface IActionBinder
    {
        /// <summary>
        /// Applies the changes dictionary to the action's properties; keys are matched by name.
        /// </summary>
        void Bind<T>(T model, Dictionary<string, object> changes) where T : IAction;
    }
}
