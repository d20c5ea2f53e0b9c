// Stand-in for the host program's Utility namespace: only the members the plug-in calls.
namespace Utility
{
    /// <summary>
    /// The keys a feature is known by.
    /// </summary>
    public class FeatureKeys
    {
        public string FeatureId { get; init; }

        public string ShortName { get; init; }
    }

    /// <summary>
    /// The keys of the bridge load specification feature and of its values.
    /// </summary>
    public class SrBridgeLoadSpecificationKeys : FeatureKeys
    {
        public string PowerLimit { get; } = "PowerLimit";

        public string MinimumLampDetectionDimLevel { get; } = "MinimumLampDetectionDimLevel";

        public string Values { get; } = "Values";
    }

    /// <summary>
    /// The features the host knows.
    /// </summary>
    public static class FeatureSet
    {
        public static readonly SrBridgeLoadSpecificationKeys SrBridgeLoadSpecification = new SrBridgeLoadSpecificationKeys
        {
            FeatureId = "SR_BRIDGE_LOAD_SPECIFICATION",
            ShortName = "Bridge load specification"
        };
    }

    /// <summary>
    /// The user's privileges; the plug-in only passes it on.
    /// </summary>
    public class PrivilegesData
    {
    }
}

namespace Utility.Types
{
    /// <summary>
    /// Cancels a running script; the plug-in only passes it on.
    /// </summary>
    public class CancellationToken
    {
    }
}
