/*
 * Plain holders for a factor's Bluetooth state and its enrollment status with properties.
 */
namespace GALDEZO.MFA.Adapter
{
    public class BTStateData
    {
        public bool isFactorSupported;
        public iPhoneEnrollmentAllowed state;
    }

    public class FactorEnrollmentData
    {
        public bool isEnrolled;
        public GALDEZO.MFA.Adapter.FactorEnrollmentProperty[] properties;
    }
}
