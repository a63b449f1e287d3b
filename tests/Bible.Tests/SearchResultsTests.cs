/*
 * Round-trips the panel count through a Component.SearchResults.xml file in a temp folder. Reading
 * before the file exists gives 1; writing 3 returns true, and reading again gives 3.
 */
using System;
using System.IO;
using Component.SearchResults.Data;
using Xunit;

namespace Bible.Tests
{
    public class SearchResultsTests
    {
        [Fact]
        public void ThePanelCountIsWrittenAndReadBackAndAMissingFileGivesOnePanel()
        {
            string folder = Path.Combine(Path.GetTempPath(), "SearchResultsTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string file = Path.Combine(folder, "Component.SearchResults.xml");
                // The file has not been written yet here.
                Assert.Equal(1, Configuration.ReadConfiguration(file, this).PanelCount);

                Assert.True(new Configuration { PanelCount = 3 }.WriteConfiguration(file, this));
                Assert.Equal(3, Configuration.ReadConfiguration(file, this).PanelCount);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
