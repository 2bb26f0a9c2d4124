/*
 * Keeps two lazily created singletons for a MonoMac UI. The first holds wrappers around the main,
 * modal, advanced editor and settings windows and offers helpers for placing and sizing windows,
 * choosing a file, showing message boxes and point arithmetic. The second polls the mouse on a
 * timer and raises an event whenever its position or pressed buttons change. SetWindows must run
 * before any wrapper, size or message box helper is used, because the wrapper fields stay null
 * until then. The polling timer runs only while the event has at least one subscriber.
 */
using System;
using System.IO;
using System.Threading;
using Localization;
using MonoMac.AppKit;
using MonoMac.Foundation;
using RenmeRia.Controllers.index;
using IxreRia.BLManager;
using IxreRia.Utils;
using IxreRia.BLManager.Entities;
using DriverCommunication;
using System.Drawing;

namespace RenmeRia
{
    public class GlobalUIController
    {
        #region Window wrapper class
        /// <summary>
        /// Wraps one window. Each method checks for a null window and then does nothing or returns
        /// an empty point or size.
        /// </summary>
        public class WindowWrapper<T> where T: NSWindow
        {
            private T window;

            public WindowWrapper(T window)
            {
                this.window = window;
            }

            public T Window
            {
                get { return window; }
            }

            /// <summary>
            /// Cocoa frames have a bottom-left origin, so only the top edge is clamped to the
            /// visible frame; X and the bottom edge are not checked. Example: visible frame Y 0 and
            /// height 800, window height 600, requested Y 300 gives 300+600-0 = 900 &gt; 800, so Y
            /// becomes 800-600+0 = 200.
            /// </summary>
            public void MoveWindow(PointF point)
            {
                if (window == null)
                {
                    return;
                }

                RectangleF screenSize = NSScreen.MainScreen.VisibleFrame;
                float windowHeight = window.Frame.Height;
                // Under this one skin name the height used for clamping is 56 smaller, so the
                // window may sit up to 56 points higher.
                if (SkinsController.CurrentSkin == "Diablo III Skin")
                {
                    windowHeight -= 56;
                }

                if (point.Y + windowHeight - screenSize.Y > screenSize.Height)
                {
                    point.Y = screenSize.Height - windowHeight + screenSize.Y;
                }

                window.SetFrameOrigin(point);
            }

            public SizeF GetWindowSize()
            {
                if (window == null)
                {
                    return SizeF.Empty;
                }

                return window.Frame.Size;
            }

            /// <summary>
            /// Keeps the top edge in place by moving the origin down by the height gain. Example:
            /// height 600 to 700 at Y 200 gives a gain of 100, so the new Y is 100 and the top
            /// stays at 800. Both branches ask for an animated change, but a MainWindow goes
            /// through its own SetFrameOriginal instead of SetFrame.
            /// </summary>
            public void SetWindowSize(SizeF newSize)
            {
                if (window == null)
                {
                    return;
                }

                float height = newSize.Height - window.Frame.Height;
                PointF oldPos = GetWindowPosition();
                PointF newPos = new PointF(oldPos.X, oldPos.Y - height);

                if (window is MainWindow)
                {
                    (window as MainWindow).SetFrameOriginal(new RectangleF(newPos, newSize), true);
                }
                else
                {
                    window.SetFrame(new RectangleF(newPos, newSize), true);
                }
            }

            public PointF GetWindowPosition()
            {
                if (window == null)
                {
                    return PointF.Empty;
                }

                return window.Frame.Location;
            }
        }
        #endregion

        #region Delegates
        /// <summary>
        /// Receives the path of the file the user picked.
        /// </summary>
        public delegate void ApplicationSelected(string path);
        #endregion

        /// <summary>
        /// These wrappers stay null until SetWindows runs.
        /// </summary>
        private WindowWrapper<MainWindow> main;
        private WindowWrapper<ModalDialog> modal;
        private WindowWrapper<AdvancedEditor> advanced;
        private WindowWrapper<SettingsDialog> settings;
        private WindowHeader mainWindowHeader;

        #region Builing Singleton instance
        /// <summary>
        /// Filled on first access to Instance.
        /// </summary>
        private static GlobalUIController instance;
        #endregion

