using System;
using System.Collections.Generic;
//===============================for protobuf====================================
using ProtoBuf;

//===============================for protobuf====================================

namespace GiftBox.WebAPI.Models
{
    #region SW_Report_GiftBox_ProtoBufClass

    #region Client Data Type
    /// <summary>
    /// Gift Box Server Rrport Data
    /// </summary>
    [ProtoContract]
    public class GiftBoxServerReportData
    {
        /// <summary>
        /// Client IP
        /// </summary>
        [ProtoMember(1)]
        public string Server_ClientIP { get; set; }
        /// <summary>
        /// [Server Side] Information for Traceability
        /// </summary>
        [ProtoMember(2)]
        public string Server_RequestUri { get; set; }
        /// <summary>
        /// Request Content-Type
        /// </summary>
        [ProtoMember(3)]
        public string Server_ContentType { get; set; }
        /// <summary>
        /// [Server Side] DateTime
        /// </summary>
        [ProtoMember(4)]
        public DateTime Server_utcDateTime { get; set; }

        //=================================================================
        /// <summary>
        /// Client Raw Report Data
        /// </summary>
        [ProtoMember(5)]
        public GiftBoxClientReportData Client_ReportData { get; set; }

        /// <summary>
        /// Gift Box Server Rrport Data 結構版本
        /// </summary>
        [ProtoMember(6)]
        public int myFormatVer { get; set; }

        /// <summary>
        /// Gift Box Server Rrport Data 建構式
        /// </summary>
        public GiftBoxServerReportData()
        {
            // No parameterless/int split here. Every instance, sent or received, starts at version
            // 2, and a received value replaces it only when field 6 is present.
            myFormatVer = 2;
        }
    }
    /// <summary>
    /// GiftBox 用戶端事件
    /// </summary>
    [ProtoContract]
    public class GiftBoxClientEvent
    {
        /// <summary>
        /// 事件主题 APP or Web
        /// </summary>
        [ProtoMember(1)]
        public GBApp_Subjects EventSubject { get; set; }
        /// <summary>
        /// 事件分類 [內容推薦/LivUpdate/MyBriveria/Branding/SysBundle/Utility/GamingHub]
        /// </summary>
        [ProtoMember(2)]
        public string EventCatalog { get; set; }
        /// <summary>
        /// APP ID
        /// </summary>
        [ProtoMember(3)]
        public int EventAppID { get; set; }
        /// <summary>
        /// 事件型態 點擊 or 曝光
        /// </summary>
        [ProtoMember(4)]
        public GBApp_Actions EventAction { get; set; }
        /// <summary>
        /// 主頁 or 應用頁面
        /// </summary>
        [ProtoMember(5)]
        public GBApp_Pages EventPage { get; set; }
        /// <summary>
        /// 事件次數
        /// </summary>
        [ProtoMember(6)]
        public int EventCount { get; set; }
        /// <summary>
        /// 此資料結構版本
        /// </summary>
        [ProtoMember(7)]
        public int myFormatVer { get; set; }
        
