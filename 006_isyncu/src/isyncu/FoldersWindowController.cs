/*
 * Shows the list of sync folders in a table and keeps it current by polling synclib.Sync on a 0.2
 * second timer inherited from MWWindowViewController. AwakeFromNib loads the list, attaches a data
 * source and a delegate that both read this controller's list by row number, builds the context
 * menu, binds double-click and starts the timer. Each tick may open the add-folder dialog, calls
 * Sync.fix_gui, then reloads or redraws the table only when Sync.fix_count has moved. Menu items
 * and the Delete key act on the selected rows by indexing into list. Deleting goes through a
 * confirmation sheet and only flags folders with remove.
 */
using System;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;
using FenneRo;
using MonoDevelop.MacInterop;
using synclib;
using LordaRel;
using LordaRel.IOSGui;

namespace isyncu {
  [Register ("FoldersWindowController")]
  public class FoldersWindowController : MWWindowViewController {
    internal const int FIRST_NAME_IDX = 0, LAST_NAME_IDX = 1, PHONE_IDX = 2;
    internal static NSString FIRST_NAME = new NSString("firstname");
    internal static NSString LAST_NAME = new NSString("lastname");
    internal static NSString PHONE = new NSString("phone");
    internal static List<NSString> Keys = new List<NSString> {
      FIRST_NAME,
      LAST_NAME,
      PHONE
    };
    // Control Sync state
    GC _gc = GC.SharedInstance();
    /// <summary>
    /// Set by cx_menu to the context menu and to every item in it, separators included.
    /// </summary>
    List<NSMenuItem> _menuItems = null;
    NSMenu _menu = null;
    /// <summary>
    /// Rows behind the table. The data source and the delegate index it directly by row, so it must
    /// be replaced before ReloadData or a redraw, never after.
    /// </summary>
    List<Folder> list;
    //
    #region Constructors

    // Called when created from unmanaged code
    public FoldersWindowController (IntPtr handle) : base (handle) {
      Initialize ();
    }

    // Called when created directly from a XIB file
    [Export ("initWithCoder:")]
    public FoldersWindowController (NSCoder coder) : base (coder) {
      Initialize ();
    }

    // Call to load from the XIB/NIB file
    public FoldersWindowController () : base ("FoldersWindow") {
      Initialize ();
    }

