using FenneRo;

namespace Mylib
{
  /// <summary>
  /// Debug log for the Mylib helpers; writes to the shared debug log.
  /// </summary>
  internal static class stat
  {
    public static void imsg(string fmt, params object[] args)
    {
      clib.imsg(fmt, args);
    }
  }
}
