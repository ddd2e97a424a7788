using System.Collections.Generic;

namespace DiscoveryTool.DataAccess.MeData
{
    /// <summary>
    /// The firmware's code versions by name, such as "AMT" ("11.8") and "Sku" (a decimal flag word).
    /// </summary>
    public class MeCoreVersions
    {
        public Dictionary<string, object> Versions { get; } = new Dictionary<string, object>();
    }
}
