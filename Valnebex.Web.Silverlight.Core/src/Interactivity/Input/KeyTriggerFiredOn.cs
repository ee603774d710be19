namespace Valnebex.Web.Silverlight.Core.Interactivity.Input
{
    /// <summary>
    /// Represents the Key event the KeyTrigger should watch for
    /// </summary>
    public enum KeyTriggerFiredOn
    {
        /// <summary>
        /// The KeyTrigger should fire when the KeyDown event is fired
        /// </summary>
        KeyDown,
        /// <summary>
        /// The KeyTrigger should fire when the KeyUp event is fired
        /// </summary>
        KeyUp,
    }
}
