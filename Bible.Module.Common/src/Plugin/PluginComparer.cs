/*
 * Finds plug-in classes in files named Component*.dll in a folder, creates one instance of each
 * and returns them sorted by LoadSequence. A type qualifies when it is concrete and either
 * implements the requested interface or has the requested class as its immediate base. A failure
 * inside one assembly is reported through the messenger and skips the rest of that assembly, while
 * the other files still load. A BadImageFormatException that reaches the outer block yields an
 * empty collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Bible.Module.Common.Plugin
{
    public class PluginComparer : IComparer<IPluginInfo>
    {
        /// <summary>
        /// Sorts by ascending LoadSequence: for 5 and 2 the result is 3, so the plug-in with 2
        /// comes first. The catch only takes effect when overflow checking is on; in C#'s default
        /// unchecked context, a difference beyond the int range wraps around instead.
        /// </summary>
        public int Compare(IPluginInfo x, IPluginInfo y)
        {
            try
            {
                return x.LoadSequence - y.LoadSequence;
            }
            catch (OverflowException)
            {
                return -1;
            }
        }
    }

    public class PluginInitData
    {
        public System.Windows.Window MainApplication { get; set; }
    }

    public static class PluginLoader
    {
        public static Collection<IPluginInfo> GetOrderedPluginCollections(Type pluginType, string directory)
        {
            List<IPluginInfo> pluginCollection = new List<IPluginInfo>();

            // A null type yields an empty collection rather than an exception.
            if (pluginType == null)
            {
                return new Collection<IPluginInfo>();
            }

            try
            {
                // Only top-level files are searched; a missing directory throws
                // DirectoryNotFoundException, which is not caught here.
                string[] pluginFiles = System.IO.Directory.GetFiles(directory, "Component*.dll");
                foreach (string fileName in pluginFiles)
                {
                    string fileNameOnly = System.IO.Path.GetFileName(fileName);
                    if (fileNameOnly.StartsWith("NPOI.") || fileNameOnly.StartsWith("ICSharpCode.")
                        || fileNameOnly.StartsWith("Fluent.") || fileNameOnly.StartsWith("AvalonDock."))
                    {
                        continue;
                    }

                    try
                    {
                        System.Reflection.Assembly curAssembly = null;
                        try
                        {
                            // A file that cannot be loaded as an assembly is reported and skipped,
                            // so one bad file does not stop the scan.
                            curAssembly = System.Reflection.Assembly.LoadFrom(fileName);
                        }
                        catch
                        {
                            Bible.Common.Actions.MessengerInfoMessage.SendExceptionMessage("Plugin Loader", "Failed to load assembly " + fileName, null);

                            continue;
                        }

                        Type[] assemblyTypes = curAssembly.GetExportedTypes();

                        foreach(Type curType in assemblyTypes)
                        {
                            // Interfaces and abstract classes cannot be created, so they are no
                            // add-ins.
                            if (curType.IsAbstract)
                            {
                                continue;
                            }

                            // For an interface, the type must implement it, matched by full name;
                            // for a class, the type's immediate base class must have the requested
                            // full name.
                            if (pluginType.IsInterface)
                            {
                                if (curType.GetInterface(pluginType.FullName) == null)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                if (curType.BaseType  == null
                                    || (curType.GetNestedType(pluginType.FullName) == null && !pluginType.FullName.Equals(curType.BaseType.FullName)))
                                {
                                    continue;
                                }
                            }

                            // No constructor arguments are passed, so the type's public
                            // parameterless constructor is used; if it has none, or the instance
                            // is not an IPluginInfo, the exception skips the remaining types of
                            // that assembly.
                            System.Globalization.CultureInfo uiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;

                            pluginCollection.Add((IPluginInfo)Activator.CreateInstance(curType,
                                System.Reflection.BindingFlags.CreateInstance,
                                    null,
                                    null,
                                    uiCulture));
                        }
                    }
                    catch (Exception ex)
                    {
                        Bible.Common.Actions.MessengerInfoMessage.SendExceptionMessage("Plugin loader", ex);
                    }
                }

                // List.Sort is not stable, so plug-ins with the same LoadSequence may come back in
                // any order.
                pluginCollection.Sort(new PluginComparer());

                //create a new sorted collection 
                Collection<IPluginInfo> plugins = new Collection<IPluginInfo>();
                foreach (IPluginInfo plugInfo in pluginCollection)
                {
                    plugins.Add(plugInfo);
                }

                return plugins;
            }
            catch (BadImageFormatException ex)
            {
                System.Console.WriteLine(ex.ToString());
                return new Collection<IPluginInfo>();
            }
        }
    }
}
