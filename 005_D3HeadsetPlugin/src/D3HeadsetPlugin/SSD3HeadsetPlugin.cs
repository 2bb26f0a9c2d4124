/*
 * Connects the headset to the host's plugin framework, where the detector is the only working
 * part. The detector is built over the shared driver instance, and the headset kind is set by
 * whether the device ID contains "_8888". Both editors return null, prerequisite testing passes
 * with an empty result map, and driver setup reports 0 with an empty error.
 */
using System;
using ISSPlugin;
using PluginAbstract;
using System.Collections.Generic;
using D3HeadsetPlugin.D3;

namespace D3HeadsetPlugin
{
	public class SSD3HeadsetPlugin : SSAbstractPlugin
	{
		public SSD3HeadsetPlugin()
		{
		}

		public override ISSEditor GetEditor()
		{
			return null;
		}

		public override ISSDetector GetDetector()
		{
			return new D3HeadsetDetector((ISSDriverWrapper)DriverInstance, DeviceID.Contains("_8888"));
		}

	    public override bool TestPrerequisities(out Dictionary<int, string> testResults)
	    {
	        testResults = new Dictionary<int, string>();
            GetEditor();
            return true;
	    }

	    public override ISSSettingsEditor GetSettingsEditor()
		{
		    return null;
		}

		public override string GetDriverID()
		{
		    // Fixed identifier returned for this driver on every call.
		    return "00013440-10A3-11DF-9845-429656D89593";
		}

		public override int InitializeDriverInstance(out string error)
		{
		    error = string.Empty;
		    return 0;
		}
	}
}
