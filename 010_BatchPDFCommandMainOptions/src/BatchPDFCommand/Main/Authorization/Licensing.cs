/*
 * Wraps the TurboActivate licensing calls that gate the program. A static constructor prepares the
 * library once, and read-only properties report trial and activation state. Activate and
 * Deactivate report outcomes through caller-supplied success and error callbacks, with overloads
 * that write to the console by default. The exception types at the end each fix one message on a
 * shared TurboActivateException base.
 */
using System;
using System.IO;
using BatchPDFCommand.Core;

namespace BatchPDFCommand.Main.Authorization
{
    internal static class Licensing
    {
        /// <summary>
        /// Runs once, before the first access to any Licensing member, so every property and method
        /// sees the version set, the data file loaded from beside the executing assembly, and the
        /// trial started.
        /// </summary>
        static Licensing()
        {
            TurboActivate.VersionGUID = "YOUR_VERSION_GUID";
            string datFile = GetTurboActivateFilePath();

            TurboActivate.PDetsFromPath(datFile);
            
            TurboActivate.UseTrial();
        }

        public static bool IsLicensed
        {
            get
            {
                // && binds tighter than ||, so a copy counts as licensed while trial days remain,
                // or once the key is valid and the copy is activated; for example, 0 trial days
                // with a valid but unactivated key gives false.
                return TrialDaysRemaining > 0 || IsProductKeyValid && IsActivated;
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
            get
            {
                // An activated copy shows no trial notice; otherwise a count of 12 gives "12 days
                // remaining..." and a count of zero gives the expiry message.
                if (IsActivated)
                {
                    return string.Empty;
                }

                return TrialDaysRemaining > 0
                    ? TrialDaysRemaining + " days remaining for trial of Batch PDF Command"
                    : "Trial of Batch PDF Command expired. You can purchase a license from http://store.example/BuyNow.aspx?product=bpc";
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

        public static void Activate(string productKey)
        {
            Action<string> successHandler = Console.WriteLine;
            Action<string> errorHandler = Helper.WriteErrorToConsole;
            Activate(productKey, successHandler, errorHandler);
        }

        public static void Activate(string productKey, Action<string> successHandler, Action<string> errorHandler)
        {
            // The key is checked before any activation attempt; a rejected key goes straight to
            // the error handler with the key quoted, and Activate is never called.
            bool avail = TurboActivate.CheckAndSavePKey(productKey);

            if (avail)
            {
                try
                {
                    TurboActivate.Activate();
                    successHandler("Activation is successful. You can enjoy the full functionalities of Batch PDF Command now.");
                }
                catch (Exception ex)
                {
                    // Only the exception message is shown here, while Deactivate reports the whole
                    // exception text.
                    errorHandler("The activation failed due to error: \n" + ex.Message);
                }
            }
            else
            {
                errorHandler("The specified product key \"" + productKey + "\" is invalid");
            }
        }

        private static string GetTurboActivateFilePath()
        {
            string assemblyDirectory = MiscUtils.GetExecutingAssemblyDirectory();
            return Path.Combine(assemblyDirectory, "TurboActivate.dat");
        }

        public static void Deactivate()
        {
            Action<string> successHandler = Console.WriteLine;
            Action<string> errorHandler = Helper.WriteErrorToConsole;
            Deactivate(successHandler, errorHandler);
        }

        public static void Deactivate(Action<string> successHandler, Action<string> errorHandler)
        {
            // Deactivation is refused with an error message when the copy is not activated, so no
            // TurboActivate call is made in that case.
            if (IsActivated)
            {
                try
                {
                    TurboActivate.Deactivate(false);
                    successHandler("Deactivation successful");
                }
                catch (Exception ex)
                {
                    // Concatenating ex uses Exception.ToString, so the text includes the exception
                    // type and stack trace.
                    errorHandler("Deactivation failed: " + ex);
                }

            }
            else
            {
                errorHandler("Error: unable to deactivate when the copy is not activated");
            }
        }
    }

    public class COMException: TurboActivateException
    {
        public COMException(): base("CoInitializeEx failed. Re-enable Windows Management Instrumentation (WMI) in your group policy editor or reset the local group policy to the default values. Contact your system admin for more information.")
        {
        }
    }

    public class PkeyRevokedException: TurboActivateException
    {
        public PkeyRevokedException(): base("The product key has been revoked.")
        {

        }
    }

    public class InternetException: TurboActivateException
    {
        public InternetException(): base("Connection to the server failed.")
        {
            
        }
    }

    public class NotActivatedException: TurboActivateException
    {
        public NotActivatedException(): base("The product needs to be activated.")
        {
            
        }
    }

    public class TrialExtUsedException: TurboActivateException
    {
        public TrialExtUsedException(): base("The trial extension has already been used.")
        {
            
        }
    }

    public class TrialExtExpiredException: TurboActivateException
    {
        public TrialExtExpiredException(): base("The trial extension has expired.")
        {
            
        }
    }

    /// <summary>
    /// Base for the fixed-message exceptions above; it only forwards the message to Exception.
    /// </summary>
    public class TurboActivateException: Exception
    {
        public TurboActivateException(string message): base(message)                                                                        
        {
            
        }
    }
}
