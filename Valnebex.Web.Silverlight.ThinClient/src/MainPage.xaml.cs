using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Browser;
using Valnebex.Web.Silverlight.Core.AppModel;
using Valnebex.Web.Silverlight.Core.Data;

namespace Valnebex.Web.Silverlight.ThinClient
{
    public partial class MainPage : UserControl
    {
        private SmallMainViewModel _viewModel;

        public MainPage(System.Collections.Generic.IDictionary<string, string> initParams)
        {
            _viewModel = new SmallMainViewModel();

            {
                // The application model from the data provider must point at this view model
                // before Initialize runs, so shared code can reach the current master view model;
                // the cast result is used without a null check.
                DataProvider dataProvider = new DataProvider();
                ApplicationModel applicationModel = dataProvider.Data as ApplicationModel;
                applicationModel.CurrentMasterViewModel = _viewModel;
            }

            // Init parameters are handed over before Initialize, which is the first place they can
            // be read.
            _viewModel.InitParams = initParams;
            InitializeComponent();
            _viewModel.Initialize();

            // Registered last, once the view model is initialized, so page script cannot call in
            // under the name "Page" before the members below have a ready view model.
            HtmlPage.RegisterScriptableObject("Page", this);
        }

        /// <summary>
        /// Every scriptable member here only forwards to the view model; site and device may be
        /// given as names or as URIs.
        /// </summary>
        [ScriptableMember]
        //open the window of certain site's device.
        public void StartLiveDevice(string sSiteNameOrUri, string sDeviceNameOrUri)
        {
            _viewModel.StartLiveDevice(sSiteNameOrUri, sDeviceNameOrUri);
        }


        //start certain device live streaming at the certain view-rectangle.
        [ScriptableMember]
        public void StartLiveDeviceAt(int iRect, string sSiteNameOrUri, string sDeviceNameOrUri)
        {
            _viewModel.StartLiveDeviceAt(iRect, sSiteNameOrUri, sDeviceNameOrUri);
        }


        //open the window of certain site's device with the preset.
        [ScriptableMember]
        public void StartLiveDeviceWithPreset(string sSiteNameOrUri, string sDeviceNameOrUri, uint nPresetNumber)
        {
            _viewModel.StartLiveDeviceWithPreset(sSiteNameOrUri, sDeviceNameOrUri, nPresetNumber);
        }


        //start certain device live streaming at the certain view-rectangle with the preset.
        [ScriptableMember]
        public void StartLiveDeviceAtWithPreset(int iRect, string sSiteNameOrUri, string sDeviceNameOrUri, uint nPresetNumber)
        {
            _viewModel.StartLiveDeviceAtWithPreset(iRect, sSiteNameOrUri, sDeviceNameOrUri, nPresetNumber);
        }


        //open the window of certain device Uri.
        [ScriptableMember]
        public void StartLiveDeviceUri(string sDeviceUri)
        {
            _viewModel.StartLiveDeviceUri(sDeviceUri);
        }

        //start certain device's live streaming to certain view-Rectangle.
        [ScriptableMember]
        public void StartLiveDeviceUriAt(int iRect, string sDeviceUri)
        {
            _viewModel.StartLiveDeviceUriAt(iRect, sDeviceUri);
        }

        //open the window of certain device URI with the preset.
        [ScriptableMember]
        public void StartLiveDeviceUriWithPreset(string sDeviceUri, uint nPresetNumber)
        {
            _viewModel.StartLiveDeviceUriWithPreset(sDeviceUri, nPresetNumber);
        }


        //start certain device's live streaming to certain view-Rectangle with preset number.
        [ScriptableMember]
        public void StartLiveDeviceUriAtWithPreset(int iRect, string sDeviceUri, uint nPresetNumber)
        {
            _viewModel.StartLiveDeviceUriAtWithPreset(iRect, sDeviceUri, nPresetNumber);
        }


        //close the window of certain device Uri.
        [ScriptableMember]
        public void StopLiveDeviceUri(string sDeviceUri)
        {
            _viewModel.StopLiveDeviceUri(sDeviceUri);
        }



        //stop certain device live streaming from certain site.
        [ScriptableMember]
        public void StopLiveDevice(string sSiteName, string sCameraName)
        {
            _viewModel.StopLiveDevice(sSiteName, sCameraName);
        }


        //stop the selected one's live streaming.
        [ScriptableMember]
        public void StopSelectedStream()
        {
            _viewModel.StopSelectedStream();
        }



        //This function stop all live streaming.
        [ScriptableMember]
        public void StopAllStreams()
        {
            _viewModel.StopAllStreams();
        }

        //open the window of certain device play back.
        [ScriptableMember]
        public void StartPlaybackCamera(string sSiteNameOrUri, string sCameraNameOrUri, string sInitTime)
        {
            DateTime date;
            if (!DateTime.TryParse(sInitTime, out date))
                date = DateTime.Now;
            
            _viewModel.StartPlaybackCamera(sSiteNameOrUri, sCameraNameOrUri, date);
        }

