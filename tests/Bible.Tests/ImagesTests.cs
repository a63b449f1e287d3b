/*
 * Builds a two-level images tree in memory: a Maps folder holding a map file and an expanded Old
 * folder that holds a picture. The tree is written with Serialization.XmlSerialize to a
 * Default.mgmp file in a new temp folder, then read back with XmlDeserialize as a collection of
 * the base type. The checks cover three things: each item's concrete type surviving through the
 * base class, the IsExpanded flag, and the order that ReadOnlySortedChildItems gives.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Bible.Common.XML;
using Component.Images.Objects;
using Xunit;

namespace Bible.Tests
{
    /// <summary>
    /// The images tree: an images folder's .mgmp description, written and read back as the
    /// images manager keeps and loads it.
    /// </summary>
    public class ImagesTests
    {
        [Fact]
        public void ImagesDescriptionIsWrittenAndReadBackWithFoldersFirst()
        {
            Group maps = new Group { ItemType = ItemType.Folder, Name = "Maps" };
            maps.ChildGroups.Add(new SourceFile { ItemType = ItemType.Map, Name = "World", Description = "The world", FileLocation = @"\Images\Maps\Maps000001.png" });
            Group old = new Group { ItemType = ItemType.Folder, Name = "Old", IsExpanded = true };
            old.ChildGroups.Add(new SourceFile { ItemType = ItemType.Picture, Name = "Jerusalem", FileLocation = @"\Images\Maps\Old\Old000001.png" });
            // Old is added after World. Because it comes first when read back, the sorted view
            // must put folders ahead of files instead of keeping insertion order.
            maps.ChildGroups.Add(old);

            // The folder is not created here, so writing the file is expected to create it; the
            // finally block deletes the whole folder.
            string folder = Path.Combine(Path.GetTempPath(), "ImagesTests" + Guid.NewGuid().ToString("N"));
            string file = Path.Combine(folder, "Default.mgmp");
            try
            {
                Serialization.XmlSerialize(new Collection<BaseFileItem> { maps }, file);
                Collection<BaseFileItem> read = Serialization.XmlDeserialize<Collection<BaseFileItem>>(file);

                // Assert.IsType checks the exact runtime type, so this fails if the folder came
                // back as a plain BaseFileItem.
                Group readMaps = Assert.IsType<Group>(Assert.Single(read));
                Assert.Equal("Maps", readMaps.Name);
                BaseFileItem[] children = readMaps.ReadOnlySortedChildItems.ToArray();
                Group readOld = Assert.IsType<Group>(children[0]);
                Assert.True(readOld.IsExpanded);
                Assert.Equal(ItemType.Picture, Assert.Single(readOld.ChildGroups).ItemType);
                SourceFile world = Assert.IsType<SourceFile>(children[1]);
                Assert.Equal(ItemType.Map, world.ItemType);
                Assert.Equal("The world", world.Description);
                Assert.Equal(@"\Images\Maps\Maps000001.png", world.FileLocation);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
