using System.Collections.Generic;
//===============================for protobuf====================================
using ProtoBuf;

//===============================for protobuf====================================

namespace GiftBox.WebAPI.Models
{
	#region ServerSide ASUSID History 


	/// <summary>
	/// Server端裝置紀錄(使用於ServerASUSIDHistory)
	/// </summary>
	[ProtoContract]
	public class ServerDeviceHistory
	{
        /// <summary>
        /// BRIVERIA DID
        /// </summary>
        [ProtoMember(1)]
		public string DeviceID { get; set; }

        /// <summary>
        /// Model Name
        /// </summary>
        [ProtoMember(2)]
		public string ModelName { get; set; }

        /// <summary>
        /// 裝置狀態最後更新時間
        /// </summary>
        [ProtoMember(3)]
		public string LastUpdateTime { get; set; }

        /// <summary>
        /// 此Device已安裝的App列表(AppGuidList)
        /// </summary>
        [ProtoMember(4)]
		public List<string> AppGuidList { get; set; }

        /// <summary>
        /// Model Series
        /// </summary>
        [ProtoMember(5)]
		public string Series { get; set; }
		/// <summary>
		/// 產品型號
		/// </summary>
		[ProtoMember(6)]
		public int ProductType { get; set; }
		/// <summary>
		/// 此資料結構版本
		/// </summary>
		[ProtoMember(7)]
		public int myFormatVer { get; set; }

		//----------------v2------------------

		/// <summary>
		/// Device's UUID
		/// 可能有使用者更改設定 序號或 UUID
		/// 有些機種只有給SN
		/// </summary>
		[ProtoMember(8)]
		public string DeviceUUID { get; set; }


		/// <summary>
		/// 裝置紀錄
		/// </summary>
		public ServerDeviceHistory()
		{
			// Every string starts empty rather than null. LastUpdateTime is also empty here,
			// unlike the exchange objects, which stamp the current time.
			DeviceID = string.Empty;
			ModelName = string.Empty;
			LastUpdateTime = string.Empty;
			Series = string.Empty;
			ProductType = 0;
			// A fresh list so that deserialized app GUIDs are appended to an empty collection.
			AppGuidList = new List<string>();
			// There is no -1 default here. A payload without field 7 still reads as version 3, so
			// an absent version can't be told apart from a current one.
			myFormatVer = 3;
			DeviceUUID = string.Empty;
		}

    }
    /// <summary>
    /// Server端記錄類別 透過這個系統管理服務將數據交換至Database(ProtoBuf結構)儲存
    /// </summary>
    [ProtoContract]
	public class ServerASUSIDHistory
	{
		/// <summary>
		/// Server端AccountID索引號
		/// </summary>
		[ProtoMember(1)]
		public string ASUSID{ get; set; }

		/// <summary>
		/// 所有Server端裝置紀錄
		/// </summary>
		[ProtoMember(2)]
		public List<ServerDeviceHistory> DeviceRecordList { get; set; }

		/// <summary>
		/// 已執行任務App資料集合
		/// </summary>
		[ProtoMember(3)]
		public Dictionary<string, GiftBox.Backend.ProtoBufSerializer.AppDatas> AppRecordList { get; set; }

		/// <summary>
		/// Server端記錄類別 此資料結構版本
		/// </summary>
		[ProtoMember(4)]
		public int myFormatVer { get; set; }

		/// <summary>
		/// 初始化Server端記錄類別
		/// </summary>
		public void ServerASUSIDHistory_base()
		{
			// Shared by both constructors. Only the version number differs between them.
			ASUSID = string.Empty;
			DeviceRecordList = new List<ServerDeviceHistory>();
            // Keys are strings and values are the feed-side AppDatas type, so this record depends
            // on the ProductFeeds contract staying compatible.
            AppRecordList = new Dictionary<string, GiftBox.Backend.ProtoBufSerializer.AppDatas>();
        }

		/// <summary>
		/// Server端記錄類別
		/// </summary>
		public ServerASUSIDHistory()
		{
			// This constructor runs on deserialization. -1 remains only when field 4 is missing.
			ServerASUSIDHistory_base();
			myFormatVer = -1;
		}

		/// <summary>
		/// Server端記錄類別(用於序列化)
		/// </summary>
		/// <param name="forSerialize"></param>
		public ServerASUSIDHistory(int forSerialize)
		{
			// Records written by the server are version 2.
			ServerASUSIDHistory_base();
			myFormatVer = 2;
		}

    }

	#endregion
}
