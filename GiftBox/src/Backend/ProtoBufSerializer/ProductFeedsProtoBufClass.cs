/*
 * Defines the protobuf-net contracts for a product feed: ProductFeeds holds a list of AppFeeds and
 * a string-keyed dictionary of AppDatas, and each AppDatas nests a language include/exclude pair,
 * a dictionary of metadata and a list of DependencyData. ProIndexTable is a separate root holding
 * release and debug lists of ProFileInfo. Every type carries its own myFormatVer field on the
 * wire. The two roots have a parameterless constructor that stamps -1 and an int overload that
 * stamps the current version. protobuf-net reads through the parameterless constructor, so a
 * message without the version field keeps -1.
 */
using System.Collections.Generic;
//===============================for protobuf====================================
using ProtoBuf;

//===============================for protobuf====================================

namespace GiftBox.Backend.ProtoBufSerializer
{
    /// <summary>
    /// 產品 Feed 資料集合
    /// </summary>
    [ProtoContract]
    public class ProductFeeds
    {
        /// <summary>
        /// 產品 Feed 資料集合 建構式
        /// </summary>
        public void ProductFeeds_base()
        {
            // ProductFeeds_base is a plain public method, not a constructor. Both constructors
            // call it first, so both collections exist before any field is set. A message with no
            // feeds or app entries then leaves them empty instead of null.
            appfeeds = new List<AppFeeds>();
            appdatas = new Dictionary<string, AppDatas>();
        }
        /// <summary>
        /// 產品 Feed 資料集合 建構式
        /// </summary>
        public ProductFeeds()
        {
            ProductFeeds_base();
            // -1 marks an instance that the int overload did not stamp. An object read from a
            // message that lacks field 3 keeps this value, while data written from
            // ProductFeeds(int) carries 2.
            myFormatVer = -1;
        }
        /// <summary>
        /// 產品 Feed 資料集合 建構式(用於序列化)
        /// </summary>
        /// <param name="forSerialize"></param>
        public ProductFeeds(int forSerialize)
        {
            // The forSerialize argument is never read; only the choice of overload matters. For
            // example, new ProductFeeds(0) and new ProductFeeds(99) both end with myFormatVer 2.
            ProductFeeds_base();
            myFormatVer = 2;
        }
        /// <summary>
        /// Feed 列表
        /// </summary>
        [ProtoMember(1)]
        public List<AppFeeds> appfeeds { get; set; }
        /// <summary>
        /// App 資料集合
        /// </summary>
        [ProtoMember(2)]
        public Dictionary<string, AppDatas> appdatas { get; set; }
        /// <summary>
        /// 此資料結構版本
        /// </summary>
        [ProtoMember(3)]
        public int myFormatVer { get; set; }
    }

    /// <summary>
    /// App Feed
    /// </summary>
    [ProtoContract]
    public class AppFeeds
    {
        /// <summary>
        /// App Feed 建構式
        /// </summary>
        public AppFeeds()
        {
            // AppFeeds has a single constructor, so a new instance and one read back both start at
            // version 2. Reading only changes the version if the stream holds a different field 4.
            feedmetadata = new Dictionary<string, FeedMetadata>();
            apps = new List<string>();
            myFormatVer = 2;
        }
        /// <summary>
        /// ProtoMember numbers are the wire tags. Renumbering or reusing one makes previously
        /// stored data decode into the wrong property, so any new field needs a number not yet used
        /// in its class.
        /// </summary>
        [ProtoMember(1)]
        public string name { get; set; }
        [ProtoMember(2)]
        public Dictionary<string, FeedMetadata> feedmetadata { get; set; }
        [ProtoMember(3)]
        public List<string> apps { get; set; }
        /// <summary>
        /// 此資料結構版本
        /// </summary>
        [ProtoMember(4)]
        public int myFormatVer { get; set; }
    }

