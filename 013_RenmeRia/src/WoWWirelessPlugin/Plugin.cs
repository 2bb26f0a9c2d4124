using System.Collections.Generic;
using PluginAbstract;
using ISSPlugin;

namespace WoWWirelessPlugin
{
    /// <summary>
    /// The wireless game mouse's plugin: its detector sends the profile's settings to the device
    /// through the engine's driver wrapper. It has no editor of its own (the settings tab edits the
    /// settings).
    /// </summary>
    public class Plugin : SSAbstractPlugin
    {
        public override ISSEditor GetEditor()
        {
            return null;
        }

        public override ISSDetector GetDetector()
        {
            return new MouseDetector((ISSDriverWrapper)this.driverInstance);
        }

        public override bool TestPrerequisities(out Dictionary<int, string> testResults)
        {
            testResults = new Dictionary<int, string>();
            return true;
        }

        public override ISSSettingsEditor GetSettingsEditor()
        {
            return null;
        }

        public override string GetDriverID()
        {
            return "00013440-10A3-11DF-9845-429656D89593";
        }

        public override int InitializeDriverInstance(out string error)
        {
            error = string.Empty;
            return 0;
        }
    }

    /// <summary>
    /// The engine loads a plugin only from an assembly that also holds an editor type.
    /// </summary>
    public class EmptyEditor : ISSEditor
    {
    }
}
