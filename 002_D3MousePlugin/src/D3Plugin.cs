/*
 * Plugin entry point that gives the host a detector, a settings editor and a driver identifier,
 * and builds driver wrappers for the detector. The detector's constructor calls GetDriverWrapper,
 * which pairs driverInstance with this plugin's DeviceID. GetEditor returns null, so no trigger
 * editor is supplied.
 */
using System;
using System.Collections.Generic;
using PluginAbstract;

namespace D3MousePlugin {
   public class D3Plugin : SSAbstractPlugin {
      public D3Plugin() { }
      /// <summary>
      /// Each call builds a new wrapper that subscribes to the driver's events and enumerates
      /// devices again. Repeated calls therefore add more subscriptions to the same driver.
      /// </summary>
      public DriverWrapper GetDriverWrapper() {
         return new DriverWrapper((ISSPlugin.ISSDriverWrapper)driverInstance, DeviceID);
      }

      public override ISSPlugin.ISSEditor GetEditor() {
         return null;
      }

      public override ISSPlugin.ISSDetector GetDetector() {
         return new D3MouseDetector(this);
      }

      public override ISSPlugin.ISSSettingsEditor GetSettingsEditor() {
         return new SettingsEditorPlaceholder();
      }

      /// <summary>
      /// Reports success with an empty result dictionary; no checks run.
      /// </summary>
      public override bool TestPrerequisities(out Dictionary<int, string> testResults) {
         testResults = new Dictionary<int, string>();
         return true;
      }

      public override string GetDriverID() {
         return "00013440-10A3-11DF-9845-429656D89593";
      }

      /// <summary>
      /// Returns 0 with an empty error string. The catch branch would log the exception text, copy
      /// it to error and return the current error_code.
      /// </summary>
      public override int InitializeDriverInstance(out String error) {
         error = "";
         int error_code = 0;
         try {
            error_code = 1;
            error_code = 2;
         } catch (Exception ex) {
            Utilities.LogWriter.LogSystem(ex.ToString());
            error = ex.ToString();
            return error_code;
         }
         return 0;
      }
   }

   /// <summary>
   /// Every member of this editor throws NotImplementedException, so callers of the instance from
   /// GetSettingsEditor cannot load, save or query state through it.
   /// </summary>
   public class SettingsEditorPlaceholder : ISSPlugin.ISSSettingsEditor {
      #region ImplementInterface ISSSettingsEditor

      public event EventHandler OnStateChange;

      public object Save() {
         throw new NotImplementedException();
      }

      public void Load(object settings) {
         throw new NotImplementedException();
      }

      public bool IsEdited() {
         throw new NotImplementedException();
      }

      public bool IsValidSaveState() {
         throw new NotImplementedException();
      }
      #endregion
   }

   /// <summary>
   /// The placeholder for editing plugin-specific options.
   /// </summary>
   public class EditorPlaceholderMac : ISSPlugin.ISSEditor {
      #region Member Variables

      #region Event Handler

      public event EventHandler OnStateChange;
      #endregion
      #endregion

      #region ISSEditor Members

      public void Load(object trigger) {
         throw new NotImplementedException();
      }

      public object Save() {
         throw new NotImplementedException();
      }

      public bool IsValidSaveState() {
         throw new NotImplementedException();
      }

      #endregion
   }
}
