/*
 * Serializable holder for one serial number, written under the member name SerialNumber.
 */
using System.Runtime.Serialization;

namespace GiftBox.Common.LegacyInfo
{
    [DataContract]
    public class LegacyInfo
    {
        [DataMember]
        public string SerialNumber { get; set; }
    }
}
