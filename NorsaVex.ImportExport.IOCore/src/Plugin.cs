/*
 * Finds plugin classes and creates their instances. LoadPlugins takes the assembly file names
 * listed in the application configuration or, when none are listed, every file in the given
 * directory that ends in dll, and passes each path to LoadPluginFromAssembly. That method loads
 * the assembly and creates one instance of each class implementing IImportExportPlugin. Load and
 * creation failures are logged as warnings and yield an empty or partial list rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;
using System.IO;
using System.Reflection;
using log4net;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace NorsaVex.ImportExport.IOCore
{
    public class PluginDefinition
    {
        public string ModuleName;
        public string AssemblyName;
    }
    public class PluginHandler
    {
        private static readonly ILog Log = LogManager.GetLogger("PluginLoader");

        public List<IImportExportPlugin> LoadPlugins(string url)
        {
            List<IImportExportPlugin> plugins = new List<IImportExportPlugin>();
            NameValueCollection nvc = Appreader.GetConfiguredPlugins();

            if (nvc.Count > 0)
            {
                foreach (string key in nvc.AllKeys)
                {
                    // Configured names are resolved against the application base directory, not
                    // against the url argument.
                    string baseDir = AppDomain.CurrentDomain.BaseDirectory;

                    List<IImportExportPlugin> assemblyPlugins = LoadPluginFromAssembly(Path.Combine(baseDir, nvc[key]), typeof(IImportExportPlugin).FullName);
                    if(assemblyPlugins != null)
                        plugins.AddRange(assemblyPlugins);
                }
            }
            else  // its empty, get all files in directory instead
            {
                string[] filenames = Directory.GetFiles(url);
                foreach (string filename in filenames)
                {
                    // The match ignores case and includes no dot, so any name ending in those
                    // three letters is tried.
                    if (filename.ToLower().EndsWith("dll"))
                    {
                        plugins.AddRange(LoadPluginFromAssembly(filename,typeof(IImportExportPlugin).FullName));
                    }
                }
            }
            return plugins;
        }

        public List<IImportExportPlugin> LoadPluginFromAssembly(string path, string interfaceTypeName)
        {
            List<IImportExportPlugin> plugins = new List<IImportExportPlugin>();
            try
            {
                // Failures such as a missing file or a file that is not a .NET assembly are caught
                // below, so this overload always returns a list.
                Assembly assy = Assembly.LoadFrom(path);
                plugins.AddRange(LoadPluginFromAssembly(assy, interfaceTypeName));
            }
            catch (Exception ex)
            {
                Log.Warn("LoadPlugin Problem: " + ex.Message);
            }

            return plugins;
        }

        /// <summary>
        /// Each class is matched by the interface's full name and created through its parameterless
        /// constructor. Any exception other than a type-load problem ends the scan but keeps the
        /// instances already created; for example, a matching class without a parameterless
        /// constructor stops the loop at that type.
        /// </summary>
        protected List<IImportExportPlugin> LoadPluginFromAssembly(Assembly assembly, string interfaceTypeName)
        {
            List<IImportExportPlugin> plugins = new List<IImportExportPlugin>();
            try
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.IsClass == true)
                    {
                        if (type.GetInterface(interfaceTypeName) != null)
                        {
                            plugins.Add((IImportExportPlugin)Activator.CreateInstance(type));
                        }
                    }
                }
            }
            catch (ReflectionTypeLoadException rtlEx)
            {
                // When GetTypes cannot load some types, no plugins are taken from this assembly,
                // and each loader exception is logged to show which dependency failed.
                Log.Warn("LoadPlugin Problem: " + rtlEx.Message);
                foreach (Exception subEx in rtlEx.LoaderExceptions)
                    Log.Warn(" -LoaderExceptions: " + subEx.Message);
            }
            catch (Exception ex)
            {
                Log.Warn("LoadPlugin Problem: " + ex.Message);
            }

            return plugins;
        }
    }    
}
