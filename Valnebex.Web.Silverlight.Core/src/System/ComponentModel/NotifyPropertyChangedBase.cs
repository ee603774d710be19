using System.ComponentModel;

namespace System.ComponentModel
{
    /// <summary>
    /// Base for the view models. PropertyChanged is raised on whichever thread calls
    /// OnPropertyChanged, so callers off the UI thread must marshal for themselves.
    /// </summary>
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        /// <summary>
        /// The event is fired whenever a public Property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = null;

        /// <summary>
        /// Called when property is changed.
        /// </summary>
        /// <param name="e">
        /// An instance of PropertyChangedEventArgs.
        /// </param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // With no subscribers the call does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Called when a property is changed.
        /// </summary>
        /// <param name="property">
        /// Name of the property that has been changed.
        /// </param>
        protected virtual void OnPropertyChanged(string property)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(property));
        }
    }
}
