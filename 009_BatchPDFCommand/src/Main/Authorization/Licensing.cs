/*
 * Wraps the TurboActivate library in static members. The static constructor sets it up once and
 * starts trial tracking, and the properties query trial days, key validity and activation again on
 * each access. Activate and Deactivate report their outcome as text through caller-supplied
 * handlers, which default to console output.
 */
using System;
using BatchPDFCommand.Core;
using System.IO;

namespace BatchPDFCommand.Main.Authorization
{
	static class Licensing
	{
		/// <summary>
		/// Runs once, before any member is first used, so every property and method below queries a
		/// configured library.
		/// </summary>
		static Licensing()
		{
			TurboActivate.VersionGUID = "YOUR_TURBOACTIVATE_VERSION_GUID";
			
			string newTABPath = GetTurboActivateFilePath();
			TurboActivate.PDetsFromPath(newTABPath);

			TurboActivate.UseTrial();
		}
		
		public static bool IsLicensed 
		{
			get {
				// A positive trial count is enough on its own; otherwise a valid stored key and
				// activation are both required.
				return TrialDaysRemaining > 0 || (IsProductKeyValid && IsActivated);
			}
		}
		
		public static bool IsActivated
		{
			get { return TurboActivate.IsActivated(); }
		}
		
		public static int TrialDaysRemaining 
		{
			get { return TurboActivate.TrialDaysRemaining(); }
		}
		
		public static string TrialNotice 
		{
			get {
				if(IsActivated) return string.Empty;
				
				return TrialDaysRemaining > 0
				? (TrialDaysRemaining + " days remaining for trial of Batch PDF Command")
				: "Trial of Batch PDF Command expired. You can purchase a license from http://shop.example/BuyNow.aspx?product=bpc";
			}
		}
				
		public static bool IsProductKeyValid 
		{
			get { return TurboActivate.IsProductKeyValid(); }	
		}
		
		public static string ProductKey 
		{
			get { return TurboActivate.GetPKey(); }
		}
		
		public static void Activate(string productKey) {
			Activate(productKey, Console.WriteLine, Helper.WriteErrorToConsole);				
		}

		public static void Activate(string productKey, Action<string> successHandler, Action<string> errorHandler) {
			// The key is checked and saved first. Activation is tried only if that succeeds, and
			// any exception it throws becomes an error message instead of propagating.
			bool success = TurboActivate.CheckAndSavePKey(productKey);
		
			if(success) {
				try {
					TurboActivate.Activate();
					successHandler("Activation is successful. You can enjoy the full functionalities of Batch PDF Command now.");					
				}
				catch(Exception ex) {
					errorHandler("The activation failed due to error: \n" + ex.Message);
				}
			} else {
				errorHandler("The specified product key \"" + productKey + "\" is invalid");
			}
			
		}
		
		private static string GetTurboActivateFilePath() {
			string executingAssemblyDirectory = MiscUtils.GetExecutingAssemblyDirectory();
			
			// Path.Combine keeps the ".." segment, so this points into a Resources folder beside
			// the assembly's directory.
			string result = System.IO.Path.Combine(executingAssemblyDirectory, "../Resources/TurboActivate.dat"); 

			return result;
		}

		public static void Deactivate() {
			Deactivate(Console.WriteLine, Helper.WriteErrorToConsole);
		}

		public static void Deactivate(Action<string> successHandler, Action<string> errorHandler) {
			// Only an activated copy is deactivated; otherwise the error handler runs and the
			// library is not called.
			if(IsActivated) {
				try {
					TurboActivate.Deactivate(false);
					successHandler("Deactivation successful");
				}
				catch(Exception ex) {
					errorHandler("Deactivation failed: " + ex);
				}
			} else {
				errorHandler("Error: unable to deactivate when the copy is not activated");				
			}
		}
	}
}