        /// <summary>
        /// GiftBox 用戶端事件 建構式
        /// </summary>
        public GiftBoxClientEvent()
        {
            // Starts at version 2. A payload that includes field 7 replaces it.
            myFormatVer = 2;
        }

    }
    /// <summary>
    /// 帳戶事件紀錄
    /// </summary>
    [ProtoContract]
    public class GiftBoxAccountEvents
    {
        /// <summary>
        /// 帳戶資訊 BRIVERIA_CUS_ID
        /// </summary>
        [ProtoMember(1)]
        public string BRIVERIA_CUS_ID { get; set; }
        /// <summary>
        /// 事件清單
        /// </summary>
        [ProtoMember(2)]
        public List<GiftBoxClientEvent> Client_Events { get; set; }
        /// <summary>
        /// 此資料結構版本
        /// </summary>
        [ProtoMember(3)]
        public int myFormatVer { get; set; }
        /// <summary>
        /// 帳戶事件紀錄 建構式
        /// </summary>
        public GiftBoxAccountEvents()
        {
            // Created up front so that deserialized events are appended to an empty list and
            // callers never see null.
            Client_Events = new List<GiftBoxClientEvent>();
            myFormatVer = 2;
        }
    }
    /// <summary>
    /// Gift Box Client Report Data
    /// </summary>
    [ProtoContract]
    public class GiftBoxClientReportData
    {
        #region Protocol Version 1.0
        /// <summary>
        /// tracking ID of a sweet client request flow
        /// </summary>
        [ProtoMember(1)]
        public string Track_ID { get; set; }
        /// <summary>
        /// protocol version
        /// </summary>
        [ProtoMember(2)]
        public string Track_ProtocolVer { get; set; }
        /// <summary>
        /// tracking ID serial count , for multithread request
        /// </summary>
        [ProtoMember(3)]
        public long Track_Serial_Count { get; set; }
        /// <summary>
        /// [Client Side] client send DateTimeUTC
        /// </summary>
        [ProtoMember(4)]
        public DateTime Client_utcDateTime { get; set; }
        /// <summary>
        /// Client Region
        /// </summary>
        [ProtoMember(5)]
        public string Client_Region { get; set; }
        /// <summary>
        /// Gift Box interface Language
        /// </summary>
        [ProtoMember(6)]
        public string Client_Language { get; set; }
        /// <summary>
        /// Client's Device ID
        /// </summary>
        [ProtoMember(7)]
        public string Client_DeviceID { get; set; }
        /// <summary>
        /// [Client Side] ModelName
        /// </summary>
        [ProtoMember(8)]
        public string Client_DeviceModel { get; set; }
        /// <summary>
        /// [Client Side] 產品型號
        /// </summary>
        [ProtoMember(9)]
        public int Client_DeviceProductType { get; set; }

        /// <summary>
        /// [Client Side] Caller App Name
        /// </summary>
        [ProtoMember(10)]
        public string Client_CallerAppName { get; set; }
        /// <summary>
        /// [Client Side] Caller App Version
        /// </summary>
        [ProtoMember(11)]
        public string Client_CallerAppVersion { get; set; }
        /// <summary>
        /// [Client Side] Caller Service Version
        /// </summary>
        [ProtoMember(12)]
        public string Client_CallerServiceVersion { get; set; }
        /// <summary>
        /// [Client Side] Client OS Version
        /// </summary>
        [ProtoMember(13)]
        public string Client_CallerOSVersion { get; set; }
        //============================================================
        /// <summary>
        /// 帳戶事件清單
        /// </summary>
        [ProtoMember(14)]
        public List<GiftBoxAccountEvents> Client_AccountEvents { get; set; }

        /// <summary>
        /// Client Raw Report Data 結構版本
        /// </summary>
        [ProtoMember(15)]
        public int myFormatVer { get; set; }

        //----------------v2------------------

        /// <summary>
        /// Device's UUID
        /// 可能有使用者更改設定 序號或 UUID
        /// 有些機種只有給SN
        /// </summary>
        [ProtoMember(16)]
        public string Client_DeviceUUID { get; set; }

        //----------------v3------------------

        /// <summary>
        /// Manufacturing Date
        /// </summary>
        [ProtoMember(17)]
        public DateTime Client_ManufacturingDate { get; set; }

        /// <summary>
        /// Windows Account
        /// </summary>
        [ProtoMember(18)]
        public string Client_WindowsAccount { get; set; }

        /// <summary>
        /// Gift Box Client Report Data 建構式
        /// </summary>
        public void GiftBoxClientReportData_base()
        {
            // The parameterless and serializing constructors both share these defaults. Only the
            // version number differs between them.
            Client_AccountEvents = new List<GiftBoxAccountEvents>();

            // 1900-01-01 stands for "unknown", the same as the device-side records.
            Client_ManufacturingDate = new DateTime(1900, 1, 1);
            Client_DeviceID = string.Empty;
            Client_DeviceUUID = string.Empty;
            // Region defaults to the literal "n/a" instead of an empty string. Filters on region
            // must treat "n/a" as unset.
            Client_Region = "n/a";
            Client_DeviceModel = string.Empty;
            Client_DeviceProductType = 0;
            Client_WindowsAccount = string.Empty;
        }
        /// <summary>
        /// Gift Box Client Report Data 建構式
        /// </summary>
        public GiftBoxClientReportData()
        {
            // This constructor runs on deserialization. -1 remains only when the client omitted
            // field 15.
            GiftBoxClientReportData_base();
            myFormatVer = -1;
        }
        /// <summary>
        /// Gift Box Client Report Data 建構式(用於序列化)
        /// </summary>
        /// <param name="forSerialize"></param>
        public GiftBoxClientReportData(int forSerialize)
        {
            // Version 3 covers Client_DeviceUUID (16, v2) and the manufacturing date and account
            // fields (17 and 18, v3).
            GiftBoxClientReportData_base();
            myFormatVer = 3;
        }