    #endregion
    //
    static bool add_shown=false;  // Global: we only show add once.
    //
    public override void AwakeFromNib() {
      base.AwakeFromNib ();
      // The list has to exist before the data source is attached, because the table can ask for
      // its row count as soon as it has one.
      list = synclib.Sync.display_list();
      myTableView.DataSource = new TableViewDataSource(this);
      myTableView.Delegate = new TableViewDelegate(this);
      // No horizontal gap between cells and a one-point gap between rows.
      myTableView.IntercellSpacing = new SizeF(0, 1);
      //
      Window.Title = "ISyncU - Your files anywhere, anytime, any device";
      myTableView.Menu = cx_menu ();
      // The timer starts last, so the first tick_tock already sees the list, the outlets and the
      // menu in place.
      doubleclick_init ();
      //
      tick_start(0.2d);
    }
    //
    // This method is called after the window controller's window has been loaded from its nib file.
    public override void LoadWindow() {
      base.LoadWindow ();
      // Starts the window with no row selected.
      myTableView.DeselectAll(this);
    }
    //
    public override void tick_tock() {
      // Order matters: fix_gui runs before dirty_check so that the fix_count read by dirty_count
      // already includes this tick's changes.
      show_add();
      // as the Windows program's timer: raises Sync.fix_count for the folders that changed
      synclib.Sync.fix_gui();
      dirty_check();
    }
    public override int dirty_count() {
      return synclib.Sync.fix_count;
    }
    public override void dirty_refresh() {
      List<Folder> newlist = synclib.Sync.display_list();
      // A change in row count needs ReloadData so the table asks for the number of rows again.
      // With the same count a redraw is enough, since the data source reads the new list. Example:
      // 3 folders becoming 4 reloads; 3 staying 3 with changed states only redraws.
      if(list.Count != newlist.Count) {
        list = newlist;
        myTableView.ReloadData();
        return;
      }
      list = newlist;
      myTableView.NeedsDisplay = true;
    }
    //
    void doubleclick_init() {
      // The three values are paired by position with the three keys in kdict. NSSelectorName
      // "inspect:" makes a double-click send inspect: to the target bound below.
      var bdict = new List<NSObject>() {
        new NSString("inspect:"),
        NSNumber.FromBoolean(true),
        NSNumber.FromBoolean(true)
      };
      var kdict = new List<NSString>() {
        new NSString("NSSelectorName"),
        new NSString("NSConditionallySetsHidden"),
        new NSString("NSRaisesForNotApplicableKeys")
      };
      var dict = NSDictionary.FromObjectsAndKeys(bdict.ToArray(), kdict.ToArray());
      // The argument comes from the array controller's selectedObjects and the target is this
      // controller itself.
      myTableView.Bind("doubleClickArgument", this.myContentArray, "selectedObjects", dict);
      myTableView.Bind("doubleClickTarget", this, "self", dict);
    }
    //
    [Export ("inspect:")]
    void inspect(NSArray sender) {
      // The argument is ignored; the rows to open are read from the table's own selection.
      open_sel();
    }
    void open_in_finder(string fld) {
      // Backslashes are doubled first and quotes escaped after, so the path fits inside the
      // AppleScript string literal. For example a"b becomes a\"b. A null folder becomes an empty
      // string.
      string esc = (fld ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"");
      string scpt = @"
					property the_path : """ + esc + @"""
					set the_folder to (POSIX file the_path) as alias
					tell application ""Finder""
						activate
						open the_folder
					end tell";
      AppleScript.Run(scpt);
      return;
    }
    //
    void Initialize () {
    }
    // Strongly typed window accessor
    public new FoldersWindow Window {
      get { return (FoldersWindow)base.Window;}
    }
    //
    void further_configure() {
    }
    void reload_display() {
      list = synclib.Sync.display_list();
      myTableView.ReloadData();
    }
    /// <summary>
    /// Gives a pale red at 20% alpha when Ini.istrue(En.paused) holds or the folder failed,
    /// otherwise white. custom tells the caller whether the background must be drawn at all.
    /// </summary>
    public static NSColor bg_color(Folder f, bool failed, out bool custom)
    {
      custom = false;
      if (Ini.istrue(En.paused) || failed) {
        custom = true;
        return NSColor.FromCalibratedRgba(1.0f, 0.5f, 0.5f, 0.2f);
      }

      return NSColor.White;
    }