        /// <summary>
        /// The constructor is public, but the file-choosing helper reads the main window through
        /// Instance, not through this object.
        /// </summary>
        public GlobalUIController()
        {
        }

        #region Properties
        public WindowWrapper<AdvancedEditor> Advanced
        {
            get
            {
                return advanced;
            }
        }

        public WindowWrapper<MainWindow> Main
        {
            get
            {
                return main;
            }
        }

        public WindowWrapper<ModalDialog> Modal
        {
            get
            {
                return modal;
            }
        }

        public WindowWrapper<SettingsDialog> Settings
        {
            get
            {
                return settings;
            }
        }

        public WindowHeader MainWindowHeader
        {
            get
            {
                return mainWindowHeader;
            }
        }
        #endregion

        #region Setting windows, headers
        /// <summary>
        /// Each call replaces all four wrappers. A null argument gives a wrapper whose methods do
        /// nothing.
        /// </summary>
        public void SetWindows(MainWindow mainWindow, ModalDialog modalDialog, AdvancedEditor advancedEditorWindow, SettingsDialog settingsDialog)
        {
            main = new WindowWrapper<MainWindow>(mainWindow);
            modal = new WindowWrapper<ModalDialog>(modalDialog);
            advanced = new WindowWrapper<AdvancedEditor>(advancedEditorWindow);
            settings = new WindowWrapper<SettingsDialog>(settingsDialog);
        }

        public void SetMainWindowHeader(WindowHeader header)
        {
            mainWindowHeader = header;
        }
        #endregion