    /// <summary>
    /// App 資料
    /// </summary>
    [ProtoContract]
    public class AppDatas
    {
        /// <summary>
        /// App 資料 建構式
        /// </summary>
        public AppDatas()
        {
            // The nested language, dictionary and list are created up front. Code that reads an
            // AppDatas whose message omits fields 11, 12 or 25 then finds empty containers rather
            // than null.
            region = new language();
            this.metadata = new Dictionary<string, metadata>();
            dependencyData = new List<DependencyData>();
            // AppDatas stamps version 4 from its only constructor, unlike the root classes, which
            // have a separate -1 constructor.
            myFormatVer = 4;
        }
        [ProtoMember(1)]
        public string name { get; set; }
        [ProtoMember(2)]
        public string App_url { get; set; }
        [ProtoMember(3)]
        public string exe { get; set; }
        [ProtoMember(4)]
        public string install_exe { get; set; }
        [ProtoMember(5)]
        public string install_command { get; set; }
        [ProtoMember(6)]
        public string uninstall_command { get; set; }
        [ProtoMember(7)]
        public string version { get; set; }
        [ProtoMember(8)]
        public bool isExclusive { get; set; }
        [ProtoMember(9)]
        public bool isCarousel { get; set; }
        [ProtoMember(10)]
        public string product_guid { get; set; }
        [ProtoMember(11)]
        public language region { get; set; }
        [ProtoMember(12)]
        public Dictionary<string, metadata> metadata { get; set; }
        [ProtoMember(13)]
        public string category { get; set; }
        /// <summary>
        /// IsRequired makes protobuf-net write this enum even when it holds the zero value, which
        /// it would otherwise omit as a default. The same applies to launch at field 15.
        /// </summary>
        [ProtoMember(14, IsRequired = true)]
        public Application_Type type { get; set; }
        [ProtoMember(15, IsRequired = true)]
        public Launch_Type launch { get; set; }
        [ProtoMember(16)]
        public bool isRecommend { get; set; }
        [ProtoMember(17)]
        public string effective_date { get; set; }
        [ProtoMember(18)]
        public string expire_date { get; set; }
        [ProtoMember(19)]
        public bool isReboot { get; set; }
        [ProtoMember(20)]
        public string ap_aumid { get; set; }
        [ProtoMember(21)]
        public string include_series { get; set; }
        [ProtoMember(22)]
        public string exclude_series { get; set; }
        [ProtoMember(23)]
        public string include_product_type { get; set; }
        [ProtoMember(24)]
        public string exclude_product_type { get; set; }
        [ProtoMember(25)]
        public List<DependencyData> dependencyData { get; set; }
        /// <summary>
        /// 此資料結構版本
        /// </summary>
        [ProtoMember(26)]
        public int myFormatVer { get; set; }
        /// <summary>
        /// The numbers from 27 to 37 continue after field 26, the version field; none of the
        /// earlier tags is reused.
        /// </summary>
        [ProtoMember(27)]
        public string wmi_method { get; set; }
        [ProtoMember(28)]
        public string wmi_parameter { get; set; }
        [ProtoMember(29)]
        public string wmi_return_value { get; set; }
        [ProtoMember(30)]
        public string dt_version_guid { get; set; }
        [ProtoMember(31)]
        public bool dt_version_display { get; set; }
        [ProtoMember(32)]
        public string hardware_id { get; set; }
        [ProtoMember(33)]
        public bool hardware_id_display { get; set; }
        [ProtoMember(34)]
        public int sw_sys_appid { get; set; }
        [ProtoMember(35)]
        public string app_sig { get; set; }
        [ProtoMember(36)]
        public string narrator_name { get; set; }
        /// <summary>
        /// Architecture is not marked IsRequired, unlike type and launch. Its zero value is
        /// therefore left off the wire, and a reader keeps whatever the constructor left, which
        /// here is the enum default.
        /// </summary>
        [ProtoMember(37)]
        public Architecture_Type Architecture { get; set; }
    }

