/*
 * Request payload that carries only a region string.
 */
namespace GiftBox.Common.API
{
    public class GetStoreRecommendAppsV2RequestStruct
    {
        public string region { get; set; }
    }
}
