/*
 * Writes lines to the console only while WriteToSystemLog is true, and it starts false. Each
 * overload builds its message with string.Format, then prints the fixed prefix, the current local
 * time and the message, separated by spaces. Formatting happens inside the check, so calls made
 * while output is off do no formatting work.
 */
using System;

using Microsoft.Win32;

namespace Utilities
{
  public static class SystemOutput
  {
    private static bool _writeToSystemLog = false; 
    private static string _prefix = "RenmeRia";
    public static bool WriteToSystemLog { get { return _writeToSystemLog; } set { _writeToSystemLog = value; } }
    public static void WriteLine(object item)
    {
      if (_writeToSystemLog)
      {
        // A null item throws NullReferenceException here, but only while output is enabled.
        Console.WriteLine(string.Format("{0} {1} {2}", _prefix, DateTime.Now.ToString(), item.ToString()));
      }
    }
    /// <summary>
    /// For one, two or three arguments the compiler picks the fixed-arity overloads below over this
    /// params one, so this serves other counts and explicit arrays.
    /// </summary>
    public static void WriteLine(string s, params object[] p)
    {
      if (_writeToSystemLog)
      {
        Console.WriteLine("{0} {1} {2}", _prefix, DateTime.Now.ToString(), string.Format(s, p));
      }
    }

    public static void WriteLine(string s, object arg0)
    {
      if (_writeToSystemLog)
      {
        Console.WriteLine("{0} {1} {2}", _prefix, DateTime.Now.ToString(), string.Format(s, arg0));
      }
    }

    public static void WriteLine(string s, object arg0, object arg1)
    {
      if (_writeToSystemLog)
      {
        Console.WriteLine("{0} {1} {2}", _prefix, DateTime.Now.ToString(), string.Format(s, arg0, arg1));
      }
    }

    public static void WriteLine(string s, object arg0, object arg1, object arg2)
    {
      if (_writeToSystemLog)
      {
        Console.WriteLine("{0} {1} {2}", _prefix, DateTime.Now.ToString(), string.Format(s, arg0, arg1, arg2));
      }
    }

  }
}
