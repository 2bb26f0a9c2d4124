/*
 * Declares Print overloads for a format string with up to five arguments or an object array, but
 * every body is empty, so each call returns at once without output.
 */
namespace Utilities
{
  public class DebugOutput
  {
    public DebugOutput()
    {
    }
    public static void Print(string s) { }
    public static void Print(string s, object o1) { }
    public static void Print(string s, object o1, object o2) { }
    public static void Print(string s, object o1, object o2, object o3) { }
    public static void Print(string s, object o1, object o2, object o3, object o4) { }
    public static void Print(string s, object o1, object o2, object o3, object o4, object o5) { }
    public static void Print(string s, object[] ob) { }
    public static void Print(object[] ob) { }
  }
}
