using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Sync.Tests
{
  /// <summary>
  /// A real server for the sync tests on 127.0.0.1 and a free port, serving Dir; it ends when
  /// disposed, and by itself after 5 minutes at the latest.
  /// </summary>
  sealed class Peer : IDisposable
  {
    // under /tmp, which the server's own user (www-data for apache) can reach
    public readonly string Dir = Path.Combine("/tmp", "syncpeer_" + Guid.NewGuid().ToString("N"));
    public readonly int Port;
    readonly Process proc;

    Peer(Func<Peer, string> command)
    {
      TcpListener l = new TcpListener(IPAddress.Loopback, 0);
      l.Start();
      Port = ((IPEndPoint)l.LocalEndpoint).Port;
      l.Stop();
      Directory.CreateDirectory(Dir);
      string cmd = command(this);
      proc = Process.Start(new ProcessStartInfo("sh", "-c \"exec timeout 300 " + cmd + " >" + Dir + "/server.log 2>&1\"") { UseShellExecute = false });
      for (int i = 0; i < 150; i++)
      {
        try
        {
          using (new TcpClient("127.0.0.1", Port)) return;
        }
        catch (SocketException)
        {
          Thread.Sleep(100);
        }
      }
      throw new Exception("server did not start: " + cmd + " " + File.ReadAllText(Dir + "/server.log"));
    }

    static void sh(string cmd)
    {
      Process.Start(new ProcessStartInfo("sh", "-c \"" + cmd + "\"") { UseShellExecute = false }).WaitForExit();
    }

    /// <summary>
    /// Apache with mod_dav; Dir/www is served, Basic login user/pass.
    /// </summary>
    public static Peer Dav(string user, string pass)
    {
      return new Peer(p =>
      {
        string m = "/usr/lib/apache2/modules/";
        Directory.CreateDirectory(p.Dir + "/www/dav");
        string sha = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(pass)));
        File.WriteAllText(p.Dir + "/htpasswd", user + ":{SHA}" + sha + "\n");
        File.WriteAllText(p.Dir + "/httpd.conf", string.Join("\n",
          "ServerName 127.0.0.1", "Listen 127.0.0.1:" + p.Port, "PidFile " + p.Dir + "/pid",
          "DefaultRuntimeDir " + p.Dir, "ErrorLog " + p.Dir + "/error.log", "User www-data", "Group www-data",
          "LoadModule mpm_event_module " + m + "mod_mpm_event.so", "LoadModule authz_core_module " + m + "mod_authz_core.so",
          "LoadModule authn_core_module " + m + "mod_authn_core.so", "LoadModule authn_file_module " + m + "mod_authn_file.so",
          "LoadModule auth_basic_module " + m + "mod_auth_basic.so", "LoadModule authz_user_module " + m + "mod_authz_user.so",
          "LoadModule dav_module " + m + "mod_dav.so", "LoadModule dav_fs_module " + m + "mod_dav_fs.so",
          "DavLockDB " + p.Dir + "/davlock", "DocumentRoot " + p.Dir + "/www",
          "<Directory " + p.Dir + "/www>", "Dav On", "DavDepthInfinity On", "AuthType Basic", "AuthName dav",
          "AuthUserFile " + p.Dir + "/htpasswd", "Require valid-user", "</Directory>", ""));
        sh("chmod -R 777 " + p.Dir);
        return "apache2 -f " + p.Dir + "/httpd.conf -DFOREGROUND";
      });
    }

    /// <summary>
    /// pyftpdlib with write access to Dir for user/pass.
    /// </summary>
    public static Peer Ftp(string user, string pass)
    {
      return new Peer(p => "/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p " + p.Port + " -w -d " + p.Dir + " -u " + user + " -P " + pass);
    }

    public void Dispose()
    {
      sh("kill -TERM " + proc.Id);
      proc.WaitForExit(10000);
      Directory.Delete(Dir, true);
    }
  }
}
