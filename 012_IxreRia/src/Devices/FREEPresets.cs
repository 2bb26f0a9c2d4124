/*
 * Turns a numbered preset into a full remap of a profile: GetPreset builds, for ids 0 to 3, a
 * fresh FREESettings with a few joystick fields changed and a table from hotspot Guid to action
 * name, and RemapByPreset applies it. RemapByPreset replaces the profile's settings outright,
 * then, for every table entry and every layer, finds the first profile action whose name matches
 * ignoring case, puts it on that hotspot and marks the mapping dirty. Presets holds translated
 * display names for the same ids, and GetPresets hands out that shared dictionary. Unknown ids
 * leave the profile untouched.
 */
using System;
using System.Collections.Generic;
using IxreRia.BLManager.Entities;
using Action = IxreRia.BLManager.Entities.Action;
using Localization;

namespace IxreRia.Devices
{
    public class FREEPresets
    {
        /// <summary>
        /// Keys 0 to 3 here must match the cases in GetPreset. Each name is translated once, when
        /// the static field is initialized, so the stored strings keep the language in effect at
        /// that moment.
        /// </summary>
        public static Dictionary<Int32, String> Presets = new Dictionary<int, string>
                                                              {
                                                                  {0, new LString("{5344a90c-23ae-4ed3-83e0-6b935fc57691}", "First Person Shooters").Translated},
                                                                  {1, new LString("{64cdb019-957c-47a5-8f5e-1da05d78fb5d}", "Fighters").Translated},
                                                                  {2, new LString("{cb507fd9-44db-4a90-835f-742b8c6ee669}", "Platformers").Translated},
                                                                  {3, new LString("{6494bd07-80ba-419c-8db9-ce0364746061}", "Racing").Translated}
                                                              };
        /// <summary>
        /// Returns the shared static dictionary itself, not a copy, so any change a caller makes is
        /// seen by every later caller.
        /// </summary>
        public static Dictionary<Int32, String> GetPresets()
        {
            return Presets;
        }

