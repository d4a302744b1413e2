/*
 * Declares protobuf-net enums describing an app event: the page where it happened, the action
 * taken and the subject that reported it, plus a plain enum of product types. Each ProtoEnum
 * attribute fixes the encoded name and value, and in every enum the unknown member is 0, which is
 * also the C# default. Encoded messages rely on these numbers, so existing values must not change.
 */
using ProtoBuf;

namespace GiftBox.WebAPI.Models
{
    /// <summary>
    /// Pages are numbered 0 to 10; PAGE_UNKNOWN (0) is what an unset page reads as.
    /// </summary>
    [ProtoContract()]
    public enum GBApp_Pages
    {
        [ProtoEnum(Name = "PAGE_UNKNOWN", Value = 0)]
        PAGE_UNKNOWN = 0,
        [ProtoEnum(Name = "PAGE_OOBE_API", Value = 1)]
        PAGE_OOBE_API = 1,
        [ProtoEnum(Name = "PAGE_STORE_HOMEPAGE", Value = 2)]
        PAGE_STORE_HOMEPAGE = 2,
        [ProtoEnum(Name = "PAGE_CAROUSEL", Value = 3)]
        PAGE_CAROUSEL = 3,
        [ProtoEnum(Name = "PAGE_EXCLUSIVES", Value = 4)]
        PAGE_EXCLUSIVES = 4,
        [ProtoEnum(Name = "PAGE_APP_COLLECTIONS", Value = 5)]
        PAGE_APP_COLLECTIONS = 5,
        [ProtoEnum(Name = "PAGE_APP_SUBPAGE", Value = 6)]
        PAGE_APP_SUBPAGE = 6,
        [ProtoEnum(Name = "PAGE_SETTING_PAGE", Value = 7)]
        PAGE_SETTING_PAGE = 7,
        [ProtoEnum(Name = "PAGE_SEARCH_PAGE", Value = 8)]
        PAGE_SEARCH_PAGE = 8,
        [ProtoEnum(Name = "PAGE_ACCOUNT", Value = 9)]
        PAGE_ACCOUNT = 9,
        [ProtoEnum(Name = "PAGE_HISTORY", Value = 10)]
        PAGE_HISTORY = 10,
    }

    /// <summary>
    /// Actions are numbered 0 to 14 in declaration order, with ACTION_UNKNOWN as the default.
    /// </summary>
    [ProtoContract()]
    public enum GBApp_Actions
    {
        [ProtoEnum(Name = "ACTION_UNKNOWN", Value = 0)]
        ACTION_UNKNOWN = 0,
        [ProtoEnum(Name = "ACTION_VIEW", Value = 1)]
        ACTION_VIEW = 1,
        [ProtoEnum(Name = "ACTION_HOVER", Value = 2)]
        ACTION_HOVER = 2,
        [ProtoEnum(Name = "ACTION_CLICK", Value = 3)]
        ACTION_CLICK = 3,
        [ProtoEnum(Name = "ACTION_DOWNLOAD", Value = 4)]
        ACTION_DOWNLOAD = 4,
        [ProtoEnum(Name = "ACTION_LAUNCH", Value = 5)]
        ACTION_LAUNCH = 5,
        [ProtoEnum(Name = "ACTION_USER_LOGIN", Value = 6)]
        ACTION_USER_LOGIN = 6,
        [ProtoEnum(Name = "ACTION_USER_LOGOUT", Value = 7)]
        ACTION_USER_LOGOUT = 7,
        [ProtoEnum(Name = "ACTION_FIRSTLAUNCH", Value = 8)]
        ACTION_FIRSTLAUNCH = 8,
        [ProtoEnum(Name = "ACTION_RELAUNCH", Value = 9)]
        ACTION_RELAUNCH = 9,
        [ProtoEnum(Name = "ACTION_SUSPENDING", Value = 10)]
        ACTION_SUSPENDING = 10,
        [ProtoEnum(Name = "ACTION_INSTALLSUCCESS", Value = 11)]
        ACTION_INSTALLSUCCESS = 11,
        [ProtoEnum(Name = "ACTION_TIMING", Value = 12)]
        ACTION_TIMING = 12,
        [ProtoEnum(Name = "ACTION_EXIT", Value = 13)]
        ACTION_EXIT = 13,
        /// <summary>
        /// The ProtoEnum Name here is ACTION_UNINSTALL while the C# member is
        /// ACTION_UNINSTALL_GIFTBOX; the encoded value, 14, is the same either way.
        /// </summary>
        [ProtoEnum(Name = "ACTION_UNINSTALL", Value = 14)]
        ACTION_UNINSTALL_GIFTBOX = 14,
    }

    /// <summary>
    /// Subjects are numbered 0 to 4, with SUBJECT_UNKNOWN as the default.
    /// </summary>
    [ProtoContract()]
    public enum GBApp_Subjects
    {
        [ProtoEnum(Name = "SUBJECT_UNKNOWN", Value = 0)]
        SUBJECT_UNKNOWN = 0,
        [ProtoEnum(Name = "SUBJECT_GIFTBOX_UWP", Value = 1)]
        SUBJECT_GIFTBOX_UWP = 1,
        [ProtoEnum(Name = "SUBJECT_GIFTBOX_SERVICE", Value = 2)]
        SUBJECT_GIFTBOX_SERVICE = 2,
        [ProtoEnum(Name = "SUBJECT_GIFTBOX_STORE_APP", Value = 3)]
        SUBJECT_GIFTBOX_STORE_APP = 3,
        [ProtoEnum(Name = "SUBJECT_HELLO_API", Value = 4)]
        SUBJECT_HELLO_API = 4,
    }

    /// <summary>
    /// Not a ProtoContract, and its values are sparse (0, 3, 10, 13, 30, 31, 32). Casting any other
    /// integer gives an unnamed value rather than an error.
    /// </summary>
    public enum GBProduct_Types
    {
        PRODUCT_TYPE_UNKNOWN = 0,
        PRODUCT_TYPE_DESKTOP = 3,  //desktop
        PRODUCT_TYPE_NOTEBOOK = 10,    //notebook
        PRODUCT_TYPE_ALL_IN_ONE = 13,  //AIO
        PRODUCT_TYPE_TABLET = 30,  //Tablet
        PRODUCT_TYPE_CONVERTIBLE = 31,  //Convertible
        PRODUCT_TYPE_DETACHABLE = 32,   //detachable
    };
}
