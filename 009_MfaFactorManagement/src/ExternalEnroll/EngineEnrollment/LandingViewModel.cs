using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Common;
using System.Windows;

namespace MfaFactorManagement.ExternalEnroll.EngineEnrollment
{
    /// <summary>
    /// This is the first page of the enrollment wizard. It gives a traffic-cop interface for initiating the enrollment.
    /// </summary>
    class LandingViewModel : ExternalEngineEnrollBase
    {
        readonly ExternalFactor _externalFactor;

        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="del">The delegate to execute when the user asks to initiate enrollment.</param>
        /// <param name="externalFactor">Whichever external factor model is appropriate.</param>
        public LandingViewModel ( System.Action del, ExternalFactor externalFactor)
        {
            _externalFactor = externalFactor;
            // Runs the delegate from the owning view model, which starts enrollment.
            Enroll = new EmptyCommand(del);
            // Opens the system sign-in settings page without closing this wizard.
            Link = new EmptyCommand(() => { SignInOptionsLink(); });
        }

        /// <summary>
        /// Exposes the factor itself so the page can bind to it directly.
        /// </summary>
        public ExternalFactor ExternalFactor
        {
            get
            {
                return _externalFactor;
            }
        }        

        /// <summary>
        /// The factor model decides whether the sign-in settings link appears, so some factors hide
        /// it.
        /// </summary>
        public Visibility LinkVisability { get { return _externalFactor.FactorModel.DisplayWindowsSignonLink(); } }

        /// <summary>
        /// Text properties read from the factor model on every get and are not cached.
        /// </summary>
        public string Enrollment_EngineEnrollment_Landing_Info { get { return _externalFactor.FactorModel.EngineEnrollmentLandingInfo(); } }

        public string Enrollment_EngineEnrollment_Landing_MoreInfo { get { return _externalFactor.FactorModel.EngineEnrollmentLandingMoreInfo(); } }

        public string Enrollment_EngineEnrollmentLandingButtonText { get { return _externalFactor.FactorModel.EngineEnrollmentLandingEnrollButton(); } }

        /// <summary>
        /// Command object to execute when the user asks to initiate enrollment.
        /// </summary>
        public EmptyCommand Enroll { get; set; }

        /// <summary>
        /// Command object to execute when the user asks to go to sign-in options.
        /// </summary>
        public EmptyCommand Link { get; set; }

        public string Enrollment_EngineEnrollmentIcon { get { return _externalFactor.FactorModel.EnrollmentIcon(); } }
    }
}