    /// <summary>
    /// Checks run in order and each later match overrides the earlier colour, so red for bad or
    /// Failed wins over everything. Example: an unknown folder whose state starts with "Sending" is
    /// blue, not dark gray.
    /// </summary>
    public static NSColor folder_color2(Folder f)
    {
      if (f == null) {
        return NSColor.Clear;
      }
      NSColor defcol = NSColor.FromCalibratedRgba(0, 0.6f, 0, 1);
      if (f.fstate == FState.unknown) {
        defcol = NSColor.DarkGray;
      }
      string sa = f.get_state();
      if(sa.StartsWith("Checking") || sa.StartsWith("Scanning")) {
        defcol = NSColor.FromCalibratedRgba(0, 0.6f, 0, 1);
      }
      if(sa.StartsWith("Get") || sa.StartsWith("Send") || sa.StartsWith("Put")) {
        defcol = NSColor.FromCalibratedRgba(0, 0.2f, 0.7f, 1);
      }
      if(sa.StartsWith("Done")) {
        defcol = NSColor.FromCalibratedRgba(0, 0.6f, 0, 1);
      }
      if(f.fstate == FState.bad) {
        defcol = NSColor.FromCalibratedRgba(1, 0, 0, 1);
      }
      if(sa.StartsWith("Failed")) {
        defcol = NSColor.FromCalibratedRgba(1, 0, 0, 1);
      }

      return defcol;
    }
    //
    [Action("SyncNowAction:")]
    void SyncNowAction(NSObject sender) {
      GC.sync_now ();
    }
    //
    [Action("SettingsAction:")]
    void SettingsAction(NSObject sender) {
      _gc.show_preference();
    }
    //
    [Action("AddFolderAction:")]
    void AddFolderAction(NSObject sender) {
      _gc.show_addfolder();
    }
    //
    [Action("PauseAction:")]
    void PauseAction(NSObject sender) {
      _gc.toggle_pause();
      // Reloads so the rows are redrawn with the background for the new pause setting.
      reload_display();
    }
    //
    [Action("HelpAction:")]
    void HelpAction(NSObject sender) {
      GC.show_help();
    }
    //
    public override void KeyDown (NSEvent theEvent)
    {
      // An empty string, for example from a dead key, gives no character. 0x7f is the Delete key.
      char c = theEvent.CharactersIgnoringModifiers.Length > 0 ? theEvent.CharactersIgnoringModifiers[0] : '\0';
      // Only the Delete key acts; any other key returns without doing anything.
      switch (c) {
      case (char) 0x007f:
        delete_sync();
        break;
      default:
        return;
      }
    }
    void query_delete(string folder) {
      var a = new NSAlert { MessageText = "Delete sync rule for " + folder + "?" +
          "\n\nNote: Both local and remote files will remain intact." };

      a.AddButton("Delete");
      a.AddButton("Cancel");
      // The sheet's result arrives later in alertDidEnd:returnCode:contextInfo:.
      a.BeginSheet (Window, this, new Selector("alertDidEnd:returnCode:contextInfo:"), IntPtr.Zero);
    }
    [Export("alertDidEnd:returnCode:contextInfo:")]
    public void alertDidEnd(NSAlert alert, int returnCode, NSObject contextInfo) {
      //1000 is delete, 1001 is cancel
      if (returnCode == 1001) {
        return;  // Cancel
      }
      delete_sync_step2();
    }

