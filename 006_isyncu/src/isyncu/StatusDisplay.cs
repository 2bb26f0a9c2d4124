/*
 * Shows a square icon in the macOS menu bar with a drop-down menu whose items forward clicks to
 * the `_gc` instance or to static members of `GC`. The constructor creates the status item, sets
 * its image through `update_icon`, builds the menu and attaches it. `update_icon` swaps the image
 * when the paused state changes. Disposing or finalizing removes the item from the system status
 * bar once.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using MonoMac.AppKit;

namespace isyncu
{
    public class StatusDisplay: IDisposable
    {
        #region Constant Values	
        public const float StatusItemViewWidth = 24;
        #endregion

        #region Private Variables
        /// <summary>
        /// Set by the first `Dispose(bool)` call so that later calls return early.
        /// </summary>
        bool _disposed = false;
        readonly NSStatusItem _statusItem;
        readonly StatusItemView _statusItemView;
		GC _gc;
		List<NSMenuItem> _menuItems = null;
		NSMenu _menu = null;
		#endregion
			
        public StatusDisplay(GC gc)
        {
        	_gc = gc;
            // In AppKit, -2 is the square status item length, so the item is as wide as the menu
            // bar is tall.
            _statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem (-2f);
            _statusItem.Image = NSImage.ImageNamed("status_18_xgreen");
            // Must run after `_statusItem` is assigned, because `update_icon` writes to it.
            update_icon(false);
			// With a menu attached, clicking the icon opens the menu; `HighlightMode` keeps the
			// icon highlighted while the menu is open.
			_statusItem.Menu = initial_menu();
			_statusItem.HighlightMode = true;
        }
        protected NSStatusItem StatusItem {
            get { return _statusItem; }
        }


        
        protected virtual void HandleStatusItemClicked (object sender, EventArgs e)
        {
            _statusItemView.IsHighlighted = !_statusItemView.IsHighlighted;
        }
        
        #region IDisposable
        public void Dispose ()
        {
            Dispose (true);
        }
        
        /// <summary>
        /// Both the explicit and the finalizer paths remove the status item, and the `_disposed`
        /// guard keeps a second call from removing it again.
        /// </summary>
        protected virtual void Dispose (bool disposing)
        {
            if (_disposed)
                return;
            
            if (disposing) {
            }
            
            if (_statusItem != null)
                NSStatusBar.SystemStatusBar.RemoveStatusItem (_statusItem);
            
            _disposed = true;
        }
        
        ~StatusDisplay ()
        {
            // Passes false but still reaches the status item removal below.
            Dispose (false);
        }
        #endregion

		/// <summary>
		/// Each item's closure captures `this`, so `_gc` is read when the item is clicked, not when
		/// the menu is built. The empty key-equivalent strings give the items no keyboard
		/// shortcuts.
		/// </summary>
		private NSMenu initial_menu() {
		    NSMenu menu = new NSMenu("Foo");
			menu.AddItem(new NSMenuItem("Show Folders","",
				new EventHandler(
					delegate(object o, EventArgs e) { _gc.show_folders(); }
            		)));
            menu.AddItem(NSMenuItem.SeparatorItem);
			menu.AddItem(new NSMenuItem("Sync Now","",
				new EventHandler(
					delegate(object o, EventArgs e) { GC.sync_now(); }
            		)));
			menu.AddItem(new NSMenuItem("Add Folder","",
				new EventHandler(
					delegate(object o, EventArgs e) { _gc.show_addfolder();}
            		)));
			menu.AddItem(new NSMenuItem("Pause","",
				new EventHandler(
					delegate(object o, EventArgs e) { _gc.toggle_pause();}
            		)));
            menu.AddItem(NSMenuItem.SeparatorItem);
			menu.AddItem(new NSMenuItem("Preferences...","",
				new EventHandler(
					delegate(object o, EventArgs e) { _gc.show_preference(); }
            		)));
			menu.AddItem(new NSMenuItem("Help","",
				new EventHandler(
					delegate(object o, EventArgs e) { GC.show_help(); }
            		)));
            menu.AddItem(NSMenuItem.SeparatorItem);
			menu.AddItem(new NSMenuItem("Quit ISyncU","",
				new EventHandler(
					delegate(object o, EventArgs e) { _gc.quit_app(); }
            		)));
		    // Copies the entries in menu order, separators included, so list indexes match menu
		    // positions. The 10 entries put "Sync Now" at 2 and "Pause" at 4.
		    _menuItems = new List<NSMenuItem>();
		    for(int i=0; i<menu.Count; i++) {
		    	_menuItems.Add(menu.ItemAt(i));
		    }
		    // Keeps a reference to the same menu that the constructor attaches to the status item.
		    _menu = menu;
		    return menu;
		}
		
        protected virtual void HandleStatusItemMouseDown (object sender, EventArgs ee)
        {
            _statusItemView.IsHighlighted = !_statusItemView.IsHighlighted;
            
			// Builds a new menu on every call instead of reusing `_menu`, and this menu has no
			// "Sync Now" entry.
			NSMenu menu = new NSMenu("Foo");
			menu.AddItem(new NSMenuItem("Show Folders","",
				new EventHandler(
					delegate(object o, EventArgs e) { _gc.show_folders(); }
            		)));
            menu.AddItem(NSMenuItem.SeparatorItem);
			menu.AddItem(new NSMenuItem("Add Folder","",
				new EventHandler(
					delegate(object o, EventArgs e) { _gc.show_addfolder();}
            		)));
			menu.AddItem(new NSMenuItem("Pause","",
				new EventHandler(
					delegate(object a, EventArgs b) { }
            		)));
            menu.AddItem(NSMenuItem.SeparatorItem);
			menu.AddItem(new NSMenuItem("Preferences...","",
				new EventHandler(
					delegate(object o, EventArgs e) { _gc.show_preference(); }
            		)));
			menu.AddItem(new NSMenuItem("Help","",
				new EventHandler(
					delegate(object a, EventArgs b) { }
            		)));
            menu.AddItem(NSMenuItem.SeparatorItem);
			menu.AddItem(new NSMenuItem("Quit ISyncU","",
				new EventHandler(
					delegate(object o, EventArgs e) { _gc.quit_app(); }
            		)));
            // Pops up the menu anchored under the status item.
            _statusItem.PopUpStatusItemMenu(menu);
        }
		
		private void menu_pref() {}
		private void menu_add() {}
		private void menu_quit() {}
		
		private void to_front(NSWindowController wc) {
				// Activates the app even if another app is frontmost, so the window can become
				// key; `wc.Window` must be non-null.
				NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
				wc.Window.MakeKeyWindow();
		}
		
		/// <summary>
		/// Chooses between the two named status images by the `paused` flag; the constructor calls
		/// this with false.
		/// </summary>
		public void update_icon(bool paused) {
		    if(paused) {
		        _statusItem.Image = NSImage.ImageNamed("status_18_xorange");
		    } else {
	            _statusItem.Image = NSImage.ImageNamed("status_18_xgreen");
	        }
		}
		

    }
}
