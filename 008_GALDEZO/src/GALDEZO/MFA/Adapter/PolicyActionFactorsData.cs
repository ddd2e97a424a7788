/*
 * Data holder: version, factor entries, and jagged string sets and properties.
 */
namespace GALDEZO.MFA.Adapter
{
    public class PolicyActionFactorsData
    {
        public uint version;
        public string[][] sets;
        public GALDEZO.MFA.Adapter.FactorData[] factors;
        public string[][] properties;
    }
}
