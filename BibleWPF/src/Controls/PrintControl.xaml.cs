/*
 * Shows a paginated preview of the rich text carried by a command response, then prints it either
 * directly as XPS or by handing the click to a subscriber. Assigning ResponseCommandDetails runs
 * UpdatePreview, which copies the response's RichTextBox content into the viewer's FlowDocument
 * through an in-memory XamlPackage stream and enables or disables the print button. When the
 * viewer cannot step back a page, it starts page counting asynchronously, and the completion
 * handler moves to the last page and then the first. On click, a response with UseCommonHandler
 * false is printed from the preview document through SendContentToPrinter; otherwise the
 * PrintClicked event is raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Bible.Module.Common.Plugin;
using CommonCommands = Bible.Module.Common.Plugin.CommonCommands;
using System.Printing;
using System.Windows.Xps;
using System.IO;

namespace BibleWPF.Controls
{
    public partial class PrintControl : UserControl
    {
        /// <summary>
        /// Raised only for a response whose UseCommonHandler is true; the subscriber then does the
        /// printing.
        /// </summary>
        public event EventHandler<RoutedEventArgs> PrintClicked;

        public Button PrintPreview { get; set; }

        private CommonCommands.ExecuteCommandResponse _responseCommandDetails;
        /// <summary>
        /// The setter always refreshes the preview, even when the same value or null is assigned.
        /// </summary>
        public CommonCommands.ExecuteCommandResponse ResponseCommandDetails
        {
            get
            {
                return _responseCommandDetails;
            }
            set
            {
                _responseCommandDetails = value;

                UpdatePreview();
            }
        }
        public PrintControl()
        {
            InitializeComponent();

            ButtonPrintText.Text = Properties.Resources.PrintButtonHeader;
            this.PrintPreview = new Button();

            // Subscribed once, at construction, to the paginator of the viewer's current document;
            // UpdatePreview keeps using that same document object.
            this.DocumentPageViewer.Document.DocumentPaginator.ComputePageCountCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DocumentPaginator_ComputePageCountCompleted);
        }
        private void UpdatePreview()
        {
            // Print is disabled when there is no response, or when a common-handler response has
            // no content; a non-common response with null content stays enabled and would print
            // the emptied preview.
            if (_responseCommandDetails == null || (_responseCommandDetails.UseCommonHandler && _responseCommandDetails.Content == null))
            {
                this.ButtonPrint.IsEnabled = false;
            }
            else
            {
                this.ButtonPrint.IsEnabled = true;
            }

            RichTextBox richTextBox;
            if (_responseCommandDetails == null || _responseCommandDetails.Content == null)
            {
                FlowDocument previewDocument = this.DocumentPageViewer.Document as FlowDocument;
                previewDocument.Blocks.Clear();
            }
            else
            {
                richTextBox = _responseCommandDetails.Content as RichTextBox;
                if (richTextBox != null)
                {
                    TextRange range = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                    MemoryStream stream = new MemoryStream();
                    // Round-tripping through XamlPackage copies the content instead of moving
                    // blocks, since a block can belong to only one FlowDocument; the source
                    // RichTextBox keeps its own document.
                    range.Save(stream, DataFormats.XamlPackage);
                    stream.Position = 0;

                    FlowDocument previewDocument = this.DocumentPageViewer.Document as FlowDocument;
                    TextRange previewRange = new TextRange(previewDocument.ContentStart, previewDocument.ContentEnd);
                    // Load replaces the whole preview range, so content from an earlier response
                    // does not accumulate.
                    previewRange.Load(stream, DataFormats.XamlPackage);

                    previewDocument.IsOptimalParagraphEnabled = true;
                    previewDocument.IsHyphenationEnabled = true;

                    // Sizes are in WPF device-independent units (1/96 inch); the column width is
                    // 24.44 units narrower than the page width.
                    this.DocumentPageViewer.Document.DocumentPaginator.PageSize = new Size(776.44d, 1059.38d);
                    previewDocument.ColumnWidth = 752d;
                    
                    // If the viewer is past page one, returning to the first page shows the new
                    // content; otherwise a page count is requested so the completion handler can
                    // refresh the view.
                    if (this.DocumentPageViewer.CanGoToPreviousPage)
                    {
                        this.DocumentPageViewer.FirstPage();
                    }
                    else
                    {
                        this.DocumentPageViewer.Document.DocumentPaginator.ComputePageCountAsync();
                    }
                }
                else
                {
                    FlowDocument previewDocument = this.DocumentPageViewer.Document as FlowDocument;
                    previewDocument.Blocks.Clear();
                }
            }
        }
        /// <summary>
        /// Moving to the last page and back to the first after the count finishes leaves the viewer
        /// on page one of the new pagination.
        /// </summary>
        void DocumentPaginator_ComputePageCountCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            this.DocumentPageViewer.LastPage();
            this.DocumentPageViewer.FirstPage(); 
        }
        /// <summary>
        /// Create Xps medium and send files from preview to printer.
        /// </summary>
        /// <param name="document">Current document.</param>
        public void SendContentToPrinter(FlowDocument document)
        {
            // Printing works on a copy, so the preview document's pagination, padding and column
            // width are left unchanged.
            TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
            MemoryStream stream = new MemoryStream();
            range.Save(stream, DataFormats.XamlPackage);
            stream.Position = 0;

            var printDocument = new FlowDocument();
            TextRange printRange = new TextRange(printDocument.ContentStart, printDocument.ContentEnd);
            printRange.Load(stream, DataFormats.XamlPackage);

            PrintDocumentImageableArea area = null;

            // Get Xps documentWriter. 
            XpsDocumentWriter writer = PrintQueue.CreateXpsDocumentWriter(ref area);
            if (writer != null && area != null)
            {
                // Get the paginator for the flow document.
                DocumentPaginator paginator = ((IDocumentPaginatorSource)printDocument).DocumentPaginator;
                paginator.PageSize = new Size(area.MediaSizeWidth, area.MediaSizeHeight);

                // Print the document's pages.
                Thickness padding = printDocument.PagePadding;
                // Each padding side is at least the printer's unprintable margin; for example, a
                // 816-wide page with origin 48 and extent 720 gives a right margin of 816 - 768 =
                // 48.
                printDocument.PagePadding = new Thickness(
                    Math.Max(area.OriginWidth, padding.Left),
                    Math.Max(area.OriginHeight, padding.Top),
                    Math.Max(area.MediaSizeWidth - (area.OriginWidth + area.ExtentWidth), padding.Right),
                    Math.Max(area.MediaSizeHeight - (area.OriginHeight + area.ExtentHeight), padding.Bottom));

                // An infinite column width keeps the text in a single column spanning the padded
                // page width.
                printDocument.ColumnWidth = double.PositiveInfinity;
                writer.Write(paginator);
            }
        }
        /// <summary>
        /// Event on the Print button being clicked.
        /// </summary>
        /// <param name="sender">The sender objecet.</param>
        /// <param name="e">The routed event argument.</param>
        private void ButtonPrint_Click(object sender, RoutedEventArgs e)
        {
            // Clicking does nothing until a response has been assigned.
            if (_responseCommandDetails == null)
            {
                return;
            }

            if (!_responseCommandDetails.UseCommonHandler)
            {
                FlowDocument previewDocument = this.DocumentPageViewer.Document as FlowDocument;
                if (previewDocument != null)
                {
                    SendContentToPrinter(previewDocument);
                }
            }
            else
            {
                if (PrintClicked != null)
                {
                    PrintClicked(sender, e);
                }
            }
        }
        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Marking mouse-up as handled stops it from bubbling to parent elements.
            e.Handled = true;
        }
    }
}
