#region

using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;

#endregion

namespace Bible.Controls.RtfFormat
{
    /// <summary>
    /// Reads and writes the content of flow documents as RTF text.
    /// </summary>
    public static class RtfText
    {
        /// <summary>
        /// The whole document as RTF.
        /// </summary>
        public static string GetRtf(FlowDocument document)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new TextRange(document.ContentStart, document.ContentEnd).Save(stream, DataFormats.Rtf);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Replaces the document's content by the RTF text; an empty text clears it.
        /// </summary>
        public static void SetRtf(FlowDocument document, string rtf)
        {
            TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
            if (string.IsNullOrEmpty(rtf))
            {
                range.Text = string.Empty;
                return;
            }

            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(rtf)))
            {
                range.Load(stream, DataFormats.Rtf);
            }
        }
    }
}
