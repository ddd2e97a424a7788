namespace DiscoveryTool.DataAccess.MeData
{
    /// <summary>
    /// The connection to the AMTHI client that HeciWrapper opens on drivers from version 4 on.
    /// </summary>
    public class AmthiClientConnection
    {
        public HeciWrapper Parent { get; private set; }

        public AmthiClientConnection(HeciWrapper parent)
        {
            Parent = parent;
        }
    }
}
