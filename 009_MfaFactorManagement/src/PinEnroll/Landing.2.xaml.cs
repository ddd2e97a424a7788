using System.Windows;
using System.Windows.Controls;
using Model = MfaFactorManagement.Model;
using Factors = MfaFactorManagement.Model.Factors;
using rs = MfaFactorManagement.Properties.Resources;


namespace MfaFactorManagement.PinEnroll
{
    /// <summary>
    /// Interaction logic for Landing.xaml
    /// </summary>
    public partial class Landing : Page
    {
        /// <summary>
        /// The text to be added to the landing page auxiliary label text
        /// </summary>
        protected string _additionalText;

        /// <summary>
        /// Constructor for the landing page
        /// </summary>
        public Landing(string additionalLabelText = "")
        {
            // The default empty string leaves the auxiliary label hidden; a null value would throw
            // in Page_Loaded on the Length check.
            this._additionalText = additionalLabelText;
            InitializeComponent();
        }

        /// <summary>
        /// Navigates to the pin enroll page when button proceed is clicked
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">event arguments</param>
        private void Proceed_Click(object sender, RoutedEventArgs e)
        {
            // Each proceed creates a new enrolment page, so no counters or engine state carry over
            // from a previous attempt.
            this.NavigationService.Navigate(new PINEntry());
        }

        /// <summary>
        /// Handles the page load event
        /// </summary>
        /// <param name="sender">event's sender</param>
        /// <param name="e">related event's arguments</param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (_additionalText.Length != 0)
            {
                this.AuxiliaryText.Text = _additionalText;
                this.AuxiliaryText.Visibility = Visibility.Visible;
            }
            // The factor is looked up by its declaration name and handed to the actions control to
            // set up.
            Factors.AFactor factor = Model.DiscoveryApi.GetInstance().GetFactor(Factors.PinFactor.factorDeclarationName());
            this.Actions.Initialize(factor);
        }
    }
}
