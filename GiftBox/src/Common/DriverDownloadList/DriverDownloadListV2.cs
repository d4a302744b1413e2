/*
 * Defines data contracts for a V2 driver download list response. DriverDownloadListV2 wraps a
 * ResultData whose Obj list holds FileObject groups, and each group holds FileObjectData entries,
 * each with a DownloadUrl and a HardwareInfo list. DataMember Order fixes the serialized member
 * order, and EmitDefaultValue = false leaves out nulls and zero numbers. FileObjectData also has
 * properties without DataMember that are kept only in memory. CPU name contracts and
 * DeviceInstanceList, a list of device id, driver version and driver date strings, follow the same
 * pattern.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GiftBox.Common.DriverDownloadList
{
    //v2 new contract
    [DataContract]
    public class FileObjectData
    {
        /// <summary>
        /// Creates empty DownloadUrl and HardwareInfoList objects so a newly constructed entry has
        /// no null collections; the target id and version start as empty strings rather than null.
        /// </summary>
        public FileObjectData()
        {
            DownloadUrl = new DownloadUrl();
            HardwareInfoList = new List<HardwareInfo>();

            TargetDeviceID = "";
            TargetDeviceDriverVersion = "";
            TargetCanUpdate = false;
        }

        ~FileObjectData()
        {
            if (this.DownloadUrl != null)
                this.DownloadUrl = null;

            if (HardwareInfoList != null)
            {
                HardwareInfoList = null;
            }
        }

        /// <summary>
        /// Order 1 to 11 sets the serialized sequence; because EmitDefaultValue is false, a null
        /// string here is left out of the output instead of being written as null.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public string Id { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public string Version { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public string Title { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public string Description { get; set; }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public string FileSize { get; set; }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        public string ReleaseDate { get; set; }

        /// <summary>
        /// Because this is a uint with EmitDefaultValue false, an IsRelease of 0 is left out of the
        /// output, so reading an omitted member and reading 0 give the same result.
        /// </summary>
        [DataMember(Order = 7, EmitDefaultValue = false)]
        public uint IsRelease { get; set; }

        [DataMember(Order = 8, EmitDefaultValue = false)]
        public string PosType { get; set; }

        [DataMember(Order = 9, EmitDefaultValue = false)]
        public DownloadUrl DownloadUrl { get; set; }

        /// <summary>
        /// The list is created in the constructor, so an empty list rather than null is what a
        /// newly constructed entry holds.
        /// </summary>
        [DataMember(Order = 10, EmitDefaultValue = false)]
        public List<HardwareInfo> HardwareInfoList { get; set; }

        [DataMember(Order = 11, EmitDefaultValue = false)]
        public string INFDate { get; set; }

        /// <summary>
        /// These six properties carry no DataMember and are not serialized. Until they are set, the
        /// DateTime ones hold DateTime.MinValue and TargetCanUpdate is false.
        /// </summary>
        public string TargetDeviceID { get; set; }

        public string TargetDeviceDriverVersion { get; set; }

        public DateTime TargetDeviceDriverDate { get; set; }

        public bool TargetCanUpdate { get; set; }

        public string UpdateDeviceDriverVersion { get; set; }

        public DateTime UpdateDeviceDriverDate { get; set; }
    }

    [DataContract]
    public class FileObject
    {
        public FileObject()
        {
            // Files starts as an empty list so callers can add entries without first checking for
            // null.
            Files = new List<FileObjectData>();
        }

        ~FileObject()
        {
            if (Files != null)
            {
                Files = null;
            }
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public string Name { get; set; }

        /// <summary>
        /// Count is stored separately from Files, and nothing in this class keeps it equal to
        /// Files.Count.
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public uint Count { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public List<FileObjectData> Files { get; set; }
    }

    [DataContract]
    public class ResultData
    {
        public ResultData()
        {
            Obj = new List<FileObject>();
        }

        ~ResultData()
        {
            if (Obj != null)
            {
                Obj = null;
            }
        }

        /// <summary>
        /// With EmitDefaultValue false, a Count of 0 is omitted, and Obj starts as an empty list
        /// from the constructor.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public int Count { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public List<FileObject> Obj { get; set; }
    }

    [DataContract]
    public class DriverDownloadListV2
    {
        /// <summary>
        /// Result is the nested payload; Status and Message are strings read as they come, and no
        /// status value is checked in this file.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public ResultData Result { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public string Status { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public string Message { get; set; }
    }


    [DataContract]
    public class CpuObjectData
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public string Name { get; set; }
    }

    [DataContract]
    public class CpuObject
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public string Name { get; set; }
    }

    [DataContract]
    public class ResultCpuData
    {
        public ResultCpuData()
        {
            // Obj starts as an empty list of CpuObject entries; FaqLink stays null until set.
            Obj = new List<CpuObject>();
        }

        ~ResultCpuData()
        {
            if (Obj != null)
            {
                Obj = null;
            }
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public List<CpuObject> Obj { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public string FaqLink { get; set; }
    }

    //cpu name v2 new contract
    public class CpuNameV2
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public ResultData Result { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public string Status { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public string Message { get; set; }
    }

    [DataContract]
    public class DeviceInstance
    {
        /// <summary>
        /// Unlike the DateTime members of FileObjectData, driver_version and driver_date are plain
        /// strings, so any parsing happens outside this type.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public string device_id { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public string driver_version { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public string driver_date { get; set; }
    }

    [DataContract]
    public class DeviceInstanceList
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public string get_list_status { get; set; }

        /// <summary>
        /// device_list is a public field, not a property; DataMember applies to it the same way,
        /// and the constructor starts it as an empty list.
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        public List<DeviceInstance> device_list;

        public DeviceInstanceList()
        {
            device_list = new List<DeviceInstance>();
        }

        ~DeviceInstanceList()
        {
            if (device_list != null)
            {
                device_list = null;
            }
        }
    }
}