    /// <summary>
    /// Feed Metadata
    /// </summary>
    [ProtoContract]
    public class FeedMetadata
    {
        /// <summary>
        /// Feed Metadata 建構式
        /// </summary>
        public FeedMetadata()
        {
            // Only the version is set here; title, description, img and color stay null until
            // assigned or read.
            myFormatVer = 2;
        }
        [ProtoMember(1)]
        public string title { get; set; }
        [ProtoMember(2)]
        public string description { get; set; }
        [ProtoMember(3)]
        public string img { get; set; }
        [ProtoMember(4)]
        public string color { get; set; }
        /// <summary>
        /// 此資料結構版本
        /// </summary>
        [ProtoMember(5)]
        public int myFormatVer { get; set; }
    }

    /// <summary>
    /// 語系包含/排除列表
    /// </summary>
    [ProtoContract]
    public class language
    {
        /// <summary>
        /// 語系包含/排除列表 建構式
        /// </summary>
        public language()
        {
            // Both lists start empty, so a language read from a message without fields 1 or 2
            // still has lists that can be enumerated.
            include = new List<string>();
            exclude = new List<string>();
            myFormatVer = 2;
        }
        [ProtoMember(1)]
        public List<string> include { get; set; }
        [ProtoMember(2)]
        public List<string> exclude { get; set; }
        /// <summary>
        /// 此資料結構版本
        /// </summary>
        [ProtoMember(3)]
        public int myFormatVer { get; set; }
    }

    /// <summary>
    /// App Metadata
    /// </summary>
    [ProtoContract]
    public class metadata
    {
        /// <summary>
        /// App Metadata 建構式
        /// </summary>
        public metadata()
        {
            // Only content, e_bg, narrator and screenshots_narrator get non-null starting values.
            // Every other string property in metadata stays null unless set or read.
            content = new List<string>();
            // metadata stamps version 3, which differs from the 2 used by most sibling types.
            myFormatVer = 3;
            e_bg = string.Empty;
            narrator = string.Empty;
            screenshots_narrator = new List<string>();
        }
        [ProtoMember(1)]
        public string c_cover { get; set; }
        [ProtoMember(2)]
        public string c_text { get; set; }
        [ProtoMember(3)]
        public string c_banner { get; set; }
        [ProtoMember(4)]
        public string c_badge { get; set; }
        [ProtoMember(5)]
        public string e_tile { get; set; }
        [ProtoMember(6)]
        public string e_text { get; set; }
        [ProtoMember(7)]
        public string e_banner { get; set; }
        [ProtoMember(8)]
        public string icon { get; set; }
        [ProtoMember(9)]
        public string summary { get; set; }
        [ProtoMember(10)]
        public string description { get; set; }
        [ProtoMember(11)]
        public string vendor { get; set; }
        [ProtoMember(12)]
        public string website { get; set; }
        [ProtoMember(13)]
        public List<string> content { get; set; }
        [ProtoMember(14)]
        public string r_tile { get; set; }
        [ProtoMember(15)]
        public string EULA_url { get; set; }
        [ProtoMember(16)]
        public string privacy_policy_url { get; set; }
        [ProtoMember(17)]
        public string terms_of_service_url { get; set; }
        /// <summary>
        /// 此資料結構版本
        /// </summary>
        [ProtoMember(18)]
        public int myFormatVer { get; set; }
        [ProtoMember(19)]
        public string e_bg { get; set; }
        [ProtoMember(20)]
        public string narrator { get; set; }
        [ProtoMember(21)]
        public List<string> screenshots_narrator { get; set; }
    }

