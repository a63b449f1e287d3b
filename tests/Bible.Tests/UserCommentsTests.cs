/*
 * Checks the user comments store in the user's local settings folder. A comment saved under a
 * unique location key is read back, replaced by a second save and removed by saving empty text. A
 * row whose formatted text is set to NULL directly through SQL Server CE must raise
 * SourceReadingException instead of reading as no comment. The unique keys keep tests and runs
 * from seeing each other's rows.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using Bible.Common;
using Bible.Common.Data;
using Bible.Data.Common;
using Component.UserComments.Data;
using Xunit;

namespace Bible.Tests
{
    /// <summary>
    /// User comments in the user's comments file, under keys of their own.
    /// </summary>
    public class UserCommentsTests
    {
        private static void Save(string location, string text)
        {
            // FormattedText wraps the text as minimal RTF, e.g. "First thought" gives {\rtf1 First
            // thought}.
            UserCommentsManager.SaveUserComment(new UserComment
            {
                Location = location,
                Type = CommentType.BibleComment,
                FormattedText = "{\\rtf1 " + text + "}",
                Text = text
            });
        }

        [Fact]
        public void ACommentIsFoundUnderItsKeyReplacedAndDeletedWhenEmptied()
        {
            string location = "Test" + Guid.NewGuid().ToString("N");
            Save(location, "First thought");

            UserComment read = UserCommentsManager.GetCommentFor(location);
            Assert.Equal(location, read.Location);
            // BibleComment is expected to be stored and read back as type value 1.
            Assert.Equal(1, read.Type.TypeValue);
            Assert.Equal("{\\rtf1 First thought}", read.FormattedText);
            Assert.Equal("First thought", read.Text);
            // A key that only shares a prefix with the saved one is not matched.
            Assert.Null(UserCommentsManager.GetCommentFor(location + "1"));

            Save(location, "Second thought");
            Assert.Equal("Second thought", UserCommentsManager.GetCommentFor(location).Text);

            // Saving empty text is expected to delete the stored comment rather than keep an empty
            // one.
            Save(location, "");
            Assert.Null(UserCommentsManager.GetCommentFor(location));
        }

        [Fact]
        public void ACommentThatCannotBeReadIsReportedAndNotTakenForNone()
        {
            string location = "Test" + Guid.NewGuid().ToString("N");
            Save(location, "Kept thought");
            // The comments database is the file named Component.UserComments.xml in that folder.
            string file = Path.Combine(CommonFunctions.GetUserLocalSettingsFolder(), "Component.UserComments.xml");
            using (SqlCeConnection connection = new SqlCeConnection(SqlCeDataManagerSupport.CreateConnectionString(file)))
            {
                SqlCeCommand command = new SqlCeCommand("UPDATE UserComment SET FormattedComment = NULL WHERE Location=@1", connection);
                // The parameter holds this test's location, so only its own row is changed.
                command.Parameters.AddWithValue("@1", location);
                connection.Open();
                command.ExecuteNonQuery();
            }

            Assert.Throws<SourceReadingException>(() => UserCommentsManager.GetCommentFor(location));
        }
    }
}