    /// <summary>
    /// Each item calls its handler delegate and has no key equivalent. Every action except Sync Now
    /// and Debug Log works on the rows selected when the menu is used.
    /// </summary>
    NSMenu cx_menu() {
      NSMenu menu = new NSMenu("Foo");
      var afLaunch = new System.EventHandler (
        delegate (object o, EventArgs e) {
        GC.sync_now ();
      });
      menu.AddItem (
        new NSMenuItem ("Sync Now", "", afLaunch));

      var afSelFinder = new System.EventHandler (
        delegate (object o, EventArgs e) {
        open_sel ();
      }); // show in Finder
      menu.AddItem (new NSMenuItem ("Open in Finder", "", afSelFinder));

      // backintime
      var afSelBIT = new System.EventHandler (
        delegate (object o, EventArgs e) {
        backintime_sel ();
      });
      menu.AddItem (new NSMenuItem ("BackInTime", "", afSelBIT));

      var afSelProp = new System.EventHandler (
        delegate (object o, EventArgs e) {
        properties_sel ();
      });
      menu.AddItem (new NSMenuItem ("Properties", "", afSelProp));

      menu.AddItem (NSMenuItem.SeparatorItem);

      var aUSBunmount = new System.EventHandler (
        delegate (object o, EventArgs e) {
        unmount_usb ();
      }); // usb unmount
      menu.AddItem (new NSMenuItem ("Unmount USB", "", aUSBunmount));

      var aDSync = new System.EventHandler (
        delegate (object o, EventArgs e) {
        delete_sync ();
      }); // delete
      menu.AddItem (new NSMenuItem ("Delete from list to sync", "", aDSync));

      menu.AddItem (NSMenuItem.SeparatorItem);

      var aFEvLog = new System.EventHandler (
        delegate (object o, EventArgs e) {
        show_evt_log ();
      });
      menu.AddItem (new NSMenuItem ("Folder Event Log", "", aFEvLog));

      var aDbgLog = new System.EventHandler (
        delegate (object o, EventArgs e) {
        show_dbg_log ();
      });
      menu.AddItem (new NSMenuItem ("Debug Log", "", aDbgLog));
      _menuItems = new List<NSMenuItem>();
      // Walks the finished menu so every item is recorded, separators included.
      for (int i = 0; i < menu.Count; i++) {
        _menuItems.Add(menu.ItemAt(i));
      }
      _menu = menu;
      return menu;
    }
    void open_sel() {
      foreach (int mx in myTableView.SelectedRows) {
        // A selected row past the end of list, for example after list has shrunk, shows an alert
        // and stops the loop; rows handled earlier stay opened.
        if (mx > list.Count - 1) {
          alert_show ("bad row index");
          return;
        }
        Folder f = list [mx];
        open_in_finder (f.lclpath);
      }
    }
    /// <summary>
    /// Opens the .backintime subfolder of each selected folder that has one and skips the rest. The
    /// alert only appears when none of them had it.
    /// </summary>
    void backintime_sel() {
      bool anyvalid = false;
      foreach (int mx in myTableView.SelectedRows) {
        if (mx > list.Count - 1) {
          alert_show ("bad row index");
          return;
        }
        Folder f = list [mx];
        string bit = Path.Combine (f.lclpath, ".backintime");
        if (!Directory.Exists (bit)) {
          continue;
        }
        open_in_finder (bit);
        anyvalid = true;
      }
      if (!anyvalid) {
        alert_show ("No BackInTime files exist");
      }
    }
    /// <summary>
    /// Only the first selected row is used, because of the break.
    /// </summary>
    void properties_sel() {
      foreach (int mx in myTableView.SelectedRows) {
        if (mx > list.Count - 1) {
          alert_show ("bad row index");
          return;
        }
        Folder f = list [mx];
        GC.SharedInstance ().edit_folder (f);
        listing(f.lclpath);
        break;
      }
    }
    /// <summary>
    /// Reads the top-level files of path, collecting their names and adding up their sizes into
    /// locals, between the log messages "A" and "B". Nothing is returned.
    /// </summary>
    void listing(string path) {
      List<string> dlist = new List<string>();
      clib.imsg ("A");
      DirectoryInfo unc = new DirectoryInfo (path);
      FileInfo[] files = unc.GetFiles ();
      long tcnt = 0;
      foreach (FileInfo fi in files) {
        dlist.Add (fi.Name);
        tcnt += fi.Length;
      }
      clib.imsg ("B");
    }
    void show_dbg_log() {
      // Flushes the messages through clib.imsg_flush before show_log opens the file named by
      // clib.imsg_fname.
      clib.imsg_flush ();
      GC.SharedInstance ().show_log (clib.imsg_fname());
    }
    void show_evt_log() {
      // Opens the event log of the first selected folder only.
      foreach (int mx in myTableView.SelectedRows) {
        if (mx > list.Count - 1) {
          alert_show ("bad row index");
          return;
        }
        Folder f = list [mx];
        GC.SharedInstance ().show_log (f.logfile ());
        break;
      }
    }
    void unmount_usb() {
      int ucnt = 0;
      string nm = "";
      // ucnt counts successful ejects and nm keeps the last volume that was ejected, so the
      // message can name it when there is exactly one.
      foreach (int mx in myTableView.SelectedRows) {
        if (mx > list.Count - 1) {
          alert_show ("bad row index");
          return;
        }
        Folder f = list [mx];
        string volume = volume_name(f.rem_path);
        if (volume.Length == 0) {
          continue;
        }
        if (NSWorkspace.SharedWorkspace.UnmountAndEjectDevice ("/Volumes/" + volume)) {
          nm = volume;
          ucnt++;
        }
      }
      if (ucnt > 1) {
        alert_show (ucnt.ToString () + " volumes safely ejected");
      } else if (ucnt == 1) {
        alert_show (nm + " safely ejected");
      } else {
        alert_show ("No volumes ejected");
      }
    }
    /// <summary>
    /// Example: "/Volumes/USB/data" splits into "", "Volumes", "USB", "data" and gives "USB".
    /// "/Users/x" or a path with fewer than two slashes gives "", and that folder is skipped.
    /// </summary>
    string volume_name(string path) {
      string[] parts = path.Split ("/".ToCharArray ());
      if(parts.Count() < 3) {
        return "";
      } 
      if(parts[1] != "Volumes") {
        return "";
      }
      return parts[2];
    }
    /// <summary>
    /// Shows an "unimplemented" sheet whose completion does nothing.
    /// </summary>
    void na() {
      var a = new NSAlert { MessageText = "unimplemented" };
      a.AddButton("OK");
      a.BeginSheet (Window, this, new Selector("alertDidEnd2:returnCode:contextInfo:"), IntPtr.Zero);
    }
    [Export("alertDidEnd2:returnCode:contextInfo:")]
    public void alertDidEnd2(NSAlert alert, int returnCode, NSObject contextInfo) {
    }

