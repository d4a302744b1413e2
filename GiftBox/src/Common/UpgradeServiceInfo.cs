namespace GiftBox.Common
{
    /// <summary>
    /// Information of the expected upgrade service.
    /// </summary>
    public sealed class UpgradeServiceInfo
    {
        /// <summary>
        /// Path to the uzip service destination folder
        /// </summary>
        public string UzipDestination { get; set; } = string.Empty;

        /// <summary>
        /// Upgrade service executable file
        /// </summary>
        public string ExecutableFile { get; set; } = string.Empty;

        /// <summary>
        /// Expected prefix path of the destination file to be copied after uzip
        /// </summary>
        public string CopyDestination { get; set; } = string.Empty;

        /// <summary>
        /// Target version
        /// </summary>
        public string TargetVersion { get; set; } = string.Empty;

        /// <summary>
        /// Minimum supported version
        /// </summary>
        public string MinVersion { get; set; } = string.Empty;
    }
}
