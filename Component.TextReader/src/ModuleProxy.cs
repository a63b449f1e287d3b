/*
 * Adds text-to-speech to the host's context menus. Initialize creates one SpeechSynthesizer, reads
 * the installed voices and listens to the static MessengerExtendCommand.Results event. When that
 * event reports a document with a language, the handler offers a Read item if an enabled voice
 * fits the language and the document is either Bible verses from a BibleInfo or a plain string. It
 * also offers a Stop item while speech is running. The event args behind the last offered Read
 * item are kept in _documentToRead; the Read click turns them into text, using GetBibleTextToRead
 * for verses, and passes the text to ReadText.
 */
using System;
using System.Collections.ObjectModel;
using Bible.Common.Actions;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.Commands;
using System.Windows.Controls;
using System.Windows;
using Bible.Common;
using Component.TextReader.Properties;
using System.Speech.Synthesis;
using Bible.Controls;
using Source.BibleData;

namespace Component.TextReader
{
    public class ModuleProxy : BaseDockPanelProxy, IPluginModule, IPluginInfo
    {
        #region IModuleInfo members

        public override event EventHandler<PanelCreationEventArgs> DockPanelShowHide;
        public string ModuleName
        {
            get { return Resources.ModuleName; }
        }

        public string ModuleVersion
        {
            get { return GetType().Assembly.GetName().Version.ToString(); }
        }

        public string Author
        {
            get { return Resources.ModuleAuthor; }
        }

        public string Description
        {
            get { return Resources.ModuleDescription; }
        }

        public System.Windows.Media.Imaging.BitmapImage ModuleImage
        {
            get { return CommonFunctions.GetImage(Resources.Speak16); }
        }

        public System.Windows.Media.Imaging.BitmapImage ModuleImageBig
        {
            get { return CommonFunctions.GetImage(Resources.Speak32); }
        }

        public int LoadSequence
        {
            get { return 2000; }
        }

        #endregion

        private SpeechSynthesizer _synthesizer;
        /// <summary>
        /// Filled once in Initialize and shared by the menu check in MessengerExtendCommand_Results
        /// and by ReadText.
        /// </summary>
        ReadOnlyCollection<InstalledVoice> _systemSpeachVoices;

        #region Commands and panels members

        /// <summary>
        /// No show/hide buttons are supplied for this module; the property returns null rather than
        /// an empty collection.
        /// </summary>
        public override Collection<CommandToolItem> PanelShowingButtons
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region private


        /// <summary>
        /// Event args of the most recent Results event that built a Read item, so a Read click
        /// always speaks the document of the latest such menu. It stays null until the first Read
        /// item is built, and only that item's click reads it.
        /// </summary>
        private ExtendCommandEventArgs _documentToRead;

        public ModuleProxy()
        {

        }

        public void Initialize(PluginInitData initData)
        {
            MessengerExtendCommand.Results += MessengerExtendCommand_Results;

            _synthesizer = new SpeechSynthesizer();
            // The voice list comes from this synthesizer and is read only here, so both the menu
            // check and ReadText work from the same set.
            _systemSpeachVoices = _synthesizer.GetInstalledVoices();
            _synthesizer.StateChanged += synthesizer_StateChanged;
            _synthesizer.SpeakStarted += synthesizer_SpeakStarted;
            _synthesizer.SpeakProgress += synthesizer_SpeakProgress;
            _synthesizer.SpeakCompleted += synthesizer_SpeakCompleted;
        }

        public void Initialized()
        {
        }

        public void Closing()
        {
            // The program ends: the static subscription and the synthesizer are let go.
            MessengerExtendCommand.Results -= MessengerExtendCommand_Results;
            _synthesizer.Dispose();
        }

        public override void RequestShowPanels()
        {
        }

        public override void PanelsVisibilityChange(Control control, string panelName, bool isVisible)
        {
        }

        /// <summary>
        /// Builds the text for a Bible reference. A VerseNumber gives that one verse's text, while
        /// a VerseRange or VerseRangeCollection gives every returned verse, each followed by a
        /// space. For verses "A" and "B" the result is "A B ", and the caller trims the trailing
        /// space. An empty string comes back when the source is not a BibleInfo, the verse is not
        /// found or no verses are returned.
        /// </summary>
        private string GetBibleTextToRead()
        {
            var textToRead = string.Empty;
            var bible = _documentToRead.DocumentSource as BibleInfo;

            if (bible != null)
            {
                var verse = _documentToRead.Document as VerseNumber;
                if (verse != null)
                {
                    var verseText = bible.ReadBibleText(verse);
                    if (verseText != null)
                        textToRead = verseText.Text;
                }
                else
                {
                    var verseRange = _documentToRead.Document as VerseRange;
                    Collection<VerseText> verseTextCollection = null;

                    if (verseRange != null)
                    {
                        verseTextCollection = bible.ReadBibleText(verseRange);
                    }
                    else
                    {
                        var verseRangeCollection = _documentToRead.Document as VerseRangeCollection;
                        if (verseRangeCollection != null)
                        {
                            verseTextCollection = bible.ReadBibleText(verseRangeCollection);
                        }
                    }

                    if (verseTextCollection != null && verseTextCollection.Count > 0)
                    {
                        foreach (VerseText item in verseTextCollection)
                        {
                            textToRead += item.Text + " ";
                        }
                    }
                }
            }
            return textToRead;
        }

