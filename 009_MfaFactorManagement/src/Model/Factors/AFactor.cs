using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Model.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using System.Threading;

namespace MfaFactorManagement.Model.Factors
{
    /// <summary>
    /// A factor is a method of authentication (PIN, fingerprint, etc.) used to
    /// access Intel(r) Authenticate policy actions.
    /// </summary>
    public abstract class AFactor
    {
        /// <summary>
        /// Static, so one lock covers cache access for every factor instance and guards both caches
        /// below. Wait() blocks the calling thread while the adapter call is awaited.
        /// </summary>
        private static SemaphoreSlim _Semaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Writable from outside but readable only inside the class; IsFactorSupported reads its
        /// supported flag.
        /// </summary>
        public FactorData FactorData { private get; set; }
        /// <summary>
        /// Cached per instance; null means not yet fetched. ClearFactorEnrollmentData resets it.
        /// </summary>
        FactorEnrollmentData _FactorEnrollmentData;
        /// <summary>
        /// Cached once per instance; no method here clears it.
        /// </summary>
        FactorEnrollmentParameter[] _factorEnrollmentParameters;

        /// <summary>
        /// The engine name of the factor, which is intended to be used
        /// when doing internal comparisons. This string cannot be changed unless it's also
        /// changed in the registry defined in policy.
        /// </summary>
        public abstract string EngineName { get; }

        /// <summary>
        /// Name of the factor, localized for the UI.
        /// </summary>
        public abstract string LocalizedName { get; }

        /// <summary>
        /// Icon for the factor.
        /// </summary>
        public abstract BitmapImage FactorIcon { get; }

        /// <summary>
        /// IUserAction is all data needed to show data about a user's action. Allows
        /// for the regsitering all relevant data need for a action for a user.
        /// </summary>
        public abstract Task<IUserAction> GetPreferedUserAction();

        /// <summary>
        /// Resolves the shared instance on every access rather than holding a reference.
        /// </summary>
        IDiscoveryApi DiscoveryApi { get { return MfaFactorManagement.Model.DiscoveryApi.GetInstance(); } }

        /// <summary>
        /// List of actions for the factor.
        /// </summary>
        public List<MfaFactorManagement.Model.Actions.AAction> Actions { get; set; }

        /// <summary>
        /// Whether the factor is supported
        /// </summary>
        /// <returns>Whether the factor is supported</returns>
        public virtual bool IsFactorSupported()
        {
            return FactorData.isSupported;
        }

        /// <summary>
        /// Whether the factor is enrolled
        /// </summary>
        /// <returns>Whether the factor is enrolled</returns>
        public async Task<bool> IsFactorEnrolled()
        {
            // Goes through the cached fetch, so the same answer comes back until
            // ClearFactorEnrollmentData runs.
            FactorEnrollmentData data = await FactorEnrollmentData();
            return data != null && data.isEnrolled;
        }

        /// <summary>
        /// Gets the enrollment state for the factor. Usually this enrollment state is set
        /// based on policy. Usually it's used by the iPhone since the installed app version
        /// may result in different requirements for the engine. Therefore we use the enrollment
        /// state to say either always allowed, not recommended, or unknown
        /// </summary>
        /// <returns>Enrollment state</returns>
        public async Task<iPhoneEnrollmentAllowed> GetEnrollmentState()
        {
            FactorEnrollmentData data = await FactorEnrollmentData();
            // Null enrollment data maps to UNKNOWN instead of throwing.
            if (data == null)
            {
                return iPhoneEnrollmentAllowed.UNKNOWN;
            }
            FactorEnrollmentProperty prop = data.properties.FirstOrDefault(p => p.key == "EnrollmentValidity");
            // A missing EnrollmentValidity entry shows up as a result with a null key.
            if (prop.key == null)
            {
                return iPhoneEnrollmentAllowed.UNKNOWN;
            }

            // Values match case-sensitively; any other value, such as "allowed", yields UNKNOWN.
            switch(prop.value)
            {
                case "ALLOWED":
                    return iPhoneEnrollmentAllowed.ALWAYS;
                case "NOT_RECOMMENDED":
                    return iPhoneEnrollmentAllowed.SHOW_UNSUPPORTED;
                default:
                    return iPhoneEnrollmentAllowed.UNKNOWN;
            }
        }

        /// <summary>
        /// Whether the factor is allowed. Note that
        /// policy decides this when set as secure or soft. So if this function
        /// returns false, then policy has made a mistake and it should not
        /// have allowed the user to set the factor as secure or soft
        /// </summary>
        /// <returns>Whether the factor is allowed</returns>
        public virtual bool IsFactorAllowed()
        {
            return true;
        }

        /// <summary>
        /// Secure or soft enrollment type
        /// </summary>
        public virtual SecurityEnrollmentType SecurityEnrollmentType { get { return SecurityEnrollmentType.Unknown; } set { } }

        /// <summary>
        /// Allows FactorEnrollmentData to be repopulated after a factor has been
        /// enrolled.
        /// </summary>
        public void ClearFactorEnrollmentData()
        {
            // Same lock as the fetch, so the clear cannot interleave with any factor's fetch.
            _Semaphore.Wait();
            try
            {
                // Only enrollment data is reset; cached parameters stay.
                _FactorEnrollmentData = null;
            }
            finally
            {
                _Semaphore.Release();
            }
        }

        /// <summary>
        /// Returns the Factor Enrollment Data from the Discovery API
        /// </summary>
        /// <returns>FactorEnrollmentData</returns>
        public async Task<FactorEnrollmentData> FactorEnrollmentData()
        {
            await _Semaphore.WaitAsync();
            try
            {
                // Fetched at most once until cleared. The lock is held across the await, so
                // concurrent callers wait for the result instead of making a second adapter call.
                if (_FactorEnrollmentData == null)
                {
                    _FactorEnrollmentData = await DiscoveryApi.GetFactorEnrollmentDataFromAdapter(EngineName);
                }
                return _FactorEnrollmentData;
            }
            finally
            {
                _Semaphore.Release();
            }
        }

        /// <summary>
        /// Same caching pattern as FactorEnrollmentData, under the same shared lock.
        /// </summary>
        public async Task<FactorEnrollmentParameter[]> FactorEnrollmentParameters()
        {
            await _Semaphore.WaitAsync();
            try
            {
                if (_factorEnrollmentParameters == null)
                {
                    _factorEnrollmentParameters = await DiscoveryApi.GetFactorEnrollmentParametersFromAdapter(EngineName);
                }
                return _factorEnrollmentParameters;
            }
            finally
            {
                _Semaphore.Release();
            }
        }
    }
}
