/*
 * Provides a user control with a bindable Title dependency property. Setting the Heading element's
 * DataContext to the control lets the Heading's bindings in XAML read Title.
 */
using MfaFactorManagement.Properties;
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.Controls
{
    /// <summary>
    /// Interaction logic for PageFormatControl.xaml
    /// </summary>
    public partial class PageFormatControl : UserControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(PageFormatControl));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public PageFormatControl()
        {
            InitializeComponent();

            // Set after InitializeComponent, because Heading exists only once the XAML has loaded.
            Heading.DataContext = this;
        }
    }
}
