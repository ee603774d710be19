using Valnebex.Web.Silverlight.Core.AppModel;
using Valnebex.Web.Silverlight.Core.Localization;

namespace Valnebex.Web.Silverlight.Core.Data
{
    /// <summary>
    /// Singleton class, main provider of data, can be accessed from xaml
    /// </summary>
    public sealed class DataProvider: System.ComponentModel.NotifyPropertyChangedBase
    {
        /// <summary>
        /// Property exposed to xaml
        /// </summary>
        public object Data
        {
            get
            {
                // Typed as object so XAML binds to the model by path.
                return ApplicationDataManager.Instance.ApplicationModel;
            }
        }

        public LocalizationManager LocalizationManager 
        {
            get
            {
                return LocalizationManager.Instance;
            }
        }
    }
}
