// Stand-in for the TurboActivate licensing service wrapper (compiled into the programs that
// call it). It always refuses: no trial days, never activated, every product key invalid.
namespace BatchPDFCommand.Main.Authorization
{
	public static class TurboActivate
	{
		public static string VersionGUID;

		/// <summary>Reads no data file; nothing it holds could grant a licence.</summary>
		public static void PDetsFromPath(string filename)
		{
		}

		public static void UseTrial()
		{
		}

		public static int TrialDaysRemaining()
		{
			return 0;
		}

		public static bool IsActivated()
		{
			return false;
		}

		public static bool IsProductKeyValid()
		{
			return false;
		}

		public static string GetPKey()
		{
			// No key is ever saved.
			return null;
		}

		public static bool CheckAndSavePKey(string productKey)
		{
			return false;
		}

		public static void Activate()
		{
			throw new InternetException();
		}

		public static void Deactivate(bool eraseProductKey)
		{
			throw new NotActivatedException();
		}
	}

}
