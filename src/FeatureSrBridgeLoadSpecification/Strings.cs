namespace FeatureSrBridgeLoadSpecification
{
    /// <summary>
    /// Readable names of the feature's parameters.
    /// </summary>
    internal static class Strings
    {
        public const string BridgeLoadSpecificationPowerLimit = "Power limit";
        public const string BridgeLoadSpecificationLampDimLevel = "Minimum lamp detection dim level";
    }
}
