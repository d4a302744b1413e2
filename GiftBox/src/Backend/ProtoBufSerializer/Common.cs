/*
 * Declares three protobuf-net enums used in backend messages: application kind, launch condition
 * and CPU architecture. Each member's ProtoEnum attribute pins its encoded name and value to the
 * same number the C# member carries. Stored or exchanged messages depend on these numbers, so
 * existing values must not be renumbered or reused. For each enum, value 0 is also the C# default,
 * so an unset field reads as DESKTOP_APP, ALWAYS or x86.
 */
namespace GiftBox.Backend.ProtoBufSerializer
{
    [ProtoBuf.ProtoContract()]
    public enum Application_Type
    {
        [ProtoBuf.ProtoEnum(Name = "DESKTOP_APP", Value = 0)]
        DESKTOP_APP = 0,
        [ProtoBuf.ProtoEnum(Name = "STORE_APP", Value = 1)]
        STORE_APP = 1,
        [ProtoBuf.ProtoEnum(Name = "WEB_APP", Value = 2)]
        WEB_APP = 2,
        [ProtoBuf.ProtoEnum(Name = "MEDIA_APP", Value = 3)]
        MEDIA_APP = 3,
        [ProtoBuf.ProtoEnum(Name = "WEB_LINK", Value = 4)]
        WEB_LINK = 4,
        [ProtoBuf.ProtoEnum(Name = "AFFILIATE_PROGRAM", Value = 5)]
        AFFILIATE_PROGRAM = 5,
        [ProtoBuf.ProtoEnum(Name = "IRON_SOURCE_DESKTOP", Value = 6)]
        IRON_SOURCE_DESKTOP = 6,
        [ProtoBuf.ProtoEnum(Name = "IRON_SOURCE_WEB_APP", Value = 7)]
        IRON_SOURCE_WEB_APP = 7,
        [ProtoBuf.ProtoEnum(Name = "IRON_SOURCE_WEB_LINK", Value = 8)]
        IRON_SOURCE_WEB_LINK = 8,
        [ProtoBuf.ProtoEnum(Name = "DRIVER", Value = 9)]
        DRIVER = 9
    }

    [ProtoBuf.ProtoContract()]
    public enum Launch_Type
    {
        [ProtoBuf.ProtoEnum(Name = "ALWAYS", Value = 0)]
        ALWAYS = 0,
        [ProtoBuf.ProtoEnum(Name = "INSTALLED", Value = 1)]
        INSTALLED = 1,
        [ProtoBuf.ProtoEnum(Name = "NOTINSTALLED", Value = 2)]
        NOTINSTALLED = 2
    }

    [ProtoBuf.ProtoContract()]
    public enum Architecture_Type
    {
        [ProtoBuf.ProtoEnum(Name = "x86", Value = 0)]
        x86 = 0,
        [ProtoBuf.ProtoEnum(Name = "Arm", Value = 1)]
        Arm = 1,
    }
}
