/*
 * View model for the app download step. It wraps the shared Bluetooth enrollment model and turns
 * its phone type and the factor's security enrollment type into values the page binds to. Each
 * derived property is computed on every read, and none raises a change notification, so the page
 * shows the state the model had when the bindings read it. Soft enrollment skips the install step
 * and is numbered step 2. Secure enrollment shows the extra warning and the required-step text,
 * and per phone type the quick-link text and store buttons. The empty setters let bindings write
 * without effect.
 */
using System.Windows;
using MfaFactorManagement.Common;
using MfaFactorManagement.Model;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Properties;

namespace MfaFactorManagement.BluetoothEnroll
{
    public class BTDownloadingViewModel : ViewModelBase
    {
        #region Fields

        private BluetoothEnrollmentModel _model;

		#endregion //Fields

		#region Properties

		public BluetoothEnrollmentModel Model => this._model;

		#endregion // Properties

		#region Constructors

		public BTDownloadingViewModel(BluetoothEnrollmentModel model)
        {
            this._model = model;
        }

		#endregion // Constructors

		#region Properties
        /// <summary>
        /// True only for Soft enrollment, which needs no app install; with no model it is false
        /// rather than throwing, unlike the properties below that read _model.Factor directly.
        /// </summary>
        public bool SkipInstallationStep
        {
            get
            {
                return this.Model != null 
                    && this.Model.Factor.SecurityEnrollmentType == SecurityEnrollmentType.Soft;
            }
            set { }
        }

        /// <summary>
        /// Example: Soft gives 2, numbering the page as the step after the skipped install; Secure,
        /// Unknown or no model give 1.
        /// </summary>
        public int StepNumber
        {
            get
            {
                if (this.Model != null && this.Model.Factor.SecurityEnrollmentType == SecurityEnrollmentType.Soft)
                    return 2;
                else
                    return 1;
            }
            set { }
        }

        public string RequiredStepText
        {
            get
            {
                // Soft maps to the iPhone text whatever PhoneType is; Unknown and any other type
                // give the empty string, so the label shows nothing.
                switch(_model.Factor.SecurityEnrollmentType)
                {
                    case SecurityEnrollmentType.Secure:
                        return Resources.BTDownload_BeforeProceeding_SecureBT;
                    case SecurityEnrollmentType.Soft:
                        return Resources.BTDownload_BeforeProceeding_SoftBT_iPhone;
                    default:
                        return "";
                }
            }
            set { }
        }

        public string QuickLinkInfoText
        {
            get
            {
                var type = _model.Factor.SecurityEnrollmentType;
                
                // Quick-link text appears only for Secure; Soft, Unknown, or a phone type other
                // than Android or iPhone give the empty string.
                if(type == SecurityEnrollmentType.Secure)
                {
                    switch(_model.PhoneType)
                    {
                        case BluetoothEnrollmentModel.DeviceType.Android:
                            return Resources.BTDownload_AndroidQuickLinksInfo_Content;
                        case BluetoothEnrollmentModel.DeviceType.iPhone:
                            return Resources.BTDownload_iPhoneQuickLinksInfo_Content;
                        default:
                            return "";
                    }
                }
                
                return "";
            }
            set { }
        }

        public Visibility GoogleStoreButtonVisibility
        {
            get
            {
                // Depends on phone type alone, so the Android button shows for Soft as well, while
                // the Apple button below also requires Secure.
                if(this._model.PhoneType == BluetoothEnrollmentModel.DeviceType.Android)
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Collapsed;
                }
            }
            set { }
        }

		public Visibility AppleStoreButtonVisibility
        {
            get
            {
                if(_model.Factor.SecurityEnrollmentType == SecurityEnrollmentType.Secure && _model.PhoneType == BluetoothEnrollmentModel.DeviceType.iPhone)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
            set { }
        }

		public Visibility AdditionalWarningVisibility
        {
            get
            {
                // Only Secure shows the warning; Soft, Unknown and any other type collapse it.
                switch(_model.Factor.SecurityEnrollmentType)
                {
                    case SecurityEnrollmentType.Secure:
                        return Visibility.Visible;
                    default:
                        return Visibility.Collapsed;
                }
            }
            set { }
        }
        #endregion // Properties
	}
}
