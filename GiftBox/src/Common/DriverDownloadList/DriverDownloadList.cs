/*
 * Defines the serializable request and reply shapes for model OS lists and driver downloads. The
 * two request types carry a language and a model name. OSListInfo and DriverDownloadList hold the
 * lists that come back, and each FileListData entry points to a FileTypeData category through a
 * shared t_id and carries its own hardware ids. Every member uses EmitDefaultValue = false, so
 * nulls, zeros and false are left out when written. Order fixes the sequence in which members are
 * written.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace GiftBox.Common.DriverDownloadList
{

    /// <summary>
    /// OSListData
    /// </summary>
    [DataContract]
    public class OSListData
    {
        /// <summary>
        /// Every field here is a string, priority included, so comparing priority as text would put
        /// "10" before "9". A null field is omitted when written.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public string os_id;
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public string os_name;
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public string priority;
    }

    /// <summary>
    /// Result of an OS list query: the list of OS entries plus a status code.
    /// </summary>
    [DataContract]
    public class OSListInfo
    {
        /// <summary>
        /// The DataContract serializers do not run constructors when reading. A reply that lacks
        /// OSList therefore leaves it null rather than empty.
        /// </summary>
        public OSListInfo()
        {
            this.OSList = new List<OSListData>();
            // 0 is the default int value, so a ResultCode of 0 is left out of the written data
            // entirely.
            this.ResultCode = 0;
        }

        /// <summary>
        /// 機種OS清單
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public List<OSListData> OSList
        {
            get;
            set;
        }

        /// <summary>
        /// 回傳狀態代碼
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public int ResultCode
        {
            get;
            set;
        }

    }

    /// <summary>
    /// DriverList轉入WPF時，大清單會過大，需拆解。
    /// </summary>
    [DataContract]
    public class HardwareInfo
    {

        /// <summary>
        /// Each entry holds a single hardware id, and FileListData collects these entries in
        /// HardwareInfoList.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public string hardwareid { get; set; }
    }


    /// <summary>
    /// 驅動程式類別清單
    /// </summary>
    [DataContract]
    public class FileTypeData
    {
        /// <summary>
        /// Type Id
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public string t_id { get; set; }

        /// <summary>
        /// Type Name
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public string t_name { get; set; }

        /// <summary>
        /// Type 數量
        /// </summary>
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public string t_count { get; set; }
    }

    /// <summary>
    /// 驅動程式列表
    /// </summary>
    [DataContract]
    public class FileListData
    {
        public FileListData()
        {
            // An empty list is not the default value, since only null is. It is therefore still
            // written, as an empty collection.
            HardwareInfoList = new List<HardwareInfo>();
        }
        /// <summary>
        /// Type Id
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public string t_id { get; set; }

        /// <summary>
        /// 驅動程式版本
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public string version { get; set; }

        /// <summary>
        /// 驅動程式標題
        /// </summary>
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public string title { get; set; }

        /// <summary>
        /// 驅動程式說明
        /// </summary>
        [DataMember(Order = 4, EmitDefaultValue = false)]
        public string description { get; set; }

        /// <summary>
        /// 驅動程式檔案大小
        /// </summary>
        [DataMember(Order = 5, EmitDefaultValue = false)]
        public string f_size { get; set; }

        /// <summary>
        /// 驅動程式檔案原始大小
        /// </summary>
        [DataMember(Order = 6, EmitDefaultValue = false)]
        public string f_size_ori { get; set; }

        /// <summary>
        /// 驅動程式發布日期
        /// </summary>
        [DataMember(Order = 7, EmitDefaultValue = false)]
        public string r_date { get; set; }

        /// <summary>
        /// 驅動程式下載位置 (中國)
        /// </summary>
        [DataMember(Order = 8, EmitDefaultValue = false)]
        public string f_pos_cn { get; set; }

        /// <summary>
        /// 驅動程式下載位置 (Global)
        /// </summary>
        [DataMember(Order = 9, EmitDefaultValue = false)]
        public string f_pos_gl { get; set; }

        /// <summary>
        /// Holds this entry's hardware ids, one per HardwareInfo. t_id above links the entry to the
        /// FileTypeData with the same t_id.
        /// </summary>
        [DataMember(Order = 10, EmitDefaultValue = false)]
        public List<HardwareInfo> HardwareInfoList { get; set; }
    }




    /// <summary>
    /// Full driver list reply: categories in FileType, drivers in FileList, a count, and a return
    /// code with a message.
    /// </summary>
    [DataContract]
    public class DriverDownloadList
    {
        public DriverDownloadList()
        {
            FileType = new List<FileTypeData>();
            FileList = new List<FileListData>();

            // DataAmount is a separate field and is not computed from FileList.Count here. Both it
            // and ReturnCode start at 0, so neither is written until it is set to something else.
            this.DataAmount = 0;
            this.ReturnCode = 0;
        }

        /// <summary>
        /// 驅動程式類別清單
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public List<FileTypeData> FileType { get; set; }

        /// <summary>
        /// 驅動程式清單
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public List<FileListData> FileList { get; set; }

        /// <summary>
        /// 清單資料數量
        /// </summary>
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public int DataAmount { get; set; }

        /// <summary>
        /// 回傳狀態代碼
        /// </summary>
        [DataMember(Order = 4, EmitDefaultValue = false)]
        public int ReturnCode { get; set; }

        /// <summary>
        /// 回傳狀態訊息
        /// </summary>
        [DataMember(Order = 5, EmitDefaultValue = false)]
        public string ReturnMsg { get; set; }
    }

    /// <summary>
    /// 取得驅動列表需輸入的字串
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class GetDriverListRequest
    {
        /// <summary>
        /// Defaults are oid 0, language "en", model "default" and the filter off. Because 0 and
        /// false are default values, a fresh request writes only ln and modelname.
        /// </summary>
        public GetDriverListRequest()
        {
            this.oid = 0;
            this.ln = "en";
            this.modelname = "default";
            enable_update_fileter = false;
        }
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public int oid;

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public string ln;

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public string modelname;
        /// <summary>
        /// A property rather than a field like the other members. Both kinds are serialized because
        /// each carries DataMember.
        /// </summary>
        [DataMember(Order = 4, EmitDefaultValue = false)]
        public bool enable_update_fileter { get; set; }
    }

    /// <summary>
    /// 取得所有 OS 清單需輸入的字串
    /// </summary>
    [DataContract]
    public class GetOSListRequest
    {
        public GetOSListRequest()
        {
            this.ln = "en";
            // The model defaults to "-" here, while GetDriverListRequest uses "default".
            this.modelname = "-";
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public string ln;

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public string modelname;
    }

    /// <summary>
    /// Pair of download paths for the same two regions as f_pos_gl and f_pos_cn in FileListData.
    /// </summary>
    [DataContract]
    public class DownloadUrl
    {
        /// <summary>
        /// 取得 Global 下載路徑
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public string Global { get; set; }

        /// <summary>
        /// 取得 China 下載路徑
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public string China { get; set; }

    }


}
