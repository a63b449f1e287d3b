/*
 * Exercises dictionary files from end to end. Each test writes a dictionary through
 * DictionaryInfo, then finds it again through a listing (FindAvailableDictionaries or the update
 * handler's FindAvailableResources), so the assertions check what reached the file and not the
 * object in memory. The files sit in the program's Dict folder, so cleanup runs in finally blocks
 * through DeleteSourceFile or File.Delete. In the second test the order of save, zip, delete,
 * install and remove fixes the sequence of AvailableResourcesChanged events that it expects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Bible.Common.Resource;
using Source.DictionaryData;
using Xunit;

namespace Bible.Tests
{
    /// <summary>
    /// Dictionaries: saved, their entries written and read, installed and removed through the
    /// update handler, on .dict files made here.
    /// </summary>
    public class DictionaryDataTests
    {
        [Fact]
        public void EntriesAreSavedAndRead()
        {
            // Entries are added only after SaveDictionaryInfo. SourcePath names the file that the
            // finally block deletes.
            DictionaryInfo dictionary = new DictionaryInfo { Title = "Test dictionary", Code = "TestDictionary", Language = "en" };
            dictionary.SaveDictionaryInfo();
            try
            {
                dictionary.AddDictionaryEntry("Logos", "Word");
                dictionary.AddDictionaryEntries(new Collection<DictionaryItem>
                {
                    new DictionaryItem { Entry = "Charis", Description = "Grace" },
                    new DictionaryItem { Entry = "Agape", Description = "Love" }
                });
                // After these steps the expected content is Logos with "The word" and Agape with
                // "Love"; Charis was added and then deleted, so it must be gone.
                dictionary.UpdateDictionaryEntry("Logos", "The word");
                dictionary.DeleteDictionaryEntry("Charis");

                // The dictionary is found again through the listing instead of being reused, so
                // Title and entries are read from the file. Single also fails if another
                // dictionary with the code TestDictionary is present.
                DictionaryInfo listed = DictionaryInfo.FindAvailableDictionaries().Single(d => d.Code == "TestDictionary");
                Assert.Equal("Test dictionary", listed.Title);
                // Entries are expected in alphabetical order: Agape before Logos, although Logos
                // was added first.
                Assert.Equal(new[] { "Agape", "Logos" }, listed.ReadAllEntries());
                Assert.Equal("The word", listed.ReadEntryExplanation("Logos"));
                // A deleted entry is expected to read as null, not as an empty explanation.
                Assert.Null(listed.ReadEntryExplanation("Charis"));
            }
            finally
            {
                DictionaryInfo.DeleteSourceFile(dictionary.SourcePath);
            }
            // This check sits outside finally, so it runs only when the assertions passed. It
            // confirms that DeleteSourceFile removed the file.
            Assert.False(File.Exists(dictionary.SourcePath));
        }

        [Fact]
        public void UpdateHandlerInstallsAZippedDictionaryListsAndRemovesIt()
        {
            // Collects the ChangeType of every AvailableResourcesChanged event raised during the
            // test, for the ordered check at the end.
            List<ResourceChangeType> raised = new List<ResourceChangeType>();
            AvailableResourcesChangedEventHandler listener = e => raised.Add(e.ChangeType);
            string zipPath = Path.Combine(Path.GetTempPath(), "TestDictionaryZip" + Guid.NewGuid() + ".zip");
            // The event is static, so the listener is removed in finally; otherwise it would keep
            // collecting events from later tests.
            DictionaryInfo.AvailableResourcesChanged += listener;
            try
            {
                // A dictionary made by the program is zipped and deleted (before any listing).
                DictionaryInfo made = new DictionaryInfo { Title = "Test zipped dictionary", Code = "TestDictionaryZip" };
                made.SaveDictionaryInfo();
                made.AddDictionaryEntry("Agape", "Love");
                using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    // The entry is named TestDictionaryZip.dict, the same name that RemoveResource
                    // is given later.
                    archive.CreateEntryFromFile(made.SourcePath, "TestDictionaryZip.dict");
                }
                DictionaryInfo.DeleteSourceFile(made.SourcePath);
                Assert.False(File.Exists(made.SourcePath));

                ResourceUpdateHandler handler = new ResourceUpdateHandler();
                handler.ApplyNewResource(zipPath);
                // FindAvailableResources returns the general resource type, hence the cast to
                // DictionaryInfo before reading an entry.
                DictionaryInfo installed = (DictionaryInfo)handler.FindAvailableResources().Single(r => r.Code == "TestDictionaryZip");
                Assert.Equal("Love", installed.ReadEntryExplanation("Agape"));

                handler.RemoveResource("TestDictionaryZip.dict");
                Assert.False(File.Exists(made.SourcePath));
                Assert.DoesNotContain(handler.FindAvailableResources(), r => r.Code == "TestDictionaryZip");
            }
            finally
            {
                DictionaryInfo.AvailableResourcesChanged -= listener;
                File.Delete(zipPath);
            }
            // Four events in this order are expected across saving the made dictionary, deleting
            // it, installing it from the zip and removing it: Added, Deleted, Added, Deleted.
            Assert.Equal(new[] { ResourceChangeType.Added, ResourceChangeType.Deleted, ResourceChangeType.Added, ResourceChangeType.Deleted }, raised);
        }

        [Fact]
        public void AFileThatIsNoDatabaseIsDeletedWhenTheDictionariesAreListed()
        {
            // A file with the .dict extension but plain text content, placed directly in the Dict
            // folder under the application root.
            string broken = Path.Combine(Bible.Common.CommonFunctions.GetApplicationRootFolder(), "Dict", "TestDictionaryNoDatabase.dict");
            Directory.CreateDirectory(Path.GetDirectoryName(broken));
            File.WriteAllText(broken, "This file is not a database.");
            DictionaryInfo dictionary = new DictionaryInfo { Title = "Test intact dictionary", Code = "TestDictionaryIntact" };
            dictionary.SaveDictionaryInfo();
            try
            {
                // The listing must still return the intact dictionary. The test also expects the
                // listing to have deleted the unreadable file.
                Assert.Contains(DictionaryInfo.FindAvailableDictionaries(), d => d.Code == "TestDictionaryIntact");
                Assert.False(File.Exists(broken));
            }
            finally
            {
                DictionaryInfo.DeleteSourceFile(dictionary.SourcePath);
                // File.Delete does nothing when the listing has already removed the file, so this
                // cleanup holds whether or not the assertion passed.
                File.Delete(broken);
            }
        }
    }
}
