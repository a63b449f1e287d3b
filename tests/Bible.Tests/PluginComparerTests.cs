/*
 * Checks how plugins are ordered and found. A minimal IPluginInfo that takes its load sequence in
 * the constructor is sorted with PluginComparer. A subclass of it is the type that PluginLoader
 * searches for in an assembly built at runtime with PersistedAssemblyBuilder and saved to a temp
 * folder. The loader is expected to return only the concrete subclass and not the abstract one
 * declared before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Bible.Module.Common.Plugin;
using Xunit;

namespace Bible.Tests
{
    public class PluginComparerTests
    {
        public class PluginInfo : IPluginInfo
        {
            public PluginInfo(int loadSequence)
            {
                LoadSequence = loadSequence;
            }

            /// <summary>
            /// The name is built from LoadSequence, e.g. 600 gives "Plugin 600".
            /// </summary>
            public string ModuleName { get { return "Plugin " + LoadSequence; } }
            public string ModuleVersion { get { return "1.0"; } }
            public string Author { get { return null; } }
            public string Description { get { return null; } }
            public System.Windows.Media.Imaging.BitmapImage ModuleImage { get { return null; } }
            public System.Windows.Media.Imaging.BitmapImage ModuleImageBig { get { return null; } }
            public int LoadSequence { get; private set; }
        }

        [Fact]
        public void PluginsAreOrderedByAscendingLoadSequence()
        {
            // Includes zero and a large negative value; ascending order puts -900000 first.
            List<IPluginInfo> plugins = new[] { 2500, 0, -900000, 1100, 600 }
                .Select(sequence => (IPluginInfo)new PluginInfo(sequence)).ToList();

            plugins.Sort(new PluginComparer());

            Assert.Equal(new[] { -900000, 0, 600, 1100, 2500 }, plugins.Select(p => p.LoadSequence));
        }

        /// <summary>
        /// The add-in type that the loader test looks for.
        /// </summary>
        public class LoadedPlugin : PluginInfo
        {
            /// <summary>
            /// Fixed sequence 100 on a public parameterless constructor, which the default
            /// constructor emitted for RealPlugin calls.
            /// </summary>
            public LoadedPlugin()
                : base(100)
            {
            }
        }

        [Fact]
        public void LoaderSkipsAbstractTypesAndLoadsTheAddInsAfterThem()
        {
            string folder = Path.Combine(Path.GetTempPath(), "PluginLoader" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                // A component whose abstract add-in type comes before a real one.
                PersistedAssemblyBuilder assembly = new PersistedAssemblyBuilder(new AssemblyName("Component.LoaderTest"), typeof(object).Assembly);
                ModuleBuilder module = assembly.DefineDynamicModule("Component.LoaderTest");
                // AbstractPlugin is defined first, so the loader meets it before RealPlugin and
                // must pass over it without failing.
                module.DefineType("LoaderTest.AbstractPlugin", TypeAttributes.Public | TypeAttributes.Abstract, typeof(LoadedPlugin)).CreateType();
                TypeBuilder real = module.DefineType("LoaderTest.RealPlugin", TypeAttributes.Public, typeof(LoadedPlugin));
                real.DefineDefaultConstructor(MethodAttributes.Public);
                real.CreateType();
                // Saved as Component.LoaderTest.dll inside the folder that the loader is given.
                assembly.Save(Path.Combine(folder, "Component.LoaderTest.dll"));

                // Single fails if the abstract type is also returned or if RealPlugin is missed.
                IPluginInfo plugin = Assert.Single(PluginLoader.GetOrderedPluginCollections(typeof(LoadedPlugin), folder));
                Assert.Equal("LoaderTest.RealPlugin", plugin.GetType().FullName);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
