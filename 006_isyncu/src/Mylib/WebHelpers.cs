using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using FenneRo;

namespace Mylib
{
  public static class WebHelpers
  {
    /// <summary>
    /// Posts the parameters as multipart/form-data and returns the server's response.
    /// </summary>
    public static HttpWebResponse MultipartFormDataPost(string postUrl, string userAgent, Dictionary<string, object> postParameters, string user, string pass)
    {
      string boundary = "----------" + Guid.NewGuid().ToString("N");
      MemoryStream body = new MemoryStream();
      foreach (KeyValuePair<string, object> p in postParameters)
      {
        string part = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, p.Key, p.Value);
        byte[] b = Encoding.UTF8.GetBytes(part);
        body.Write(b, 0, b.Length);
      }
      byte[] end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
      body.Write(end, 0, end.Length);

      HttpWebRequest request = (HttpWebRequest)WebRequest.Create(postUrl);
      request.Method = "POST";
      request.ContentType = "multipart/form-data; boundary=" + boundary;
      request.UserAgent = userAgent;
      if (!string.IsNullOrEmpty(user)) request.Credentials = new NetworkCredential(user, pass);
      request.ContentLength = body.Length;
      using (Stream st = request.GetRequestStream())
      {
        body.WriteTo(st);
      }
      return (HttpWebResponse)request.GetResponse();
    }

    /// <summary>
    /// Downloads url into dest; gotbytes counts up while the download runs.
    /// </summary>
    public static bool get_file(string url, string dest, out int gotbytes, out string err)
    {
      gotbytes = 0;
      err = null;
      try
      {
        WebRequest request = WebRequest.Create(url);
        using (WebResponse resp = request.GetResponse())
        using (Stream input = resp.GetResponseStream())
        using (FileStream output = File.Create(dest))
        {
          byte[] buf = new byte[8192];
          int len;
          while ((len = input.Read(buf, 0, buf.Length)) > 0)
          {
            output.Write(buf, 0, len);
            gotbytes += len;
          }
        }
        return true;
      }
      catch (Exception e)
      {
        err = "Download of " + url + " failed: " + e.Message;
        clib.imsg("get_file {0}", err);
        return false;
      }
    }
  }
}
