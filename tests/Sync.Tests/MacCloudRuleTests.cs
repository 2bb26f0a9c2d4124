using System;
using System.IO;
using System.Linq;
using isyncu;
using MonoMac.AppKit;
using synclib;
using Xunit;

namespace Sync.Tests
{
  /// <summary>
  /// The macOS rule editor saving an existing cloud folder's rule: the local folder under the
  /// chosen base (the uploaded folder's proposed remote path is checked with its Save).
  /// </summary>
  public partial class MacUITests
  {
    Folder saved_rule()
    {
      Assert.True(run_until(() => synclib.Sync.list.Count == 1));
      return Folder.fromstring(File.ReadAllLines(Path.Combine(work, "sync.dat")).Single());
    }

    /// <summary>The cloud editor logged in to the server, the server's folder of that name chosen.</summary>
    SettingsWindowController open_cloud_folder(Peer dav, string name)
    {
      Directory.CreateDirectory(dav.Dir + "/www/dav/" + name);
      var settings = open_editor("Connect to Existing Cloud Folder (WebDAV or FTP)");
      var editor = (SettingsManyController)get(settings, "wiz_vc");
      type_login(editor, dav, "pw");
      click(settings.Window, "Login");
      Assert.True(run_until(() => ((NSButton)get(editor, "SaveButton")).Enabled));
      ((NSPopUpButton)get(editor, "RSPathPopup")).ChooseItem(0);
      return settings;
    }

    [Fact]
    public void CloudRule_LoginThenSaveKeepsTheFolderUnderTheChosenBase()
    {
      string name = "cloud_" + Guid.NewGuid().ToString("N");
      string lcl = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), name);
      using (Peer dav = Peer.Dav("u", "pw"))
        try
        {
          var settings = open_cloud_folder(dav, name);
          var editor = (SettingsManyController)get(settings, "wiz_vc");
          ((NSPopUpButton)get(editor, "LSPathPopup")).ChooseItem(1);
          click(settings.Window, "Save");

          Folder saved = saved_rule();
          Assert.Equal("/" + name, saved.rem_path);
          Assert.Equal(lcl, saved.lclpath);
        }
        finally
        {
          if (Directory.Exists(lcl)) Directory.Delete(lcl, true);
        }
    }

    [Fact]
    public void CloudRule_OtherLocalFolderSavesTheTypedPath()
    {
      string name = "cloud_" + Guid.NewGuid().ToString("N");
      string lcl = Path.Combine(root, "mine");
      using (Peer dav = Peer.Dav("u", "pw"))
        try
        {
          var settings = open_cloud_folder(dav, name);
          var editor = (SettingsManyController)get(settings, "wiz_vc");
          // Other...: the local folder is typed
          ((NSPopUpButton)get(editor, "LSPathPopup")).ChooseItem(2);
          ((NSTextField)get(editor, "LPathInput")).TypeText(lcl);
          click(settings.Window, "Save");

          Assert.Equal(lcl, saved_rule().lclpath);
        }
        finally
        {
          string documents = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Documents", name);
          if (Directory.Exists(documents)) Directory.Delete(documents, true);
        }
    }
  }
}
