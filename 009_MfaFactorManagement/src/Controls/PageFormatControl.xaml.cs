/*
 * Lays out a page around a Title dependency property. The constructor makes the Heading element's
 * DataContext this control, so bindings inside Heading resolve against its properties, such as
 * Title.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

namespace MfaFactorManagement.Controls
{
    /// <summary>
    /// Interaction logic for PageFormatControl.xaml
    /// </summary>

    public partial class PageFormatControl : UserControl
    {
        /// <summary>
        /// Registered with a null default, so Heading shows no title until one is set.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
           DependencyProperty.Register("Title", typeof(string), typeof(PageFormatControl), new PropertyMetadata(null));
        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty); 
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }
      
        public PageFormatControl()
        {
            InitializeComponent();

            // Binding Heading to the control itself lets it pick up Title without inheriting the
            // hosting page's DataContext.
            Heading.DataContext = this;
        }
    }
}
