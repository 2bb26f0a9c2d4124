/*
 * Checks a server for a newer application version and opens the downloads page. ForceVersionCheck
 * downloads a dotted version string, parses it into integers and compares it with the running
 * assembly's version, raising OnUpdateAvailable when the server's is greater and, if asked,
 * OnNoUpdateAvailable otherwise. A single instance is reached through Instance.
 */
using System;
using System.Reflection;
using System.IO;
using System.Net;
using System.Configuration;

namespace RenmeRia
{
	public class UpdateController
	{
		/// <summary>
		/// Private so that Instance is the only way to get the object.
		/// </summary>
		private UpdateController()
		{
		}
        
		// The server of the version file and the downloads page: the update_server setting in RenmeRia.exe.config.
		public static string UpdateServer = ConfigurationManager.AppSettings["update_server"] ?? "http://127.0.0.1";
		static string ServerAddress { get { return UpdateServer + "/SSEngineUpdates/mac_version.txt"; } }
		static string UpdateAddress { get { return UpdateServer + "/support/downloads"; } }

		static readonly UpdateController _Instance = new UpdateController();

	    public static UpdateController Instance
	    {
		    get { return _Instance; }
	    }
        

		public event EventHandler OnUpdateAvailable;
		public event EventHandler OnNoUpdateAvailable;

		public void ForceVersionCheck(Boolean showNoUpdates)
		{
			var serverVersion = GetServerVersion();

			// A failed download or parse yields an empty array, so fewer than four parts ends the
			// check with no event, even when showNoUpdates is true.
			if (serverVersion.Length < 4)
				return;

			var currentVersion = ParseVersionString(Assembly.GetExecutingAssembly().GetName().Version.ToString());

			if (CompareVersions(serverVersion, currentVersion) > 0)
			{
				RaiseNewVersionAvailable();
			}
			else
				if (showNoUpdates)
					RaiseNoUpdatesAvailable();
		}




		private void RaiseNewVersionAvailable()
		{
			if (OnUpdateAvailable != null)
				OnUpdateAvailable(this, EventArgs.Empty);
		}

		public void RaiseNoUpdatesAvailable()
		{
			if (OnNoUpdateAvailable != null)
				OnNoUpdateAvailable(this, EventArgs.Empty);
		}

		private Int32[] GetServerVersion()
		{
			StreamReader reader = null;
			String serverVersion = String.Empty;
			Int32[] retval = new Int32[0];

			try
			{
				var webClient = new WebClient();
				// The random query value gives each request a different URL, so caches do not
				// serve an old copy.
				var stream = webClient.OpenRead(ServerAddress + "?rand=" + new Random().Next());

				reader = new StreamReader(stream);
				serverVersion = reader.ReadToEnd();
				// Any exception, including a non-numeric part, is swallowed and leaves retval
				// empty.
				retval = ParseVersionString(serverVersion);
			}
			catch
			{
			}
			finally
			{			    
				if (reader != null)
					reader.Close();
			}

			return retval;
		}

		private Int32[] ParseVersionString(String versionString)
		{
			var parsedVersionString = versionString.Split('.');
			var retval = new Int32[parsedVersionString.Length];

			for (var i = 0; i < parsedVersionString.Length; i++)
				retval[i] = Int32.Parse(parsedVersionString[i]);

			return retval;
		}

		// Positivo si v1 > v2
        // Negativo si v1 < v2
        // 0 si v1 == v2
		private Int32 CompareVersions(Int32[] v1, Int32[] v2)
		{
			// A longer array counts as greater before any values are compared: 1.0.0.0.1 beats
			// 2.0.0.0.
			if (v1.Length > v2.Length) return 1;
			if (v1.Length < v2.Length) return -1;
			
			for(var i = 0; i < v1.Length; i++)
			{
				if (v1[i] > v2[i])
					return 1;
				else
					if (v1[i] < v2[i])
						return -1;
			}

			return 0;
		}
        
		public void OpenUpdateInBrowser()
		{
			System.Diagnostics.Process.Start(UpdateAddress);
		}		
	}
}
