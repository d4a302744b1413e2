/*
 * Request payload that pairs a region string with an AppItemForBI record.
 */
using GiftBox.Backend.ProtoBufSerializer;

namespace GiftBox.Common.API
{
    public class DownloadAppV2RequestStruct
    {
        public string region { get; set; }
        public AppItemForBI appItem4BI { get; set; }
    }
}
