/*
 * Request payload with the same two members as the download V2 request.
 */
namespace GiftBox.Common.API
{
    public class InstallAppWithoutDownloadV2RequestStruct
    {
        public string region { get; set; }
        public AppItemForBI appItem4BI { get; set; }
    }
}
