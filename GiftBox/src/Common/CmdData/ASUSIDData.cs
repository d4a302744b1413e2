/*
 * Data contract with ASUSID and two more strings, each serialized under its property name.
 */
using System.Runtime.Serialization;

namespace GiftBox.Common.CmdData
{
    [DataContract]
    public class ASUSIDData
    {
        [DataMember]
        public string ASUSID { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Ticket { get; set; }
    }
}
