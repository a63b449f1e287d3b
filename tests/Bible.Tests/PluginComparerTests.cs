using System.Collections.Generic;
using System.Linq;
using Bible.Module.Common.Plugin;
using Xunit;

namespace Bible.Tests
{
    public class PluginComparerTests
    {
        private class PluginInfo : IPluginInfo
        {
            public PluginInfo(int loadSequence)
            {
                LoadSequence = loadSequence;
            }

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
            List<IPluginInfo> plugins = new[] { 2500, 0, -900000, 1100, 600 }
                .Select(sequence => (IPluginInfo)new PluginInfo(sequence)).ToList();

            plugins.Sort(new PluginComparer());

            Assert.Equal(new[] { -900000, 0, 600, 1100, 2500 }, plugins.Select(p => p.LoadSequence));
        }
    }
}
