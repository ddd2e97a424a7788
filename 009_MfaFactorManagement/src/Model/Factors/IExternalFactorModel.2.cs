using MfaFactorManagement.Common;

namespace MfaFactorManagement.Model.Factors
{
    /// <summary>
    /// Contract an external authentication factor implements so the enrollment and management
    /// screens can show its texts and icon and start its enrollment. Texts come back from methods
    /// rather than properties, so each call can return a localized value, and the screens depend on
    /// every method returning display text. Only SecurityEnrollmentType is settable, so callers can
    /// assign the kind after the factor is created; everything else is read-only. LocalizedName
    /// names the factor, while EngineName names the provider whose localized settings hold these
    /// texts, and the two need not match. FactorIdentifier maps the external factor back to a value
    /// of the shared Common.Factors set, so the rest of the tool can treat it like any other
    /// factor. EnrollFactor only starts enrollment; the success, retry and failure texts cover the
    /// outcomes that follow it.
    /// </summary>
    public interface IExternalFactorModel
    {
        /// <summary>
        /// Gets <see cref="string"/> containing factor name that is localized.
        /// </summary>
        string LocalizedName { get; }

        /// <summary>
        /// By calling this method, registration of factor is initiated.
        /// </summary>
        void EnrollFactor();

        /// <summary>
        /// Gets the security enrollment type of the external provider
        /// </summary>
        SecurityEnrollmentType SecurityEnrollmentType { get; set; }

        /// <summary>
        /// Get the enrollment page title.
        /// </summary>
        /// <returns>Enrollment page title</returns>
        string PageTitle();

        /// <summary>
        /// Get the provider name for localized settings
        /// </summary>
        /// <returns>provider name</returns>
        string EngineName();

        /// <summary>
        /// Get the enrollment success message
        /// </summary>
        /// <returns>enrollment success message</returns>
        string EnrollmentSuccessMessage();

        /// <summary>
        /// Get the enrollment success status message (This is the attribute 
        /// shown In UI for success message when soft provider enrollment is successful.
        /// For example device registration, OTP code(show, generate), etc..
        /// </summary>
        /// <returns>enrollment success status</returns>
        string EnrollmentSuccessStatus();

        /// <summary>
        /// Get the status label that Will be shown On enrollment success page
        /// </summary>
        /// <returns>enrollment status label</returns>
        string SuccessStatusLabel();

        /// <summary>
        /// Get the enrollment success info tip try to emphasize the importance 
        /// of tasks like for example: 'Install app on your device to generate OTP's'
        /// </summary>
        /// <returns>enrollment success info tip</returns>
        string EnrollmentSuccessInfoTip();

        /// <summary>
        /// Get the enrollment success information tip header
        /// </summary>
        /// <returns>enrollment success info tip header</returns>
        string EnrollmentSuccessTipHeader();

        /// <summary>
        /// Get the button text where we navigate to first page
        /// </summary>
        /// <returns>button text</returns>
        string EnrollmentSuccessReturnHome();

        /// <summary>
        /// Get the perfroming enrollment text that's shown at top of the page.
        /// </summary>
        /// <returns>perform enrollment wait test</returns>
        string EnrollmentPerformingEnrollment();

        /// <summary>
        /// Get the Engine enrollment description
        /// </summary>
        /// <returns>Engine enrollment description</returns>
        string EngineEnrollmentDescription();


        /// <summary>
        /// Get the Engine error details text
        /// </summary>
        /// <returns>Engine error details</returns>
        string EngineEnrollmentErrorDetails();

        /// <summary>
        /// Get the Engine Enrollment Retry text
        /// </summary>
        /// <returns>Engine Retry text</returns>
        string EngineEnrollmentRetry();

        /// <summary>
        /// Gets the landing page info text.
        /// </summary>
        string EngineEnrollmentLandingInfo();

        /// <summary>
        /// Gets the landing page more info text.
        /// </summary>
        string EngineEnrollmentLandingMoreInfo();

        /// <summary>
        /// Gets the engine enroll button
        /// </summary>
        string EngineEnrollmentLandingEnrollButton();

        /// <summary>
        /// Gets the engine enrolling content.
        /// </summary>
        string EngineEnrollmentPerformingEnrollmentContent();

        /// <summary>
        /// Gets the engine page title.
        /// </summary>
        string EngineEnrollmentPageTitle();

        /// <summary>
        /// Gets the engine enrollment failure info text.
        /// </summary>
        string EngineEnrollmentFailureDescription();

        /// <summary>
        /// Gets the authentication page info.
        /// </summary>
        string EnrollmentManagementAuthenticateInfo();

        /// <summary>
        /// Gets the enrollment management landing page title.
        /// </summary>
        string EnrollmentManagementLandingTitle();

        /// <summary>
        /// Gets the enrollment management landing page description.
        /// </summary>
        string EnrollmentManagementLandingDescription();

        /// <summary>
        /// Gets the enrollment management landing page proceed text.
        /// </summary>
        string EnrollmentManagementLandingProceed();

        /// <summary>
        /// Gets the enrollment management landing page cancel text.
        /// </summary>
        string EnrollmentManagementLandingCancel();

        /// <summary>
        /// Gets the enrollment management faliure page description.
        /// </summary>
        string EnrollmentManagementFailureDescription();

        /// <summary>
        /// Gets the enrollment management page icon.
        /// </summary>
        string EnrollmentIcon();

        /// <summary>
        /// Gets the external factor identifier
        /// </summary>
        Common.Factors FactorIdentifier();
    }
}
