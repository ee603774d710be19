namespace Valnebex.Web.Silverlight.Core.Interactivity
{
    /// <summary>
    /// This tells the designer which kind of picker to show for a property value: an element, a
    /// storyboard or a state name.
    /// </summary>
    public enum CustomPropertyValueEditor
    {
        /// <summary>
        /// Indicates that a single element should be selected
        /// </summary>
        Element,

        /// <summary>
        /// Indicates that a Storyboard should be selected
        /// </summary>
        Storyboard,

        /// <summary>
        /// Indicates that a State should be selected
        /// </summary>
        StateName
    }
}
