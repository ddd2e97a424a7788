/*
 * Supplies the text, icon and settings used by the external-factor screens for the physical smart
 * card factor. Nearly every member returns a fixed resource string. The only state is
 * externalPinInformation, which SetFactorParametersFromDiscoveryAPI fills from discovery
 * parameters and EngineEnrollmentLandingMoreInfo returns. ExternalFactor.LoadParameters is what
 * calls the setter, so the landing extra text stays empty until that has run.
 */
using MfaFactorManagement.Common;
using MfaFactorManagement.Properties;
using GALDEZO.MFA.Adapter;
using System;
using System.Windows;
using System.Windows.Forms;

namespace MfaFactorManagement.Model.Factors
{
    /// <summary>
    /// The factor's engine name is PhysicalSmartcard.
    /// </summary>
    class PhysicalSmartcardFactorModel : IExternalFactorModel
    {
        /// <summary>
        /// Matched exactly, with case, against each discovery parameter key.
        /// </summary>
        private const string AllowPinReplay = "AllowPinReplay";

        public PhysicalSmartcardFactorModel()
        {
            // Starts empty so the landing extra text is blank rather than null before parameters
            // are loaded.
            externalPinInformation = "";
        }

        public string EngineName()
        {
            // Returned through ExternalFactor.EngineName, where it keys the discovery lookups for
            // enrollment data and parameters.
            return "PhysicalSmartcard";
        }

        public string externalPinInformation { get; set; }

        public string LocalizedName
        {
            get
            {
                return Resources.Model_Factor_Physical_Smartcard_Name;
            }
        }

        public bool IsSuccessTipVisible { get { return false; } }

        /// <summary>
        /// Reported as a secure factor; the setter discards any value.
        /// </summary>
        public SecurityEnrollmentType SecurityEnrollmentType { get { return SecurityEnrollmentType.Secure; } set { } }

        public string PageTitle()
        {
            return Resources.PhysicalSmartcardEnrollment_PageTitle;
        }

        public string EnrollmentSuccessMessage()
        {
            return Resources.PhysicalSmartcardEnrollment_EngineEnrollment_Success_SuccessMessage;
        }
        public string EnrollmentSuccessStatus()
        {
            return Resources.PhysicalSmartcardEnrollment_EngineEnrollment_Success_Status;
        }
        public string SuccessStatusLabel()
        {
            return Resources.PhysicalSmartcardEnrollment_EngineEnrollment_Success_StatusLabel;
        }
        public string EnrollmentSuccessInfoTip()
        {
            return string.Empty;
        }
        public string EnrollmentSuccessReturnHome()
        {
            return Resources.PhysicalSmartcardEnrollment_EngineEnrollment_Success_ReturnHome;
        }
        public string EnrollmentSuccessTipHeader()
        {
            return Resources.PhysicalSmartcardEnrollment_EngineEnrollment_Success_IntoTipHeader;
        }
        /// <summary>
        /// Returns the same resource as EngineEnrollmentPerformingEnrollmentContent below.
        /// </summary>
        public string EnrollmentPerformingEnrollment()
        {
            return Resources.PhysicalSmartcardEnrollment_EngineEnrollment_PerformingEnrollment_Content;
        }
        public string EngineEnrollmentDescription()
        {
            return Resources.PhysicalSmartcardEnrollment_EngineEnrollment_EnrollPhysicalSmartCard_Description;
        }
        public string EngineEnrollmentErrorDetails()
        {
            return Resources.PhysicalSmartcardEnrollment_EngineEnrollment_EnrollPhysicalSmartCard_ErrorDetail;
        }

        public string EngineEnrollmentFailureDescription()
        {
            return Resources.PhysicalSmartcardEnrollment_Failure_Description;
        }

        public string EngineEnrollmentRetry()
        {
            return Resources.PhysicalSmartcardEnrollment_EngineEnrollment_EnrollPhysicalSmartCard_Retry;
        }
        public string EngineEnrollmentLandingInfo()
        {
            return Resources.PhysicalSmartcardEnrollment_EngineEnrollment_Landing_Info;
        }
        public string EngineEnrollmentLandingMoreInfo()
        {
            return externalPinInformation;
        }
        public string EngineEnrollmentLandingEnrollButton()
        {
            return Resources.PhysicalSmartcardEnrollment_EngineEnrollment_Landing_EnrollButton;
        }
        public string EngineEnrollmentPerformingEnrollmentContent()
        {
            return Resources.PhysicalSmartcardEnrollment_EngineEnrollment_PerformingEnrollment_Content;
        }
        public string EngineEnrollmentPageTitle()
        {
            return Resources.PhysicalSmartcardEnrollment_PageTitle;
        }
        public string EnrollmentManagementAuthenticateInfo()
        {
            return Resources.PhysicalSmartcardManagement_Authenticate_Info;
        }
        public string EnrollmentManagementLandingTitle()
        {
            return Resources.PhysicalSmartcardManagement_Title;
        }
        public string EnrollmentManagementLandingDescription()
        {
            // Joins the first and third landing texts with a newline, a space and a newline, which
            // leaves a near-blank line between them.
            return Resources.PhysicalSmartcardManagement_Landing_Text1 + "\n \n" + Resources.PhysicalSmartcardManagement_Landing_Text3;
        }
        public string EnrollmentManagementLandingProceed()
        {
            return Resources.PhysicalSmartcardManagement_Landing_Proceed;
        }
        public string EnrollmentManagementLandingCancel()
        {
            return Resources.PhysicalSmartcardManagement_Landing_Cancel;
        }
        public string EnrollmentManagementFailureDescription()
        {
            return Resources.PhysicalSmartcardManagement_Failure_Description;
        }
        public void EnrollFactor() { }
        public string EnrollmentIcon()
        {
            return "/MfaFactorManagement;component/Graphics/smartcard.png";
        }
        /// <summary>
        /// Explicit interface implementation, so it can only be called through an
        /// IExternalFactorModel reference.
        /// </summary>
        MfaFactorManagement.Common.Factors IExternalFactorModel.FactorIdentifier()
        {
            return MfaFactorManagement.Common.Factors.PhysicalSmartcard;
        }

        /// <summary>
        /// Only the first AllowPinReplay entry is used, because the loop returns as soon as it
        /// finds it. Later duplicates are ignored, and if the key is absent the earlier text is
        /// kept. Each key is compared with Equals, so a null key would throw.
        /// </summary>
        public void SetFactorParametersFromDiscoveryAPI(FactorEnrollmentParameter[] parameters)
        {
            foreach (FactorEnrollmentParameter parameter in parameters)
            {
                if (parameter.key.Equals(AllowPinReplay))
                {
                    // The value is compared after lowercasing, so "TRUE" or "True" turns the note
                    // on, while "yes", "1" or an empty value clears it. The leading newline puts
                    // the note on its own line.
                    if (parameter.value.ToLower().Equals("true"))
                       externalPinInformation =  "\n" + Resources.SmartCardPinReplayInformation;
                    else
                        externalPinInformation = "";
                    return;
                }
            }
        }

        public Visibility DisplayWindowsSignonLink()
        {
            // Hidden, rather than Collapsed, hides the sign-on link but keeps its layout space.
            return Visibility.Hidden;
        }
    }
}
