using System.Runtime.Serialization;

namespace GiftBox.Common.VersionContract
{
    /// <summary>
    /// version contract info
    /// </summary>
    [DataContract]
    public class VersionContractInfo
    {
        /// <summary>
        /// target version
        /// </summary>
        [DataMember]
        public string targetVersion { get; set; }

        /// <summary>
        /// minimum support version
        /// </summary>
        [DataMember]
        public string minVersion { get; set; }

        /// <summary>
        /// confirm version
        /// </summary>
        [DataMember]
        public string confirmVersion { get; set; }

        /// <summary>
        /// remote version
        /// </summary>
        [DataMember]
        public string remoteVersion { get; set; }

        /// <summary>
        /// constraint version
        /// </summary>
        [DataMember]
        public string constraintVersion { get; set; }

        /// <summary>
        /// emergency version
        /// </summary>
        [DataMember]
        public string emergencyVersion { get; set; }

        /// <summary>
        /// version compare result
        /// </summary>
        [DataMember]
        public VersionContractResult result { get; set; }
    }
}
