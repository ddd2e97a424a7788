using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.PinEnroll
{
    /// <summary>
    /// Interaction logic for Landing.xaml
    /// </summary>
    public partial class Landing : Page
    {
        /// <summary>
        /// Initialize a new instance of the <c>Landing</c> class.
        /// </summary>
        /// <param name="additionalLabelText">Passed in string is displayed below the body text with the default style.
        /// The string can be formatted with newlines and extended across multiple lines.</param>
        public Landing(string additionalLabelText = "")
        {
            // Stored before InitializeComponent and shown once the page has loaded.
            _additionalText = additionalLabelText; 
            InitializeComponent();
        }
        protected string _additionalText;
        private void Proceed_Click(object sender, RoutedEventArgs e)
        {
            // Each Proceed creates a new PINEntry, so enrollment always begins from a cleared
            // stage.
            this.NavigationService.Navigate(new PINEntry());
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The empty default keeps AuxiliaryText collapsed. A null argument would throw here.
            if (_additionalText.Length > 0)
            {
                AuxiliaryText.Text = _additionalText;
                AuxiliaryText.Visibility = System.Windows.Visibility.Visible;
            }
            // The factor is looked up on every load and passed straight to the actions control.
            MfaFactorManagement.Model.Factors.AFactor thisFactor = MfaFactorManagement.Model.DiscoveryApi.GetInstance().GetFactor(MfaFactorManagement.Model.Factors.PinFactor.factorDeclarationName());
            Actions.Initialize(thisFactor);
        }
    }
}
