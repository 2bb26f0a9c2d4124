/*
 * Fetches a URL with a user name and password and returns the whole response body as text. The
 * constructor only prepares the request, and GetResponse sends it. Any failure is logged and
 * returned as an empty string, so a caller cannot tell an error from an empty body.
 */
using System;
using System.IO;
using System.Net;

namespace Mylib
{
  internal class WebGetRequest
  {
    private WebRequest theRequest;
    private HttpWebResponse theResponse;

    public WebGetRequest(string url, string user, string pass)
    {
      theRequest = WebRequest.Create(url);
      NetworkCredential credentials = new NetworkCredential(user, pass);
      theRequest.Credentials = credentials;
      // Timeout is in milliseconds, so a request gives up after 20 seconds.
      theRequest.Timeout = 20000;
    }

    public string GetResponse()
    {
      try
      {
        theResponse = (HttpWebResponse)theRequest.GetResponse();
        using (theResponse)
        using (StreamReader sr = new StreamReader(theResponse.GetResponseStream()))
        {
          return sr.ReadToEnd();
        }
      }
      catch (Exception e)
      {
        stat.imsg("could not talk to server {0}", new object[] { e.ToString() });
        return "";
      }
    }
  }
}
