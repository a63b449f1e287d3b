/*
 * Covers shared services within the process: the global SettingsBucket and its change event, CSV
 * splitting and joining, and the static messengers for info messages and command extension.
 * Handlers attached to static events are always detached in finally. The info handlers also filter
 * on a sender string, because other tests may use the same statics at the same time.
 */
using System.Collections.Generic;
using Bible.Common;
using Bible.Common.Actions;
using Bible.Common.Data;
using Bible.Module.Common;
using Xunit;

namespace Bible.Tests
{
    public class SettingsAndMessengerTests
    {
        [Fact]
        public void SettingsBucketRaisesAddThenSetOnWritesAndNothingOnReads()
        {
            List<SettingsBucketChangedEvantArgs> raised = new List<SettingsBucketChangedEvantArgs>();
            SettingsBucketChangedHandler handler = (sender, e) => raised.Add(e);
            SettingsBucket.DataBucket.SettingsBucketChanged += handler;
            try
            {
                // The first write to a new key is expected to raise Add and the second Set.
                // Exactly two events are asserted, so the reads below must raise none.
                SettingsBucket.DataBucket["TestKey.Bucket"] = 1;
                SettingsBucket.DataBucket["TestKey.Bucket"] = 2;
                Assert.Equal(2, CommonFunctions.GetObjectFromSettingsBucket<int>("TestKey.Bucket"));
                // A missing key is expected to read as null for string.
                Assert.Null(CommonFunctions.GetObjectFromSettingsBucket<string>("TestKey.Missing"));
                Assert.True(SettingsBucket.DataBucket.ContainsKey("TestKey.Bucket"));
            }
            finally
            {
                SettingsBucket.DataBucket.SettingsBucketChanged -= handler;
            }

            Assert.Equal(new[] { SettingsBucketActionType.Add, SettingsBucketActionType.Set },
                raised.ConvertAll(e => e.ActionType));
            Assert.All(raised, e => Assert.Equal("TestKey.Bucket", e.Key));
        }

        [Fact]
        public void CsvFieldsKeepTheirColumnsAndSearchPhrasesTheirWords()
        {
            CsvOperation csv = new CsvOperation();
            // The empty middle field is kept, so "a,,b" gives three fields, not two.
            Assert.Equal(new[] { "a", "", "b" }, csv.fromCSV("a,,b", '"', ','));

            // A value holding the delimiter is written quoted and read back as one field.
            string line = csv.toCSV(new[] { "1,5", "x", "" }, '"', ',');
            Assert.Equal(new[] { "1,5", "x", "" }, csv.fromCSV(line, '"', ','));

            // Blanks between the words of a search phrase give no empty word.
            Assert.Equal(new[] { "love", "my God" }, CsvOperation.ParseString("love  \"my God\" "));
        }

        [Fact]
        public void MessengersDeliverToEverySubscriberAndNeedNone()
        {
            // With no receiver, sending is no error.
            MessengerInfoMessage.SendExceptionMessage("test", "nobody listens", null);
            MessengerSearchResults.SendSearchResults(this, new SearchResult(), 0, "x", null);

            // Other tests may send at the same time; only this test's sender counts.
            List<string> received = new List<string>();
            InfoMessageEventHandler first = (sender, e) => { if ("messenger test".Equals(sender)) received.Add("1:" + e.Message + ":" + e.MessageType); };
            InfoMessageEventHandler second = (sender, e) => { if ("messenger test".Equals(sender)) received.Add("2:" + e.Message); };
            MessengerInfoMessage.InfoMessage += first;
            MessengerInfoMessage.InfoMessage += second;
            try
            {
                // CanHandleMessages is expected to be true once a handler is attached.
                Assert.True(MessengerInfoMessage.CanHandleMessages);
                MessengerInfoMessage.SendExceptionMessage("messenger test", "failed", new System.Exception("disk full"));
            }
            finally
            {
                MessengerInfoMessage.InfoMessage -= first;
                MessengerInfoMessage.InfoMessage -= second;
            }

            // The exception's message is appended after a colon and a space, the type comes out as
            // Error, and multicast handlers run in the order they were attached.
            Assert.Equal(new[] { "1:failed: disk full:Error", "2:failed: disk full" }, received);

            // The handler adds a one-item collection holding the sender name, so ExtensionCommands
            // holds a collection for each answer.
            ExtendCommandEventHandler answer = (senderName, e) => e.AddCommands(new System.Collections.ObjectModel.Collection<object> { senderName });
            MessengerExtendCommand.Results += answer;
            try
            {
                ExtendCommandEventArgs request = new ExtendCommandEventArgs(null, "title", "text", DocumentType.Bible, "en", null);
                MessengerExtendCommand.SendExtendCommand("SearchResults", request);
                // This request is expected to extend the context menu.
                Assert.Equal(CommandToExtendType.ContextMenu, request.CommandTypeToExtend);
                // The nested Single checks for exactly one answer holding exactly one command, the
                // sender name "SearchResults".
                Assert.Equal("SearchResults", Assert.Single(Assert.Single(request.ExtensionCommands)));
            }
            finally
            {
                MessengerExtendCommand.Results -= answer;
            }
        }
    }
}