    void delete_sync() {
      string flds = "";
      int ct = myTableView.SelectedRows.Count;
      if(ct == 0) {
        return;
      }
      // The question text names the count, such as "3 folders", or the single folder's lclpath
      // followed by " folder".
      if(ct > 1) {
        flds = ct.ToString() + " folders";
      } else {
        foreach (int mx in myTableView.SelectedRows) {
          Folder f = this.list[mx];
          flds = f.lclpath + " folder";
          break;
        }
      }
      if (flds.Count() == 0) {
        return;
      }
      query_delete(flds);
    }
    /// <summary>
    /// Runs after the sheet is confirmed and uses the selection as it is then. It only sets remove
    /// on each selected Folder and clears the selection; list itself is not changed here.
    /// </summary>
    void delete_sync_step2() {
      foreach (int mx in myTableView.SelectedRows) {
        Folder f = this.list [mx];
        f.remove = true;
      }
      myTableView.DeselectAll (this);
    }
    void show_add() {
      if (add_shown) {
        return;
      }
      // Called on every tick, so the add dialog opens on the first tick that finds an empty list.
      // The static flag limits this to once for all instances in the process.
      if (this.list.Count > 0) {
        return;
      }
      _gc.show_addfolder();
      add_shown = true;
    }
    /// <summary>
    /// An information sheet whose completion handler does nothing.
    /// </summary>
    void alert_show(string text) {
      var a = new NSAlert() { MessageText = text };
      a.AddButton("OK");
      a.BeginSheet (Window, this, new Selector("alertInfo:returnCode:contextInfo:"), IntPtr.Zero);
    }
    [Export("alertInfo:returnCode:contextInfo:")]
    public void info_done(NSAlert alert, int returnCode, NSObject contextInfo) {
    }
    #region Outlets
    [Outlet]
    NSToolbarItem PauseAllTbItem { get; set; }

    [Outlet]
    NSTableView myTableView { get; set; }

    [Outlet]
    NSArrayController myContentArray { get; set; }
    #endregion
    void ReleaseDesignerOutlets()
    {
      if (myContentArray != null) {
        myContentArray.Dispose ();
        myContentArray = null;
      }
      if (myTableView != null) {
        myTableView.Dispose ();
        myTableView = null;
      }
      if (PauseAllTbItem != null) {
        PauseAllTbItem.Dispose ();
        PauseAllTbItem = null;
      }
    }

    /// <summary>
    /// Rows come from the outer controller's list, so the row count follows whatever list holds at
    /// the time the table asks.
    /// </summary>
    [Register("TableViewDataSource")]
    public class TableViewDataSource : NSTableViewDataSource {
      FoldersWindowController outer;
      public TableViewDataSource(FoldersWindowController vc) {
        this.outer = vc;
      }

      [Export ("numberOfRowsInTableView:")]
      public int NumberOfRowsInTableView (NSTableView table) {
        return this.outer.list.Count;
      }

