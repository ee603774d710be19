namespace Valnebex.Web.Silverlight.Core.Interactivity.Layout
{
    /// <summary>
    /// Represents the scope to which the transitions are applied
    /// </summary>
    public enum FluidMoveScope
    {
        /// <summary>
        /// Transitions are applied to the associated object
        /// </summary>
        Self,

        /// <summary>
        /// Transitions are applied to the associated object, and the first level of children
        /// </summary>
        Children,
    }
}
