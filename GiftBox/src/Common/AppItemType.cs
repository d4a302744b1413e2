/*
 * App kinds numbered from 1, so default(AppItemType), which is 0, names no member.
 */
namespace GiftBox.Common
{
    public enum AppItemType : int
    {
        StoreApp = 1,
        DesktopApp = 2,
        WebsiteApp = 3,
        WebContentApp = 4
    }
}
