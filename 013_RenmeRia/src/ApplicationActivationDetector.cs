/*
 * Watches the workspace for application-activation notifications and requests a profile switch to
 * match the newly active app. The parameterless constructor registers this object as an observer,
 * and each notification arrives at the exported "name:" method, which passes the app's executable
 * path to FireNotification. FireNotification skips empty paths and repeats of the last path,
 * updates BLManager.IsSSEActive, and calls ActivateApplicationUI, which looks up a MasterProfile
 * through progressively looser name matches. Matches are delivered to
 * OnActivateApplicationProfileRequest subscribers on the main thread. Cleanup, also called by
 * Dispose, removes the observer.
 */
using System;
using MonoMac.AppKit;
using MonoMac.CoreGraphics;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using IxreRia.BLManager;
using IxreRia.BLManager.Entities;
using System.Collections.Generic;
using Utilities;

namespace RenmeRia
{
    [Register ("ApplicationActivationDetector")]
    public class ApplicationActivationDetector : NSObject , IDisposable
    {
        public delegate void ActivateProfileRequestCallback(Guid profileID);
        /// <summary>
        /// Backing delegate for the event; it is changed only through the lock-free add and remove
        /// accessors.
        /// </summary>
        private ActivateProfileRequestCallback _OnActivateApplicationProfileRequest;
        /// <summary>
        /// Path of the last application handled by FireNotification; it is null until the first
        /// notification, so the first non-empty path always gets through.
        /// </summary>
        private string _LastApp = null;
        /// <summary>
        /// The selector must match the Export("name:") on the handler, because the notification
        /// center invokes the handler by this name.
        /// </summary>
        private Selector nameSelector = new Selector ("name:");
        private bool running = false;
        /// <summary>
        /// Executable path of this process, compared with each activated app's path to set
        /// IsSSEActive; it stays empty when the object is built through the handle constructor.
        /// </summary>
        private string currAppExeName = "";

        /// <summary>
        /// Used when the runtime wraps an existing native object; this path registers no observer
        /// and leaves currAppExeName empty.
        /// </summary>
        public ApplicationActivationDetector(IntPtr handle)
            :base(handle)
        {
        }

        public ApplicationActivationDetector()
        {
            currAppExeName = NSRunningApplication.CurrentApplication.ExecutableUrl.Path;
            // Seeds IsSSEActive from the current state, because otherwise the flag changes only
            // when a later activation notification arrives.
            BLManager.IsSSEActive = NSApplication.SharedApplication.Active;
            // Passing null as the object means notifications from any sender are delivered.
            NSWorkspace.SharedWorkspace.NotificationCenter.AddObserver(
                this, nameSelector,
                (NSString)"NSWorkspaceDidActivateApplicationNotification", null);
        }

        public event ActivateProfileRequestCallback OnActivateApplicationProfileRequest
        {
            // Reads the current delegate, builds a combined one and retries if another thread
            // replaced the field in between, so concurrent subscriptions are not lost.
            add
            {
                ActivateProfileRequestCallback cb, n;
                do
                {
                    cb = _OnActivateApplicationProfileRequest;
                    n = (ActivateProfileRequestCallback)Delegate.Combine(cb, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref _OnActivateApplicationProfileRequest, n, cb) != cb);
            }
            remove
            {
                ActivateProfileRequestCallback cb, n;
                do
                {
                    cb = _OnActivateApplicationProfileRequest;
                    n = (ActivateProfileRequestCallback)Delegate.Remove(cb, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref _OnActivateApplicationProfileRequest, n, cb) != cb);
            }
        }


        /// <summary>
        /// Without this call the notification center keeps sending activation notifications to this
        /// object.
        /// </summary>
        public void Cleanup()
        {
            NSWorkspace.SharedWorkspace.NotificationCenter.RemoveObserver(this, (NSString)"NSWorkspaceDidActivateApplicationNotification");
        }

        /// <summary>
        /// The activated app is read from UserInfo under NSWorkspaceApplicationKey. Any exception,
        /// including a null app or executable URL, is caught and logged, so it does not escape into
        /// the native callback.
        /// </summary>
        [Export ("name:")]
        void name(NSNotification obj)
        {
            try
            {
                NSRunningApplication app = obj.UserInfo [(NSString)"NSWorkspaceApplicationKey"] as NSRunningApplication;
                // FireNotification runs before the log line, so the bundle details are logged only
                // when profile activation does not throw.
                FireNotification(app.ExecutableUrl.Path);
				SystemOutput.WriteLine("Bundle: " + app.BundleIdentifier + " BundleUrl: " + app.BundleUrl + " ExecutableUrl: " + app.ExecutableUrl.Path);
            }
            catch
            {
				SystemOutput.WriteLine("Error during app detection");
            }
        }

