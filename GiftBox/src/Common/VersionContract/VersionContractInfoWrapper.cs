namespace GiftBox.Common.VersionContract
{
    /// <summary>
    /// wrap for version contract info
    /// </summary>
    public class VersionContractInfoWrapper
    {
        /// <summary>
        /// result
        /// </summary>
        public VersionContractResult result { get; set; }

        /// <summary>
        /// version contract info
        /// </summary>
        public VersionContractInfo vcInfo { get; set; }
    }
}