        /// <summary>
        /// Returns null for any id outside 0 to 3, otherwise a new result on each call, so callers
        /// may change it freely. The returned settings begin at the FREESettings constructor
        /// defaults, and only the fields set in the matching case differ from them.
        /// </summary>
        private static PresetDataClass GetPreset(Int32 presetID, FREESettings settings)
        {
            PresetDataClass presetResult = new PresetDataClass();
            presetResult.Settings = new FREESettings();
            switch (presetID)
            {
                case 0:
                    // Preset 0 has 20 entries and no right-stick hotspots, so RemapByPreset leaves
                    // whatever the right stick had before. In every preset the four diagonal
                    // left-stick hotspots are mapped to the name Disabled Key.
                    presetResult.PresetMappings =
                            new Dictionary<Guid, string>
                                    {
                                            {FreeConstants.HS_LeftTrigger,"Mouse Button 2"},
                                            {FreeConstants.HS_RightTrigger,"Mouse Button 1"},
                                            {FreeConstants.HS_ButtonA,"Escape"},
                                            {FreeConstants.HS_ButtonB,"Enter"},
                                            {FreeConstants.HS_Button1,"q"},
                                            {FreeConstants.HS_Button2,"e"},
                                            {FreeConstants.HS_Button3,"r"},
                                            {FreeConstants.HS_Button4,"Space"},
                                            {FreeConstants.HS_DPad_Up,"Arrow Up"},
                                            {FreeConstants.HS_DPad_Right,"Arrow Right"},
                                            {FreeConstants.HS_DPad_Down,"Arrow Down"},
                                            {FreeConstants.HS_DPad_Left,"Arrow Left"},
                                            {FreeConstants.HS_LJ_Up,"w"},
                                            {FreeConstants.HS_LJ_Right,"d"},
                                            {FreeConstants.HS_LJ_Down,"s"},
                                            {FreeConstants.HS_LJ_Left,"a"},
                                            {FreeConstants.HS_LJ_UpperLeft,"Disabled Key"},
                                            {FreeConstants.HS_LJ_UpperRight,"Disabled Key"},
                                            {FreeConstants.HS_LJ_LowerLeft,"Disabled Key"},
                                            {FreeConstants.HS_LJ_LowerRight,"Disabled Key"},
                                    };
                    // Against the defaults (left type 1, right type 3, acceleration 1 on both
                    // sides), this preset changes only the left joystick type to 2 and the right
                    // acceleration mode to 2; the other two lines restate default values.
                    presetResult.Settings.LeftJoystickType = 2;
                    presetResult.Settings.LeftJoystickAutoCorners = true;
                    presetResult.Settings.RightJoystickType = 3;
                    presetResult.Settings.RightAccelerationMode = 2;
                    return presetResult;
                case 1:
                    // Presets 1 to 3 each list 28 entries: the 20 hotspots of preset 0 plus all
                    // eight right-stick directions. Here the d-pad and the left stick's four main
                    // directions carry the same arrow-key names, so one action can end up on two
                    // hotspots.
                    presetResult.PresetMappings =
                            new Dictionary<Guid, string>
                                    {
                                            {FreeConstants.HS_LeftTrigger,"p"},
                                            {FreeConstants.HS_RightTrigger,";"},
                                            {FreeConstants.HS_ButtonA,"Escape"},
                                            {FreeConstants.HS_ButtonB,"Enter"},
                                            {FreeConstants.HS_Button1,"i"},
                                            {FreeConstants.HS_Button2,"o"},
                                            {FreeConstants.HS_Button3,"l"},
                                            {FreeConstants.HS_Button4,"k"},
                                            {FreeConstants.HS_DPad_Up,"Arrow Up"},
                                            {FreeConstants.HS_DPad_Right,"Arrow Right"},
                                            {FreeConstants.HS_DPad_Down,"Arrow Down"},
                                            {FreeConstants.HS_DPad_Left,"Arrow Left"},
                                            {FreeConstants.HS_LJ_Up,"Arrow Up"},
                                            {FreeConstants.HS_LJ_Right,"Arrow Right"},
                                            {FreeConstants.HS_LJ_Down,"Arrow Down"},
                                            {FreeConstants.HS_LJ_Left,"Arrow Left"},
                                            {FreeConstants.HS_LJ_UpperLeft,"Disabled Key"},
                                            {FreeConstants.HS_LJ_UpperRight,"Disabled Key"},
                                            {FreeConstants.HS_LJ_LowerLeft,"Disabled Key"},
                                            {FreeConstants.HS_LJ_LowerRight,"Disabled Key"},
                                            {FreeConstants.HS_RJ_Up,"Disabled Key"},
                                            {FreeConstants.HS_RJ_Right,"Disabled Key"},
                                            {FreeConstants.HS_RJ_Down,"Disabled Key"},
                                            {FreeConstants.HS_RJ_Left,"Disabled Key"},
                                            {FreeConstants.HS_RJ_UpperLeft,"Disabled Key"},
                                            {FreeConstants.HS_RJ_UpperRight,"Disabled Key"},
                                            {FreeConstants.HS_RJ_LowerLeft,"Disabled Key"},
                                            {FreeConstants.HS_RJ_LowerRight,"Disabled Key"},

                                    };
                    // Only the left joystick type changes from its default, 1 to 2; right type 3
                    // and auto corners on are already the defaults.
                    presetResult.Settings.LeftJoystickType = 2;
                    presetResult.Settings.LeftJoystickAutoCorners = true;
                    presetResult.Settings.RightJoystickType = 3;
                    return presetResult;
                case 2:
                    // The right stick's main directions get single letters here, while its
                    // diagonals, like the left stick's, get Disabled Key.
                    presetResult.PresetMappings =
                            new Dictionary<Guid, string>
                                    {
                                            {FreeConstants.HS_LeftTrigger,"LeftShift"},
                                            {FreeConstants.HS_RightTrigger,"Mouse Button 1"},
                                            {FreeConstants.HS_ButtonA,"Escape"},
                                            {FreeConstants.HS_ButtonB,"Enter"},
                                            {FreeConstants.HS_Button1,"z"},
                                            {FreeConstants.HS_Button2,"x"},
                                            {FreeConstants.HS_Button3,"c"},
                                            {FreeConstants.HS_Button4,"Space"},
                                            {FreeConstants.HS_DPad_Up,"Arrow Up"},
                                            {FreeConstants.HS_DPad_Right,"Arrow Right"},
                                            {FreeConstants.HS_DPad_Down,"Arrow Down"},
                                            {FreeConstants.HS_DPad_Left,"Arrow Left"},
                                            {FreeConstants.HS_LJ_Up,"w"},
                                            {FreeConstants.HS_LJ_Right,"d"},
                                            {FreeConstants.HS_LJ_Down,"s"},
                                            {FreeConstants.HS_LJ_Left,"a"},
                                            {FreeConstants.HS_LJ_UpperLeft,"Disabled Key"},
                                            {FreeConstants.HS_LJ_UpperRight,"Disabled Key"},
                                            {FreeConstants.HS_LJ_LowerLeft,"Disabled Key"},
                                            {FreeConstants.HS_LJ_LowerRight,"Disabled Key"},
                                            {FreeConstants.HS_RJ_Up,"m"},
                                            {FreeConstants.HS_RJ_Right,"e"},
                                            {FreeConstants.HS_RJ_Down,"p"},
                                            {FreeConstants.HS_RJ_Left,"q"},
                                            {FreeConstants.HS_RJ_UpperLeft,"Disabled Key"},
                                            {FreeConstants.HS_RJ_UpperRight,"Disabled Key"},
                                            {FreeConstants.HS_RJ_LowerLeft,"Disabled Key"},
                                            {FreeConstants.HS_RJ_LowerRight,"Disabled Key"},

                                    };
                    // Both joystick types differ from the defaults: left goes from 1 to 2 and
                    // right from 3 to 1.
                    presetResult.Settings.LeftJoystickType = 2;
                    presetResult.Settings.LeftJoystickAutoCorners = true;
                    presetResult.Settings.RightJoystickType = 1;
                    return presetResult;
                case 3:
                    // Triggers map to modifier-key names and the right stick to navigation-key
                    // names; lookup is by these strings, so a name with no matching action leaves
                    // that hotspot unchanged.
                    presetResult.PresetMappings =
                            new Dictionary<Guid, string>
                                    {
                                            {FreeConstants.HS_LeftTrigger,"LeftControl"},
                                            {FreeConstants.HS_RightTrigger,"LeftShift"},
                                            {FreeConstants.HS_ButtonA,"Escape"},
                                            {FreeConstants.HS_ButtonB,"Enter"},
                                            {FreeConstants.HS_Button1,"c"},
                                            {FreeConstants.HS_Button2,"a"},
                                            {FreeConstants.HS_Button3,"Space"},
                                            {FreeConstants.HS_Button4,"z"},
                                            {FreeConstants.HS_DPad_Up,"Arrow Up"},
                                            {FreeConstants.HS_DPad_Right,"Arrow Right"},
                                            {FreeConstants.HS_DPad_Down,"Arrow Down"},
                                            {FreeConstants.HS_DPad_Left,"Arrow Left"},
                                            {FreeConstants.HS_LJ_Up,"Arrow Up"},
                                            {FreeConstants.HS_LJ_Right,"Arrow Right"},
                                            {FreeConstants.HS_LJ_Down,"Arrow Down"},
                                            {FreeConstants.HS_LJ_Left,"Arrow Left"},
                                            {FreeConstants.HS_LJ_UpperLeft,"Disabled Key"},
                                            {FreeConstants.HS_LJ_UpperRight,"Disabled Key"},
                                            {FreeConstants.HS_LJ_LowerLeft,"Disabled Key"},
                                            {FreeConstants.HS_LJ_LowerRight,"Disabled Key"},
                                            {FreeConstants.HS_RJ_Up,"Home"},
                                            {FreeConstants.HS_RJ_Right,"PageDown"},
                                            {FreeConstants.HS_RJ_Down,"End"},
                                            {FreeConstants.HS_RJ_Left,"Delete"},
                                            {FreeConstants.HS_RJ_UpperLeft,"Disabled Key"},
                                            {FreeConstants.HS_RJ_UpperRight,"Disabled Key"},
                                            {FreeConstants.HS_RJ_LowerLeft,"Disabled Key"},
                                            {FreeConstants.HS_RJ_LowerRight,"Disabled Key"},

                                    };
                    // Same joystick settings as preset 2.
                    presetResult.Settings.LeftJoystickType = 2;
                    presetResult.Settings.LeftJoystickAutoCorners = true;
                    presetResult.Settings.RightJoystickType = 1;
                    return presetResult;
                // Ids outside 0 to 3, negatives included, fall here; RemapByPreset treats null as
                // no preset.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Precondition: profile is non-null, since its Settings is read before any check. Work
        /// grows as mappings times layers times actions, with at most 28 entries in the presets
        /// defined here.
        /// </summary>
        public static void RemapByPreset(Profile profile, Int32 presetId)
        {
            PresetDataClass presetData = GetPreset(presetId, profile.Settings as FREESettings);
            // Returning here, before any assignment, keeps both settings and mappings unchanged
            // for an unknown id.
            if (presetData == null)
            {
                return;
            }
            // The whole settings object is replaced, not merged, so dead zones, speeds, Y
            // inversion and SSEMode go back to the constructor defaults, and this happens before
            // any mapping is changed.
            profile.Settings = presetData.Settings;
            // Fetched once and reused for every entry and layer; preset names are matched against
            // this list.
            List<Action> actions = profile.GetAllActions();
            foreach (KeyValuePair<Guid, String> kvp in presetData.PresetMappings)
            {
                // Each layer receives the same assignment, so a preset sets a hotspot on every
                // layer at once. For example, with preset 0 and two layers, the entry (HS_Button4,
                // Space) sets that hotspot in both.
                foreach (KeyValuePair<Int32, Mappings> layer in profile.Layers)
                {
                    // The foreach casts each item to ProfileAction, so every action in the list
                    // must be one, or an InvalidCastException is thrown.
                    foreach (ProfileAction profileAction in actions)
                    {
                        // Comparison ignores case under invariant culture rules: an action named
                        // SPACE or space matches the preset name Space.
                        if (profileAction.Name.Equals(kvp.Value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The indexer takes the hotspot Guid and the layer's key; it is read
                            // twice, once for the action and once for the dirty flag.
                            layer.Value[kvp.Key, layer.Key].Action = profileAction;
                            layer.Value[kvp.Key,layer.Key].IsDirty = true;
                            // Stops at the first matching action, so if two actions share a name
                            // the earlier one in the list wins; if none matches, the hotspot keeps
                            // its old action and is not marked dirty.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Carrier for one preset: the settings to install and the hotspot-to-name table; every
        /// non-null GetPreset result sets both.
        /// </summary>
        private class PresetDataClass
        {
            public FREESettings Settings = new FREESettings();
            /// <summary>
            /// Null until a case in GetPreset assigns it.
            /// </summary>
            public Dictionary<Guid, String> PresetMappings;
        }
    }
}
