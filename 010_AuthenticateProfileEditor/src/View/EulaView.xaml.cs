using AuthenticateProfileEditor.View.Behaviors;
using System.Windows;

namespace AuthenticateProfileEditor.View
{
    /// <summary>
    /// Shows the telemetry license page (DataContext: EulaViewModel); links open outside.
    /// </summary>
    public partial class EulaView : Window
    {
        public EulaView()
        {
            InitializeComponent();
            // Bound here rather than in XAML, which would need the generated resource class in
            // the markup compiler's temporary assembly.
            Browser.SetBinding(CurrentUriBehavior.CurrentUriProperty, "CurrentUri");
            Browser.SetBinding(NavigatingBehavior.NavigatingCommand, "NavigatingCommand");
        }
    }
}
