using System;
using System.Collections.Generic;
//===============================for protobuf====================================
using ProtoBuf;
//===============================for protobuf====================================

namespace GiftBox.WebAPI.Models
{
	/// <summary>
	/// 應用程式安裝記錄類別
	/// </summary>
	[ProtoContract]
	public class AppInstallLog
	{
		/// <summary>
		/// 應用程式專案guid
		/// </summary>
		[ProtoMember(1)]
		public string AppGUID { get; set; }
		/// <summary>
		/// 安裝成功日期
		/// </summary>
		[ProtoMember(2)]
		public string InstallSuccessDate { get; set; }
		/// <summary>
		/// 此資料結構版本
		/// </summary>
		[ProtoMember(3)]
		public int myFormatVer { get; set; }
		/// <summary>
		/// 應用程式安裝記錄類別
		/// </summary>
		public AppInstallLog()
		{
			// Empty strings rather than null, so a log built in code can be serialized or compared
			// without null checks.
			AppGUID = string.Empty;
			InstallSuccessDate = string.Empty;
			// Stamps the current layout version. protobuf-net runs this constructor before it
			// reads, so a payload that carries field 3 overwrites the 2.
			myFormatVer = 2;
		}
	}
	/// <summary>
	/// 應用程式安裝記錄 列表類別
	/// </summary>
	[ProtoContract]
	public class AppInstallRecordList
	{
		/// <summary>
		/// 安裝列表
		/// </summary>
		[ProtoMember(1)]
		public List<AppInstallLog> AppList { get; set; }
		/// <summary>
		/// Machine Model
		/// </summary>
		[ProtoMember(2)]
		public string ModelName { get; set; }
        /// <summary>
        /// 交易燒錄
        /// </summary>
        [ProtoMember(3)]
        public byte[] Key { get; set; }

        /// <summary>
        /// 交易燒錄
        /// </summary>
        [ProtoMember(4)]
        public byte[] Code { get; set; }
        /// <summary>
        /// Device's serial number
        /// </summary>
        [ProtoMember(5)]
		public string DeviceSN { get; set; }
		/// <summary>
		/// 此資料結構版本
		/// </summary>
		[ProtoMember(6)]
		public int myFormatVer { get; set; }
		/// <summary>
		/// Device's UUID
		/// 可能有使用者更改設定 序號或 UUID
		/// 有些機種只有給SN
		/// </summary>
		[ProtoMember(7)]
		public string DeviceUUID { get; set; }
		/// <summary>
		/// Product Type
		/// </summary>
		[ProtoMember(8)]
		public int ProductType { get; set; }
        /// <summary>
        /// Manufacturing Date
        /// </summary>
        [ProtoMember(9)]
        public DateTime ManufacturingDate { get; set; }

        /// <summary>
        /// Windows Account
        /// </summary>
        [ProtoMember(10)]
        public string WindowsAccount { get; set; }
		/// <summary>
		/// 安裝成功記錄列表 建構式
		/// </summary>
		public void AppInstallRecordList_base()
		{
			// protobuf-net adds incoming items to the list that is already here. A freshly built
			// list is what keeps deserialized entries from stacking onto old ones.
			AppList = new List<AppInstallLog>();
			DeviceSN = string.Empty;
            DeviceUUID = string.Empty;
			ModelName = string.Empty;
			ProductType = 0;
            // 1900-01-01 is the "unknown" date. Readers should compare against it, not against
            // DateTime.MinValue.
            ManufacturingDate = new DateTime(1900, 1, 1);
            WindowsAccount = string.Empty;
		}
		/// <summary>
		/// 安裝成功記錄列表 建構式
		/// </summary>
		public AppInstallRecordList()
		{
			// The parameterless constructor is the one protobuf-net calls when reading. Its -1
			// survives only when the payload has no field 6, which marks the data as carrying no
			// version.
			AppInstallRecordList_base();
			myFormatVer = -1;
		}
		/// <summary>
		/// 安裝成功記錄列表 建構式(用於序列化)
		/// </summary>
		/// <param name="forSerialize"></param>
		public AppInstallRecordList(int forSerialize)
		{
			// Use this overload when building an object to send. It stamps version 3, which covers
			// the fields up to WindowsAccount (10). Raise it whenever a member is added.
			AppInstallRecordList_base();
			myFormatVer = 3;
		}
	}
}
