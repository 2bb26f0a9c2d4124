/*
 * Defines the licensing error types: a base exception that carries a message, and six
 * parameterless subclasses, each with a fixed user-facing text.
 */
using System;

namespace BatchPDFCommand.Main.Authorization
{
	public class COMException : TurboActivateException
	{
		public COMException() :
			base("CoInitializeEx failed. Re-enable Windows Management Instrumentation (WMI) in your group policy editor or reset the local group policy to the default values. Contact your system admin for more information.") {
		}
	}
	
	public class PkeyRevokedException : TurboActivateException
	{
		public PkeyRevokedException() :
			base("The product key has been revoked.") {
		}
	}
	
	public class InternetException : TurboActivateException
	{
		public InternetException() :
			base("Connection to the server failed.") {
		}
	}
	
	public class NotActivatedException : TurboActivateException
	{
		public NotActivatedException() :
			base("The product needs to be activated.") {
		}
	}
	
	public class TrialExtUsedException : TurboActivateException
	{
		public TrialExtUsedException() :
			base("The trial extension has already been used.") {
		}
	}
	
	public class TrialExtExpiredException : TurboActivateException
	{
		public TrialExtExpiredException() :
			base("The trial extension has expired.") {
		}
	}
	
	/// <summary>
	/// Catching this type covers all six subclasses above. Code that catches Exception and reads
	/// Message, as Licensing.Activate does, shows the fixed text.
	/// </summary>
	public class TurboActivateException : Exception {

		public TurboActivateException(string message) : base(message) {
		}
	}
}
