/*
 * Holds a preset number that raises change notification when set. It also builds a display name
 * from the localized "Preset" string, a space and the number, so number 3 gives that string
 * followed by " 3".
 */
using System;
using Valnebex.Web.Silverlight.Core.Localization;

namespace Valnebex.Web.Silverlight.Core.DomainModel.PTZ
{
    public class Preset : NotifyPropertyChangedBase
    {
        private UInt64 _nPresetNumber;

        public UInt64 PresetNumber
        {
            get { return _nPresetNumber; }
            set { _nPresetNumber = value; OnPropertyChanged("PresetNumber"); }
        }
    
        public string PresetName
        {
            get { return string.Format("{0} {1}", Valnebex.Web.Silverlight.Core.Localization.LocalizationManager.Instance.LoadString("Preset"), PresetNumber); }
        }
    }
}
