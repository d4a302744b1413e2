using System;
using System.Collections.Generic;
//===============================for protobuf====================================
using ProtoBuf;

//===============================for protobuf====================================

namespace GiftBox.WebAPI.Models
{
    /// <summary>
    /// 比較資料交換物件
    /// </summary>
    [ProtoContract]
    public class ASUSIDHistoryUpdateData
    {
        /// <summary>
        /// ASUS帳戶
        /// </summary>
        [ProtoMember(1)]
        public byte[] ASUSID { get; set; }
        /// <summary>
        /// 機器ID
        /// </summary>
        [ProtoMember(2)]
        public byte[] DeviceID { get; set; }
        /// <summary>
        /// 最後更新時間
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
        /// 交易燒錄
        /// </summary>
        [ProtoMember(8)]
        public byte[] Key { get; set; }

        /// <summary>
        /// 交易燒錄
        /// </summary>
        [ProtoMember(9)]
        public byte[] Code { get; set; }
        /// <summary>
        /// 產品型號
        /// </summary>
        [ProtoMember(10)]
        public int ProductType { get; set; }

        /// <summary>
        /// 結構版本
        /// </summary>
        [ProtoMember(11)]
        public int myFormatVer { get; set; }

        //----------------v2------------------

        /// <summary>
        /// Device's UUID
        /// 可能有使用者更改設定 序號或 UUID
        /// 有些機種只有給SN
        /// </summary>
        [ProtoMember(12)]
        public string DeviceUUID { get; set; }

        //----------------v3------------------

        /// <summary>
        /// Manufacturing Date
        /// </summary>
        [ProtoMember(13)]
        public DateTime ManufacturingDate { get; set; }

        /// <summary>
        /// Windows Account
        /// </summary>
        [ProtoMember(14)]
        public string WindowsAccount { get; set; }

        /// <summary>
        /// 比較資料交換物件 建構式
        /// </summary>
        public void ASUSIDHistoryUpdateData_base()
        {
            // Both byte-array identifiers start as null, not empty. Callers must set them before
            // serializing, and readers must expect null when the payload omits fields 1 and 2.
            ASUSID = DeviceID = null;
            ModelName = string.Empty;
            // Formatted with the current culture's default pattern. Any parsing or comparison of
            // this string has to use the same culture.
            LastUpdateTime = System.DateTime.UtcNow.ToString();
            // The list setters are internal, so outside code fills these lists instead of
            // replacing them. That is why they are created here.
            InstalledAppList = new List<string>();
            RemovedAppList = new List<string>();
            ProductType = 0;
            AppList = new List<AppInstallLog>();
            DeviceUUID = string.Empty;

            //V3
            ManufacturingDate = new DateTime(1900, 1, 1);
            WindowsAccount = string.Empty;
        }

        /// <summary>
        /// 比較資料交換物件 建構式
        /// </summary>
        public ASUSIDHistoryUpdateData()
        {
            // This constructor runs on deserialization. myFormatVer stays -1 only when field 11 is
            // absent from the payload.
            ASUSIDHistoryUpdateData_base();
            myFormatVer = -1;
        }
        /// <summary>
        /// 比較資料交換物件 建構式(用於序列化)
        /// </summary>
        /// <param name="forSerialize"></param>
        public ASUSIDHistoryUpdateData(int forSerialize)
        {
            // Version 3 matches the v3 block (fields 13 and 14). Fields 12 and up belong to v2 and
            // v3, so a reader that sees a lower version should not rely on them.
            ASUSIDHistoryUpdateData_base();
            myFormatVer = 3;
        }
    }
}