        /// <summary>
        /// Cuts the path just after the first ".app", ignoring case:
        /// "/Applications/Foo.app/Contents/MacOS/Foo" becomes "/Applications/Foo.app". Because the
        /// test is index &gt; 0, a path that starts with ".app" comes back unchanged.
        /// </summary>
        static string SanitizeAppPath(string path)
        {
            string lowerStr = path.ToLower();
            int index = lowerStr.IndexOf(".app");
            if (index > 0)
            {
                return path.Substring(0, index + ".app".Length);
            }
            return path;

        }

        public static string AddQuotes(string appExeName)
        {
            return string.Format("\"{0}\"", appExeName);
        }

        /// <summary>
        /// Queues the call on the main thread so handlers can touch the UI; the null check runs
        /// when the queued block executes, not at call time.
        /// </summary>
        public void FireProfileActive(Guid iD)
        {
            NSApplication.SharedApplication.BeginInvokeOnMainThread(delegate {
                if(_OnActivateApplicationProfileRequest != null)
                    _OnActivateApplicationProfileRequest(iD);
            });
        }

        public static string RemovePath(string appExeName)
        {
            return DirectorySearch.RemovePath(appExeName);
        }

        /// <summary>
        /// Exact, case-sensitive string equality.
        /// </summary>
        public static bool MatchAppName(string original, string name)
        {
            string compare = name;
            return original == compare;
        }

        /// <summary>
        /// Strips a trailing ".app" in any letter case: "Foo.APP" becomes "Foo".
        /// </summary>
        static string RemoveAPP(string name)
        {
            if (name.ToLower().EndsWith(".app"))
                return name.Substring(0, name.Length - 4);
            return name;
        }

        /// <summary>
        /// Trims trailing separators, then returns the directory part with its separator:
        /// "/Applications/Foo.app/" gives "/Applications/". A name with no separator gives "".
        /// </summary>
        public static string ExtractPath(string appExeName)
        {
            appExeName = appExeName.TrimEnd(System.IO.Path.DirectorySeparatorChar);
            int index = appExeName.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
            if (index < 0)
            {
                return "";
            }
            return appExeName.Substring(0, index+1);
        }

        /// <summary>
        /// Tries four lookups from most to least specific and returns the first hit: the full path,
        /// the path cut after ".app", that path's last component, and finally a space-insensitive
        /// match on the component. For "/Applications/My App.app/Contents/MacOS/My App" the keys
        /// are the full path, "/Applications/My App.app", then "My App.app" twice.
        /// </summary>
        public MasterProfile FindMasterProfile(string appExeName)
        {
            MasterProfile extractedProfile = MasterProfile.GetMasterProfileByAppName(appExeName);
            if (extractedProfile != null)
                return extractedProfile;
            appExeName = SanitizeAppPath(appExeName);
            extractedProfile = MasterProfile.GetMasterProfileByAppName(appExeName);
            if (extractedProfile != null)
                return extractedProfile;
            appExeName = RemovePath(appExeName);
            extractedProfile = MasterProfile.GetMasterProfileByAppName(appExeName);
            if (extractedProfile != null)
                return extractedProfile;
            extractedProfile = MasterProfile.GetMasterProfileByAppNameRemoveSpaces(appExeName, Guid.Empty);
            return extractedProfile;
        }

        /// <summary>
        /// On a match, the profile active before switching is saved in BLManager.PreviousProfile,
        /// but only if nothing is saved yet, so a chain of matched apps keeps the original. When an
        /// unmatched app activates, the saved profile is requested again and then cleared. When
        /// neither case applies, nothing is requested.
        /// </summary>
        public void ActivateApplicationUI(string appExeName)
        {
            MasterProfile extractedProfile = FindMasterProfile(appExeName);
            
            if (extractedProfile != null)
            {
                SystemOutput.WriteLine("Profile Activated {0} {1}", appExeName, extractedProfile.Name);
                if (BLManager.PreviousProfile == null)
                    BLManager.PreviousProfile = EventController.Instance.Profile;
                FireProfileActive(extractedProfile.ID);
            }
            else if (BLManager.PreviousProfile != null)
            {
                SystemOutput.WriteLine("Profile Activated Old {0} {1}", appExeName, BLManager.PreviousProfile.Name);
                FireProfileActive(BLManager.PreviousProfile.ID);
                BLManager.PreviousProfile = null;
            }
            else
            {
                SystemOutput.WriteLine("No profile Activated {0}", appExeName);
            }
        }

        public void FireNotification(string appExeName)
        {
            // Repeated notifications for the same path are dropped, so the profile is matched only
            // when the active application really changes.
            if (appExeName!="" && appExeName != _LastApp)
            {
                // True only when the activated app is this process itself.
                BLManager.IsSSEActive = currAppExeName == appExeName;
				SystemOutput.WriteLine("Active application found: " + appExeName);
                // appExeName changed, means application changed
                // We should match profile
                ActivateApplicationUI(appExeName);
                // The path is stored after activation, so if ActivateApplicationUI throws, the
                // same app is tried again on its next notification.
                _LastApp = appExeName;
            }
        }

        public void Dispose ()
        {
            Cleanup();
        }
    }
}
