/*
 * Loads an assembly from a path and returns an instance of its plugin type only if the assembly's
 * public types, taken together, implement interfaces named ISSPlugin, ISSEditor and ISSDetector. A
 * failure while loading or enumerating types is logged and gives null. Null is also returned when
 * any of the three interfaces is absent.
 */
using ISSPlugin;
using System;
using System.Reflection;

namespace IxreRia.Utils
{
    public class PluginEngine
    {
        public PluginEngine()
        {
        }

        public ISSPlugin.ISSPlugin LoadPlugin(string assemblyPath)
        {
            bool blIsEditor = false;
            bool blIsDetector = false;
            bool blIsPlugin = false;
            string pluginName = null;

            //Pass the file path and name as a parameter to the Assembly's 
            //Load method
            Assembly tmpAssemb;
            Type[] types;

            try
            {
                tmpAssemb = Assembly.LoadFrom(assemblyPath);
                if (tmpAssemb == null)
                {
                    return null;
                }
                types = tmpAssemb.GetTypes();

            }
            catch (Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
                return null;
            }

            //Get all Types in the loaded assembly
            foreach (Type type in types)
            {
                // Interface names are matched ignoring case. The else-if chain counts each type
                // only toward the first of the three interfaces it implements, so a type that
                // implements ISSPlugin never sets the editor or detector flag.
                if (type.IsPublic)
                {
                    //See whether it is a plugin, an editor or a detector
                    Type typeInterface = type.GetInterface("ISSPlugin", true);
                    if (typeInterface != null)
                    {
                        // With several plugin types, the last one seen is the one that gets
                        // instantiated.
                        pluginName = type.FullName;
                        blIsPlugin = true;
                    }
                    else
                    {
                        typeInterface = type.GetInterface("ISSEditor", true);
                        if (typeInterface != null)
                        {
                            blIsEditor = true;
                        }
                        else
                        {
                            typeInterface = type.GetInterface("ISSDetector", true);
                            if (typeInterface != null)
                            {
                                blIsDetector = true;
                            }
                        }
                    }
                }
            }
            if(blIsPlugin)
            {
                if(blIsEditor)
                {
                    if (blIsDetector)
                    {
                        // This call sits outside the try block, so a failure in the type's
                        // constructor propagates to the caller. The as cast yields null when the
                        // object does not implement this ISSPlugin.ISSPlugin interface.
                        object tmpObject = tmpAssemb.CreateInstance(pluginName);
                        return tmpObject as ISSPlugin.ISSPlugin;
                    }
                }
            }


                return null;
        }

    }
}
