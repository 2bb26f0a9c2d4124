/*
 * Serves as the plugin entry point: it supplies a MouseDetector and no editors, and reports
 * prerequisites as met with an empty result set. It lazily builds a single DriverWrapper around
 * the base class's driver instance for detectors to share.
 */
using System.Collections.Generic;
using PluginAbstract;
using ISSPlugin;
using Utilities;

namespace WoWGoldPlugin
{
    public class Plugin : SSAbstractPlugin
    {
        private DriverWrapper _wrapper;

        public Plugin () : base()
		{
		}

        public override ISSEditor GetEditor()
        {
            return null;
        }

        public override ISSDetector GetDetector()
        {
            return new MouseDetector(DriverHWID,this);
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

		public override string GetDriverID ()
		{
			return "00013440-10A3-11DF-9845-429656D89593";
		}

        public ISSDriverWrapper ZEngineDriverInstance
        {
            get
            {
                return (ISSDriverWrapper)this.driverInstance;
            }
		}

        public override int InitializeDriverInstance(out string error)
        {
            error = string.Empty;
            return 0;
        }

        internal DriverWrapper GetDriverWrapper()
        {
            // If the driver instance is still null, null is returned and nothing is cached, so a
            // later call tries again. Once built, the same wrapper is returned on every call.
            if (_wrapper == null)
            {
                if (ZEngineDriverInstance == null)
                {
                    return null;
                }
                _wrapper = new DriverWrapper(ZEngineDriverInstance, DeviceID);

            }
            return _wrapper;
        }
    }
}
