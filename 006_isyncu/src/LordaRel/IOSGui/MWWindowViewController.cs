using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace LordaRel.IOSGui {
  /// <summary>
  /// Base window controller that adds a repeating tick and a change counter, so subclasses refresh
  /// only when the counted value moves.
  /// </summary>
  public class MWWindowViewController : NSWindowController {
    NSTimer tick_timer;
    int dirty_last_fixed;
    long ntick = 0;
    #region Constructors
    // Called when created from unmanaged code
    public MWWindowViewController (IntPtr handle) : base (handle) {
    }
    // Called when created directly from a XIB file
    [Export ("initWithCoder:")]
    public MWWindowViewController (NSCoder coder) : base (coder) {
    }
    // Call to load from the XIB/NIB file
    public MWWindowViewController (string name) : base (name) {
    }
    // Call to load from the XIB/NIB file
    public MWWindowViewController () : base () {
    }
    #endregion
    //
    public void tick_start(double period) {
      // The timer is scheduled on the current run loop; calling this twice leaves the first timer
      // running with no reference to stop it.
      tick_timer = NSTimer.CreateRepeatingScheduledTimer(TimeSpan.FromSeconds(period), delegate {
        ntick++;
        tick_tock();
      });
    }
    public virtual void tick_tock() {
    }
    public void tick_stop() {
      if(tick_timer == null) {
        return;
      }
      // Invalidate is needed because the run loop keeps the timer alive; dropping the field alone
      // would not stop the ticks.
      tick_timer.Invalidate();
      tick_timer = null;
    }
    public long tick_count() {
      return ntick;
    }
    //
    public void dirty_check() {
      // Refresh runs only when the count differs from the last seen value, in either direction, so
      // a counter that wraps still triggers a refresh.
      int dnow = dirty_count();
      if(dnow == dirty_last_fixed) {
        return;
      }
      dirty_refresh();
      // Recorded after the refresh, so a refresh that throws is retried on the next check.
      dirty_last_fixed = dnow;
    }
    public virtual int dirty_count() {
      return 0;
    }
    public virtual void dirty_refresh() {
    }
  }
}
