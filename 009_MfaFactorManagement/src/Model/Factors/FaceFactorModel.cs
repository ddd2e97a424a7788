/*
 * Supplies the face factor's texts, icon path and identifiers to the shared external-factor pages
 * through IExternalFactorModel. Nearly every member returns one localized resource string, so
 * changing the wording means editing the resources, not this class. The enrollment type is fixed
 * at Unknown and cannot be set. The Windows sign-in link is shown only on Windows 10 or later.
 */
using System;
using GALDEZO.MFA.Adapter;

namespace MfaFactorManagement.Model.Factors
{
    class FaceFactorModel : IExternalFactorModel
    {
        public FaceFactorModel()
        {
        }

        /// <summary>
        /// A constant engine name. Unlike FingerprintFactorModel's, it does not depend on an
        /// enrollment type.
        /// </summary>
        public string EngineName()
        {
            return "Face";
        }

        public string LocalizedName
        {
            get
            {
                return Properties.Resources.Model_Factor_Face_Name;
            }
        }

        /// <summary>
        /// Always reads as Unknown, and assigning throws NotSupportedException, so code that sets
        /// the type generically must skip this model.
        /// </summary>
        public SecurityEnrollmentType SecurityEnrollmentType
        {
            get
            {
                return SecurityEnrollmentType.Unknown;
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns the same resource as EngineEnrollmentPageTitle, so both titles change together.
        /// </summary>
        public string PageTitle()
        {
            return Properties.Resources.FaceEnrollment_PageTitle;
        }

        public string EnrollmentSuccessMessage()
        {
            return Properties.Resources.FaceEnrollment_EngineEnrollment_Success_SuccessMessage;
        }

        public string EnrollmentSuccessStatus()
        {
            return Properties.Resources.FaceEnrollment_EngineEnrollment_Success_Status;
        }

        public string SuccessStatusLabel()
        {
            return Properties.Resources.FaceEnrollment_EngineEnrollment_Success_StatusLabel;
        }

        public string EnrollmentSuccessInfoTip()
        {
            return Properties.Resources.FaceEnrollment_EngineEnrollment_Sucess_InfoTip;
        }

        public string EnrollmentSuccessReturnHome()
        {
            return Properties.Resources.FaceEnrollment_EngineEnrollment_Success_ReturnHome;
        }

        public string EnrollmentSuccessTipHeader()
        {
            return Properties.Resources.FaceEnrollment_EngineEnrollment_Success_IntoTipHeader;
        }

        /// <summary>
        /// Returns the same resource as EngineEnrollmentPerformingEnrollmentContent.
        /// </summary>
        public string EnrollmentPerformingEnrollment()
        {
            return Properties.Resources.FaceEnrollment_EngineEnrollment_PerformingEnrollment_Content;
        }

        public string EngineEnrollmentDescription()
        {
            return Properties.Resources.FaceEnrollment_EngineEnrollment_EnrollFace_Description;
        }

        public string EngineEnrollmentErrorDetails()
        {
            return Properties.Resources.FaceEnrollment_EngineEnrollment_EnrollFace_ErrorDetail;
        }

        public string EngineEnrollmentFailureDescription()
        {
            return Properties.Resources.FaceEnrollment_Failure_Description;
        }

        public string EngineEnrollmentRetry()
        {
            return Properties.Resources.FaceEnrollment_EngineEnrollment_EnrollFace_Retry;
        }

        public string EngineEnrollmentLandingInfo()
        {
            return Properties.Resources.FaceEnrollment_EngineEnrollment_Landing_Info;
        }

        public string EngineEnrollmentLandingMoreInfo()
        {
            return Properties.Resources.FaceEnrollment_EngineEnrollment_Landing_MoreInfo;
        }

        public string EngineEnrollmentLandingEnrollButton()
        {
            return Properties.Resources.FaceEnrollment_EngineEnrollment_Landing_EnrollButton;
        }

        public string EngineEnrollmentPerformingEnrollmentContent()
        {
            return Properties.Resources.FaceEnrollment_EngineEnrollment_PerformingEnrollment_Content;
        }

        public string EngineEnrollmentPageTitle()
        {
            return Properties.Resources.FaceEnrollment_PageTitle;
        }

        public string EnrollmentManagementAuthenticateInfo()
        {
            return Properties.Resources.FaceManagement_Authenticate_Info;
        }

        public string EnrollmentManagementLandingTitle()
        {
            return Properties.Resources.FaceManagement_Title;
        }

        /// <summary>
        /// Joins two landing paragraphs with a newline, a space and a newline, which shows as a
        /// blank line between them.
        /// </summary>
        public string EnrollmentManagementLandingDescription()
        {
            return Properties.Resources.FaceManagement_Landing_Text1 + "\n \n" + Properties.Resources.FaceManagement_Landing_Text3;
        }

        public string EnrollmentManagementLandingProceed()
        {
            return Properties.Resources.FaceManagement_Landing_Proceed;
        }

        /// <summary>
        /// Uses the same cancel label resource that FingerprintFactorModel returns, so one string
        /// serves both landing pages.
        /// </summary>
        public string EnrollmentManagementLandingCancel()
        {
            return Properties.Resources.FingeprintManagement_Landing_Cancel;
        }

        public string EnrollmentManagementFailureDescription()
        {
            return Properties.Resources.FaceManagement_Failure_Description;
        }

        /// <summary>
        /// Has an empty body, so calling it enrolls nothing and has no effect.
        /// </summary>
        public void EnrollFactor()
        {

        }

        /// <summary>
        /// Returns a pack-relative path string, not the BitmapImage that AMTLocationFactor and
        /// BluetoothFactor return from FactorIcon.
        /// </summary>
        public string EnrollmentIcon()
        {
            return "/MfaFactorManagement;component/Graphics/Face2.png";
        }

        /// <summary>
        /// Implemented explicitly, so it can be called only through an IExternalFactorModel
        /// reference, as UnsupportedExternal does.
        /// </summary>
        Common.Factors IExternalFactorModel.FactorIdentifier()
        {
            return Common.Factors.Face;
        }

        /// <summary>
        /// A constant true, so the success tip is reported as visible in every case.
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
            // A reported major version of 6, for example, gives Hidden, which keeps the link's
            // layout space reserved; Collapsed would remove that space.
            return Environment.OSVersion.Version.Major >= 10 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }
    }
}
