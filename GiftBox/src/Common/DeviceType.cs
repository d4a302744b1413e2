/*
 * Form factors numbered implicitly 0, 1, 2 in declaration order, so reordering changes their
 * values.
 */
namespace GiftBox.Common
{
    public enum DeviceType
    {
        Notebook, // Mobile
        Desktop, // Desktop
        AIO

    }
}
