/*
 * Supplies the fingerprint factor's texts, icon path and identifiers to the shared external-factor
 * pages through IExternalFactorModel. The enrollment type given at construction picks the engine
 * name, secure or software fingerprint, and cannot be changed afterwards because the setter
 * throws. Most members return a single localized resource, but the management landing description
 * is built from four of them. The Windows sign-in link is shown only from Windows 10 on.
 */
using GALDEZO.MFA.Adapter;
using System;

namespace MfaFactorManagement.Model.Factors
{
    class FingerprintFactorModel : IExternalFactorModel
    {
        /// <summary>
        /// Set only by the constructor, and it is the sole input to EngineName.
        /// </summary>
        SecurityEnrollmentType _enrollmentType;

        /// <summary>
        /// The value is not checked: an Unknown type is kept and makes EngineName return Unknown.
        /// </summary>
        public FingerprintFactorModel(SecurityEnrollmentType enrollmentType)
        {
            _enrollmentType = enrollmentType;
        }

        /// <summary>
        /// Derived on each call: Secure gives SecureFP, Soft gives SoftFP, and Unknown or any other
        /// value gives Unknown.
        /// </summary>
        public string EngineName()
        {
            return SecurityEnrollmentTypeToEngineName(_enrollmentType);
        }

        /// <summary>
        /// Reading reports the type given at construction. Assigning throws NotSupportedException,
        /// unlike BluetoothFactor, whose type can be changed.
        /// </summary>
        public SecurityEnrollmentType SecurityEnrollmentType
        {
            get { return _enrollmentType; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Converts a security enrollment type to an engine name
        /// </summary>
        /// <returns>The engine name.</returns>
        /// <param name="eType">E type.</param>
        private static string SecurityEnrollmentTypeToEngineName(SecurityEnrollmentType eType)
        {
            // Unknown has its own case but returns the same text as the default branch, so an
            // undefined enum value also maps to Unknown.
            switch (eType)
            {
                case SecurityEnrollmentType.Secure:
                    return "SecureFP";
                case SecurityEnrollmentType.Soft:
                    return "SoftFP";
                case SecurityEnrollmentType.Unknown:
                    return "Unknown";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// A single localized name, whether the engine is secure or software.
        /// </summary>
        public string LocalizedName
        {
            get
            {
                return Properties.Resources.Model_Factor_Fingerprint_Name;
            }
        }


        /// <summary>
        /// Returns the same resource as EngineEnrollmentPageTitle, so the two titles cannot differ
        /// unless one of them is changed.
        /// </summary>
        public string PageTitle()
        {
            return Properties.Resources.FingerprintEnrollment_PageTitle;
        }

        public string EnrollmentSuccessMessage()
        {
            return Properties.Resources.FingerprintEnrollment_EngineEnrollment_Success_SuccessMessage;
        }

        public string EnrollmentSuccessStatus()
        {
            return Properties.Resources.FingerprintEnrollment_EngineEnrollment_Success_Status;
        }

        public string SuccessStatusLabel()
        {
            return Properties.Resources.FingerprintEnrollment_EngineEnrollment_Success_StatusLabel;
        }

        public string EnrollmentSuccessInfoTip()
        {
            return Properties.Resources.FingerprintEnrollment_EngineEnrollment_Sucess_InfoTip;
        }

        public string EnrollmentSuccessReturnHome()
        {
            return Properties.Resources.FingerprintEnrollment_EngineEnrollment_Success_ReturnHome;
        }

        public string EnrollmentSuccessTipHeader()
        {
            return Properties.Resources.FingerprintEnrollment_EngineEnrollment_Success_IntoTipHeader;
        }

        /// <summary>
        /// Returns the same resource as EngineEnrollmentPerformingEnrollmentContent.
        /// </summary>
        public string EnrollmentPerformingEnrollment()
        {
            return Properties.Resources.FingerprintEnrollment_EngineEnrollment_PerformingEnrollment_Content;
        }

        public string EngineEnrollmentDescription()
        {
            return Properties.Resources.FingerprintEnrollment_EngineEnrollment_EnrollFingers_Description;
        }

        public string EngineEnrollmentErrorDetails()
        {
            return Properties.Resources.FingerprintEnrollment_EngineEnrollment_EnrollFingers_ErrorDetail;
        }

        public string EngineEnrollmentFailureDescription()
        {
            return Properties.Resources.FingerprintEnrollment_Failure_Description;
        }

        public string EngineEnrollmentRetry()
        {
            return Properties.Resources.FingerprintEnrollment_EngineEnrollment_EnrollFingers_Retry;
        }

        public string EngineEnrollmentLandingInfo()
        {
            return Properties.Resources.FingerprintEnrollment_EngineEnrollment_Landing_Info;
        }

        public string EngineEnrollmentLandingMoreInfo()
        {
            return Properties.Resources.FingerprintEnrollment_EngineEnrollment_Landing_MoreInfo;
        }

        public string EngineEnrollmentLandingEnrollButton()
        {
            return Properties.Resources.FingerprintEnrollment_EngineEnrollment_Landing_EnrollButton;
        }

        public string EngineEnrollmentPerformingEnrollmentContent()
        {
            return Properties.Resources.FingerprintEnrollment_EngineEnrollment_PerformingEnrollment_Content;
        }

        public string EngineEnrollmentPageTitle()
        {
            return Properties.Resources.FingerprintEnrollment_PageTitle;
        }

        public string EnrollmentManagementAuthenticateInfo()
        {
            return Properties.Resources.FingerprintManagement_Authenticate_Info;
        }

        public string EnrollmentManagementLandingTitle()
        {
            return Properties.Resources.FingerprintManagement_Title;
        }

        public string EnrollmentManagementLandingDescription()
        {
            // Joins four landing paragraphs with a newline, a space and a newline between each
            // pair, which shows as a blank line. An empty resource still leaves its separators.
            return Properties.Resources.FingerprintManagement_Landing_Text1 + "\n \n" + Properties.Resources.FingerprintManagement_Landing_Text2 + "\n \n" + Properties.Resources.FingerprintManagement_Landing_Text3 + "\n \n" + Properties.Resources.FingerprintManagement_Landing_Text4;
        }

        public string EnrollmentManagementLandingProceed()
        {
            return Properties.Resources.FingerprintManagement_Landing_Proceed;
        }

        public string EnrollmentManagementLandingCancel()
        {
            // FaceFactorModel returns this same cancel label.
            return Properties.Resources.FingeprintManagement_Landing_Cancel;
        }

        public string EnrollmentManagementFailureDescription()
        {
            return Properties.Resources.FingerprintManagement_Failure_Description;
        }

        /// <summary>
        /// Empty, so calling it performs no enrollment.
        /// </summary>
        public void EnrollFactor()
        {

        }

        /// <summary>
        /// A pack-relative path string, not an image object.
        /// </summary>
        public string EnrollmentIcon()
        {
            return "/MfaFactorManagement;component/Graphics/Fingerprint.png";
        }

        /// <summary>
        /// An explicit implementation, reachable only through an IExternalFactorModel reference.
        /// </summary>
        Common.Factors IExternalFactorModel.FactorIdentifier()
        {
            return Common.Factors.Fingerprint;
        }

        /// <summary>
        /// Always true for this model, as for FaceFactorModel, so the success tip is reported as
        /// visible in every case.
        /// </summary>
        public bool IsSuccessTipVisible { get { return true; } }

        /// <summary>
        /// The policy sets no enrollment parameters for this factor.
        /// </summary>
        public void SetFactorParametersFromDiscoveryAPI(FactorEnrollmentParameter[] parameters)
        {
        }

        /// <summary>
        /// Its enrollment is made in Windows' sign-in options, which exist from Windows 10 on.
        /// </summary>
        public System.Windows.Visibility DisplayWindowsSignonLink()
        {
            // Hidden, rather than Collapsed, keeps the link's space in the layout. A major version
            // of 6 gives Hidden, and 10 gives Visible.
            return Environment.OSVersion.Version.Major >= 10 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }
    }
}
