/*
 * Keeps a WebBrowser's address in an attached property so it can be bound and set from XAML, and
 * makes the browser follow each change of that address. The get and set accessors convert between
 * the stored Uri and a string. The change callback then navigates or refreshes the browser.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AuthenticateProfileEditor.View.Behaviors
{
    internal class CurrentUriBehavior
    {
        #region Dependancy
        /// <summary>
        /// Holds a Uri; every change to it, from the setter or from a binding, runs
        /// OnPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentUriProperty = DependencyProperty.RegisterAttached(
            "CurrentUri", typeof (Uri),
            typeof (CurrentUriBehavior), new PropertyMetadata(OnPropertyChanged));
        #endregion

        #region Set and Get
        public static string GetCurrentUri(WebBrowser wBrowser)
        {
            var uri = (Uri) wBrowser.GetValue(CurrentUriProperty);
            // Returns the text the Uri was built from, or null when no Uri is stored.
            return uri == null ? null : uri.OriginalString;
        }

        public static void SetCurrentUri(WebBrowser wBrowser, string url)
        {
            // A null url clears the property. Any other string becomes a relative or absolute Uri,
            // so a malformed string throws here.
            wBrowser.SetValue(CurrentUriProperty, url == null ? null : new Uri(url, UriKind.RelativeOrAbsolute));
        }
        #endregion

        /// <summary>
        /// Navigates to the new Uri when it differs from the old one by Uri comparison. Otherwise
        /// it refreshes the current page.
        /// </summary>
        public static void OnPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is WebBrowser) || null == sender)
            {
                return;
            }

            var webBrowser = sender as WebBrowser;

            if (webBrowser != null &&
                (Uri) e.NewValue != (Uri) e.OldValue)
            {
                webBrowser.Navigate((Uri) e.NewValue);
            }
            else
            {
                if (webBrowser != null) webBrowser.Refresh();
            }
        }
    }
}
