using System;
using System.Reflection;
using Microsoft.Win32;
using FenneRo;

namespace synclib
{
  public static class Misc
  {
    /// <summary>
    /// Starts the program at login (the user's Run key) or stops doing so.
    /// </summary>
    public static void set_startup(bool on)
    {
      try
      {
        using (RegistryKey k = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
        {
          Assembly exe = Assembly.GetEntryAssembly();
          if (on && exe != null) k.SetValue("isyncu", "\"" + exe.Location + "\"");
          else k.DeleteValue("isyncu", false);
        }
      }
      catch (Exception e)
      {
        clib.imsg("set_startup {0} failed {1}", on, e.Message);
      }
    }
  }
}