    /// <summary>
    /// 相依套件資料
    /// </summary>
    [ProtoContract]
    public class DependencyData
    {
        /// <summary>
        /// 相依套件資料 建構式
        /// </summary>
        public DependencyData()
        {
            // Every string starts as an empty string and type starts as DESKTOP_APP, so a fresh
            // DependencyData has no null strings.
            name = "";
            atDashBoard = false;
            version = "";
            type = Application_Type.DESKTOP_APP;
            id = "";
            installedFile = "";
            installCmd = "";
            unInstallCmd = "";
            installPackage = "";
            // pid starts at -1 rather than 0. A non-zero value is written to the wire, so a
            // dependency that was never given a pid still carries -1 when read back.
            pid = -1;
            myFormatVer = 2;
        }
        [ProtoMember(1)]
        public string name { get; set; }
        [ProtoMember(2)]
        public bool atDashBoard { get; set; }
        [ProtoMember(3)]
        public string version { get; set; }
        [ProtoMember(4)]
        public Application_Type type { get; set; }
        [ProtoMember(5)]
        public string id { get; set; }
        [ProtoMember(6)]
        public string installedFile { get; set; }
        [ProtoMember(7)]
        public string installCmd { get; set; }
        [ProtoMember(8)]
        public string unInstallCmd { get; set; }
        [ProtoMember(9)]
        public string installPackage { get; set; }
        [ProtoMember(10)]
        public int pid { get; set; }
        /// <summary>
        /// 此資料結構版本
        /// </summary>
        [ProtoMember(11)]
        public int myFormatVer { get; set; }
    }

    /// <summary>
    /// Pro 檔案資訊
    /// </summary>
    [ProtoContract]
    public class ProFileInfo
    {
        /// <summary>
        /// Pro 檔案資訊 建構式
        /// </summary>
        public ProFileInfo()
        {
            // Md5sum stays null until it is assigned, as do ShortPath and GenerateDate.
            myFormatVer = 2;
        }
        [ProtoMember(1)]
        public string ShortPath { get; set; }
        [ProtoMember(2)]
        public string GenerateDate { get; set; }
        [ProtoMember(3)]
        public byte[] Md5sum { get; set; }
        /// <summary>
        /// 此資料結構版本
        /// </summary>
        [ProtoMember(4)]
        public int myFormatVer { get; set; }
    }

    /// <summary>
    /// Pro 檔案索引表
    /// </summary>
    [ProtoContract]
    public class ProIndexTable
    {
        /// <summary>
        /// Pro 檔案索引表 建構式
        /// </summary>
        public void ProIndexTable_base()
        {
            // This method works like ProductFeeds_base. Both constructors call it so the two lists
            // are never null and TableGenerateDate starts as an empty string.
            ReleaseProList = new List<ProFileInfo>();
            DebugProList = new List<ProFileInfo>();
            TableGenerateDate = string.Empty;
        }
        /// <summary>
        /// Pro 檔案索引表 建構式
        /// </summary>
        public ProIndexTable()
        {
            ProIndexTable_base();
            // The parameterless constructor, which protobuf-net uses when reading, sets both
            // version fields to -1. Either one stays -1 if its field is absent from the stream.
            myFormatVer = -1;
            ProDataSetGlobalFormatVer = -1;
        }
        /// <summary>
        /// Pro 檔案索引表 建構式(用於序列化)
        /// </summary>
        /// <param name="forSerialize"></param>
        public ProIndexTable(int forSerialize)
        {
            ProIndexTable_base();
            // As with ProductFeeds, the argument value is ignored, and both version fields are
            // stamped 2.
            myFormatVer = 2;
            ProDataSetGlobalFormatVer = 2;
        }
        [ProtoMember(1)]
        public List<ProFileInfo> ReleaseProList { get; set; }
        [ProtoMember(2)]
        public List<ProFileInfo> DebugProList { get; set; }
        [ProtoMember(3)]
        public string TableGenerateDate { get; set; }
        /// <summary>
        /// 此資料結構版本
        /// </summary>
        [ProtoMember(4)]
        public int myFormatVer { get; set; }
        /// <summary>
        /// ProDataSetGlobalFormatVer is a second version number carried alongside myFormatVer. The
        /// constructors here always set the two to the same value, -1 or 2.
        /// </summary>
        [ProtoMember(5)]
        public int ProDataSetGlobalFormatVer { get; set; }
    }
}
