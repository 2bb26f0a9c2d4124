/*
 * Talks WebDAV to one remote Folder. Every operation joins the folder's URL with a relative path
 * and calls a static WebDavRequest helper with the folder's user and password. Traffic keeps a
 * rough count of the bytes sent and received. lock_exclusive stores the server's lock token in
 * locktoken, and every later changing request carries it; requests sent before a lock carry an
 * empty token. Scan sends a PROPFIND and turns the Multi-Status XML into a Tree of Finfo entries
 * through load_xml_request, find_child and read_xml.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using FenneRo;

namespace synclib
{
  /// <summary>
  /// Traffic counters of a remote, shared by every kind of remote.
  /// </summary>
  internal abstract class Traffic
  {
    /// <summary>
    /// Byte counts since the last get_total call. Each request adds an estimate made of a file or
    /// response size plus a fixed overhead, not a measured count.
    /// </summary>
    protected long tot_in;
    protected long tot_out;

    public long get_total_in()
    {
      // Reading the total also resets it, so each call returns the traffic since the previous
      // call. For example, two uploads of 1000-byte files make get_total_out return 2260, and then
      // 0.
      long total = tot_in;
      tot_in = 0;
      return total;
    }

    public long get_total_out()
    {
      long total = tot_out;
      tot_out = 0;
      return total;
    }
  }

  internal class Remote : Traffic, Iface
  {
    // WebDAV Multi-Status, not named in this framework's HttpStatusCode
    private const HttpStatusCode MultiStatus = (HttpStatusCode)207;

    private static XmlNamespaceManager nsmgr;
    /// <summary>
    /// Fixed number of bytes added in each direction for every request, on top of any file or
    /// response size.
    /// </summary>
    private int HTTP_OVERHEAD = 130;
    private Folder f = null;
    /// <summary>
    /// Empty until lock_exclusive succeeds. It is then passed as the lock token on uploads, date
    /// changes, deletes, folder creation and renames.
    /// </summary>
    public string locktoken = "";

    public Remote(Folder f)
    {
      this.f = f;
    }

    public string get_locktoken()
    {
      return locktoken;
    }

    public static void init()
    {
      // Applies to the whole process, because the callback is set on ServicePointManager, so it
      // covers every HTTPS connection made through it and not only this remote's.
      ServicePointManager.ServerCertificateValidationCallback = ValidateRemoteCertificate;
    }

    private static bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors policyErrors)
    {
      // Accepts a server certificate only when the framework reported no policy errors for it.
      return policyErrors == SslPolicyErrors.None;
    }

    public void cleanup()
    {
    }

    public void create_path(string rmtpath)
    {
      // Creates each parent collection of rmtpath in turn with MKCOL and skips the last part,
      // which is the file itself. For example, "a/b/c.txt" sends MKCOL for url/a and then url/a/b.
      // Results are not checked, so a folder that already exists does not stop the loop.
      string[] parts = rmtpath.Split("/".ToCharArray());
      string path = f.url;
      string result;
      clib.imsg("split of rmtpath got {0} parts {1}", parts.Count(), rmtpath);
      for (int i = 0; i < parts.Count() - 1; i++)
      {
        path = stringextensions.path_add(path, parts[i]);
        clib.imsg("mkcol: Creating path on remote server {0}", path);
        WebDavRequest.mkcol(path, f.user, f.pass, out result, locktoken);
      }
    }

    public bool upload(string lclpath, string rmtpath, out string reason, WebDavRequest.Progress prog)
    {
      reason = "none";
      string url = stringextensions.path_add(f.url, rmtpath);
      clib.imsg("Put {0} to {1}, user={2} pass={3}", lclpath, url, f.user, "***");
      bool ok = WebDavRequest.put_file(url, lclpath, f.user, f.pass, out reason, prog, locktoken);
      // Traffic is counted whether or not the put succeeded, and the retry below adds none.
      tot_out += clib.file_size(lclpath) + HTTP_OVERHEAD;
      tot_in += HTTP_OVERHEAD;
      if (!ok)
      {
        clib.imsg("webdavrequest: put failed  {0}", reason);
        // In WebDAV, a 409 Conflict on PUT means a parent collection is missing. The parents are
        // therefore created and the put is tried once more.
        if (reason.Contains("(409)"))
        {
          create_path(rmtpath);
          ok = WebDavRequest.put_file(url, lclpath, f.user, f.pass, out reason, prog, locktoken);
        }
      }
      clib.imsg("ret {0} reason {1}", ok, reason);
      return ok;
    }

    public bool set_date(string rmtpath, DateTime dt, out string reason)
    {
      string url = stringextensions.path_add(f.url, rmtpath);
      return WebDavRequest.put_date(url, f.user, f.pass, out reason, null, dt, locktoken);
    }

    public bool download(string rmtpath, string lclpath, out string reason, Folder f, WebDavRequest.Progress prog, long sizewanted)
    {
      // Uses the Folder passed in, not this remote's own f, for the URL and credentials. No lock
      // token is sent for the read.
      string url = stringextensions.path_add(f.url, rmtpath);
      clib.imsg("remote.download {0} to {1}", url, lclpath);
      clib.create_path_if(lclpath);
      bool ok = WebDavRequest.get_file(url, lclpath, f.user, f.pass, out reason, prog, sizewanted);
      tot_out += HTTP_OVERHEAD;
      // Incoming bytes are taken from the size of the local file after the download, however it
      // ended.
      tot_in += clib.file_size(lclpath) + HTTP_OVERHEAD;
      return ok;
    }

    public bool delete(string rmtpath, out string result)
    {
      string url = stringextensions.path_add(f.url, rmtpath);
      clib.imsg("delete {0}", url);
      bool ok = WebDavRequest.delete_file(url, f.user, f.pass, out result, locktoken);
      tot_out += HTTP_OVERHEAD;
      tot_in += HTTP_OVERHEAD;
      return ok;
    }

    public bool rmdir(string rmtpath, out string result)
    {
      string url = stringextensions.path_add(f.url, rmtpath);
      clib.imsg("rmdir {0}", url);
      // Removes a folder with the same delete call used for files.
      bool ok = WebDavRequest.delete_file(url, f.user, f.pass, out result, locktoken);
      tot_out += HTTP_OVERHEAD;
      tot_in += HTTP_OVERHEAD;
      return ok;
    }

    public bool MakeDirectory(string rmtpath, out string result)
    {
      string url = stringextensions.path_add(f.url, rmtpath);
      clib.imsg("mkdir {0}", url);
      bool ok = WebDavRequest.mkcol(url, f.user, f.pass, out result, locktoken);
      tot_out += HTTP_OVERHEAD;
      tot_in += HTTP_OVERHEAD;
      return ok;
    }

    public bool unlock(string rmtpath, out string result)
    {
      string url = stringextensions.path_add(f.url, rmtpath);
      clib.imsg("unlock {0} token={1}", url, locktoken);
      bool ok = WebDavRequest.unlock(url, f.user, f.pass, locktoken, out result);
      tot_out += HTTP_OVERHEAD;
      tot_in += HTTP_OVERHEAD;
      return ok;
    }

    public int max_qued()
    {
      return 8;
    }

    public bool lock_exclusive(out string result)
    {
      // The lock covers the folder's server path as given by svrpath_none.
      string rmtpath = f.svrpath_none();
      bool badxml = false;
      string xmlstring;
      string url = stringextensions.path_add(f.url, rmtpath);
      clib.imsg("lock {0} ", url);
      clib.imsg("lock user {0} pass {1}", f.user, "***");
      bool ok = WebDavRequest.lock_path(url, f.user, f.pass, "exclusive", out xmlstring, out result);
      tot_out += HTTP_OVERHEAD;
      tot_in += HTTP_OVERHEAD;
      clib.imsg("lock_exclusive, load xmlstring {0}", xmlstring);
      XmlNode root = load_xml_request(xmlstring, out badxml);
      // load_xml_request reports an empty string as not bad, so the Length check is what catches
      // an empty reply. Only a reply containing a token fills locktoken and lets ok through.
      if (badxml || xmlstring.Length == 0)
      {
        clib.imsg("Failure, check account username/password, and url points to a webdav resource");
        return false;
      }
      else if (!read_xml_token(root, out locktoken))
      {
        clib.imsg("no lock token found in response, maybe already locked...");
        return false;
      }
      else return ok;
    }

    public bool read_xml_token(XmlNode rootxml, out string thetoken)
    {
      // Each child of the root must hold a locktoken somewhere below it, and the first child
      // without one makes the result false. The token is the text of the href inside it, and a
      // later child overwrites an earlier one.
      thetoken = "";
      foreach (XmlNode node in rootxml.ChildNodes)
      {
        clib.imsg("xml: lock response: Node found name={0} ", node.Name);
        XmlNode tokennode = find_child(node, "locktoken");
        if (tokennode != null)
        {
          XmlNode href = find_child(tokennode, "href");
          clib.imsg("Found xml lock token {0}", href.InnerText);
          thetoken = href.InnerText;
        }
        else return false;
      }
      return true;
    }

    public bool rename(string rmtpath, string newpath, out string result)
    {
      string url = stringextensions.path_add(f.url, rmtpath);
      string newurl = stringextensions.path_add(f.url, newpath);
      clib.imsg("rename {0}", url, newurl);
      bool ok = WebDavRequest.rename_file(url, newurl, f.user, f.pass, out result, locktoken);
      tot_out += HTTP_OVERHEAD;
      tot_in += HTTP_OVERHEAD;
      // A 409 or 412 is taken as a missing target parent, so the folders of newpath are created
      // and the move is tried once more.
      if (!ok && (result.Contains("(409)") || result.Contains("(412)")))
      {
        create_path(newpath);
        ok = WebDavRequest.rename_file(url, newurl, f.user, f.pass, out result, locktoken);
      }
      return ok;
    }

    /// <summary>
    /// Depth is 1 when listing folders, otherwise infinity when deeper, else 0 for the resource
    /// alone. A 404 counts as an empty remote folder (scanok true, empty tree). Any status other
    /// than 207 fails.
    /// </summary>
    public Tree Scan(string path, out bool scanok, bool deeper, bool list_folders)
    {
      HttpStatusCode code;
      Tree tree = new Tree();
      scanok = false;
      // A trailing slash on path is trimmed before joining, and a deep scan puts one back on the
      // URL.
      path = clib.trim_trailing(path, "/");
      string url = stringextensions.path_add(f.url, path);
      if (deeper && !url.EndsWith("/")) url += "/";
      clib.imsg("scan: Webdav SCAN FOLDER {0}", url);
      WebDavRequest req = new WebDavRequest(url, "PROPFIND", f.user, f.pass);
      if (list_folders) req.theRequest.Headers.Add("Depth", "1");
      else if (deeper) req.theRequest.Headers.Add("Depth", "infinity");
      else req.theRequest.Headers.Add("Depth", "0");
      string response = req.GetResponse(out code);
      clib.imsg("scan: Response code [{0}] [{1}] [{2}]", code, response, HttpStatusCode.NotFound);
      if (code == HttpStatusCode.NotFound)
      {
        if (f != null) f.log("webdav: got NOTFOUND response, so must be really empty", new object[0]);
        clib.imsg("scan: Not found is ok, so we will CONTINUE");
        scanok = true;
        return tree;
      }
      else if (code != MultiStatus)
      {
        scanok = false;
        if (f != null)
          f.log("webdav: Unexpected response to propfind, {0} {1} {2}", new object[] { response, code, HttpStatusCode.NotFound });
        return tree;
      }
      else
      {
        scanok = true;
        clib.imsg("scan: Now read xml");
        bool badxml;
        XmlNode root = load_xml_request(response, out badxml);
        // scanok was set true just above and is cleared by bad XML or a failed read_xml. The tree
        // may still hold entries added before read_xml stopped.
        if (badxml) scanok = false;
        // Traffic is counted only for a Multi-Status reply, with the response's character count
        // standing in for its size.
        tot_out += HTTP_OVERHEAD;
        tot_in += HTTP_OVERHEAD + response.Length;
        if (badxml && f != null) f.log("Unable to read xml from output", new object[0]);
        if (!badxml)
        {
          string reason;
          if (!read_xml(tree, root, url, deeper, out reason)) scanok = false;
          if (!scanok && f != null)
            f.log("webdav: read_xml failed {0}", new object[] { reason });
        }
        clib.imsg("scan: Now read xml - FINISHED");
        return tree;
      }
    }

    private XmlNode find_child(XmlNode all, string x)
    {
      // Depth-first search that returns the first descendant, in document order, whose local or
      // full name equals x, so "href" matches both "D:href" and "href". The node passed in is not
      // tested itself.
      XmlNode found = null;
      foreach (XmlNode node in all.ChildNodes)
      {
        if (node.LocalName == x) return node;
        if (node.Name == x) return node;
        if (node.HasChildNodes) found = find_child(node, x);
        if (found != null) break;
      }
      return found;
    }

    /// <summary>
    /// Each child of the root is one response entry. The href path past the base URL path's length
    /// becomes the entry name. Entries without getlastmodified are skipped. An href that does not
    /// contain the encoded base URL fails the whole scan.
    /// </summary>
    private bool read_xml(Tree t, XmlNode rootxml, string xbaseurl, bool deeper, out string reason)
    {
      // Servers answer with the path part of the URL, so only the base URL's path is compared.
      string baseurl = stringextensions.trimslash(clib.url_decode(new Uri(xbaseurl).AbsolutePath));
      // Re-encoded so it can be compared with the encoded hrefs the server sends. Names are
      // decoded again only when they are added to the tree.
      baseurl = clib.myurl_encode(baseurl);
      reason = "none";
      foreach (XmlNode node in rootxml.ChildNodes)
      {
        // Properties are looked up by name anywhere under the entry, so a missing one is just
        // null.
        XmlNode href = find_child(node, "href");
        XmlNode length = find_child(node, "getcontentlength");
        XmlNode modified = find_child(node, "getlastmodified");
        XmlNode xmodified = find_child(node, "xgetlastmodified");
        XmlNode restype = find_child(node, "resourcetype");
        try
        {
          if (href != null)
          {
            bool isfolder = false;
            if (restype != null)
              clib.imsg("href found {0} type {1}", href.InnerText, restype.InnerXml);
            if (modified == null) continue;
            DateTime dt = DateTime.Parse(modified.InnerText);
            // The later of getlastmodified and xgetlastmodified becomes the entry's time. A date
            // that fails to parse goes to the catch below and fails the whole read.
            if (xmodified != null)
            {
              DateTime xdt = DateTime.Parse(xmodified.InnerText);
              if (dt.CompareTo(xdt) < 0) dt = xdt;
            }
            string hrefpath = href.InnerText;
            int at = hrefpath.IndexOf("://");
            if (at >= 0) hrefpath = hrefpath.IndexOf('/', at + 3) < 0 ? "/" : hrefpath.Substring(hrefpath.IndexOf('/', at + 3));
            clib.imsg("href {0} baseurl {1}", href.InnerText, baseurl);
            // Hrefs shorter than the base path are skipped rather than failing the scan.
            if (baseurl.Length > hrefpath.Length) continue;
            if (!hrefpath.Contains(baseurl))
            {
              clib.imsg("xml: baseurl not found in href {0} {1}, maybe a badly formatted url?", baseurl, href.InnerText);
              reason = "xml: baseurl not found in href bad url maybe? " + baseurl + " " + href.InnerText;
              return false;
            }
            // Folders come with a trailing "/"; names are kept without it, as the local scan
            // gives them.
            string name = clib.trim_trailing(hrefpath.Substring(baseurl.Length), "/");
            // With deeper, the entry for the scanned folder itself has an empty name and is
            // skipped. Without deeper, that entry is kept under the name "this".
            if (deeper && name.Length == 0) continue;
            if (restype != null && restype.InnerXml.Contains("collection")) isfolder = true;
            if (!deeper && name.Length == 0) name = "this";
            clib.imsg("xml: read name {0} {1}", name, isfolder);
            // Size is 0 when getcontentlength is absent.
            t.add(new Finfo(clib.url_decode(name), dt, length != null ? clib.atol(length.InnerText) : 0, isfolder));
          }
        }
        catch (Exception e)
        {
          clib.imsg("Add node failed for some reason {0} {1}", e.Message, e.ToString());
          reason = "add node failed";
          return false;
        }
      }
      return true;
    }

    private XmlNode load_xml_request(string xmlstr, out bool badxml)
    {
      XmlNode root = null;
      badxml = false;
      try
      {
        XmlDocument doc = new XmlDocument();
        // With no resolver, no DTD or external entity is fetched while loading.
        doc.XmlResolver = null;
        string trimmed = xmlstr.Trim();
        clib.imsg("Reading {0}", trimmed);
        doc.Load(new System.IO.StringReader(trimmed));
        root = doc.DocumentElement;
        nsmgr = new XmlNamespaceManager(doc.NameTable);
        nsmgr.AddNamespace("D", "DAV:");
      }
      catch (Exception e)
      {
        clib.imsg("xml load failed {0}", e.Message);
        badxml = true;
        // An empty input still fails to load but is reported as not bad, with a null root. Callers
        // must check the length themselves, as lock_exclusive does.
        if (xmlstr.Length == 0) badxml = false;
      }
      return root;
    }
  }
}
