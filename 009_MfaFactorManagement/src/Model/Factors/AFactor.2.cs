/*
 * Base for factors. It caches each factor's enrollment data after fetching it once from the
 * discovery API, and it derives the enrolled flag and the enrollment state from that cache.
 * Subclasses supply the names, the icon and the user action. ClearFactorEnrollmentData drops the
 * cached data, so the next read fetches it again.
 */
using GALDEZO.MFA.Adapter;
using System.Threading.Tasks;
using System.Linq;
using MfaFactorManagement.Model.Actions;
using System.Collections.Generic;
using System;
using System.Windows.Media.Imaging;

namespace MfaFactorManagement.Model.Factors
{
    public abstract class AFactor
    {
        /// <summary>
        /// This semaphore is static, so one lock guards the enrollment cache of every factor. While
        /// one factor's adapter fetch is in progress, all other factors wait.
        /// </summary>
        private static System.Threading.SemaphoreSlim _Semaphore = new System.Threading.SemaphoreSlim(1);
        private FactorEnrollmentData _FactorEnrollmentData;

        public abstract string EngineName { get; }

        public abstract string LocalizedName { get; }

        public abstract BitmapImage FactorIcon { get; }

        public abstract Task<IUserAction> GetPreferedUserAction();

        private IDiscoveryApi DiscoveryApi
        {
            get { return (MfaFactorManagement.Model.DiscoveryApi.GetInstance()); }
        }

        /// <summary>
        /// The getter is private, so only this class reads the adapter data. IsFactorSupported
        /// throws if FactorData was never assigned.
        /// </summary>
        public FactorData FactorData
        {
            private get;
            set;
        }

        public List<AAction> Actions
        {
            get;
            set;
        }

        public virtual bool IsFactorSupported()
        {
            return (FactorData.isSupported);
        }

        /// <summary>
        /// returns the factor enrollment status
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsFactorEnrolled()
        {
            // A null enrollment result counts as not enrolled, as GetEnrollmentState handles null.
            FactorEnrollmentData data = await FactorEnrollmentData();
            return data != null && data.isEnrolled;
        }

        public async Task<iPhoneEnrollmentAllowed> GetEnrollmentState()
        {
            FactorEnrollmentData factorEnrollmentData = await FactorEnrollmentData();

            if (factorEnrollmentData == null)
            {
                return (iPhoneEnrollmentAllowed.NOT_ALLOWED);
            }

            // The key check below treats a default result, whose key is null, as "no
            // EnrollmentValidity property".
            FactorEnrollmentProperty enrollmentValidity = factorEnrollmentData.properties.FirstOrDefault(
                (prop) => prop.key == "EnrollmentValidity"
            );

            if (enrollmentValidity.key == null)
            {
                return (iPhoneEnrollmentAllowed.NOT_ALLOWED);
            }

            // Only "ALLOWED" and "NOT_RECOMMENDED" map to their own states. Every other value,
            // including null, falls through to NOT_ALLOWED.
            switch (enrollmentValidity.value)
            {
                case "ALLOWED":
                    return (iPhoneEnrollmentAllowed.ALLOWED);
                case "NOT_RECOMMENDED":
                    return (iPhoneEnrollmentAllowed.NOT_RECOMMENDED);
            }

            return (iPhoneEnrollmentAllowed.NOT_ALLOWED);
        }

        public virtual bool IsFactorAllowed()
        {
            return true;
        }

        public virtual SecurityEnrollmentType SecurityEnrollmentType
        {
            get { return (SecurityEnrollmentType.Unknown); }
            // The setter does nothing, so assigning this property never changes what it returns.
            set { }
        }

        public void ClearFactorEnrollmentData()
        {
            // Waits synchronously, so the calling thread blocks until any fetch in progress
            // releases the lock.
            _Semaphore.Wait();
            try
            {
                _FactorEnrollmentData = null;
            }
            finally
            {
                _Semaphore.Release();
            }
        }

        public async Task<FactorEnrollmentData> FactorEnrollmentData()
        {
            FactorEnrollmentData rval = null;
            await _Semaphore.WaitAsync();
            try
            {
                // A null result from the adapter is stored as null, so the next call queries the
                // adapter again instead of reusing a cached "nothing".
                if (_FactorEnrollmentData == null)
                {
                    _FactorEnrollmentData = await DiscoveryApi.GetFactorEnrollmentDataFromAdapter(EngineName);
                }

                rval = _FactorEnrollmentData;
            }
            finally
            {
                _Semaphore.Release();
            }

            return (rval);
        }
    }
}
