/*
 * Builds the right-click menus for profiles and actions as arrays of native menu items and turns
 * clicks on them into .NET events on one shared instance. The static builders bind every item to a
 * handler on that instance and store the profile ID or action object on the item, so subscribers
 * must attach to Instance. Each handler reads the stored value back, raises its event if anyone is
 * subscribed, and calls ActivateMainWindow. That method brings the main window forward by posting
 * a synthetic mouse click on its web header and then moving the pointer back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Timers;
using System.Windows;
using BoneSoft.CSS;
using MonoMac.WebKit;
using MonoMac.AppKit;
using MonoMac.CoreGraphics;
using MonoMac.Foundation;
using IxreRia;
using IxreRia.BLManager;
using IxreRia.BLManager.Entities;
using Localization;
using Action = IxreRia.BLManager.Entities.Action;

namespace RenmeRia
{
    public class ContextMenuController
    {
        public event EventHandler<ContextMenuEventArgs> OnActivate;
        public event EventHandler<ContextMenuEventArgs> OnRename;
        public event EventHandler<ContextMenuEventArgs> OnChangeApp;
        public event EventHandler<ContextMenuEventArgs> OnCreateCopy;
        public event EventHandler<ContextMenuEventArgs> OnDelete;

        public event EventHandler<ContextMenuEventArgs> OnActionCreateCopy;
        public event EventHandler<ContextMenuEventArgs> OnActionNew;
        public event EventHandler<ContextMenuEventArgs> OnActionEditInEditor;
        public event EventHandler<ContextMenuEventArgs> OnActionRename;
        public event EventHandler<ContextMenuEventArgs> OnActionDelete;

        private ContextMenuController() { }

        /// <summary>
        /// Created once when the class is first used; the menu builders are static but hand out
        /// handlers bound to this object, so its events are the ones that fire.
        /// </summary>
        private static readonly ContextMenuController _Instance = new ContextMenuController();
        public static ContextMenuController Instance { get { return _Instance; } }

        /// <summary>
        /// Reads the profile's state from a fresh MasterProfile for the current device; a modified
        /// profile gets a note on Rename and Change App and loses its Delete handler.
        /// </summary>
        public static NSMenuItem[] CreateProfileMenu(Guid profileId)
        {
            MasterProfile profile = new MasterProfile(profileId, EventController.Instance.Device.ID);
            string modifiedText = String.Empty;
            if (profile.State == ProfileStateEnum.MODIFIED)
            {
                modifiedText = new LString("34402db0-98fc-4bae-b036-0aabbcb433c3", "(Copy will be created.)").Translated;
            }

            List<NSMenuItem> result = new List<NSMenuItem>();
            MenuItem activateItem = new MenuItem(new LString("bfd62fde-3cd8-4708-a42c-f7ccaa6e7573", "Activate").Translated, Instance.Handle_Activate, profileId);
            if (profileId == EventController.Instance.Profile.ID)
            {
                // Swapping the target for a bare NSObject means the click no longer reaches
                // Handle_Activate, so the profile that is already active cannot be activated
                // again.
                activateItem.Target = new NSObject();
            }
            result.Add(activateItem);
            result.Add(new MenuItem(new LString("038884b0-04dd-4e3a-a6cf-0168149ed82b", "Rename").Translated + modifiedText, Instance.Handle_Rename, profileId));
            result.Add(new MenuItem(new LString("9fe2d3ee-53df-4fbc-a0e1-263a651fbae6", "Change App").Translated + modifiedText, Instance.Handle_ChangeApp, profileId));
            result.Add(NSMenuItem.SeparatorItem);
            result.Add(new MenuItem(new LString("e84dfd3a-7f8c-4795-b0ea-4078cd70f8db", "Create a copy").Translated, Instance.Handle_CreateCopy, profileId));
            MenuItem deleteItem = new MenuItem(new LString("{823c36bf-042a-48ed-8ab7-9cb271f5c73a}", "Delete").Translated, Instance.Handle_Delete, profileId);
            if (profile.State == ProfileStateEnum.MODIFIED)
            {
                // Same target swap as above: Delete does nothing for a modified profile.
                deleteItem.Target = new NSObject();
            }
            result.Add(deleteItem);
            return result.ToArray();
        }

        /// <summary>
        /// The five profile handlers share one pattern: unbox the Guid stored by CreateProfileMenu,
        /// raise the event, then bring the main window forward. Unlike the action handlers, they
        /// raise the event before activating the window.
        /// </summary>
        void Handle_Activate(object sender, EventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            Guid profileId = (Guid)item.Object;

            if (OnActivate != null)
            {
                OnActivate(sender, new ContextMenuEventArgs(profileId));
            }

            ActivateMainWindow();
        }

        void Handle_Rename(object sender, EventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            Guid profileId = (Guid)item.Object;

            if (OnRename != null)
            {
                OnRename(sender, new ContextMenuEventArgs(profileId));
            }

            ActivateMainWindow();
        }

        void Handle_ChangeApp(object sender, EventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            Guid profileId = (Guid)item.Object;

            if (OnChangeApp != null)
            {
                OnChangeApp(sender, new ContextMenuEventArgs(profileId));
            }

            ActivateMainWindow();
        }

        void Handle_CreateCopy(object sender, EventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            Guid profileId = (Guid)item.Object;

            if (OnCreateCopy != null)
            {
                OnCreateCopy(sender, new ContextMenuEventArgs(profileId));
            }

            ActivateMainWindow();
        }

        void Handle_Delete(object sender, EventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            Guid profileId = (Guid)item.Object;

            if (OnDelete != null)
            {
                OnDelete(sender, new ContextMenuEventArgs(profileId));
            }

            ActivateMainWindow();
        }

        /// <summary>
        /// Returns null, not an empty array, when there is no active profile, while in game mode,
        /// or when the ID matches no action in the active profile. Edit in Editor, Rename and
        /// Delete appear only for CUSTOM actions; New Action and Create a copy are always present.
        /// </summary>
        public static NSMenuItem[] CreateActionMenu(Guid id)
        {
            if (EventController.Instance.Profile == null)
            {
                return null;
            }
            if (EventController.Instance.IsInGameMode)
            {
                return null;
            }
            Action action = FindActionInProfile(EventController.Instance.Profile.Profile, id);
            if (action == null)
            {
                return null;
            }
            List<NSMenuItem> result = new List<NSMenuItem>();
            if (action.State == ActionStateEnum.CUSTOM)
            {
                result.Add(new MenuItem(new LString("{a0b4d6ae-31e2-4ee8-9aee-6b8dbb6b82cc}", "Edit in Editor").Translated, Instance.Handle_ActionEditInEditor, action));
                result.Add(NSMenuItem.SeparatorItem);
                // The fallback text for this entry is the already-translated profile Rename label,
                // so the action label falls back to the same wording.
                result.Add(new MenuItem(new LString("{9cd4b638-c926-4438-bf5d-a61daf997c8e}", new LString("038884b0-04dd-4e3a-a6cf-0168149ed82b", "Rename").Translated).Translated, Instance.Handle_ActionRename, action));
                result.Add(NSMenuItem.SeparatorItem);
            }
            // No object is attached because a new action does not depend on the clicked one.
            result.Add(new MenuItem(new LString("{085eac11-53ee-4fdc-afa2-52b5a09ce493}", "New Action").Translated, Instance.Handle_NewAction, null));
            result.Add(new MenuItem(new LString("{7e78e1fd-d45f-4090-82b3-24a790476809}", new LString("e84dfd3a-7f8c-4795-b0ea-4078cd70f8db", "Create a copy").Translated).Translated, Instance.Handle_ActionCreateCopy, action));
            if (action.State == ActionStateEnum.CUSTOM)
            {
                result.Add(new MenuItem(new LString("{823c36bf-042a-48ed-8ab7-9cb271f5c73a}", "Delete").Translated, Instance.Handle_ActionDelete, action));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Looks through four action lists in a fixed order: keyboard, mouse, macro, then custom.
        /// The first match wins, and null comes back if none of the lists contains the ID.
        /// </summary>
        private static Action FindActionInProfile(Profile profile, Guid actionId)
        {
            Action match = profile.GetSingleKeyKeyboardActions().Find(anAction => anAction.ID == actionId);
            if (match == null)
            {
                match = profile.GetSingleKeyMouseActions().Find(anAction => anAction.ID == actionId);
            }
            if (match == null)
            {
                match = profile.GetMacroActions().Find(anAction => anAction.ID == actionId);
            }
            if (match == null)
            {
                match = profile.GetCustomActions().Find(anAction => anAction.ID == actionId);
            }
            return match;
        }

        /// <summary>
        /// The action handlers bring the main window forward first and then raise their event with
        /// the Action stored on the item.
        /// </summary>
        void Handle_ActionCreateCopy(object sender, EventArgs e)
        {
            ActivateMainWindow();

            MenuItem item = (MenuItem)sender;
            if (OnActionCreateCopy != null)
            {
                OnActionCreateCopy(sender, new ContextMenuEventArgs(item.Object));
            }
        }

        /// <summary>
        /// Sends ContextMenuEventArgs.Empty, whose Object is null.
        /// </summary>
        void Handle_NewAction(object sender, EventArgs e)
        {
            ActivateMainWindow();

            if (OnActionNew != null)
            {
                OnActionNew(sender, ContextMenuEventArgs.Empty);
            }
        }

        void Handle_ActionEditInEditor(object sender, EventArgs e)
        {
            ActivateMainWindow();

            MenuItem item = (MenuItem)sender;
            if (OnActionEditInEditor != null)
            {
                OnActionEditInEditor(sender, new ContextMenuEventArgs(item.Object));
            }
        }

        void Handle_ActionRename(object sender, EventArgs e)
        {
            ActivateMainWindow();

            MenuItem item = (MenuItem)sender;
            if (OnActionRename != null)
            {
                OnActionRename(sender, new ContextMenuEventArgs(item.Object));
            }
        }

        void Handle_ActionDelete(object sender, EventArgs e)
        {
            ActivateMainWindow();

            MenuItem item = (MenuItem)sender;
            if (OnActionDelete != null)
            {
                OnActionDelete(sender, new ContextMenuEventArgs(item.Object));
            }
        }

        /// <summary>
        /// Lets code outside a menu start the same New Action path; the sender is the controller,
        /// not a menu item.
        /// </summary>
        public void RaiseNewAction()
        {
            Handle_NewAction(this, EventArgs.Empty);
        }

        /// <summary>
        /// Native menu item that carries one value for its handler: a profile Guid for profile
        /// menus, an Action for action menus, or null for New Action.
        /// </summary>
        private class MenuItem : NSMenuItem
        {
            public MenuItem(string title, EventHandler handler, object obj) : base(title, handler)
            {
                this.Object = obj;
            }
            public object Object { get; set; }
        }

        /// <summary>
        /// Brings the main window forward by clicking its header, then puts the pointer back.
        /// Example: window frame X=100, Y=200, Height=600, header left=10 and top+height=40 gives
        /// x=12 then 112, and y=600+200-40=760; with a screen top of 875, y becomes 875-760=115.
        /// </summary>
        void ActivateMainWindow()
        {
            GlobalUIController.WindowWrapper<MainWindow> mainWindow = GlobalUIController.Instance.Main;
            // Saved first so the pointer can be moved back after the click.
            PointF pos = CGEvent.GetMousePosition();
            
            // Reads page coordinates from the header element through the embedded page's script:
            // its left edge plus 2 here, and the bottom of its box on the next line.
            float x = (GlobalUIController.Instance.MainWindowHeader.Bound.EvaluateWebScript(String.Format("$('#{0}').offset().left+2;", GlobalUIController.Instance.MainWindowHeader.Id)) as NSNumber).FloatValue;
            float y = (GlobalUIController.Instance.MainWindowHeader.Bound.EvaluateWebScript(String.Format("var o=$('#{0}');o.offset().top+o.height();", GlobalUIController.Instance.MainWindowHeader.Id)) as NSNumber).FloatValue;
            // Page y grows downward from the top of the window; this turns it into a screen y that
            // grows upward from the window's bottom edge.
            y = mainWindow.Window.Frame.Height + mainWindow.Window.Frame.Y - y;

            RectangleF screenBound = NSScreen.MainScreen.VisibleFrame;
            float screenMinX = screenBound.GetMinX();
            float screenMaxX = screenBound.GetMaxX();
            float screenMinY = screenBound.GetMinY();
            float screenMaxY = screenBound.GetMaxY();

            // The window origin is added to x here; y already includes the frame offset.
            x = mainWindow.Window.Frame.X + x;
            // Clamps x to one point inside the visible frame of the main screen.
            if (x < screenMinX)
                x = screenMinX + 1;
            else
                if (x > screenMaxX)
                    x = screenMaxX - 1;

            // Flips y to count down from the top of the visible frame, since the posted mouse
            // events use a top-left origin, and then clamps it the same way.
            y = screenMaxY - y;
            if (y < screenMinY)
                y = screenMinY + 1;
            else
                if (y > screenMaxY)
                    y = screenMaxY - 1;

            PointF newPos = new PointF(x, y);
            // Move, click, move back: the last call returns the pointer to the saved position.
            CGEvent.PostMouseEvent(CGEvent.CGMouseButton.Left, CGEvent.CGEventType.MouseMove, newPos);
            CGEvent.LeftClick(newPos);
            CGEvent.PostMouseEvent(CGEvent.CGMouseButton.Left, CGEvent.CGEventType.MouseMove, pos);
        }

        /// <summary>
        /// Carries the menu item's stored value to subscribers: a Guid for profile events, an
        /// Action for action events, or null.
        /// </summary>
        public class ContextMenuEventArgs : EventArgs
        {
            public Object Object;
            public ContextMenuEventArgs(Object obj)
            {
                this.Object = obj;
            }
            /// <summary>
            /// Returns a new instance on each access and hides EventArgs.Empty for this type.
            /// </summary>
            public static ContextMenuEventArgs Empty { get { return new ContextMenuEventArgs(null); } }
        }
    }
}
