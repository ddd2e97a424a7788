using System;
using System.Windows;
using MfaFactorManagement.Common;
using MfaFactorManagement.Model.Factors;

namespace MfaFactorManagement.BluetoothManagement
{
    public class LandingViewModel : ViewModelBase
    {
        #region Fields
        private SecurityEnrollmentType enrolledType;
        public AFactor Factor{get;}
	    public SecurityEnrollmentType EnrolledType => enrolledType;

		#endregion //Fields
		#region Constructor
		public LandingViewModel(AFactor AFactor)
        {       
            this.Factor = AFactor;
            this.enrolledType = SecurityEnrollmentType.Secure;
            UpdateEnrolledType();
        }

		#endregion // Constructor

		#region Public Methods
		/// <summary>
		/// this function try to detect the user type, and if the factor security is soft, the next step is to check
		/// whether this factor is enrolled or not,if it is unEnrolled, the function won't change the  EnrolledType
		/// </summary>
		private async void UpdateEnrolledType()
        {       
                // Only a Soft factor that is already enrolled switches the type to Soft; every
                // other case keeps Secure.
                if (this.Factor.SecurityEnrollmentType == SecurityEnrollmentType.Soft)
                {
                    // UpdateEnrolledType is async void, so a binding may already have read
                    // SecureBtTextVisibility: the change is notified.
                    if (await this.Factor.IsFactorEnrolled())
                    {
                        this.enrolledType = SecurityEnrollmentType.Soft;
                        OnPropertyChanged("SecureBtTextVisibility");
                    }
                }
        }

		public Visibility SecureBtTextVisibility
        {
            get
            {
                // Reads the current enrolled type, which is Secure until the asynchronous check
                // may switch it to Soft.
                if (this.enrolledType == SecurityEnrollmentType.Secure)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }

            set { }
        }

        #endregion // Public Methods
    }
}
