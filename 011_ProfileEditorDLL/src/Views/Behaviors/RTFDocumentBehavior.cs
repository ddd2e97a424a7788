/*
 * An attached string property loads RTF text into a RichTextBox. Each change replaces the whole
 * document with the new content, and null empties it.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace ProfileEditorDLL.Views.Behaviors
{
    public class RTFDocumentBehavior
    {
        public static readonly DependencyProperty RTFDocumentProperty =
        DependencyProperty.RegisterAttached(
            "RTFDocument", typeof(string), typeof(RTFDocumentBehavior),
            new PropertyMetadata(OnPropertyChanged));

        public static string GetRTFDocument(RichTextBox rtb) {
            return (string)rtb.GetValue(RTFDocumentProperty);
        }

        public static void SetRTFDocument(RichTextBox rtb, string content) {
            rtb.SetValue(RTFDocumentProperty, content);
        }

        /// <summary>
        /// Writes with StreamWriter's default UTF-8 encoding and rewinds to 0 so reading starts at
        /// the first byte. The writer is left open, since disposing it would also close the stream.
        /// </summary>
        public static MemoryStream GenerateStreamFromString(string s) {

            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        public static void OnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            var rtb = sender as RichTextBox;

            if (rtb != null) {
                // The range spans the whole document, so loading into it replaces all content.
                TextRange range = new TextRange(rtb.Document.ContentStart, (rtb.Document.ContentEnd));
                if (e.NewValue == null) {
                    range.Text = string.Empty;
                    return;
                }
                // The text is parsed as RTF, and the stream is disposed once loading ends.
                using (var stream = GenerateStreamFromString(e.NewValue.ToString())) {
                    range.Load(stream, DataFormats.Rtf);
                }
            }
        }
    }
}
