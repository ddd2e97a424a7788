/*
 * Provides the landing page of external enrollment and its view model. The view model holds the
 * factor, an Enroll command that runs the action it is given, and a Link command that opens the
 * Windows sign-in options settings page. All its text comes from the factor's model. When the view
 * loads, it reads the factor back from its data context and passes it to the Actions control.
 */
using MfaFactorManagement.Common;
using MfaFactorManagement.Model.Factors;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.ExternalEnroll.EngineEnrollment
{
    /// <summary>
    /// Interaction logic for Landing.xaml
    /// </summary>
    public partial class Landing : UserControl
    {
        public Landing()
        {
            InitializeComponent();
            // Initialization waits for Loaded because the data context has to be set before the
            // view model can be read.
            this.Loaded += Landing_Loaded;
        }

        void Landing_Loaded(object sender, RoutedEventArgs e)
        {
            // Any other data context type throws InvalidCastException, and a null one fails on the
            // next line.
            var landingViewModel = (LandingViewModel) this.DataContext;
            var externalFactor = landingViewModel.ExternalFactor;
            Actions.Initialize(externalFactor);
        }
    }

    class LandingViewModel : ExternalEngineEnrollBase
    {
        private ExternalFactor _externalFactor;
        private Visibility _linkVisability;

        public LandingViewModel(Action del, ExternalFactor externalFactor)
        {
            _externalFactor = externalFactor;
            Enroll = new EmptyCommand(del,null);
            // The link needs no caller state, so it is wired to the static settings launcher here
            // rather than passed in.
            Link = new EmptyCommand(new Action(() => SignInOptionsLink()), null);
            // The link is shown only when the reported major OS version is 10 or higher. A version
            // of 6.3 gives 6, so the link is Hidden while its space is kept.
            if (Environment.OSVersion.Version.Major >= 10)
            {
                _linkVisability = Visibility.Visible;
            }
            else
            {
                _linkVisability = Visibility.Hidden;
            }
        }

        public ExternalFactor ExternalFactor
        {
            get { return _externalFactor; }
        }
        public Visibility LinkVisability
        {
            get { return _linkVisability; }
        }
        public string Enrollment_EngineEnrollment_Landing_Info
        {
            get { return _externalFactor.FactorModel.EngineEnrollmentLandingInfo(); }
        }

        public string Enrollment_EngineEnrollment_Landing_MoreInfo
        {
            get { return _externalFactor.FactorModel.EngineEnrollmentLandingMoreInfo(); }
        }

        public string Enrollment_EngineEnrollmentLandingButtonText
        {
            get { return _externalFactor.FactorModel.EngineEnrollmentLandingEnrollButton(); }
        }

        public string Enrollment_EngineEnrollmentIcon
        {
            get { return _externalFactor.FactorModel.EnrollmentIcon(); }
        }

        public EmptyCommand Enroll
        {
            get; set;
        }
        public EmptyCommand Link
        {
            get; set;
        }


        /// <summary>
        /// Runs cmd with redirected input and types a start command for the settings URI.
        /// </summary>
        static private void SignInOptionsLink()
        {
            Process p = new Process
            {
                StartInfo =
                {
                    FileName = "cmd.exe",
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    UseShellExecute = false
                }
            };
            p.Start();
            p.StandardInput.WriteLine("start ms-settings:signinoptions");
            p.StandardInput.Flush();
            // Closing stdin makes cmd reach end of input and exit, which lets WaitForExit return;
            // the calling thread is blocked until then.
            p.StandardInput.Close();
            p.WaitForExit();
        }

    }
}
