/*
 * An attached property lets a binding drive a WebBrowser: each change of its Uri value navigates
 * the browser. The accessors take and return strings, while the stored value is a Uri built as
 * relative or absolute.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ProfileEditorDLL.Views.Behaviors
{
    public class CurrentUriBehavior
    {
        #region CurrentUri

        public static readonly DependencyProperty CurrentUriProperty =
        DependencyProperty.RegisterAttached(
            "CurrentUri", typeof(Uri), typeof(CurrentUriBehavior),
            new PropertyMetadata(OnPropertyChanged));

        public static string GetCurrentUri(WebBrowser wBrowser) {
            var uri = wBrowser.GetValue(CurrentUriProperty) as Uri;
            return uri != null ? uri.OriginalString : null;
        }

        public static void SetCurrentUri(WebBrowser wBrowser, string url) {
            wBrowser.SetValue(CurrentUriProperty, url != null ? new Uri(url, UriKind.RelativeOrAbsolute) : null);
        }

        #endregion

        public static void OnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            var wBrowser = sender as WebBrowser;

            if (wBrowser != null) {
                // Uri's != compares addresses, so the else branch refreshes when the new address
                // equals the old one.
                if ((Uri)e.NewValue != (Uri)e.OldValue) {
                    wBrowser.Navigate((Uri)e.NewValue);
                }
                else {
                    wBrowser.Refresh();
                }
            }
        }
    }
}
