using System;
using System.Collections.Generic;
using System.IO;
using MonoMac.Foundation;
using IxreRia.BLManager;
using IxreRia.Utils;

namespace RenmeRia
{
    /// <summary>
    /// The current skin: its folder under the resources (Skins/&lt;name&gt;) holds the pages,
    /// style.css and img/. A skin that ships no folder of its own uses the base skin's files.
    /// The choice is kept in the user settings; the game skins become available once one of
    /// their devices has been connected.
    /// </summary>
    public static class SkinsController
    {
        public const string DefaultSkin = "SSE Skin";
        public const string D3Skin = "Diablo III Skin";
        public const string WoWSkin = "WoW Skin";

        private static string currentSkin = DefaultSkin;

        public static event EventHandler BeforeSkinChanged;
        public static event EventHandler SkinChanged;
        public static event EventHandler AfterSkinChanged;

        public static string CurrentSkin
        {
            get { return currentSkin; }
        }

        /// <summary>The skin's stylesheet, relative to the resource folder.</summary>
        public static string CurrentSkinCSS
        {
            get { return Path.Combine(GetSkinFilePathRelative(""), "style.css"); }
        }

        /// <summary>A file of the current skin (or the skin folder for ""), relative to the
        /// resource folder.</summary>
        public static string GetSkinFilePathRelative(string file)
        {
            string folder = Path.Combine("Skins", currentSkin);
            if (!Directory.Exists(Path.Combine(NSBundle.MainBundle.ResourcePath, folder)))
                folder = Path.Combine("Skins", DefaultSkin);
            return file == "" ? folder : Path.Combine(folder, file);
        }

        public static string GetSkinFilePath(string file)
        {
            return Path.Combine(NSBundle.MainBundle.ResourcePath, GetSkinFilePathRelative(file));
        }

        public static List<string> GetAvailableSkinsDB()
        {
            List<string> skins = new List<string>();
            if (UserSettings.D3SkinAvailable)
                skins.Add(D3Skin);
            if (UserSettings.WoWSkinAvailable)
                skins.Add(WoWSkin);
            skins.Add(DefaultSkin);
            return skins;
        }

        /// <summary>
        /// Switches to an available skin. With fireEvents the windows are told before and
        /// after the switch (BeforeSkinChanged, SkinChanged; AfterSkinChanged follows once the
        /// pages have reloaded, FireAfterSkinChanged).
        /// </summary>
        public static void SetSkinByName(string skin, bool fireEvents)
        {
            if (skin == null || skin == currentSkin || !GetAvailableSkinsDB().Contains(skin))
                return;
            if (fireEvents && BeforeSkinChanged != null)
                BeforeSkinChanged(null, EventArgs.Empty);
            currentSkin = skin;
            if (fireEvents && SkinChanged != null)
                SkinChanged(null, EventArgs.Empty);
        }

        public static void FireAfterSkinChanged()
        {
            if (AfterSkinChanged != null)
                AfterSkinChanged(null, EventArgs.Empty);
        }

        public static void SaveCurrentSkinToDB()
        {
            UserSettings.LastSelectedSkin = currentSkin;
        }

        /// <summary>The skin last chosen, if it is still available; else the base skin. The setting
        /// then holds the skin in use.</summary>
        public static void UpdateSkinFromDB()
        {
            string skin = UserSettings.LastSelectedSkin;
            currentSkin = !string.IsNullOrEmpty(skin) && GetAvailableSkinsDB().Contains(skin) ? skin : DefaultSkin;
            SaveCurrentSkinToDB();
        }

        /// <summary>Makes the game skins available when one of their devices is connected.</summary>
        public static void UpdateSkinFromDeviceList()
        {
            if (BLManager.GetHighestPriorityConnectedDevice(DeviceFamilyEnum.DiabloIII) != ConnectedDevicePriorityEnum.None)
                UserSettings.D3SkinAvailable = true;
            if (BLManager.GetHighestPriorityConnectedDevice(DeviceFamilyEnum.WoW) != ConnectedDevicePriorityEnum.None)
                UserSettings.WoWSkinAvailable = true;
        }
    }
}
