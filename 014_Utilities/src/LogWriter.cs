/*
 * Writes system log lines to a text file through one lazily created writer, reached only by the
 * static LogSystem. Logging is on only if the log folder under the user's Personal folder already
 * exists when the type initializes, and any exception while creating the writer or writing turns
 * it off for the rest of the process. Each writer opens a new file named from its creation time
 * and prefixes every line with the time elapsed since it started.
 */
using System;
using System.IO;
using System.Reflection.Emit;

namespace Utilities
{
  public class LogWriter
  {
    private const string SubFolder = "SteelSeriesSystemLog";

    /// <summary>
    /// Computed once at type initialization; nothing here creates the folder, so it must exist
    /// beforehand for any logging to happen.
    /// </summary>
    private static bool _sysLogIsEnabled = RegSysLogEnabled();

    private static LogWriter _systemLog;
    /// <summary>
    /// Built on the first LogSystem call, which is when the log file is created.
    /// </summary>
    private static LogWriter Sys
    {
      get
      {
        if (_systemLog == null)
          _systemLog = new LogWriter();

        return _systemLog;
      }
    }

    private readonly DateTime _startTime;
    private readonly StreamWriter _streamWriter;

    public LogWriter()
    {
      _startTime = DateTime.Now;
      var fileName = GetUnusedFileName();
      // Creates or overwrites the file; if this throws, the exception reaches the catch in
      // LogSystem and disables logging.
      _streamWriter = new StreamWriter(fileName);
      Log("Start at " + _startTime.ToShortDateString() + " " + _startTime.ToLongTimeString());
    }

    public static string GetLogDirectory()
    {
      var directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      directory = Path.Combine(directory, SubFolder);
      return directory;
    }

    /// <summary>
    /// Produces a path such as "Engine yyyy_MM_dd_HH_mm_ss.txt" inside the log directory, with the
    /// pattern filled in from the current time.
    /// </summary>
    private string GetUnusedFileName() {
        var directory = GetLogDirectory();
        var time = DateTime.Now;
        var timeString = time.ToString("yyyy_MM_dd_HH_mm_ss");

        // to avoid issues with invalid file name chars, replace all invalid chars with dots
        var invalidChars = Path.GetInvalidFileNameChars();
        foreach (var invalidChar in invalidChars)
        {
            timeString = timeString.Replace(invalidChar, '.');
        }
        // also need to replace ':' which is invalid on Windows but valid on Mac since Mac uses different characters for file paths
        timeString = timeString.Replace(":", ".");
        var filename = string.Format("Engine {0}.txt", timeString);
        return Path.Combine(directory, filename);
    }

    public static void LogSystem(string message)
    {
      if(!_sysLogIsEnabled)
        return;

        try
        {
            Sys.Log(message);
        }
        catch
        {
            _sysLogIsEnabled = false; // disable logging when an exception occurs
        }
    }

    private void Log(string message)
    {
      try
      {
        var deltaTime = DateTime.Now.Subtract(_startTime);
        // Elapsed time of 75.25 seconds gives "1:15.250"; seconds and milliseconds are not
        // zero-padded, so 5 ms prints as ".5".
        string stamp = string.Format("{0}:{1}.{2}", (int) Math.Floor(deltaTime.TotalMinutes), deltaTime.Seconds,
                                   deltaTime.Milliseconds);
        _streamWriter.WriteLine("{0}\t{1}", stamp, message);
        // Flushing after every line keeps the file current even if the writer is never closed.
        _streamWriter.Flush();
      }
      catch
      {
        Console.WriteLine("Logging disabled");
        // Clearing the shared flag here makes later LogSystem calls return early.
        _sysLogIsEnabled = false;
      }
    }

    /// <summary>
    /// Checks only whether the log directory exists.
    /// </summary>
    public static bool RegSysLogEnabled()
    {
      if (!Directory.Exists(GetLogDirectory()))
        return false;
      return true;
    }
  }
}
