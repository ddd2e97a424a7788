/*
 * Supplies the four texts for the page shown when a factor cannot be used: page title, error
 * title, error detail and action line. Each property indexes a per-factor table by the factor
 * fixed in the constructor and then by a string key. The values therefore never change for one
 * instance and raise no change notifications. The table is built per instance from Resources, so
 * its text follows the UI culture at construction time.
 */
using System.Collections.Generic;
using MfaFactorManagement.Properties;

namespace MfaFactorManagement.Common
{
    public class FactorNotSupportedViewModel : ViewModelBase
    {
        private Factors _factor;

        /// <summary>
        /// A factor with no entry in _factorText, or a key spelled differently from the table's,
        /// makes the getter throw KeyNotFoundException when the binding reads it.
        /// </summary>
        public string PageTitleText { get { return _factorText[_factor]["PageTitle"]; } }
        public string ErrorTitleText { get { return _factorText[_factor]["ErrorTitle"]; } }
        public string ErrorDetailText { get { return _factorText[_factor]["ErrorDetail"]; } }
        public string ErrorActionText { get { return _factorText[_factor]["ErrorAction"]; } }

        /// <summary>
        /// Six factors have entries. Each entry uses the same four keys and the same shared action
        /// text, and only the titles and details differ. To support another factor, add an entry
        /// with all four keys, or reading the missing key throws.
        /// </summary>
        private Dictionary<Factors, Dictionary<string, string>> _factorText
         = new Dictionary<Factors, Dictionary<string, string>>()
            {
                {
                    Factors.AMTLocation,
                    new Dictionary<string, string>()
                    {
                        { "PageTitle", Resources.AMTLocation_Title },
                        { "ErrorTitle", Resources.AMTLocation_NotSupported_Title },
                        { "ErrorDetail", Resources.AMTLocation_NotSupported_Description },
                        { "ErrorAction", Resources.FailurePage_Action_Text }
                    }
                },
                {
                    Factors.Fingerprint,
                    new Dictionary<string, string>()
                    {
                        { "PageTitle", Resources.FingerprintEnrollment_PageTitle },
                        { "ErrorTitle", Resources.FingerprintEnrollment_EngineEnrollment_NotSupported_Description },
                        { "ErrorDetail", Resources.FingerprintEnrollment_EngineEnrollment_NotSupported_ErrorDetail },
                        { "ErrorAction", Resources.FailurePage_Action_Text }
                    }
                },
                {
                    Factors.Face,
                    new Dictionary<string, string>()
                    {
                        { "PageTitle", Resources.FaceEnrollment_PageTitle },
                        { "ErrorTitle", Resources.FaceEnrollment_EngineEnrollment_NotSupported_Description },
                        { "ErrorDetail", Resources.FaceEnrollment_EngineEnrollment_NotSupported_ErrorDetail },
                        { "ErrorAction", Resources.FailurePage_Action_Text }
                    }
                },
                {
                    Factors.PhysicalSmartcard,
                    new Dictionary<string, string>()
                    {
                        { "PageTitle", Resources.PhysicalSmartcardEnrollment_PageTitle },
                        { "ErrorTitle", Resources.PhysicalSmartcardEnrollment_EngineEnrollment_NotSupported_Description },
                        { "ErrorDetail", Resources.PhysicalSmartcardEnrollment_EngineEnrollment_NotSupported_ErrorDetail },
                        { "ErrorAction", Resources.FailurePage_Action_Text }
                    }
                },
                {
                    Factors.Bluetooth,
                    new Dictionary<string, string>()
                    {
                        { "PageTitle", Resources.BTLanding_Controls_PageFormatControl_Title_Text },
                        { "ErrorTitle", Resources.BT_NotSupported_Title },
                        { "ErrorDetail", Resources.BT_NotSupported_Description },
                        { "ErrorAction", Resources.FailurePage_Action_Text }
                    }
                },
                {
                    Factors.PIN,
                    new Dictionary<string, string>()
                    {
                        { "PageTitle", Resources.PinLanding_Title_Text },
                        { "ErrorTitle", Resources.PIN_NotSupported_Title },
                        { "ErrorDetail", Resources.PIN_NotSupported_Description },
                        { "ErrorAction", Resources.FailurePage_Action_Text }
                    }
                }
            };

        /// <summary>
        /// Nothing here checks that factor has an entry; a missing one shows up only when a text
        /// property is first read.
        /// </summary>
        public FactorNotSupportedViewModel(Factors factor)
        {
            _factor = factor;
        }
    }
}
