using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;
using MfaFactorManagement.Model;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Properties;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.BluetoothEnroll
{
    public class BTLandingViewModel : ViewModelBase
    {
        /// <summary>
        /// One model is created per view model and passed on to every later page of the enrollment.
        /// </summary>
        private BluetoothEnrollmentModel _model = new BluetoothEnrollmentModel();

        /// <summary>
        /// Set while the iPhone support check runs, so Next cannot go on with the type from before it.
        /// </summary>
        private bool _checkingIPhone;

		#region Constructors
		public BTLandingViewModel(AFactor _factorModel)
        {
            _model.Factor = _factorModel;
            // Keeps the factor's type from before this page, because SetPhoneType later overwrites
            // Factor.SecurityEnrollmentType.
            _model.PolicyEnrollmentType = _model.Factor.SecurityEnrollmentType;
        }

		#endregion // Constructors

		#region Properties
		public bool AndroidSelected {
            get { return Model.PhoneType == BluetoothEnrollmentModel.DeviceType.Android; }
            set { }
        }

        public bool iPhoneSelected {
            get { return Model.PhoneType == BluetoothEnrollmentModel.DeviceType.iPhone; }
            set { }
        }

        public bool IsNextEnabled {
            // Next stays disabled until a phone type has been chosen and its security type is known.
            get { return Model.PhoneType != BluetoothEnrollmentModel.DeviceType.Unknown && !_checkingIPhone; }
            set { }
        }

		public SecurityEnrollmentType SecurityEnrollmentType {
			get { return Model.Factor.SecurityEnrollmentType; }
			private set { }
		}

		public SecurityEnrollmentType PolicyEnrollmentType {
			get { return _model.PolicyEnrollmentType; }
			private set { }
		}

        public BluetoothEnrollmentModel Model
        {
            get { return _model; }
        }
        #endregion // Properties

        #region Private Methods
		/// <summary>
		/// Soft is tried first and Secure second. A null state, an unsupported factor or a
		/// disallowed state falls through to the next check, and then to Unknown.
		/// </summary>
		private async Task<SecurityEnrollmentType> getSupportedIPhoneEnrollmentType()
        {
            var softState = await BluetoothFactor.GetBTState(BluetoothFactor.SoftEngineName);
            if (softState != null && softState.isFactorSupported && softState.state == iPhoneEnrollmentAllowed.supported)
            {
                return SecurityEnrollmentType.Soft;
            }

            var secureState = await BluetoothFactor.GetBTState(BluetoothFactor.SecureEngineName);
			if (secureState != null && secureState.isFactorSupported && secureState.state == iPhoneEnrollmentAllowed.supported)
            {
                return SecurityEnrollmentType.Secure;
            }

            return SecurityEnrollmentType.Unknown;
        }
        
        #endregion // Private Methods

        #region Public Methods
		public async void SetPhoneType(BluetoothEnrollmentModel.DeviceType type)
        {
            // The phone type is set before the await, but the notifications below only fire after
            // the security type is resolved, so the radio buttons update late for an iPhone. Next
            // is disabled while the check runs.
            _model.PhoneType = type;

            if (type == BluetoothEnrollmentModel.DeviceType.iPhone)
            {
                _checkingIPhone = true;
                OnPropertyChanged("IsNextEnabled");
                var enrollmentType = await getSupportedIPhoneEnrollmentType();
                if (_model.PhoneType != type)
                    return;
                _checkingIPhone = false;
                _model.Factor.SecurityEnrollmentType = enrollmentType;
            }
            else
            {
                _checkingIPhone = false;
                _model.Factor.SecurityEnrollmentType = SecurityEnrollmentType.Secure;
            }

            OnPropertyChanged("AndroidSelected");
            OnPropertyChanged("iPhoneSelected");
            OnPropertyChanged("IsNextEnabled");
        }
		#endregion Public Methods
	}
}
