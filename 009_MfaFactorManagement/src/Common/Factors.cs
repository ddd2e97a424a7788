/*
 * Lists six factor kinds: AMTLocation, PIN, Bluetooth, Fingerprint, Face and PhysicalSmartcard.
 */
using MfaFactorManagement.Common;
using MfaFactorManagement.Model.Actions;
using MfaFactorManagement.Model.Factors;

namespace MfaFactorManagement.Common
{
    public enum Factors
    {
        AMTLocation,
        PIN,
        Bluetooth,
        Fingerprint, 
        Face,
        PhysicalSmartcard
    }



}
