/*
 * Plugs the Bible tools into the host as a module. The metadata properties come from resources and
 * the assembly, and the constructor builds one command strip holding one tool group with two
 * buttons. Initialize stores the host window, which becomes the owner of the modal dialogs the
 * buttons open; until it runs, that owner is null. Each click handler creates a new window, shows
 * it modally and sends any exception to the messenger instead of letting it reach the host. The
 * editor button first checks that a leading translation exists and shows a warning if there is
 * none.
 */
using Bible.Common;
using Bible.Common.Actions;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.Commands;
using Component.BibleTools.Controls;
using Source.BibleData;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Component.BibleTools
{
    /// <summary>
    /// Plug-in entry point. The host reads the metadata properties below and gets two tool buttons
    /// from ToolStrips: one opens the Bible import window, the other the information editor of the
    /// leading translation, both modally.
    /// </summary>
    public class ComponentProxy : IPluginModule, IPluginInfo, IToolCommands
    {
        /// <summary>
        /// These unique names go into the button definitions built by CreateToolItem, one name for
        /// each of the two buttons.
        /// </summary>
        private const string BIBLE_IMPORTER_NAME = "bibleImporter";
        private const string BIBLE_EDITOR_NAME = "bibleEditor";
        /// <summary>
        /// The constructor fills this collection once, and ToolStrips returns this same instance
        /// every time it is read.
        /// </summary>
        private Collection<CommandStrip> _toolStrips = null;

        #region IPluginModule Members

        /// <summary>
        /// Set by Initialize and used as the owner of the dialogs.
        /// </summary>
        private Window MainApplication { get; set; }

        public string ModuleName
        {
            get { return Properties.Resources.ModuleName; }
        }

        public string ModuleVersion
        {
            get { return GetType().Assembly.GetName().Version.ToString(); }
        }

        public string Author
        {
            get { return Properties.Resources.ModuleAuthor; }
        }

        public string Description
        {
            get { return Properties.Resources.ModuleDescription; }
        }

        public BitmapImage ModuleImage
        {
            get { return CommonFunctions.GetImage(Properties.Resources.BibleImport16); }
        }

        public BitmapImage ModuleImageBig
        {
            get { return CommonFunctions.GetImage(Properties.Resources.BibleImport32); }
        }

        public int LoadSequence
        {
            get { return 1100; }
        }

        /// <summary>
        /// Tool strip buttons definition
        /// </summary>
        public Collection<CommandStrip> ToolStrips
        {
            get { return _toolStrips; }
        }

        #endregion

        public ComponentProxy()
        {
            // The strips are built here rather than in Initialize, so ToolStrips is already
            // non-null when the object is created, before the host calls Initialize.
            CreateToolStrips();
        }

        public void Closing()
        {
        }

        public void Initialize(PluginInitData initData)
        {
            // This must run before either button is used, because both click handlers make
            // MainApplication the owner of the dialog they show.
            MainApplication = initData.MainApplication;
        }

        public void Initialized()
        {
            // Do nothing
        }

        private void CreateToolStrips()
        {
            _toolStrips = new Collection<CommandStrip>();

            // Clone gives the strip its own copy of the 32-pixel module image rather than the
            // image object returned by ModuleImageBig.
            CommandStrip toolStrip = new CommandStrip
                                         {
                                             Header = Properties.Resources.BibleToolsCommandStripName,
                                             Image32 = new Image { Source = ModuleImageBig.Clone() },
                                             Name = "tbStrpBibleTools"
                                         };
            _toolStrips.Add(toolStrip);

            // Each collection starts empty and is filled right after it is assigned. The order of
            // the Add calls sets the order of the items: import first, then edit.
            toolStrip.ToolGroupType = ToolGroupType.Tools;
            toolStrip.ToolGroups = new Collection<ToolGroup>();

            ToolGroup toolGroup = new ToolGroup { Name = Properties.Resources.BibleToolsGroupName };
            toolStrip.ToolGroups.Add(toolGroup);

            toolGroup.ToolItems = new Collection<CommandToolItem>();
            toolGroup.ToolItems.Add(CreateToolItem(Properties.Resources.ImportBibleButtonHeader, Properties.Resources.ImportBibleButtonToolTip, BIBLE_IMPORTER_NAME,
                                                   Properties.Resources.BibleImport16, Properties.Resources.BibleImport32, BibleImport_Click));
            toolGroup.ToolItems.Add(CreateToolItem(Properties.Resources.EditBibleButtonHeader, Properties.Resources.EditBibleButtonToolTip, BIBLE_EDITOR_NAME,
                                                   Properties.Resources.BibleEditor16, Properties.Resources.BibleEditor32, BibleEditor_Click));
        }

        /// <summary>
        /// Both buttons share the same layout: 50 wide, image above the text, not toggleable. Only
        /// the header, tooltip, unique name, two images and click handler differ.
        /// </summary>
        private static CommandToolItem CreateToolItem(string header, string toolTip, string uniqueName, System.Drawing.Bitmap image, System.Drawing.Bitmap largeImage, RoutedEventHandler click)
        {
            CommandToolItem toolItem = new CommandToolItem();

            toolItem.DynamicButtonDescription = new ToolButtonDefinition();
            toolItem.DynamicButtonDescription.Width = 50;
            toolItem.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Top;
            toolItem.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.ImageAndText;
            toolItem.DynamicButtonDescription.IsToggleable = false;
            toolItem.DynamicButtonDescription.Header = header;
            toolItem.ToolTipText = toolTip;
            toolItem.DynamicButtonDescription.UniqueName = uniqueName;
            // The small and large images are each converted from a System.Drawing bitmap into a
            // new WPF Image.
            toolItem.DynamicButtonDescription.Image = new Image { Source = CommonFunctions.GetImage(image) };
            toolItem.DynamicButtonDescription.LargeImage = new Image { Source = CommonFunctions.GetImage(largeImage) };
            toolItem.DynamicButtonDescription.Click = click;
            return toolItem;
        }

        /// <summary>
        /// Opens a new import window each time; errors go to the messenger, not to the host.
        /// </summary>
        void BibleImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BibleImport wndImporter = new BibleImport();
                wndImporter.Owner = MainApplication;
                // ShowDialog blocks until the import window closes. Because a new window is
                // created on every click, nothing from an earlier import carries over.
                wndImporter.ShowDialog();
            }
            catch (Exception ex)
            {
                MessengerInfoMessage.SendExceptionMessage(Properties.Resources.ModuleName, ex);
            }
        }

        /// <summary>
        /// Edits the leading translation, the Bible the user put first in the Bible manager.
        /// </summary>
        void BibleEditor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BibleInfo bible = BibleInfo.GetLeadingTranslation();
                // With no leading translation, the user sees a warning and no editor window is
                // created.
                if (bible == null)
                {
                    MessengerInfoMessage.SendMessage(Properties.Resources.ModuleName, Properties.Resources.NoBibleToEditText, MessageType.Warning);
                    return;
                }

                // The editor receives the BibleInfo object returned by GetLeadingTranslation.
                BibleEditor wndEditor = new BibleEditor(bible);
                wndEditor.Owner = MainApplication;
                wndEditor.ShowDialog();
            }
            catch (Exception ex)
            {
                MessengerInfoMessage.SendExceptionMessage(Properties.Resources.ModuleName, ex);
            }
        }
    }
}
