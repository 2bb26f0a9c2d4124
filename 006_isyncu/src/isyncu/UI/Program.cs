/*
 * Entry point of the desktop app: it hooks two crash handlers, sets up visual styles and runs
 * Mainform until its window closes. Exceptions on the UI thread and unhandled exceptions on other
 * threads both go to Mainform.record_crash as the message followed by the full exception text.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace isyncu.UI
{
  internal static class Program
  {
    [STAThread]
    private static void Main()
    {
      // Both handlers are attached before the main form is created.
      Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
      Application.EnableVisualStyles();
      // This must be called before any window is created, which is why it comes before new
      // Mainform().
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new Mainform());
    }

    private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
    {
      Exception ex = e.Exception;
      Mainform.record_crash(ex.Message + ex.ToString());
    }

    private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      Exception ex = e.ExceptionObject as Exception;
      Mainform.record_crash(ex.Message + ex.ToString());
    }
  }
}
