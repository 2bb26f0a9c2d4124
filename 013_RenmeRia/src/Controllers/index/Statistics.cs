/*
 * A keypress statistics panel. Start and Stop record a session while a one-second NSTimer shows
 * the elapsed time, and a lifetime checkbox shows the device's lifetime counts instead. Starting
 * greys out the button list and asks the business layer to start statistics; stopping ends the
 * timer and asks it to finish, and the finished data arrives through OnStatisticsFinished into
 * statsFinishedReceived. ShowStats turns that data into a count per mapping, keyed by the
 * mapping's 1-based position, plus a colour per count sampled from a legend image, then posts the
 * label, timer and list updates to the main thread. _Recording and _LifeTime decide which controls
 * are enabled, and device or profile changes rebuild the button and hotspot lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.WebKit;
using IxreRia.BLManager.Entities;
using RenmeRia.HtmlControls;
using DriverCommunication;

namespace RenmeRia.Controllers.index
{
    public class Statistics : CustomPanel, IEventsUser
    {
        #region "Designer-defined HTML controls"
	    
        private HotSpotsStatistics hotspots;
        private ButtonsListStatistics buttons;
        private HtmlControls.Label labelAutoGenKeypresses2;
        private HtmlControls.Label fromLbl;
        private HtmlControls.Image historigram;
        private HtmlControls.Label toLbl;
        private HtmlControls.Button stopButton;
        private HtmlControls.Button startButton;
        private HtmlControls.Label labelAutoGenTIME2;
        private HtmlControls.Label timerText;
        private LifetimeClicksPanel lifetimeClicksPanel;
        
        #endregion

        public Statistics(DomElement bound) : base(bound)
        {
        }

        /// <summary>
        /// Repeating timer that redraws the elapsed time; start and stop each invalidate any
        /// earlier one, so at most one ticks.
        /// </summary>
        private NSTimer _MyTimer;

        /// <summary>
        /// Wall-clock start of the current recording; each tick computes the elapsed time from it
        /// instead of counting ticks.
        /// </summary>
        private DateTime _TimerStartedOn;

        private DeviceInfoStruct _LastDevice;

        /// <summary>
        /// _Recording holds from a start until a stop or a finished event; _LifeTime mirrors the
        /// lifetime checkbox. Both feed FireStateChange.
        /// </summary>
        private bool _Recording = false;
        private bool _LifeTime = false;

        /// <summary>
        /// Its Data stays null until the first finished event, and until then ShowStats and
        /// ClearStats skip computing counts and colours.
        /// </summary>
        private IxreRia.BLManager.Entities.Statistics _StatisticsEntity;

        /// <summary>
        /// Button list items for the current profile, in the order of the sorted mappings.
        /// </summary>
        private List<ButtonsListStatistics.ButtonsListItem> _Buttons = new List<ButtonsListStatistics.ButtonsListItem>();

        /// <summary>
        /// Legend colours in sampled order, with index 0 used for the lowest counts.
        /// </summary>
        private List<Color> _ColorsByCount = new List<Color>();

        public void ShowTime( TimeSpan diff )
        {
            // Hours come from TotalHours, so 26 h 5 min 3 s shows as 26:05:03 instead of wrapping
            // at a day.
            timerText.StringValue = String.Format("{0:00}:{1:00}:{2:00}", (int)diff.TotalHours, diff.Minutes, diff.Seconds);
        }

        private void UpdateTimerTime()
        {
            var diff = DateTime.Now.Subtract(_TimerStartedOn);
            ShowTime(diff);
        }

        /// <summary>
        /// Stops the timer and asks the business layer to finish; the counts are shown later, when
        /// the finished event arrives.
        /// </summary>
        private void HandleStopClick(object sender, EventArgs e)
        {
            SetRecording(false);
            if (_MyTimer != null)
            {
                _MyTimer.Invalidate();
                _MyTimer = null;
            }
            IxreRia.BLManager.Entities.Statistics.FinishStatistics();
        }

        private void FireStateChange()
        {
            // Recording enables only Stop, and Start needs both recording and lifetime off. The
            // checkbox is greyed out only while recording with lifetime off.
            stopButton.IsEnabled = _Recording;
            startButton.IsEnabled = !_Recording && !_LifeTime;
            lifetimeClicksPanel.IsCheckboxEnabled = !_Recording || _LifeTime;
        }

        private void SetRecording(bool isRecording)
        {
            _Recording = isRecording;
            FireStateChange();
        }

        public string FormatTimerText( TimeSpan timeSpan )
        {
            return String.Format("{0:00}:{1:00}:{2:00}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
        }

        public string GetTimerText( bool lifetime )
        {
            // The lifetime view shows 00:00:00 because no session span applies; otherwise the span
            // of the last statistics session is shown.
            if ( lifetime )
            {
                return FormatTimerText(new TimeSpan());
            }
            return FormatTimerText(IxreRia.BLManager.Entities.Statistics.GetStatTimeSpan());
        }

        private void HandleStartClick(object sender, EventArgs ea)
        {
            //clear buttons to clear their activation counts and colors
            ClearStats();

            // ClearStats has already run at this point, so the list stays grey while the new
            // session's data is awaited.
            SetRecording(true);
            //will tell the HW to start sending us stats
            IxreRia.BLManager.Entities.Statistics.StartStatistics();
            _TimerStartedOn = DateTime.Now;
            // Any earlier timer is invalidated first, so two timers never tick together.
            if (_MyTimer!=null)
            {
                _MyTimer.Invalidate();
                _MyTimer = null;
            }
            // The interval 1000.0f/1000 is one second.
            _MyTimer = NSTimer.CreateRepeatingScheduledTimer(1000.0f/1000, () =>
                                                                               {
                                                                                   UpdateTimerTime();
                                                                               });
            

        }

        private void SetLifetime(bool isChecked)
        {
            // Loads the lifetime or session stats in the background from the value passed in, then
            // stores the flag and refreshes the enabled states.
            ShowLifetime(isChecked);
            _LifeTime = isChecked;
            FireStateChange();
        }

        private void HandleCheckedChanged(object sender, EventArgs ea)
        {
            //just receive the message that the value changed.
            //check what the value is:
            SetLifetime(lifetimeClicksPanel.IsCheckboxChecked);
        }

        /// <summary>
        /// Scales a byte channel to 0..1, so 255 gives 1.0 and 51 gives 0.2.
        /// </summary>
        public float MF(byte r)
        {
            return r/255.0f;
        }

        /// <summary>
        /// Samples the middle row of the skin's legend image and skips two pixels at each end, so
        /// an image 100 pixels wide yields 96 colours, from x = 2 to x = 97.
        /// </summary>
        public List<Color> MakeColorsByCount( )
        {
            var colorList = new List<Color>();
            string skinImgDir = SkinsController.GetSkinFilePathRelative("img");
            string fileName = NSBundle.MainBundle.PathForResource("StatisticsLegendColorBar","png", skinImgDir, "");

            var bmp = (Bitmap) System.Drawing.Image.FromFile(fileName);
            var y = bmp.Height / 2;
            // just go from 2 to -2 to avoid the in and out antialias edges
            for (int x = 2;x<bmp.Width-2;x++ )
            {
                var pixelColor = bmp.GetPixel(x, y);
                colorList.Add(pixelColor);
            }

            return colorList;
        }

        protected override void HandlePostBind(DomDocument document)
        {
            // Wires the buttons, the checkbox and the shared device and profile events, then
            // builds the legend colours and an empty statistics entity before the first state
            // refresh.
            startButton.Click += HandleStartClick;
            stopButton.Click += HandleStopClick;
            lifetimeClicksPanel.CheckChanged += HandleCheckedChanged;
            EventController.Instance.DeviceChanged += HandleDeviceChange;
            EventController.Instance.ProfileChanged += HandleProfileChange;
            EventController.Instance.DeviceWillChange += HandleDeviceWillChange;

            //will get updated histogram stats
            IxreRia.BLManager.BLManager.ComsManager.OnStatisticsFinished -= statsFinishedReceived;
            // The handler is removed before it is added, so running this more than once still
            // leaves a single subscription.
            IxreRia.BLManager.BLManager.ComsManager.OnStatisticsFinished += statsFinishedReceived;
            _ColorsByCount = MakeColorsByCount();
            _StatisticsEntity = new IxreRia.BLManager.Entities.Statistics();
            FireStateChange();
            ShowTime(new TimeSpan(0));
        }

        public void statsFinishedReceived(object sender, EventArgs e)
        {
            // The cast expects a StatisticsFinishedEvent, and any other EventArgs type throws
            // here. The data is shown as session counts and recording is marked as over.
            var sfe = (IxreRia.CommunicationsManager.CommunicationsManager.StatisticsFinishedEvent)e;
            _StatisticsEntity.Data = sfe.StatisticsData;
            ShowStats(false);
            SetRecording(false);
            
        }

        private void HandleProfileChange(object sender, EventArgs e)
        {
            RepopulateButtons();
        }

        private void RepopulateButtons()
        {
            //there will be a profile. so we will update the buttons
            if (EventController.Instance.Device.ID == Guid.Empty)
            {
                return;
            }

            if (EventController.Instance.Device.DeviceType != DeviceType.Keyboard && EventController.Instance.Device.DeviceType != DeviceType.D3G)
            {
                return;
            }

            UpdateButtonsList(EventController.Instance.Profile);
            ClearTimerTextAndToLabel();
        }

        private void ClearTimerTextAndToLabel()
        {
            // The label writes are posted to the main thread, so callers on other threads do not
            // touch the controls directly.
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
            {
                // this is the selected range... so clear it out
                toLbl.StringValue = "0";
                // this is the lifetime range, so also clear it out
                timerText.StringValue = FormatTimerText(new TimeSpan(0));
            });
        }

        private void SetLifetimeClickPanelVisibility()
        {
            // the HID is associated with a D3, CMD, or Wireless
            // CMD and Wireless don't support lifetime stats

            if (EventController.Instance.Device.ID == Guid.Empty)
            {
                return;
            }
            DeviceHID hid = new DeviceHID(EventController.Instance.Device.PhysicalID);
            bool deviceIsD3 = DriverCommunication.BusDriverWrapper.DeviceIsD3(hid);
            lifetimeClicksPanel.IsVisible = deviceIsD3;
        }

        private void HandleDeviceWillChange(object sender, DeviceChangedEventArgs e)
        {
            // Clears lifetime mode before the device switches, and HandleDeviceChange then
            // refreshes the enabled states.
            _LifeTime = false;
            lifetimeClicksPanel.IsCheckboxChecked = false;
        }

        private void HandleDeviceChange( object sender, EventArgs ea )
        {
            // The order is: enabled states and a zeroed timer first, then the lists for the new
            // device, then the visibility of the lifetime panel.
            FireStateChange();
            ShowTime( new TimeSpan(0) );
            RepopulateButtons();

            SetLifetimeClickPanelVisibility();
        }

        private void UpdateButtonsList(MasterProfile mp)
        {
            // Both lists and _Buttons are cleared before the checks, so a non-keyboard device or a
            // missing profile leaves them empty.
            buttons.ClearList();
            hotspots.ClearList();
            ClearButtons();
            if (EventController.Instance.Device.DeviceType != DeviceType.Keyboard)
            {
                return;
            }
            if (mp == null)
            {
                return;
            }

            // The left-handed layout applies only when the profile both asks for it and allows it.
            // Each mapping is then swapped for its mirror, or kept as it is when it has no mirror.
            bool isLeftHanded = mp.Profile.IsLeftHanded && mp.Profile.IfCanBeLeftHanded;

            var sortedMappings = GetSortedBaseLayerMappings(mp);

            foreach (var mapping in sortedMappings)
            {
                Mapping outMap = null;
                if (isLeftHanded)
                {
                    outMap = mp.Profile.GetMirroredMapping(mapping.ID);
                    if (outMap == null)
                    {
                        outMap = mapping;
                    }
                }
                else
                {
                    outMap = mapping;
                }

                // Button items and hotspots are added in the same order, and that position later
                // serves as the key in the counts and colours.
                var b = buttons.AddButtonItem(outMap);
                _Buttons.Add(b);
                hotspots.AddHotSpotItem(outMap);
            }
        }

        private void ClearButtons( )
        {
            while (_Buttons.Count > 0)
            {
                var b = _Buttons[0];
                b = null;
                _Buttons.RemoveAt(0);
            }
            _Buttons = new List<ButtonsListStatistics.ButtonsListItem>();
        }

        /// <summary>
        /// Maps count/max onto 0..maxColors-1 with rounding and clamping. Example: 30 of max 60
        /// with 96 colours gives index 48, while a count equal to max gives 96, clamped to 95.
        /// </summary>
        public int TranslateCountToColorIndex(int count, int max, int maxColors)
        {
            double percentOfMax = ((double) count)/max;
            double valFloat = percentOfMax*maxColors;
            long valInt = (int) Math.Round(valFloat, 0);

            if (valInt > maxColors - 1)
            {
                return maxColors - 1;
            }
            if (valInt < 0)
            {
                return 0;
            }
            return (int) valInt;
        }

        /// <summary>
        /// Gives each key the legend colour for its count; because max is the highest count, the
        /// busiest key gets the last colour.
        /// </summary>
        public Dictionary<int,Color> MakeColorsFromCounts(Dictionary<int,int> counts, int max)
        {
            var colorList = new Dictionary<int, Color>();
            int colorCount = _ColorsByCount.Count;
            foreach (var key in counts.Keys)
            {
                var count = counts[key];
                var colorIndex = TranslateCountToColorIndex(count, max, colorCount);
                colorList.Add(key,_ColorsByCount[colorIndex]);
            }
            return colorList;
        }

        private IxreRia.BLManager.Entities.MasterProfile currentProfile
        {
            get
            {
                // Reads the profile from EventController on each access, so it follows profile
                // changes.
                var profile = EventController.Instance.Profile;
                return profile;
            }
        }

        public void UpdateColorsAndCounts(Dictionary<int, Color> colors, Dictionary<int, int> counts)
        {

            //set as many buttons as possible, clear the rest
            buttons.UpdateColorsAndCounts(colors, counts);
            hotspots.UpdateColors(colors);
        }

        /// <summary>
        /// this is here when we first start recording.
        /// this way we can clear the colors while we are waiting for the stats
        /// to come back. these are usually only a few seconds later, but it'll
        /// help to make the UI dataflow clearer.
        /// will clear all buttons
        /// </summary>
        private void ClearStats()
        {
            //all colors will show as gray when cleared
            var colors = new Dictionary<int, Color>();
            // Counts are keyed 1..n over the sorted mappings, all zero, matching the keys
            // ShowStats uses; without a profile or loaded data both dictionaries stay empty.
            var counts = new Dictionary<int, int>();
            var max = 0;

            if (currentProfile != null && _StatisticsEntity.Data != null)
            {
                var profile = currentProfile;
                // see that the current profile and stats are loaded
                var count = 0;

                // iterate all buttons for it.
                foreach (var m in GetSortedBaseLayerMappings((profile)))
                {
                    count++;

                    // then give it to the button.
                    counts.Add(count,0);
                }
                colors = MakeColorsFromCounts(counts,max);
            }

            // The list update runs on the main thread.
            NSApplication.SharedApplication.BeginInvokeOnMainThread(
                () => { UpdateColorsAndCounts(colors, counts); });
        }

        public void ShowStats(bool lifetime)
        {
            var colors = new Dictionary<int, Color>();
            var counts = new Dictionary<int, int>();
            var max = 0;

            // Lifetime reads the device's lifetime counters, and otherwise the last session's
            // counters. Each count is keyed by the mapping's 1-based position, and max tracks the
            // largest count for the colour scale and the upper legend label.
            if (currentProfile != null && _StatisticsEntity.Data != null)
            {
                var profile = currentProfile;
                // see that the current profile and stats are loaded
                var count = 0;

                // iterate all buttons for it.
                foreach (var m in GetSortedBaseLayerMappings(currentProfile))
                {

                    count++;
                    int thisCount = 0;
                    if (lifetime)
                    {
                        thisCount = _StatisticsEntity.GetD3MLifeActivationCount(
                            currentProfile.Profile.Device.PhysicalID, m.HID,
                            m.Page);
                    }
                    else
                    {
                        thisCount = _StatisticsEntity.GetActivationCount(
                            currentProfile.Profile.Device.PhysicalID, m.HID,
                            m.Page);
                    }
                    // then give it to the button.
                    counts.Add(count, thisCount);
                    // Example: counts 3, 12 and 7 leave max at 12, so the second key gets the top
                    // colour and toLbl shows 12.
                    if (max < thisCount)
                    {
                        max = thisCount;
                    }

                }
                colors = MakeColorsFromCounts(counts, max);
            }

            // The lambda captures max, colours and counts as already computed; only the control
            // updates run on the main thread.
            NSApplication.SharedApplication.BeginInvokeOnMainThread( () =>
                                                                         {
                                                                             toLbl.StringValue = max.ToString();
                                                                             timerText.StringValue = GetTimerText(lifetime);
                                                                             UpdateColorsAndCounts(colors,
                                                                                                   counts);
                                                                         });
        }

        private void ShowLifetime(bool lifetime)
        {
            // ShowStats runs on a worker thread while the checkbox is disabled, and exceptions are
            // logged so that the re-enabling step still runs.
            var t = Utilities.ThreadFactory.CreateThread(() =>
            {
                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    lifetimeClicksPanel.IsCheckboxEnabled = false;
                });
                try
                {
                    ShowStats(lifetime);
                }
                catch (Exception exception)
                {
                    Utilities.LogWriter.LogSystem(exception.ToString());
                }

                NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
                {
                    lifetimeClicksPanel.IsCheckboxEnabled = true;
                });
            });

            // A background thread does not keep the process alive.
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Detaches the device-changed, profile-changed and statistics-finished handlers attached
        /// in HandlePostBind.
        /// </summary>
        public void UnregisterEvents()
        {
            EventController.Instance.DeviceChanged -= HandleDeviceChange;
            EventController.Instance.ProfileChanged -= HandleProfileChange;
            IxreRia.BLManager.BLManager.ComsManager.OnStatisticsFinished -= statsFinishedReceived;
        }

        #region "Bind and grab fields"

        /// <summary>
        /// Grabs the required controls by type and id, then HandlePostBind wires them, so that call
        /// must come last.
        /// </summary>
        protected override void Bind(DomDocument document)
        {
            base.Bind(document);
            hotspots = this.AddRequiredField<HotSpotsStatistics>(document, bound, "HotSpotsStatistics", "hotspots");
            buttons = this.AddRequiredField<ButtonsListStatistics>(document, bound, "ButtonsListStatistics", "buttons");
            labelAutoGenKeypresses2 = this.AddRequiredField<HtmlControls.Label>(document, bound, "Label", "labelAutoGenKeypresses2");
            fromLbl = this.AddRequiredField<HtmlControls.Label>(document, bound, "Label", "fromLbl");
            historigram = this.AddRequiredField<HtmlControls.Image>(document, bound, "Image", "historigram");
            toLbl = this.AddRequiredField<HtmlControls.Label>(document, bound, "Label", "toLbl");
            stopButton = this.AddRequiredField<HtmlControls.Button>(document, bound, "Button", "stopButton");
            startButton = this.AddRequiredField<HtmlControls.Button>(document, bound, "Button", "startButton");
            labelAutoGenTIME2 = this.AddRequiredField<HtmlControls.Label>(document, bound, "Label", "labelAutoGenTIME2");
            timerText = this.AddRequiredField<HtmlControls.Label>(document, bound, "Label", "timerText");
            lifetimeClicksPanel = this.AddRequiredField<LifetimeClicksPanel>(document, bound, "LifetimeClicksPanel", "lifetimeClicksPanel");
            HandlePostBind(document);
        }

        #endregion
    }
}
