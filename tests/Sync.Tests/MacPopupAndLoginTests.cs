using System.IO;
using System.Linq;
using FenneRo;
using isyncu;
using MonoMac.AppKit;
using synclib;
using Xunit;

namespace Sync.Tests
{
  /// <summary>
  /// The macOS rule editor's pop-up buttons, and Save after a failed server check.
  /// </summary>
  public partial class MacUITests
  {
    SettingsWindowController open_editor(string kind)
    {
      synclib.Sync.load(clib.work("sync.dat"));
      File.WriteAllText(Path.Combine(work, "agree.done"), "done agree\n");
      isyncu.GC.SharedInstance().show_addfolder();
      var settings = (SettingsWindowController)NSApplication.SharedApplication.KeyWindow.WindowController;
      click(settings.Window, kind);
      return settings;
    }

    /// <summary>Types the WebDAV test server's address, user and the password given.</summary>
    static void type_login(SettingsManyController editor, Peer dav, string password)
    {
      ((NSTextField)get(editor, "SvrUrlInput")).TypeText("127.0.0.1:" + dav.Port + "/dav");
      ((NSTextField)get(editor, "SvrUsernameInput")).TypeText("u");
      ((NSTextField)get(editor, "SvrPasswordInput")).TypeText(password);
    }

    [Fact]
    public void PopUps_CloudEditorOffersFtpAndAdvancedDoneStoresSendOnly()
    {
      var titles = new System.Collections.Generic.List<string>();
      SettingsManyController editor = null;
      NSApplication app = NSApplication.SharedApplication;
      app.Delegate = new AppDelegate();
      // in the running program, as the Advanced sheet runs modally
      app.BeginInvokeOnMainThread(() =>
      {
        var settings = open_editor("Connect to Existing Cloud Folder (WebDAV or FTP)");
        var cloud = (SettingsManyController)get(settings, "wiz_vc");
        titles.Add(((NSBox)get(cloud, "SvrBox")).Title);
        ((NSPopUpButton)get(cloud, "SvrProtocolPopup")).ChooseItem(1);
        titles.Add(((NSBox)get(cloud, "SvrBox")).Title);

        click(settings.Window, "Back");
        click(settings.Window, "Sync Folder to Cloud");
        editor = (SettingsManyController)get(settings, "wiz_vc");
        // the user's choice and Done come while the sheet is up
        app.BeginInvokeOnMainThread(() =>
        {
          NSWindow sheet = app.Windows.OfType<SettingsAdvanced>().Single(w => w.IsVisible);
          ((NSPopUpButton)get(sheet.WindowController, "TypePopup")).ChooseItem(1);
          click(sheet, "Done");
        });
        click(settings.Window, "Advanced");
        app.Terminate(null);
      });
      NSApplication.Main(new string[0]);

      Assert.Equal(new[] { "Login to WebDAV Server", "Login to FTP Server" }, titles);
      Assert.True(editor.f.send_only);
      Assert.Contains("'Send only' one way sync", ((NSTextField)get(editor, "OptionsXinfo")).StringValue);
    }

    [Fact]
    public void UploadRule_AfterAWrongPasswordSaveChecksTheRightOneAndSaves()
    {
      using (Peer dav = Peer.Dav("u", "pw"))
      {
        var settings = open_editor("Sync Folder to Cloud");
        var editor = (SettingsManyController)get(settings, "wiz_vc");
        ((NSTextField)get(editor, "LPathInput")).TypeText(dir("lcl", "one.txt"));
        type_login(editor, dav, "wrong");
        click(settings.Window, "Save");
        var status = (NSTextField)get(editor, "StatusLabel");
        Assert.True(run_until(() => status.StringValue.StartsWith("Connection failed")));

        ((NSTextField)get(editor, "SvrPasswordInput")).TypeText("pw");
        click(settings.Window, "Save");

        Folder saved = saved_rule();
        Assert.Equal("/lcl", saved.rem_path);
        Assert.Equal("http://127.0.0.1:" + dav.Port + "/dav", saved.rem_url);
        Assert.Equal("pw", saved.pass);
      }
    }
  }
}