        #endregion
    }
    #endregion

    #region Server Data Type
    /// <summary>
    /// AsyncDeviceSerialRecord 向NB Server更新之檔案交換格式
    /// </summary>
    [ProtoContract]
    public class ChangeItemInfo
    {
        /// <summary>
        /// ASUS帳戶
        /// </summary>
        [ProtoMember(1)]
        public string ASUSID { get; set; }
        /// <summary>
        /// 機器ID
        /// </summary>
        [ProtoMember(2)]
        public string DeviceID { get; set; }
        /// <summary>
        /// 最後更新時間 (如果比較檔的時間比當前時間新則更新)
        /// </summary>
        [ProtoMember(3)]
        public string LastUpdateTime { get; set; }
        /// <summary>
        /// Model Name
        /// </summary>
        [ProtoMember(4)]
        public string ModelName { get; set; }
        /// <summary>
        /// 伺服器需要新增的應用程式列表(用於存放每台User Normal的差異)
        /// </summary>
        [ProtoMember(5)]
        public List<string> InstalledAppList { get; internal set; }
        /// <summary>
        /// 伺服器需要移除的應用程式列表
        /// </summary>
        [ProtoMember(6)]
        public List<string> RemovedAppList { get; internal set; }
        /// <summary>
        /// 安裝記錄列表(用於存放新裝置的資訊)
        /// </summary>
        [ProtoMember(7)]
        public List<AppInstallLog> AppList { get; internal set; }

        /// <summary>
        /// AsyncDeviceSerialRecord 向NB Server更新之檔案交換格式 建構式
        /// </summary>
        public ChangeItemInfo()
        {
            // Unlike ASUSIDHistoryUpdateData, the identifiers here are strings and start empty
            // rather than null.
            DeviceID = ModelName = ASUSID = string.Empty;
            // This holds the creation time as a culture-formatted string. The member's doc says
            // the newer time wins, so the format must be parseable by whoever compares it.
            LastUpdateTime = System.DateTime.UtcNow.ToString();
            InstalledAppList = new List<string>();
            RemovedAppList = new List<string>();
            // The setters are internal, so these lists must exist before callers add to them.
            AppList = new List<AppInstallLog>();
        }

    }
    #endregion

    #endregion

    #region UWP Legacy Data Class 

    /// <summary>
    /// GBWindow's Access Data
    /// </summary>
    [ProtoContract]
    public class GBAccessData
    {
        /// <summary>
        /// GiftBox Windows PackageFullName And Version
        /// </summary>
        [ProtoMember(1)]
        public string UWPGUID { get; set; }
        /// <summary>
        /// Event ID
        /// </summary>
        [ProtoMember(2)]
        public int Event { get; set; }
        /// <summary>
        /// Access Time
        /// </summary>
        [ProtoMember(3)]
        public DateTime AccessTime { get; set; }
        /// <summary>
        /// GBWindow's Version
        /// </summary>
        [ProtoMember(4)]
        public string UWPVersion { get; set; }

        /// <summary>
        /// GiftBox's Access Data 結構版本
        /// </summary>
        [ProtoMember(5)]
        public int myFormatVer { get; set; }
        /// <summary>
        /// GiftBox's Access Data 建構式
        /// </summary>
        public void GBAccessData_base()
        {
            UWPGUID = string.Empty;
            // Event -1 together with AccessTime 1900-01-02 marks an entry that was never filled
            // in.
            Event = -1;
            // This uses the 2nd of January, not the 1st like the other records. Code that checks
            // for "unset" must match this exact value.
            AccessTime = new DateTime(1900, 1, 2);
            UWPVersion = string.Empty;
        }
        /// <summary>
        /// GiftBox's Access Data 建構式
        /// </summary>
        public GBAccessData()
        {
            // This constructor runs on deserialization. myFormatVer stays -1 only when field 5 is
            // absent.
            GBAccessData_base();
            myFormatVer = -1;
        }
        /// <summary>
        /// GiftBox's Access Data 建構式(用於序列化)
        /// </summary>
        /// <param name="forSerialize"></param>
        public GBAccessData(int forSerialize)
        {
            // Outgoing access data is version 1.
            GBAccessData_base();
            myFormatVer = 1;
        }
    }

    #endregion
}