        private void ReadText(string text, string language)
        {
            // Stops any speech in progress or queued, so a new Read replaces the old one instead
            // of waiting behind it.
            _synthesizer.SpeakAsyncCancelAll();

            // The first enabled voice of the document's language speaks, as the menu offered it.
            foreach (var item in _systemSpeachVoices)
            {
                if (item.Enabled && item.VoiceInfo.Culture.Name.StartsWith(language, StringComparison.OrdinalIgnoreCase))
                {
                    _synthesizer.SelectVoice(item.VoiceInfo.Name);
                    break;
                }
            }
            // When no voice matched, the synthesizer keeps whichever voice it already had.
            // SpeakAsync returns at once and speaking goes on in the background, which is why the
            // menu handler checks State to offer Stop.
            _synthesizer.SpeakAsync(text);
        }

        private void menuItemStopRead_Click(object sender, RoutedEventArgs e)
        {
            _synthesizer.SpeakAsyncCancelAll();
        }

        /// <summary>
        /// Picks the text in order: the event's own Text first, then the Bible reference, then a
        /// string Document. If none of these applies, ReadText still runs with an empty string,
        /// which only cancels current speech.
        /// </summary>
        private void menuItemRead_Click(object sender, RoutedEventArgs e)
        {
            var text = string.Empty;

            if (!string.IsNullOrEmpty(_documentToRead.Text))
            {
                text = _documentToRead.Text;
            }
            else if (_documentToRead.Document is VerseNumber || _documentToRead.Document is VerseRange ||
                    _documentToRead.Document is VerseRangeCollection)
            {
                text = GetBibleTextToRead();

            }
            else if (_documentToRead.Document is string)
            {
                text = (string)_documentToRead.Document;
            }

            ReadText(text.Trim(), _documentToRead.DocumentLanguage);
        }

        /// <summary>
        /// Answers the host's request to extend a command. Nothing is added when the document has
        /// no language. A voice fits when its culture name starts with the language, ignoring case,
        /// so "en" matches "en-US".
        /// </summary>
        void MessengerExtendCommand_Results(string senderName, ExtendCommandEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.DocumentLanguage))
            {
                bool hasVoice = false;
                foreach (var item in _systemSpeachVoices)
                {
                    if (item.Enabled)
                    {
                        if (item.VoiceInfo.Culture.Name.StartsWith(e.DocumentLanguage, StringComparison.OrdinalIgnoreCase) ||
                            item.VoiceInfo.Culture.Name.Equals(e.DocumentLanguage, StringComparison.OrdinalIgnoreCase))
                        {
                            hasVoice = true;
                        }
                    }
                }

                var commands = new Collection<object>();
                if (hasVoice)
                {
                    // The condition groups as (Bible reference && BibleInfo source) || string
                    // document, because && binds tighter than ||. A string document is therefore
                    // offered whatever its DocumentSource is.
                    if (e.CommandTypeToExtend == CommandToExtendType.ContextMenu && e.Document != null)
                    {
                        if ((e.Document is VerseNumber || e.Document is VerseRange || e.Document is VerseRangeCollection)
                            && e.DocumentSource is BibleInfo || e.Document is string)
                        {
                            _documentToRead = e;
                            var readMenuItem = new MenuItem();
                            readMenuItem.Click += menuItemRead_Click;
                            if (!string.IsNullOrEmpty(e.Text))
                            {
                                // The header wording depends on whether the event carries its own
                                // Text, which menuItemRead_Click also prefers over the document.
                                readMenuItem.Header = String.Format(Resources.CommandReadText, e.DocumentTitle);
                            }
                            else
                            {
                                readMenuItem.Header = String.Format(Resources.CommandRead, e.DocumentTitle);
                            }
                            var readIcon = new AutoGreyableImage();
                            readIcon.Source = CommonFunctions.GetImage(Resources.Speak16);
                            readMenuItem.Icon = readIcon;

                            commands.Add(readMenuItem);
                        }
                    }
                }

                // The Stop item is offered while speaking whether or not a voice matched or the
                // request is a context menu, but only for events that carry a language.
                if (_synthesizer.State == SynthesizerState.Speaking)
                {
                    var stopMenuItem = new MenuItem();
                    stopMenuItem.Click += menuItemStopRead_Click;
                    stopMenuItem.Header = Resources.StopReading;

                    var stopIcon = new AutoGreyableImage();
                    stopIcon.Source = CommonFunctions.GetImage(Resources.Stop16);
                    stopMenuItem.Icon = stopIcon;

                    commands.Add(stopMenuItem);
                }

                // AddCommands is called only when at least one item was built.
                if (commands.Count > 0)
                {
                    e.AddCommands(commands);
                }
            }
        }

        void synthesizer_StateChanged(object sender, StateChangedEventArgs e)
        {
        }

        void synthesizer_SpeakStarted(object sender, SpeakStartedEventArgs e)
        {
        }

        void synthesizer_SpeakProgress(object sender, SpeakProgressEventArgs e)
        {
        }

        void synthesizer_SpeakCompleted(object sender, SpeakCompletedEventArgs e)
        {
        }
        #endregion
    }
}
