/*
 * Page reporting an unsupported factor: it binds a view model built from the given factor and, on
 * the return-home click, navigates home through its own Navigator.
 */
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.Common
{
    /// <summary>
    /// Interaction logic for FactorNotSupported.xaml
    /// </summary>
    public partial class FactorNotSupported : Page
    {
        private readonly Navigator _navigator = new Navigator();

        public FactorNotSupported(Factors factor)
        {
            InitializeComponent();
            this.DataContext = new FactorNotSupportedViewModel(factor);
        }

        private void ReturnHome_Click(object sender, RoutedEventArgs e)
        {
            _navigator.NavigateHome();
        }
    }
}
