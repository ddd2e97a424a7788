/*
 * Declares what a single authentication factor must supply to the enrollment and management
 * screens. It provides localized text for each page state, an icon path, an identifier and an
 * enroll action. The enrollment type is the only settable member. Parameters arrive as an array of
 * adapter enrollment parameters.
 */
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;
using System.Windows;

namespace MfaFactorManagement.Model.Factors
{
    /// <summary>
    /// Unknown is the first member, so it is the default value of any unassigned field of this
    /// type.
    /// </summary>
    public enum SecurityEnrollmentType
    {
        Unknown, Secure, Soft
    }

    public interface IExternalFactorModel
    {
        bool IsSuccessTipVisible { get;  }

        /// <summary>
        /// Returns the displayed name for the credential.
        /// </summary>
        string LocalizedName { get; }

        /// <summary>
        /// Unlike the other members, this has a setter, so callers can change it after
        /// construction.
        /// </summary>
        SecurityEnrollmentType SecurityEnrollmentType { get; set; }

        string PageTitle();

        string EngineName();

        string EnrollmentSuccessMessage();

        string EnrollmentSuccessStatus();

        string SuccessStatusLabel();

        string EnrollmentSuccessInfoTip();

        string EnrollmentSuccessTipHeader();

        string EnrollmentSuccessReturnHome();

        string EnrollmentPerformingEnrollment();

        string EngineEnrollmentDescription();

        string EngineEnrollmentErrorDetails();

        string EngineEnrollmentRetry();

        string EngineEnrollmentLandingInfo();

        string EngineEnrollmentLandingMoreInfo();

        string EngineEnrollmentLandingEnrollButton();

        string EngineEnrollmentPerformingEnrollmentContent();

        string EngineEnrollmentPageTitle();

        string EngineEnrollmentFailureDescription();

        string EnrollmentManagementAuthenticateInfo();

        string EnrollmentManagementLandingTitle();

        string EnrollmentManagementLandingDescription();

        string EnrollmentManagementLandingProceed();

        string EnrollmentManagementLandingCancel();

        string EnrollmentManagementFailureDescription();

        /// <summary>
        /// Call to enroll a factor
        /// </summary>
        void EnrollFactor();

        /// <summary>
        /// Provides a path to the enrollment page icon associated with the credential.
        /// </summary>
        /// <returns>Path to the enrollment page icon associated with the credential.</returns>
        string EnrollmentIcon();

        Common.Factors FactorIdentifier();

        /// <summary>
        /// Takes the whole parameter array in one call rather than one value at a time.
        /// </summary>
        void SetFactorParametersFromDiscoveryAPI(FactorEnrollmentParameter[] parameters);

        /// <summary>
        /// Returns a WPF Visibility value, so the result can be bound to an element without
        /// conversion.
        /// </summary>
        Visibility DisplayWindowsSignonLink();
    }
}
