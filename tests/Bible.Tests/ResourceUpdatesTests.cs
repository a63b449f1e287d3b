/*
 * Tests the resource update path against a local HTTP server. The first test installs two Bibles
 * at version 1.20. It then publishes an Update.xml catalogue and a zipped 2.0 package from a temp
 * folder served by an HttpListener, and asks ResourceUpdatesManager which updates apply. After
 * downloading one package and failing on a missing one, it runs UpdateInstaller over the Upgrades
 * folder and checks the installed Bible. The second test reads the shipped settings file and
 * round-trips an installed update through XML. Dispose runs after each test and removes both Bible
 * codes and the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Bible.Common;
using Bible.Common.XML;
using Bible.UpdateManager;
using Component.ResourceUpdates.Data;
using Source.BibleData;
using Xunit;

namespace Bible.Tests
{
    /// <summary>
    /// These tests install Bibles into the program's Bibles folder, which the Bible tests list
    /// whole: they run apart.
    /// </summary>
    [CollectionDefinition("ResourceUpdates", DisableParallelization = true)]
    public class ResourceUpdatesCollection
    {
    }

    /// <summary>
    /// Resource updates: the catalogue served on 127.0.0.1, the newer package downloaded and
    /// installed by the update manager's installer; the settings file.
    /// </summary>
    [Collection("ResourceUpdates")]
    public class ResourceUpdatesTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test, since xUnit creates one class instance per test.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ResourceUpdates" + Guid.NewGuid());

        public void Dispose()
        {
            ResourceUpdateHandler handler = new ResourceUpdateHandler();
            // Both codes are removed whether or not the test got as far as installing them.
            handler.RemoveResource("TUPD");
            handler.RemoveResource("TSAME");
            // Checked first because Directory.Delete throws on a missing folder.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public async Task NewerPackageIsListedDownloadedAndInstalled()
        {
            string served = Path.Combine(_folder, "served");
            string upgrades = Path.Combine(_folder, "Upgrades");
            Directory.CreateDirectory(served);

            // The package holds version 2.0 of a Bible whose installed version is 1.20.
            BibleInfo package = CreateBible("TUPD", "Updated");
            package.Version = new Version(2, 0, 0, 0);
            package.SaveBibleInformation();
            // The zip is made before CreateBible("TUPD", "Installed") runs, so the archive holds
            // the 2.0 "Updated" copy and not the installed one.
            using (ZipArchive archive = ZipFile.Open(Path.Combine(served, "TUPD.zip"), ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(package.SourcePath, "TUPD.btx");
            }
            CreateBible("TUPD", "Installed");
            CreateBible("TSAME", "Same");
            // The catalogue has three cases: TUPD is newer than the installed copy, TSAME equals
            // the installed copy, and TNEW, a dictionary, is not installed at all.
            Serialization.XmlSerialize(new Collection<ResourceUpdate>
            {
                new ResourceUpdate { Title = "Updated", Code = "TUPD", Type = "Bible", Version = "2.0.0.0", FileName = "TUPD.zip" },
                new ResourceUpdate { Title = "Same", Code = "TSAME", Type = "Bible", Version = "1.20.0.0", FileName = "TSAME.zip" },
                new ResourceUpdate { Title = "New", Code = "TNEW", Type = "Dictionary", Version = "1.0", FileName = "TNEW.zip" }
            }, Path.Combine(served, "Update.xml"));

            string location;
            using (HttpListener server = Serve(served, out location))
            {
                // The installed resources are passed in so the manager can compare them with the
                // catalogue.
                Collection<ResourceUpdate> updates = await ResourceUpdatesManager.FindUpdatesAsync(location, upgrades, new ResourceUpdateHandler().FindAvailableResources());

                // TSAME is left out because its version matches the installed one; the rest keep
                // catalogue order.
                Assert.Equal(new[] { "TUPD", "TNEW" }, updates.Select(u => u.Code));
                Assert.Equal("1.20.0.0", updates[0].CurrentVersion);
                // CurrentVersion is null for TNEW because nothing with that code is installed.
                Assert.Null(updates[1].CurrentVersion);

                // Nothing here creates the Upgrades folder before this download, and the
                // unknown.zip written later goes into that same folder.
                await ResourceUpdatesManager.DownloadAsync(location, updates[0].FileName, upgrades, null);
                // The server answers 404 for a name it lacks, and that is expected to surface as
                // HttpRequestException.
                await Assert.ThrowsAsync<System.Net.Http.HttpRequestException>(() => ResourceUpdatesManager.DownloadAsync(location, "TMISSING.zip", upgrades, null));
            }

            // A package with no known resource file is reported and left; the others are installed.
            using (ZipArchive archive = ZipFile.Open(Path.Combine(upgrades, "unknown.zip"), ZipArchiveMode.Create))
            {
                archive.CreateEntry("readme.txt");
            }
            List<string> reports = new List<string>();
            // The overall result is expected to be false once any package cannot be installed.
            Assert.False(new UpdateInstaller().InstallPackages(upgrades, reports.Add));

            BibleInfo installed = BibleInfo.FindAvailableBibles().Single(b => b.Code == "TUPD");
            Assert.Equal("Updated", installed.Title);
            Assert.Equal(new Version(2, 0, 0, 0), installed.Version);
            Assert.Equal(3, installed.GetBibleBook(1).ReadChapterVerses(1).Count);
            // Only unknown.zip remains, so the zip of the installed package was removed from
            // Upgrades.
            Assert.Equal(new[] { "unknown.zip" }, Directory.GetFiles(upgrades, "*.zip").Select(Path.GetFileName));
            // Two reports are expected in total; their text is not checked.
            Assert.Equal(2, reports.Count);
        }

        [Fact]
        public void ShippedSettingsPointAtTheStandInAndKeepTheDatesOfInstalledUpdates()
        {
            UpdatesConfiguration settings = Serialization.XmlDeserialize<UpdatesConfiguration>(Path.Combine(CommonFunctions.GetApplicationRootFolder(), "Component.ResourceUpdates.xml"));
            // The settings file shipped in the application root names port 8000 on 127.0.0.1.
            Assert.Equal("http://127.0.0.1:8000", settings.UpdateProviderLocation);

            // Assert.Equal later compares the whole DateTime, so the XML round trip must keep the
            // value to the tick.
            DateTime applied = DateTime.Now.AddDays(-3);
            settings.InstalledUpdates.Add(new ResourceUpdate { Code = "TUPD", Version = "2.0.0.0", UpdatedDate = applied, Progress = 100 });
            string path = Path.Combine(_folder, "Component.ResourceUpdates.xml");
            Serialization.XmlSerialize(settings, path);

            // Single expects the shipped file to list no installed updates, so the one added here
            // is the only one read back.
            ResourceUpdate kept = Assert.Single(Serialization.XmlDeserialize<UpdatesConfiguration>(path).InstalledUpdates);
            Assert.Equal(applied, kept.UpdatedDate);
            Assert.Equal("2.0.0.0", kept.Version);
        }

        /// <summary>
        /// Genesis 1:1-3, saved as a new Bible (version 1.20) in the Bibles folder.
        /// </summary>
        private static BibleInfo CreateBible(string code, string title)
        {
            BibleInfo bible = new BibleInfo { Title = title, Code = code, Language = "en" };
            bible.BibleBooks.Add(new BibleBook { Code = new VerseNumber(1, null), ShortName = "Gen", FullName = "Genesis" });
            // Verses are added only after the Bible information and its one book have been saved.
            bible.SaveBibleInformation();
            bible.AddBibleVerses(new Collection<VerseText>
            {
                new VerseText(bible, new VerseNumber(1, 1, 1), "In the beginning God created the heaven and the earth."),
                new VerseText(bible, new VerseNumber(1, 1, 2), "And the earth was without form, and void."),
                new VerseText(bible, new VerseNumber(1, 1, 3), "And God said, Let there be light: and there was light."),
            });
            return bible;
        }

        /// <summary>
        /// Serves the files of the folder on 127.0.0.1 until it is disposed.
        /// </summary>
        private static HttpListener Serve(string folder, out string location)
        {
            // Binding to port 0 lets the system choose a free port, which is read and then
            // released for HttpListener to use.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            location = string.Format("http://127.0.0.1:{0}/updates", port);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(location + "/");
            listener.Start();
            // Serves one request at a time in the background. Once the listener is disposed,
            // GetContextAsync throws and the loop returns.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // Only the last segment of the request path is used, e.g. /updates/TUPD.zip
                    // maps to TUPD.zip in the served folder.
                    string file = Path.Combine(folder, Path.GetFileName(context.Request.Url.LocalPath));
                    if (File.Exists(file))
                    {
                        byte[] content = File.ReadAllBytes(file);
                        // The length is set before the body is written, so the response carries a
                        // Content-Length.
                        context.Response.ContentLength64 = content.Length;
                        context.Response.OutputStream.Write(content, 0, content.Length);
                    }
                    else
                    {
                        // A missing file gets 404 with an empty body; Close sends the response in
                        // either case.
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            });
            return listener;
        }
    }
}
