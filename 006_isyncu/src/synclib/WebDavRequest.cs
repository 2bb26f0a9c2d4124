/*
 * Wraps WebDAV calls over HttpWebRequest. An instance sends one prepared request and returns its
 * body as text. The static helpers other than test_get all end up in the long web_any overload,
 * which streams an upload from a local file or an XML body and then either writes the response to
 * a temporary file that replaces the target, or collects it as XML text. Progress callbacks get a
 * byte count per chunk and, on a request failure, the negated running total. The static
 * timeout_disabled flag, once set by disable_timeouts, applies to every later web_any call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;
using System.Web;
using FenneRo;
using synclib;

namespace synclib {
	// ---------------------------------------------
	public class WebDavRequest {
		/// <summary>
		/// Milliseconds. It is the whole timeout for instance requests; web_any assigns it but
		/// replaces it at once with a size-based value.
		/// </summary>
		private static int TIMEOUT = 10000;
		/// <summary>
		/// One-way switch: nothing shown resets it, and while true web_any makes the read/write
		/// timeout infinite.
		/// </summary>
		private static bool timeout_disabled = false;

		/// <summary>
		/// Public so a caller can adjust the request (headers, body) before calling GetResponse.
		/// </summary>
		public WebRequest theRequest;
		HttpWebResponse theResponse;

		//throws exception && (WebException we)
		public WebDavRequest (string url, string method, string user, string pass) {
			// The Uri constructor throws on a malformed url before any request exists; the parsed
			// path is only logged.
			Uri uri = new Uri(url);
			clib.imsg("bob abs {0}", uri.AbsolutePath);

			theRequest = WebRequest.Create(url);
			theRequest.Method=method;

			// The password is masked in the log while the user name is written in clear.
			clib.imsg ("webdav request user={0} pass={1}", user, "***");
			NetworkCredential cred = new NetworkCredential (user, pass);

			theRequest.Credentials = cred;
			theRequest.Timeout = TIMEOUT;
		}
		// -----------------------
		//throws exception
		public string GetResponse (out HttpStatusCode code) {
			// The code starts as OK and becomes the real status on success. A protocol error with
			// a response gives the server's status (e.g. 404); any other WebException (timeout,
			// name resolution) is reported as BadRequest. Because the return is either the body or
			// the exception message, callers must check code to tell them apart. Other exception
			// types propagate.
			code = HttpStatusCode.OK;
			try {
				theResponse = (HttpWebResponse) theRequest.GetResponse ();
				code = theResponse.StatusCode;

				// Disposes the response after the body is read, so theResponse afterwards refers
				// to a closed response.
				using (theResponse) {
					StreamReader sr = new StreamReader (theResponse.GetResponseStream ());
					return sr.ReadToEnd ();
				}
			}
			catch (WebException we) {
				if (we.Status==WebExceptionStatus.ProtocolError && we.Response!=null) {
					HttpWebResponse rsp = (HttpWebResponse)we.Response;
					code=rsp.StatusCode;
				}
				else {
					code=HttpStatusCode.BadRequest;
				}
				// Closing the error response releases its connection for reuse.
				if (we.Response!=null)
					we.Response.Close();

				clib.imsg ("http get failed {0}", we.Message);
				return we.Message;
			}
		}

		public static void disable_timeouts() {
			timeout_disabled = true;
		}

		/// <summary>
		/// Receives the byte count of each chunk; returning false asks to cancel the upload or file
		/// download. web_any also calls it with a negative total to take back counted bytes after a
		/// failure.
		/// </summary>
		public delegate bool Progress(long x);

		// ---------------------------------------
		public static bool web_any (string method, string url, string sendfname, string getfname, string user, string pass, out string result, Progress prog, string locktoken, long wantsize) {
			string fake;
			// No Destination header, XML body, XML result or extra headers; the XML output is
			// thrown away.
			return web_any (method, url, sendfname, getfname, user, pass, out result, prog, null, DateTime.Now, null, out fake, false, null, locktoken, wantsize);
		}

		// ------------
		public static bool web_any (string method, string url, string sendfname, string getfname, string user, string pass, out string result, Progress prog, string newname, DateTime modified, string sendxml, out string getxml, bool returnxml, List<string> headers, string locktoken, long wantsize) {
			// Returns true only when the request and the local handling succeeded, any size check
			// passed, and neither cancel nor exit was flagged. result carries the status text or
			// an error message.
			DateTime start = DateTime.Now;
			long prog_total = 0;
			bool cancel = false;
			result = "";
			int timeout=0;
			bool dav_response = false;

			getxml = "";
			bool all_ok = true;

			HttpWebRequest request=null;
			try {
				Uri uri = new Uri(url);
				// The connection limit applies to this host's service point, while
				// MaxServicePointIdleTime is process-wide and affects every service point.
				ServicePoint sp = ServicePointManager.FindServicePoint(uri);
				sp.ConnectionLimit=10;
				ServicePointManager.MaxServicePointIdleTime = 10000; // added 6oct2009 never used maybe connection alone

				clib.imsg("web_any, method {0} {1}", method, url);
				int len;
				// One 1000-byte buffer is reused for upload, file download and XML reading.
				byte[] buffer = new byte[1000];
				long size = 0;

				request = (HttpWebRequest) WebRequest.Create(url);
				request.UnsafeAuthenticatedConnectionSharing = true;  // added tues 13nov 2007

				if (sendfname != null) {
					clib.imsg("sendfname: created request thing {0}", sendfname);
				}

				request.Method = method;
				if (sendfname != null)
					size = clib.file_size(sendfname);

				request.Timeout = TIMEOUT;  // changed wed 8sep2021
			  // 20 s plus 1 s per whole 100000 bytes, then 30 s more for any upload. E.g.
			  // 2,500,000 bytes: 2,500,000/100000 = 25, so 20000+25000+30000 = 75000 ms; a
			  // 150,000-byte file gives 20000+1000+30000 = 51000 ms.
			  request.Timeout = (int)(20000 + size / 100000L * 1000);  // added fri 22nov2019
        if (size > 0) request.Timeout = request.Timeout + 30000;
				clib.imsg("Timeout for web request set to {0} seconds", request.Timeout / 1000);
				// Seconds, kept only for the WebException log message.
				timeout=request.Timeout/1000;
				// The computed value limits each read or write stall, while Timeout -1 removes the
				// overall limit on GetRequestStream and GetResponse, so large transfers are not
				// cut off by total duration.
				request.ReadWriteTimeout = request.Timeout;
				request.Timeout = -1; // added tues 13nov 2007, was 20000

if (timeout_disabled) request.ReadWriteTimeout = -1; // added test sat 8dec2018

				// After the first successful authentication, credentials are sent with later
				// requests to the same URI without waiting for a challenge.
				request.PreAuthenticate = true;

				if (headers != null) {
					foreach (string hdr in headers) {
						// Each entry must be a complete "Name: value" string; Headers.Add throws
						// on a malformed one, which the generic catch turns into a failure.
						request.Headers.Add(hdr);
					}
				}

				if (locktoken != null && locktoken.Length > 0) {
					// WebDAV If header, e.g. token "opaquelocktoken:abc" becomes "If:
					// (<opaquelocktoken:abc>)", letting the server accept changes to a locked
					// resource.
					request.Headers.Add (string.Format ("If: (<{0}>)", locktoken));
				}

				foreach (string hdr in request.Headers) {
					clib.imsg("REQUEST_HEADER {0} {1}", hdr, request.Headers[hdr]);
				}

				if (sendfname != null) {
					 clib.imsg("sendfname: created request thing {0}", sendfname);
				}

				// added mon 25nov2013 to see if ms sharepoint lets us upload files again
				request.UnsafeAuthenticatedConnectionSharing = true;

				// Set for every method, XML bodies included.
				request.ContentType = "application/octet-stream";
				if (newname != null)
					request.Headers.Add ("Destination", newname);
				if (sendfname != null) {
					// put your file.
					FileInfo info = new FileInfo(sendfname);
					// Must equal the bytes written to the request stream. It stays 0 when there is
					// no file, and an XML body overrides it below.
					request.ContentLength = info.Length;
				}
				else {
					request.ContentLength = 0;
				}

				NetworkCredential cred = new NetworkCredential (user, pass);
				request.Credentials = cred;

				if (sendfname != null) {		// PUT
					// get around Chrispcom timeouts if file is bigger than 10,000
					if (clib.file_size(sendfname) > 10000)
						request.AllowWriteStreamBuffering = false;

					clib.imsg ("sendfname: getresponse getstream: {0}", sendfname);

					// Upload loop. prog is called before each write; a false return or an exit
					// request aborts the request after that chunk is written, and the following
					// GetResponse then throws into the WebException handler.
					using (Stream st = request.GetRequestStream ()) {
						using (FileStream input = File.Open(sendfname, FileMode.Open, FileAccess.Read, FileShare.Read)) {
							while (true) {
								// Reset per chunk, so the logged Idle time is measured from the
								// start of the last chunk, not of the whole request.
								start = DateTime.Now;

								len = input.Read(buffer, 0, 1000);
								if (len <= 0) {
									break;
								}
								if (prog != null) {
									prog_total += len;
									if (!prog (len))
										cancel=true;
								}
								st.Write(buffer, 0, len);

								if (clib.is_exit() || cancel) {
									request.Abort ();
									break;
								}
							}
							input.Close();
						}

						st.Close();
					}
				}
				else if (sendxml != null) {
					// ContentLength must be set to the real byte count before GetRequestStream is
					// called.
					byte[] buf = clib.string_to_byte (sendxml);
					request.ContentLength = buf.Count();

					Stream st = request.GetRequestStream ();
					st.Write (buf, 0, buf.Count());
					st.Close();
				}

				if (sendfname != null) {
					clib.imsg ("sendfname: getresponse called: {0}", sendfname);
				}

				// exception is thrown here when server returns bad status
				HttpWebResponse response = (HttpWebResponse) request.GetResponse();
				// Reached only for success statuses; an error status makes GetResponse throw
				// WebException, handled by the outer catch.
				HttpStatusCode status = response.StatusCode;

				string s = response.GetResponseHeader ("DAV");
				// A DAV header marks a WebDAV server; dav_response only decides whether failure
				// messages add the "Not a dav server?" hint.
				if (s!= null && s.Length > 0) {
					clib.imsg ("Dav response {0}", s);
					dav_response = true;
				}

				if (sendfname != null) {
					clib.imsg ("sendfname: getresponse worked: {0}", sendfname);
				}

				try	{
					if (getfname != null) {
						Stream input = response.GetResponseStream();

						// Downloads go to a temporary name so an interrupted or wrong-sized
						// transfer never replaces the existing local file.
						string tempfile = getfname + clib.isyncu_temp();
						FileStream output  = File.Open (tempfile,  FileMode.Create, FileAccess.Write, FileShare.None);

						while (true) {
							len = input.Read(buffer, 0, 1000);
							clib.imsg ("READ={0} TOTAL={1}", len, prog_total);
							if (len <= 0) {
								break;
							}

							if (prog != null) {
								if (!prog (len))
									cancel=true;
								prog_total += len;
							}

							output.Write (buffer, 0, len);
							if (clib.is_exit() || cancel) {
								break;
							}
						}
						output.Close ();

						clib.imsg ("And rename temporary file to real file now it's arrivfed {0}", getfname);
						// Size check only when wantsize is positive. E.g. wantsize 5000 and 4800
						// bytes received: the temporary file is deleted, all_ok is false and
						// getfname is untouched.
						if (wantsize > 0 && wantsize != clib.file_size(tempfile)) {
							clib.imsg ("File was the wrong size, so removed it {0} {1} {2}", wantsize,  clib.file_size(tempfile), tempfile);
							File.Delete (tempfile);
							all_ok = false;
						}

						// if local file should be changed
						if (all_ok && !cancel)
							if (! clib.is_exit()) {
								// Delete first because File.Move throws when the destination
								// exists; File.Delete does not throw when the file is missing.
								File.Delete (getfname);
								File.Move  (tempfile, getfname);
							}
						input.Close();
					}

					// Reads the same response stream as text; lock_path uses this with no getfname
					// so the lock reply reaches the caller. The progress return value is ignored
					// here.
					if (returnxml) {
						Stream sr = response.GetResponseStream();
						try {
							string tempfile = getfname + clib.isyncu_temp();

							StringBuilder sb = new StringBuilder();
							while (true) {
								len = sr.Read(buffer, 0, 1000);
								if (len <= 0) {
									break;
								}

								if (prog!=null)
									prog (len);
								sb.Append (clib.byte_to_string (buffer, len), 0, len);
							}
							getxml = sb.ToString();
							sr.Close();
						}
						finally
						{
							if (sr != null) sr.Dispose();
						}
					}

					response.Close();
				} catch (Exception wr) {
					clib.imsg ("Exception in web_any {0}", wr.Message);

					if (sendfname != null) {
						clib.imsg ("Exception: sending {0} {1}", sendfname, wr.Message);
					}

					result = "Local: Could not create local file " + getfname + " " + wr.Message;
					if (request != null)
						request.Abort();

					return false;
				}

				// Enum name of the status followed by the idle time, e.g. "Created" plus "Idle
				// time ...".
				result = status.ToString () + string.Format ("Idle time {0}", start.Subtract (DateTime.Now));
				clib.imsg ("return string {0}", result);

				if (sendfname != null) {
					clib.imsg ("sendfname: finished completely {0}", sendfname);
				}
			}
			catch (WebException we) {
				// Set true first and cleared only when an error response exists without a DAV
				// header, so the hint is appended only when a server answered without WebDAV;
				// timeouts and connection failures get no hint.
				dav_response = true;
				clib.imsg ("webexception in web_any" + string.Format ("Idle time {0}", start.Subtract (DateTime.Now)));

				if (sendfname != null) {
					clib.imsg ("Exception: sending2 {0} {1}", sendfname, we.Message);
				}

				HttpWebResponse rsp = (HttpWebResponse)we.Response;
				if (rsp != null) {
					try {
						StreamReader sr = new StreamReader (rsp.GetResponseStream (), Encoding.UTF8);
						if (sr!= null) {
							string s = sr.ReadToEnd ();
						}
						string r = rsp.GetResponseHeader ("DAV");
						if (r == null || r.Length == 0)
							dav_response = false;
					} catch (Exception ex) {
						clib.imsg ("Exception in webexception {0} {1}", ex.Message, ex.ToString());
					}
				}
				clib.imsg ("Idle time {0}, timeout was {1}", start.Subtract (DateTime.Now), timeout);
				result = we.Message;
				if (!dav_response)
					result = result + " Not a dav server? Be sure to use the correct port or suffix to the webdav service, e.g. http://your.server/webdav";
				clib.imsg ("web failed {0}", result);
				if (request != null)
					request.Abort();

				if (prog != null) {
					clib.imsg ("Send failed so undoing data {0}", prog_total);
					// Negative total lets the caller subtract what it already counted, e.g. 3000
					// bytes reported then a failure gives prog(-3000).
					prog(-prog_total);
				}
				all_ok = false;
			}
			// -----------------
			catch (Exception wr) {
				// dav_response is still false here unless a success response carried a DAV header,
				// so failures before any response get the hint.
				clib.imsg ("exception in web_any {0}", wr.Message);
				if (sendfname != null) {
					clib.imsg ("exception in web_any sending {0} {1}", sendfname, wr.Message);
				}

				result = wr.Message;
				if (!dav_response)
					result = result + " Not a dav server? Be sure to use the correct port or suffix to the webdav service, e.g. http://your.server/webdav";
				clib.imsg ("web failed {0} {1}", wr.Message, wr.ToString());
				if (request != null)
					request.Abort();

				if (prog != null) {
					clib.imsg ("Send failed so undoing data {0}", prog_total);
					prog(-prog_total);
				}
				all_ok = false;
			}
			// ------

			if (clib.is_exit() || cancel)
				return false;

			// Exit or cancel forces false even when the exchange itself succeeded.
			return all_ok;
		}


		public static bool get_file (string url, string fname, string user, string pass, out string result, Progress prog, long wantsize) {
			// wantsize is passed through; 0 or less skips the size check.
			return web_any ("GET", url, null, fname, user, pass, out result, prog, null, wantsize);
		}

		// ---------------

		// -----------------------
		public static bool put_file (string url, string fname, string user, string pass, out string result, Progress prog, string locktoken) {
			// Upload with no expected size check; locktoken lets the PUT pass a lock held by this
			// client.
			return web_any ("PUT", url, fname, null, user, pass, out result, prog, locktoken, 0);
		}

		// ---------------------

		// build_xml(), is used to set date files were modified.
		private static string build_xml(string url, DateTime modified) {
			// PROPPATCH body setting the modification date in HTTP date form. When the
			// bad_modified setting is true the element is renamed to xgetlastmodified so the
			// server ignores it rather than rejecting the request.
			StringBuilder xs = new StringBuilder();
			xs.Append ("<?xml version=\"1.0\" encoding=\"utf-8\" ?>"); // withOUT this line nextcloud server return a processing instruction error
			xs.Append ("<D:propertyupdate xmlns:D=\"DAV:\">");
			xs.Append ("<D:set><D:prop>");

			// 8aug09 cheweb has some bug which insists on producing getlastmodified, even if you send no value, so disable it if the server doesn't behave
			if (Ini.istrue(En.bad_modified)) {
				xs.Append (string.Format ("<D:xgetlastmodified>{0}</D:xgetlastmodified>", modified.ToHttpDate()));
			}
			else {
				xs.Append (string.Format ("<D:getlastmodified>{0}</D:getlastmodified>", modified.ToHttpDate()));
			}
			xs.Append ("</D:prop></D:set>");
			xs.Append ("</D:propertyupdate>");
			return xs.ToString();
		}

		// webdav lock xml, build it
		static string build_lock_xml (string url, string mode, string owner) {
			// Requests an exclusive write lock; the owner is inserted into the XML as given.
			StringBuilder xs = new StringBuilder();
			xs.Append ("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
			xs.Append ("<D:lockinfo xmlns:D=\"DAV:\">");
			xs.Append ("<D:lockscope><D:exclusive/></D:lockscope>");
			xs.Append ("<D:locktype><D:write/></D:locktype>");
			xs.AppendFormat ("<D:owner><D:href>{0}</D:href></D:owner>", owner);
			xs.Append ("</D:lockinfo>\n");

			return xs.ToString();
		}

		// old method to send date
		public static bool put_date (string url, string user, string pass, out string result, Progress prog, DateTime modified, string locktoken) {
			string xmlresponse;
			string s = build_xml (url, modified);
			// PROPPATCH with the date XML as body; the server reply is not returned.
			return web_any ("PROPPATCH", url, null, null, user, pass, out result, prog, null, modified, s, out xmlresponse, false, null, locktoken, 0);
		}

		// -----------------------------------------------
		// ok
		public static bool lock_path (string url, string user, string pass, string mode, out string xmlstring, out string result) {
			// The owner is a URL built from the user name.
			string xml = build_lock_xml (url, mode, "http://owner.url/" + user);
			xmlstring = "";

			// send request
			List<string> headers = new List<string>();
			// Asks the server to hold the lock for 180 seconds.
			headers.Add (string.Format ("Timeout: Second-180"));

			// returnxml is true so the lock reply, which holds the lock token, comes back in
			// xmlstring; the caller must extract the token for later If or UNLOCK headers.
			bool r = web_any ("LOCK", url, null, null, user, pass, out result, null, null, DateTime.Now, xml, out xmlstring, true, headers, null, 0);
			clib.imsg ("LOCK_PATH: RETURNED {0}", xmlstring);
			// pay attention to return code
			return r;
		}

		// -----------------------------------------------
		// ok
		public static bool unlock (string url, string user, string pass, string token, out string result) {
			string xmlresponse;

			List<string> headers = new List<string>();
			// The token goes inside angle brackets, e.g. "Lock-Token: <opaquelocktoken:abc>".
			headers.Add (string.Format ("Lock-Token: <{0}>", token));
			clib.imsg ("SENDING UNLOCK {0}", token);
			return web_any ("UNLOCK", url, null, null, user, pass, out result, null, null, DateTime.Now, null, out xmlresponse, false, headers, null, 0);
		}

		// ---------------------
		public static bool delete_file (string url, string user, string pass, out string result, string locktoken) {
			// DELETE with an empty body; locktoken adds the If header when non-empty.
			return web_any ("DELETE", url, null, null, user, pass, out result, null, locktoken, 0);
		}

		// ---------------
		public static bool rename_file (string url, string url2, string user, string pass, out string result, string locktoken) {
			string r;
			// url2 becomes the Destination header, which the server uses as the new location.
			return web_any ("MOVE", url, null, null,user, pass, out result, null, url2, DateTime.Now, null, out r, false, null, locktoken, 0);
		}

		// ---------------
		public static bool mkcol (string url, string user, string pass, out string result,
				string locktoken) {
			// MKCOL creates a collection at url; it sends no body.
			return web_any ("MKCOL", url, null, null, user, pass, out result, null, locktoken, 0);
		}

		// ===============================================


		public static void test_get (string rest) { // e.g. rest = "http://pip:dip/webdav"
			// credential cache code so we get authentications properly

			Uri uri = new Uri(rest);
			// Credentials apply only to this URI prefix with Digest authentication.
			CredentialCache cache = new CredentialCache();
			cache.Add (uri, "Digest", new NetworkCredential ("someone@mail.example", "madeup"));

			HttpWebRequest request = WebRequest.Create (rest) as HttpWebRequest;
			request.Credentials=cache;
			request.Method="GET";

			try {
				using (HttpWebResponse resp = (HttpWebResponse) request.GetResponse()) {
					StreamReader r = new StreamReader (resp.GetResponseStream());
					// Substring(0,20) throws when the body is shorter than 20 characters; the
					// catch below logs it.
					string data = r.ReadToEnd().Substring (0,20);
					clib.imsg (".");
					System.Threading.Thread.Sleep (20);
				}
			}
			catch (Exception ex) {
				clib.imsg ("EXCEPTION {0}", ex.Message);
			}
			clib.imsg ("request finished");
		}

	}
} //ns
// ===============================================
// ===============================================