      /// <summary>
      /// Built on first use and shared by all instances; it maps a column identifier to a case
      /// number in the switch below.
      /// </summary>
      static Dictionary<string, int> column_index = null;
      [Export ("tableView:objectValueForTableColumn:row:")]
      public NSObject ObjectValueForTableColumn (NSTableView table, NSTableColumn col, int row) {
        Folder f = this.outer.list[row];
        string retv = "";
        // A column whose identifier is not an NSString, or is not in the map, shows an empty
        // string.
        string tx = col.Identifier as NSString;
        if (tx != null) {
          if(column_index == null) {
            column_index = new Dictionary<string, int>() {  { "files", 0 }, { "tosync", 1 }, { "state", 2 }, { "pct", 3 }, 
              { "folder", 4 }, { "remote", 5 }, { "network", 6 }
            };
          }
          int column;
          if(column_index.TryGetValue(tx, out column)) {
            switch(column) {
            case 0:
              // Shows the file count with digit grouping, a slash, then the size from clib.nice_n
              // followed by "b".
              retv = f.nfiles.ToString("#,##0.") + "/" + clib.nice_n(f.size) + "b";
              break;
            case 1:
              retv = clib.nice_n(f.tosync) + "b";
              break;
            case 2:
              string std = f.get_state();
              // pct is the fraction already synced. Example: size 1000 and tosync 250 give 0.75,
              // so the state gets a percentage and speed added. At 0, or at 0.999 and above, only
              // the state text is shown.
              double pct = 1.0d - ((double)f.tosync / f.size);
              double spd = 1.0d - pct;
              if(pct > 0 && pct < 0.999) {
                std += ", " + clib.percent(pct) + " " + f.speed() + "/s";
              }
              retv = std;
              break;
            case 3:
              retv = "pct";
              break;
            case 4:
              retv = f.lclpath;
              // Shortens a path under the home folder. Example: home "/Users/a" and path
              // "/Users/a/Docs" give "~/Docs".
              string home = AppDelegate.osx_default_folder(AppDelegate.FldType.home);
              if(retv.StartsWith(home)) {
                retv = "~" + retv.Substring(home.Length);
              }
              break;
            case 5:
              retv = f.url;
              break;
            case 6:
              // Shows the totals in and out as "in/out".
              retv = string.Format("{0}/{1}", clib.nice_int(f.total_in), clib.nice_int(f.total_out));
              break;
            }
          }
        }
        return new NSString (retv);
      }
    }
    //
    class TableViewDelegate : NSTableViewDelegate {
      FoldersWindowController outer;
      public TableViewDelegate(FoldersWindowController outer) {
        this.outer = outer;
      }
      public override void SelectionDidChange (NSNotification notification) {
      }
      /// <summary>
      /// Text colour and background are reset on every call, because the table reuses one cell for
      /// many rows and settings from the last row would otherwise carry over.
      /// </summary>
      public override void WillDisplayCell(NSTableView tableView, NSObject cell, NSTableColumn tableColumn, int row) {
        var tf = cell as NSTextFieldCell;
        if (tf == null) {
          return;
        }
        tf.TextColor = NSColor.Black;
        tf.DrawsBackground = false;
        Folder f = this.outer.list [row];
        // An exact match on "Failed" here, while folder_color2 tests only the prefix.
        bool failed = f.get_state() == "Failed";
        bool custom;
        tf.BackgroundColor = FoldersWindowController.bg_color(f, failed, out custom);
        if (custom) {
          tf.DrawsBackground = true;
        }
        // The selected row keeps black text; only the state column of the other rows gets
        // folder_color2's colour.
        if (tableView.SelectedRow == row)
          return;

        if (tableColumn == null ||
            tableColumn.Identifier == null)
          return;

        var id = tableColumn.Identifier.ToString ();
        if (id != "state")
          return;
        tf.TextColor = FoldersWindowController.folder_color2 (f);
      }
    }
  }
}