        #region UI utilities
        /// <summary>
        /// True only when the main window is wider than 1146 (1133 + 13). A width of 1146 gives
        /// false and 1147 gives true. It reads main without a null check, so it needs SetWindows to
        /// have run.
        /// </summary>
        public bool ShouldSeeNewsButton()
        {
            float currentWindowWidth = main.GetWindowSize().Width;
            if (currentWindowWidth <= 1133 + 13)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attaches an open panel as a sheet to a 1x1 borderless window placed relative to the main
        /// window, then runs a modal session for that window. The completion handler closes that
        /// window and reports the pick.
        /// </summary>
        public void ShowChooseApplicationDialog(ApplicationSelected onSelectCallback)
        {
            NSOpenPanel _Panel = null;
            ChooseFolderInvisible _Wnd = null;

            _Panel = new NSOpenPanel();
            // A result of 0 is the cancel response. A nonzero result with at least one URL passes
            // the first URL's path to the callback. Multiple selection is off, so there is at most
            // one.
            NSSavePanelComplete _Result = delegate(int result) {
                if (_Wnd != null)
                {
                    _Wnd.CloseThisWindow();
                    // Clearing the reference stops a second call of the handler from closing the
                    // window again.
                    _Wnd = null;
                }

                if (_Panel != null && result != 0)
                {
                    NSUrl[] urls = _Panel.Urls;
                    if (urls.Length > 0)
                    {
                        string filePath = urls[0].Path;
                        if (onSelectCallback != null)
                        {
                            onSelectCallback(filePath);
                        }
                    }
                }
            };

            _Panel.CanChooseDirectories = false;
            _Panel.CanChooseFiles = true;
            _Panel.AllowsMultipleSelection = false;

            // Example: main window at (100,100) with size 1200x800 gives an offset of (600,600),
            // so the anchor is (700,700).
            PointF pos = Instance.Main.GetWindowPosition();
            SizeF middleSize = Instance.Main.GetWindowSize();
            middleSize = new SizeF(middleSize.Width / 2, middleSize.Height - 200);
            pos = PointF.Add(pos, middleSize);

            _Wnd = new ChooseFolderInvisible(new RectangleF(pos, new SizeF(1, 1)), NSWindowStyle.Borderless, NSBackingStore.Nonretained, false);
            _Panel.BeginSheet(_Wnd, _Result);

            // This call blocks until the modal session for the window ends.
            NSApplication.SharedApplication.RunModalForWindow(_Wnd);
        }

        /// <summary>
        /// The location is in screen coordinates with a bottom-left origin.
        /// </summary>
        public PointF GetCurrentMouseLocation()
        {
            return NSEvent.CurrentMouseLocation;
        }
        #endregion

        public static GlobalUIController Instance
        {
            get
            {
                if (instance == null)
                { 
                    instance = new GlobalUIController();
                }

                return instance;
            }
        }

        /// <summary>
        /// Forwards to the modal dialog, so SetWindows must have run.
        /// </summary>
        public IxreRia.WPFMessageBoxResult ShowMessageBox(string title, string text, 
            IxreRia.Utils.WPFMessageBoxButtons buttons, IxreRia.Utils.WPFMessageBoxImage image)
        {
            return modal.Window.ShowMessageBox(title, text, buttons, image);
        }

        /// <summary>
        /// The checkbox variant returns a combined result that also carries the checkbox state.
        /// </summary>
        public IxreRia.WPFMessageBoxComboResult ShowMessageBox(string title, string text,
            IxreRia.Utils.WPFMessageBoxButtons buttons, IxreRia.Utils.WPFMessageBoxImage image, bool showCheckbox)
        {
            return modal.Window.ShowMessageBox(title, text, buttons, image, showCheckbox);
        }

        /// <summary>
        /// Returns the typed text only when the dialog result is OK and null for any other result.
        /// This lets callers tell a cancel from an empty answer.
        /// </summary>
        public string ShowMessageGetInput(string title, string question, string initialValue)
        {
            string result;
            IxreRia.WPFMessageBoxResult res = 
                modal.Window.ShowMessageBoxGetInput(title, question, initialValue, out result);

            if (res != IxreRia.WPFMessageBoxResult.OK)
            {
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Adds the two points one component at a time. With CalcDiff, Sum(a, CalcDiff(a, b))
        /// equals b.
        /// </summary>
        public static PointF Sum(PointF first, PointF second)
        {
            return new PointF(first.X + second.X, first.Y + second.Y);
        }

        /// <summary>
        /// Subtracts lastPoint from newLocation. Example: (10,5) then (13,1) gives (3,-4).
        /// </summary>
        public static PointF CalcDiff(PointF lastPoint, PointF newLocation)
        {
            return new PointF(newLocation.X - lastPoint.X, newLocation.Y - lastPoint.Y);
        }

        /// <summary>
        /// Returns false only when the warning is shown and the user picks anything other than OK.
        /// Every other path returns true, including devices that are not mice. DeviceIsWoWGold
        /// shows the warning whatever the setting says. DeviceIsWoWWireless shows it only while
        /// ShowWoWActionWarning is true.
        /// </summary>
        public static bool CheckWoWMouseMacro()
        {
            DeviceInfoStruct currDevice = EventController.Instance.Device;
            // The current device is read once for its type and again for its physical ID.
            if (currDevice.DeviceType == DeviceType.mouse)
            {
                string devicePhysicalID = EventController.Instance.Device.PhysicalID;

                if (
                    BusDriverWrapper.DeviceIsWoWGold(new DeviceHID(devicePhysicalID)) ||
                    (BusDriverWrapper.DeviceIsWoWWireless(new DeviceHID(devicePhysicalID)) &&
                        IxreRia.Utils.UserSettings.ShowWoWActionWarning)
                )
                {
                    string text = new Localization.LString("93C45D48-99EE-411a-BCB6-013FF3E79D81",
                        "Users and owners of the World of Warcraft MMO Gaming Mouse are responsible for how they use the device within World of Warcraft.  SteelSeries and Blizzard Entertainment do not condone or support any actions or inappropriate implementations with any of the features of this mouse or its software that violates the rules set forth by Blizzard Entertainment and the World of Warcraft Terms of Use Agreement, such as the prohibition against automating gameplay. For more information, please review the World of Warcraft Terms of Use at http://www.worldofwarcraft.com/legal/termsofuse.html").Translated;

                    // The last argument asks for a checkbox, and its state comes back as
                    // ShowNextTime.
                    IxreRia.WPFMessageBoxComboResult res = BLManager.ShowResultMessageBoxFromOtherThreadEvent4(
                        text, WPFMessageBoxButtons.OKCancel, WPFMessageBoxImage.Warning, true);

                    if (res.Result != IxreRia.WPFMessageBoxResult.OK)
                    {
                        return false;
                    }
                    else
                    {
                        // On OK the checkbox state is saved, and it decides whether the wireless
                        // case warns next time.
                        IxreRia.Utils.UserSettings.ShowWoWActionWarning = res.ShowNextTime;
                    }
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Polls the cursor every 10 ms while someone listens, and reports only real changes.
    /// </summary>
    public class GlobalMousePositionMonitor
    {
        public class MousePositionEventArgs : EventArgs
        {
            private PointF newPosition;
            /// <summary>
            /// Holds the pressed-button mask from NSEvent.CurrentPressedMouseButtons, one bit per
            /// button.
            /// </summary>
            uint keys;

            public MousePositionEventArgs(PointF newPosition, uint keys)
            {
                this.newPosition = newPosition;
                this.keys = keys;
            }

            public uint Keys
            {
                get
                {
                    return keys;
                }
            }

            public PointF NewPosition
            {
                get
                {
                    return newPosition;
                }
            }
        }

        #region Instance
        private static GlobalMousePositionMonitor instance;
        #endregion

        #region Private members
        /// <summary>
        /// The custom add and remove accessors below change this backing delegate, so the timer can
        /// follow the subscriber count.
        /// </summary>
        private EventHandler<MousePositionEventArgs> onMousePositionOrStateChanges;
        private System.Timers.Timer checkMousePositionTimer;
        /// <summary>
        /// Starts at (0,0) with no buttons, so the first tick fires unless the cursor is at the
        /// origin with no buttons pressed.
        /// </summary>
        private PointF oldPosition = Point.Empty;
        private uint oldMouseKeys = 0;
        #endregion

        public GlobalMousePositionMonitor()
        {
            // The timer starts disabled and is turned on by the first subscription.
            checkMousePositionTimer = new System.Timers.Timer(10);
            checkMousePositionTimer.Enabled = false;
            checkMousePositionTimer.Elapsed += ElapsedEventHandler;
        }

        #region Events
        /// <summary>
        /// Each add or remove rechecks the subscriber count and starts or stops the timer.
        /// </summary>
        public event EventHandler<MousePositionEventArgs> OnMousePositionOrStateChanges
        {
            add
            {
                onMousePositionOrStateChanges += value;
                UpdateTimerState();
            }
            remove
            {
                onMousePositionOrStateChanges -= value;
                UpdateTimerState();
            }
        }
        #endregion

        #region Properties
        public static GlobalMousePositionMonitor Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GlobalMousePositionMonitor();
                }

                return instance;
            }
        }
        #endregion

        #region Handlers
        /// <summary>
        /// Runs from the Elapsed callback of System.Timers.Timer. With no synchronizing object set,
        /// that callback runs on a pool thread, not the UI thread.
        /// </summary>
        private void ElapsedEventHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            PointF currentPosition = NSEvent.CurrentMouseLocation;
            uint currentMouseKeys = NSEvent.CurrentPressedMouseButtons;
            // A move without a button change fires, and so does a press or release without a move.
            bool shouldFireEvent = (oldPosition != currentPosition) || !(currentMouseKeys == oldMouseKeys);
            if (shouldFireEvent)
            {
                // The stored state is updated before handlers run, so the next tick compares
                // against what was just reported.
                oldPosition = currentPosition;
                oldMouseKeys = currentMouseKeys;
                FireEventOnMousePositionOrStateChanges(currentPosition, currentMouseKeys);
            }
        }
        #endregion

        #region Timer 
        /// <summary>
        /// Checks for null because the last handler may have been removed since the timer ticked.
        /// </summary>
        private void FireEventOnMousePositionOrStateChanges(PointF newPosition, uint newMouseKeys)
        {
            if (onMousePositionOrStateChanges != null)
            {
                onMousePositionOrStateChanges(this, new MousePositionEventArgs(newPosition, newMouseKeys));
            }
        }

        /// <summary>
        /// The add and remove accessors already call this, and calling it directly just syncs the
        /// timer again.
        /// </summary>
        public void UpdateTimerState()
        {
            int events = 0;
            if (onMousePositionOrStateChanges != null)
            {
                events = onMousePositionOrStateChanges.GetInvocationList().Length;
            }

            if (events > 0)
            {
                checkMousePositionTimer.Enabled = true;
            }
            else
            {
                checkMousePositionTimer.Enabled = false;
            }
        }
        #endregion
    }
}
