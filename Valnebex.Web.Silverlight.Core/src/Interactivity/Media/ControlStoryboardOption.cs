namespace Valnebex.Web.Silverlight.Core.Interactivity.Media
{
    /// <summary>
    /// Controls the different storyboard actions that can be executed on the target storyboard
    /// </summary>
    public enum ControlStoryboardOption
    {
        /// <summary>
        /// Plays the Storyboard
        /// </summary>
        Play,
        /// <summary>
        /// Stops the Storyboard
        /// </summary>
        Stop,
        /// <summary>
        /// Plays the Storyboard if it is not playing; stops the Storyboard if it is playing.
        /// </summary>
        TogglePlayPause,
        /// <summary>
        /// Pauses the Storyboard
        /// </summary>
        Pause,
        /// <summary>
        /// Resumes a paused Storyboard
        /// </summary>
        Resume,
        /// <summary>
        /// Seeks the Storyboard to its Filled position
        /// </summary>
        SkipToFill
    }
}
