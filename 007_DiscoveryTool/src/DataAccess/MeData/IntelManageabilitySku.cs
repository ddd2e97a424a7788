namespace DiscoveryTool.DataAccess.MeData
{
    /// <summary>
    /// In the order of VproData.IntelManageabilitySkuFullNames, which it indexes.
    /// </summary>
    public enum IntelManageabilitySku
    {
        Unknown,
        Consumer,
        LVL3,
        ISM,
        SBA,
        AMT
    }
}
