using System;
using System.Text;

namespace FenneRo
{
  /// <summary>
  /// Path and string helpers, used as extension methods and as plain static calls.
  /// </summary>
  public static class stringextensions
  {
    /// <summary>
    /// Joins two path or URL parts with one "/": "a/" and "/b" give "a/b". An empty part gives
    /// the other one.
    /// </summary>
    public static string path_add(this string a, string b)
    {
      if (string.IsNullOrEmpty(b)) return a;
      if (string.IsNullOrEmpty(a)) return b;
      return a.TrimEnd('/') + "/" + b.TrimStart('/');
    }

    /// <summary>
    /// The folder part of a path: "/a/b/c.txt" gives "/a/b".
    /// </summary>
    public static string path_only(this string s)
    {
      int i = s.LastIndexOfAny("/\\".ToCharArray());
      return i < 0 ? "" : s.Substring(0, i);
    }

    public static string trimslash(this string s)
    {
      return s.TrimEnd('/');
    }

    public static byte[] tobyte(this string s)
    {
      return Encoding.UTF8.GetBytes(s);
    }

    /// <summary>
    /// RFC 1123 date, as HTTP headers and WebDAV properties carry it.
    /// </summary>
    public static string ToHttpDate(this DateTime dt)
    {
      return dt.ToUniversalTime().ToString("r");
    }
  }
}