        //open the window of camera play back at iRect view rectangle starting from input time.
        [ScriptableMember]
        public void StartPlaybackCameraAt(int iRect, string sSiteNameOrUri, string sCameraNameOrUri, string sInitTime)
        {
            DateTime date;
            if (!DateTime.TryParse(sInitTime, out date))
                date = DateTime.Now;

            _viewModel.StartPlaybackCameraAt(iRect, sSiteNameOrUri, sCameraNameOrUri, date);
        }

        //This function open an ordinary playback stream and an assistant playback stream.
        [ScriptableMember]
        public void StartPlaybackSourceCamera(string sSiteNameOrUri, string sCameraNameOrUri, string sInitTime, string sAssistantNameOrUri)
        {
            DateTime date;
            if (!DateTime.TryParse(sInitTime, out date))
                date = DateTime.Now;

            _viewModel.StartPlaybackSourceCamera(sSiteNameOrUri, sCameraNameOrUri, date, sAssistantNameOrUri);
        }

        //This function open a primary playback streaming and an assistant playback streaming in selected view-rectangle.
        [ScriptableMember]
        public void StartPlaybackSourceCameraAt(int iRect, string sSiteNameOrUri, string sCameraNameOrUri, string sInitTime, string sAssistantNameOrUri)
        {
            DateTime date;
            if (!DateTime.TryParse(sInitTime, out date))
                date = DateTime.Now;

            _viewModel.StartPlaybackSourceCameraAt(iRect, sSiteNameOrUri, sCameraNameOrUri, date, sAssistantNameOrUri);
        }


        //close the window of certain device play back.
        [ScriptableMember]
        public void StopPlaybackCamera(string sDeviceUri)
        {
            _viewModel.StopPlaybackCamera(sDeviceUri);
        }




        //close the window of certain device's playback.
        [ScriptableMember]
        public void StopPlaybackCamera(string sSiteName, string sCameraName)
        {
            _viewModel.StopPlaybackCamera(sSiteName,sCameraName);
        }




        //change the speed of Selected Camera's playback.
        [ScriptableMember]
        public void ChangePlaybackSpeed(string sSpeed)
        {
            _viewModel.ChangePlaybackSpeed(sSpeed);
        }




        //change the speed of certain device's playback.
        [ScriptableMember]
        public void ChangePlaybackSpeed(string sDeviceUri,string sSpeed)
        {
            _viewModel.ChangePlaybackSpeed(sDeviceUri,sSpeed);
        }




        //change the speed of certain device's playback.
        [ScriptableMember]
        public void ChangePlaybackSpeed(string sSiteName, string sCameraName, string sSpeed)
        {
            _viewModel.ChangePlaybackSpeed(sSiteName, sCameraName, sSpeed);
        }




        //pause the selected camera's playback.
        [ScriptableMember]
        public void PausePlayback()
        {
            _viewModel.PausePlayback();
        }

        //pause the playback of certain device.
        [ScriptableMember]
        public void PausePlayback(string sDeviceUri)
        {
            _viewModel.PausePlayback(sDeviceUri);
        }

        //pause the playback of certain device.
        [ScriptableMember]
        public void PausePlayback(string sSiteName, string sCameraName)
        {
            _viewModel.PausePlayback(sSiteName, sCameraName);
        }

        //change report mode between live and playback mode.
        [ScriptableMember]
        public void ChangeMode(int nMode)
        {
            _viewModel.ChangeMode(nMode);
        }

        //set the view rectangle as selected rectangle.
        [ScriptableMember]
        public void SetCurrentRectangle(int nRect)
        {
            _viewModel.SetCurrentRectangle(nRect);
        }

        //get user id
        [ScriptableMember]
        public string GetValnebexId()
        {
           return _viewModel.GetValnebexId();
        }

        //perform a ptz action to default source
        [ScriptableMember]
        public void PerformPtzCommand(string sCommandName, uint nParam1, uint nParam2)
        {
            _viewModel.PerformPtzCommand(sCommandName, nParam1, nParam2);
        }

        //perform a ptz action to certain source
        [ScriptableMember]
        public void PerformPtzCommand(string sDeviceUri, string sCommandName, uint nParam1, uint nParam2)
        {
            _viewModel.PerformPtzCommand(sDeviceUri, sCommandName, nParam1, nParam2);
        }

        //perform a ptz action to certain source
        [ScriptableMember]
        public void PerformPtzCommand(string sSiteName, string sDeviceName, string sCommandName, uint nParam1, uint nParam2)
        {
            _viewModel.PerformPtzCommand(sSiteName, sDeviceName, sCommandName, nParam1, nParam2);
        }

        //get alarms from this client
        [ScriptableMember]
        public string[] GetAlarm()
        {
            return _viewModel.GetAlarm();
        }
    }
}
