using System;
using System.Linq;
using System.Reflection;
using ISSPlugin;

namespace IxreRia.PluginsEngine
{
	public class PluginEngine
	{
		public PluginEngine()
		{
		}

        /// <summary>
        /// Load plugin from given filepath.
        /// </summary>
        /// <param name="assemblyPath">Absolute path to dll</param>
        public ISSPlugin.ISSPlugin LoadPlugin(string assemblyPath)
        {
            // A plugin is accepted only if the assembly has a public ISSPlugin class plus public
            // classes for both the editor and the detector.
            bool isEditor = false;
            bool isDetector = false;
            bool isPlugin = false;
            string classname = null;

            // Load the assembly with the reflection API.
            System.Reflection.Assembly assembly = null;
            try
            {
                // LoadFrom loads the assembly into the current domain and runs nothing until a
                // type is created; load errors are logged and give null.
                assembly = Assembly.LoadFrom(assemblyPath);
                if (assembly == null)
                {
                    return (null);
                }
            }
            catch (Exception e)
            {
                Utilities.LogWriter.LogSystem(e.ToString());
                return (null);
            }

            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (Exception e)
            {
                Utilities.LogWriter.LogSystem(e.ToString());
                return (null);
            }

            foreach (Type type in types)
            {
                // Ignore non public classes.
                if (!type.IsPublic)
                {
                    continue;
                }
                // Check if the class uses the ISSPlugin interface
                Type optionsInterface = type.GetInterface("ISSPlugin", true);
                // Interface names are matched without regard to case; if several classes implement
                // ISSPlugin, the last one found is the one created.
                if (optionsInterface != null)
                {
                    classname = type.FullName;
                    isPlugin = true;
                }
                else
                {
                    // A class that implements ISSPlugin is not checked for the editor or detector
                    // interfaces.
                    optionsInterface = type.GetInterface("ISSEditor", true);
                    if (optionsInterface != null)
                    {
                        isEditor = true;
                    }
                    else
                    {
                        optionsInterface = type.GetInterface("ISSDetector", true);
                        if (optionsInterface != null)
                        {
                            isDetector = true;
                        }
                    }
                }
            }
            // We need the plugin to implement ISSPlugin, and the assembly
            // must also provide both the editor and the detector interfaces.
            if (isPlugin && isEditor && isDetector)
            {
                // Create the object and store it
                object obj = assembly.CreateInstance(classname);
                // Null if the created object does not cast to the ISSPlugin interface.
                return (obj as ISSPlugin.ISSPlugin);
            }
            else
            {
                return (null);
            }
        }
	}
}
