// Stand-in for BRIVERIA_RPCClientRTDll, the RPC client of the system control service (the host
// that installs drivers and BIOS and reboots the machine). It is not the real client: it plays
// the service's side plainly, inside this process, with only the members that SolveZa calls.
//  - Settings of the service come from the registry: HKLM\SOFTWARE\BRIVERIA\BRIVERIA System
//    Control Interface, DWORDs CdnEnable and LiveUpdateSupport (1 = on); the OS build from
//    HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion, CurrentBuild.
//  - GetUpgradableItems fetches the driver and BIOS catalogues whose addresses were handed over
//    with RpcCmd.SET_DRIVER_REQUEST_URI (JSON with DriverUrl and BIOSUrl), in the shape of
//    GiftBox's DriverDownloadListV2; each file entry may add Tid, PackageSource, CurrentVersion,
//    ACPower, NeedReboot, Severity and InstallResult (Installed, Failed or Reboot).
//  - AddUpdateRequest queues items; each GetUpdateResultItem moves the queue on one step. While
//    the queue holds items, the service's queue marker file exists at its Windows path, which
//    on this machine is a file of that name in the working folder.
//  - TraceOutput writes to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace BRIVERIA_RPCClientRTDll
{
    public enum AluLogLevel
    {
        ALU_COMPONET_LOG_LEVEL_DEBUG,
        ALU_COMPONET_LOG_LEVEL_INFO
    }

    public enum RPCReturnCode : uint
    {
        RPC_S_SUCCESS = 0,
        RPC_E_FAIL = 0x80040001,
        RPC_E_NO_MORE_UPDATE = 0x80040002
    }

    public enum CmdUpgradeType : uint
    {
        UPDATE_SPECIFY = 1
    }

    /// <summary>
    /// The commands that the service answers through SendCmdRequest.
    /// </summary>
    public enum RpcCmd
    {
        CHECK_IF_CDN_ENABLE,
        CHECK_IF_LIVEUPDATE_SUPPORT,
        GET_KEY_BUILD,
        SET_DRIVER_REQUEST_URI,
        GET_UPDATE_ITEM_NEWPARA
    }

    public struct SWITEM_RT
    {
        public byte bType;
        public byte bSeverity;
        public int nIndex;
        public string wszName;
        public string wszVersion;
        public string wszDescription;
        public uint dwSize;
        public string wszDestPath;
        public uint dwReleaseTime;
        public string wszTitle;
        public bool bIsSpecial;
        public bool bIsSpecial2;
    }

    /// <summary>
    /// state_code: 0 waiting, 1 updating, 2 installed, 3 failed, 4 reboot. While waiting or
    /// updating, dwRetCode is the percent with its top bit set.
    /// </summary>
    public struct UpdateResultItem_RT
    {
        public string wszTitle;
        public uint state_code;
        public uint dwRetCode;
    }

    public class ALU_RPCClientRT
    {
        const string ServiceKey = @"SOFTWARE\BRIVERIA\BRIVERIA System Control Interface";
        const uint Running = 0x80000000;
        const byte BiosType = 1;
        const string QueueMarker = @"C:\ProgramData\BRIVERIA\BRIVERIA System Control Interface\BriveriaSoftwareManager\BriveriaLiveUpdate\aluqueue_running";

        /// <summary>
        /// One catalogue entry as the service keeps it: the item and its extra fields.
        /// </summary>
        class CatalogueItem
        {
            public SWITEM_RT Item;
            public JObject NewPara;
            public uint FinalState;
        }

        class QueuedUpdate
        {
            public CatalogueItem Source;
            public uint State;
        }

        // The service's side, shared by every client in the process.
        static readonly object serviceLock = new object();
        static string driverRequestURI;
        static List<CatalogueItem> catalogue = new List<CatalogueItem>();
        static readonly List<QueuedUpdate> queue = new List<QueuedUpdate>();
        static readonly List<QueuedUpdate> results = new List<QueuedUpdate>();
        static bool biosStaged;
        static bool rebootPending;

        public List<SWITEM_RT> m_Items = new List<SWITEM_RT>();
        public List<SWITEM_RT> m_UpdateItems = new List<SWITEM_RT>();
        public List<UpdateResultItem_RT> m_UpdateResultItems = new List<UpdateResultItem_RT>();

        public void TraceOutput(AluLogLevel level, string message)
        {
            Console.WriteLine("{0:HH:mm:ss.fff} {1} {2}", DateTime.Now, level == AluLogLevel.ALU_COMPONET_LOG_LEVEL_DEBUG ? "DEBUG" : "INFO ", message);
        }

        public uint SendCmdRequest(RpcCmd cmd, string input, out string output)
        {
            output = string.Empty;
            switch (cmd)
            {
                case RpcCmd.CHECK_IF_CDN_ENABLE:
                    output = ReadServiceFlag("CdnEnable") ? "1" : "0";
                    break;
                case RpcCmd.CHECK_IF_LIVEUPDATE_SUPPORT:
                    output = ReadServiceFlag("LiveUpdateSupport") ? "1" : "0";
                    break;
                case RpcCmd.GET_KEY_BUILD:
                    output = ReadMachineValue(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuild")?.ToString() ?? "-1";
                    break;
                case RpcCmd.SET_DRIVER_REQUEST_URI:
                    driverRequestURI = input;
                    break;
                case RpcCmd.GET_UPDATE_ITEM_NEWPARA:
                    lock (serviceLock)
                    {
                        output = new JArray(catalogue.Select(c => c.NewPara)).ToString();
                    }
                    break;
                default:
                    return (uint)RPCReturnCode.RPC_E_FAIL;
            }
            return (uint)RPCReturnCode.RPC_S_SUCCESS;
        }

        public uint GetRunningMode()
        {
            return 0;
        }

        public bool IsSupported()
        {
            return true;
        }

        /// <summary>
        /// Fetches both catalogues and lists every file entry in m_Items, drivers first.
        /// </summary>
        public uint GetUpgradableItems(uint runningMode)
        {
            var found = new List<CatalogueItem>();
            try
            {
                JObject request = JObject.Parse(driverRequestURI ?? "{}");
                using (var client = new WebClient())
                {
                    ReadCatalogue(client, (string)request["DriverUrl"], false, found);
                    ReadCatalogue(client, (string)request["BIOSUrl"], true, found);
                }
            }
            catch (Exception ex)
            {
                TraceOutput(AluLogLevel.ALU_COMPONET_LOG_LEVEL_INFO, "[RPCClient] GetUpgradableItems: " + ex.Message);
                return (uint)RPCReturnCode.RPC_E_FAIL;
            }
            lock (serviceLock)
            {
                catalogue = found;
            }
            m_Items = found.Select(c => c.Item).ToList();
            return (uint)RPCReturnCode.RPC_S_SUCCESS;
        }

        static void ReadCatalogue(WebClient client, string url, bool isBios, List<CatalogueItem> found)
        {
            if (string.IsNullOrEmpty(url))
                return;
            JObject list = JObject.Parse(client.DownloadString(url));
            foreach (JToken category in list.SelectToken("Result.Obj") ?? new JArray())
            {
                foreach (JToken file in category["Files"] ?? new JArray())
                {
                    string title = (string)file["Id"];
                    string result = (string)file["InstallResult"] ?? "Installed";
                    found.Add(new CatalogueItem
                    {
                        Item = new SWITEM_RT
                        {
                            bType = isBios ? BiosType : (byte)0,
                            bSeverity = (byte)((int?)file["Severity"] ?? 1),
                            nIndex = found.Count,
                            wszName = (string)file["Title"],
                            wszVersion = (string)file["Version"],
                            wszDescription = (string)file["Description"],
                            dwSize = ParseSize((string)file["FileSize"]),
                            wszDestPath = (string)file.SelectToken("DownloadUrl.Global"),
                            dwReleaseTime = ParseDate((string)file["ReleaseDate"]),
                            wszTitle = title
                        },
                        NewPara = new JObject
                        {
                            ["item_title"] = title,
                            ["item_PackageSource"] = (int?)file["PackageSource"] ?? 1,
                            ["item_Tid"] = (int?)file["Tid"] ?? (isBios ? 1 : 0),
                            ["item_CurrentVersion"] = (string)file["CurrentVersion"] ?? string.Empty,
                            ["item_PackageCategory"] = (string)category["Name"] ?? string.Empty,
                            ["item_acpower"] = (bool?)file["ACPower"] ?? isBios,
                            ["item_UIShowNeedReboot"] = (bool?)file["NeedReboot"] ?? false
                        },
                        FinalState = result == "Failed" ? 3u : result == "Reboot" ? 4u : 2u
                    });
                }
            }
        }

        /// <summary>
        /// "12.5 MBytes" or "300 KBytes" in bytes; a plain number is bytes already.
        /// </summary>
        static uint ParseSize(string size)
        {
            string[] parts = (size ?? "0").Split(' ');
            double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double value);
            string unit = parts.Length > 1 ? parts[1].ToUpperInvariant() : string.Empty;
            double factor = unit.StartsWith("M") ? 1048576 : unit.StartsWith("K") ? 1024 : 1;
            return (uint)(value * factor);
        }

        static uint ParseDate(string date)
        {
            return DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTime parsed)
                ? (uint)new DateTimeOffset(parsed).ToUnixTimeSeconds() : 0;
        }

        /// <summary>
        /// Queues the items in m_UpdateItems; a request after the queue ran dry starts a new list
        /// of results.
        /// </summary>
        public uint AddUpdateRequest(uint upgradeType, uint runningMode, uint count)
        {
            lock (serviceLock)
            {
                if (queue.Count == 0)
                    results.Clear();
                foreach (SWITEM_RT item in m_UpdateItems.Take((int)count))
                {
                    CatalogueItem source = catalogue.FirstOrDefault(c => c.Item.wszTitle == item.wszTitle);
                    if (source == null)
                        return (uint)RPCReturnCode.RPC_E_FAIL;
                    var update = new QueuedUpdate { Source = source };
                    queue.Add(update);
                    results.Add(update);
                }
                File.WriteAllText(QueueMarker, string.Empty);
            }
            return (uint)RPCReturnCode.RPC_S_SUCCESS;
        }

        /// <summary>
        /// Moves the first queued item on one step (waiting, updating at 50 percent, then its final
        /// state) and reports every item of the current list in m_UpdateResultItems.
        /// </summary>
        public uint GetUpdateResultItem()
        {
            lock (serviceLock)
            {
                if (queue.Count == 0)
                    return (uint)RPCReturnCode.RPC_E_NO_MORE_UPDATE;

                QueuedUpdate head = queue[0];
                if (head.State == 0)
                {
                    head.State = 1;
                }
                else
                {
                    head.State = head.Source.FinalState;
                    queue.RemoveAt(0);
                    if (queue.Count == 0)
                        File.Delete(QueueMarker);
                    if (head.State != 3 && head.Source.Item.bType == BiosType)
                        biosStaged = true;
                    else if (head.State == 4)
                        rebootPending = true;
                }

                m_UpdateResultItems = results.Select(r => new UpdateResultItem_RT
                {
                    wszTitle = r.Source.Item.wszTitle,
                    state_code = r.State,
                    dwRetCode = r.State == 0 ? Running : r.State == 1 ? Running | 50 : 0
                }).ToList();
            }
            return (uint)RPCReturnCode.RPC_S_SUCCESS;
        }

        public bool IsUpdating()
        {
            lock (serviceLock)
            {
                return queue.Count > 0;
            }
        }

        public bool CheckIfBIOSFileExist()
        {
            return biosStaged;
        }

        public bool CheckIfRebootFileExist()
        {
            return rebootPending;
        }

        public void UpdateBIOSInUEFI()
        {
            TraceOutput(AluLogLevel.ALU_COMPONET_LOG_LEVEL_INFO, "[RPCClient] BIOS update in UEFI requested; the machine would restart now");
            biosStaged = false;
        }

        public void RebootSystem()
        {
            TraceOutput(AluLogLevel.ALU_COMPONET_LOG_LEVEL_INFO, "[RPCClient] Reboot requested; the machine would restart now");
            rebootPending = false;
        }

        static bool ReadServiceFlag(string name)
        {
            return Convert.ToInt32(ReadMachineValue(ServiceKey, name) ?? 0) == 1;
        }

        static object ReadMachineValue(string keyPath, string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                return key?.GetValue(name);
            }
        }
    }
}
