/*
 * Serves scan, install and reboot requests from an HttpListener through one shared instance. It
 * reports the outcome by writing an "Action" value or status fields into the caller's JObject.
 * Each call drives a local update agent through the ALU_RPCClientRT object and the
 * RpcCmdRequestManager. StartScan rejects or accepts at once, then runs a background task: service
 * and Internet prechecks, support-site URL building, sending those URLs to the service, and
 * reading the upgradable items into LUItems with fresh IDs. Clients poll GetScanResult until
 * currentScanStatus is SCANCOMPLETE. StartInstall then queues the chosen IDs and builds
 * installResult, which GetInstallResult refreshes from the agent on each poll.
 */
using SolveZa.UpdateService.Models;
using SolveZa.Manager;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BRIVERIA_RPCClientRTDll;
using static BRIVERIA_RPCClientRTDll.ALU_RPCClientRT;
using static SolveZa.UpdateService.Models.UpdateItemNewPara;
using System.Runtime.InteropServices;

namespace SolveZa.UpdateService
{
    /// <summary>
    /// Holds scan and install state for the whole process in one instance: currentScanStatus,
    /// LUItems, LUItems_NewPara and installResult are read and written by request handlers and by
    /// the scan task.
    /// </summary>
    public class LiveUpdateManager
    {
        /// <summary>
        /// Lazy with its default constructor builds the instance on first use of Instance, through
        /// the public parameterless constructor, in its default thread-safe mode.
        /// </summary>
        private static Lazy<LiveUpdateManager> lazyInstance = new Lazy<LiveUpdateManager>();

        /// <summary>
        /// Moves from SCANNING to SCANCOMPLETE or to a FAILED_* value in the scan task.
        /// StartInstall sets FAILED_DEPRECATED after queueing, so a second install needs a new
        /// scan. Its default value is what GetScanResult reports before any scan.
        /// </summary>
        private ScanStatus currentScanStatus;
        /// <summary>
        /// Backing value for ScanProgressValue; written by the scan task and by timer ticks.
        /// </summary>
        private double scanProgressValue;
        /// <summary>
        /// Created only after both prechecks pass, so a scan that fails a precheck never starts
        /// ticking.
        /// </summary>
        private Timer ScanProgressTimer;
        /// <summary>
        /// Held by a tick and by the scan's completion, so that no tick writes after 100 is set.
        /// </summary>
        private readonly object scanProgressLock = new object();

        /// <summary>
        /// Null until a StartInstall gets at least one item, and reset to null when a request
        /// yields none; GetInstallResult reports null in that case.
        /// </summary>
        public InstallResult installResult;

        /// <summary>
        /// Rebuilt by each successful CheckUpdate, with new IDs; install requests are matched
        /// against these IDs.
        /// </summary>
        public List<LUItem> LUItems;
        /// <summary>
        /// Matched to LUItems by Title, never by index; an item with no match here is omitted from
        /// scan results and cannot be installed.
        /// </summary>
        public List<UpdateItemNewPara> LUItems_NewPara;

        /// <summary>
        /// Caches the auto_install answer; null means no site has answered yet, so GetAutoInstall
        /// asks again.
        /// </summary>
        private bool? IsAutoinstall;

        /// <summary>
        /// Win32 call that reports whether the machine has an Internet connection; the description
        /// flags are discarded by CheckInternetStatus.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        public static LiveUpdateManager Instance => lazyInstance.Value;

        /// <summary>
        /// Gets a value indicating whether the computer is updating.
        /// </summary>
        /// <value><c>true</c> if this instance is updating; otherwise, <c>false</c>.</value>
        public bool IsServiceUpdating
        {
            // True only while the agent's queue marker file exists on disk; no RPC call is made
            // here.
            get
            {
                bool isServiceUpdating = false;
                if (System.IO.File.Exists(@"C:\ProgramData\BRIVERIA\BRIVERIA System Control Interface\BriveriaSoftwareManager\BriveriaLiveUpdate\aluqueue_running"))
                {
                    isServiceUpdating = true;
                }
                return isServiceUpdating;
            }
        }

        public double ScanProgressValue
        {
            get
            {
                return scanProgressValue;
            }
            set
            {
                // While a scan runs, any value above 90 is held at 90, so the timer's +5 steps
                // stop at 90. Only after the status leaves SCANNING can 100 be stored. For
                // example, ticks every 200 ms reach 90 after 18 ticks, about 3.6 seconds.
                if ((value > 90) && (currentScanStatus == ScanStatus.SCANNING))
                {
                    scanProgressValue = 90;
                }
                else
                {
                    scanProgressValue = value;
                }
            }
        }

        /// <summary>
        /// Tag written with every log line from this class.
        /// </summary>
        private string className = "LiveUpdateManager";
        /// <summary>
        /// One client for the local agent; its m_Items, m_UpdateItems and m_UpdateResultItems lists
        /// are filled by its own calls and read back here.
        /// </summary>
        private ALU_RPCClientRT ALU_RPCClientRTObj = new ALU_RPCClientRT();
        public readonly SemaphoreSlim semaphoreUpdateServiceRequest = new SemaphoreSlim(1, 1);
        public readonly TimeSpan RequestTimeOut = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Lets only one CheckUpdate run at a time, since it clears and refills LUItems and the
        /// agent's item list.
        /// </summary>
        private readonly SemaphoreSlim semaphoreGetUpgradableItems = new SemaphoreSlim(1, 1);
        /// <summary>
        /// One HttpClient shared by all support-site GETs.
        /// </summary>
        private HttpClient webapi_http_client = new HttpClient();

        /// <summary>
        /// Replaced by GetRegionAndLangTwo on each accepted scan; GetDriverRequestURIInJsonAsync
        /// reads it to choose host and website value.
        /// </summary>
        public RegionAndLangTwo CurrentRegionAndLangTwo = new RegionAndLangTwo();

        /// <summary>
        /// List creation cannot realistically fail; the catch only logs.
        /// </summary>
        public LiveUpdateManager()
        {
            try
            {
                LUItems = new List<LUItem>();
                LUItems_NewPara = new List<UpdateItemNewPara>();
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// The checks run in order and the first match wins: scan already running, agent updating
        /// by marker file, reboot or BIOS file pending, agent reporting IsUpdating, and invalid
        /// body. SUCCESS is returned before the scan work starts; the outcome is read later through
        /// GetScanResult.
        /// </summary>
        public void StartScan(HttpListenerRequest request, ref JObject resultJObject)
        {
            // The version value is only logged, but a missing or blank one throws
            // ArgumentException here, before the try block, so it leaves this method.
            GetQueryString(request.QueryString, "version");
            try
            {
                string key = "Action";
                if (currentScanStatus == ScanStatus.SCANNING)
                {
                    resultJObject[key] = StartScanCmdResult.REJECT_SCANNING.ToString();
                }
                else
                {
                    // The agent's result list is fetched and then 500 ms pass before the
                    // marker-file check.
                    ALU_RPCClientRTObj.GetUpdateResultItem();
                    Thread.Sleep(500);
                    if (IsServiceUpdating)
                    {
                        LogManager.WriteLine(className, "IsServiceUpdating true");
                        resultJObject[key] = StartScanCmdResult.REJECT_INSTALLING.ToString();
                    }
                    else if (ALU_RPCClientRTObj.CheckIfBIOSFileExist() || ALU_RPCClientRTObj.CheckIfRebootFileExist())
                    {
                        resultJObject[key] = StartScanCmdResult.REJECT_NEEDREBOOT.ToString();
                    }
                    else if (ALU_RPCClientRTObj.IsUpdating())
                    {
                        LogManager.WriteLine(className, "IsUpdating() true");
                        resultJObject[key] = StartScanCmdResult.REJECT_INSTALLING.ToString();
                    }
                    else
                    {
                        string website = string.Empty;
                        string domain = string.Empty;
                        try
                        {
                            // The body must be a JSON object with website and domain strings; any
                            // parse failure is logged and leaves website empty, which then yields
                            // REJECT_INVALIDREQUEST.
                            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                            {
                                string body = reader.ReadToEnd();
                                LogManager.WriteLine(className, "Received Request: [" + body + "]");
                                JObject jtoken = JObject.Parse(body);
                                website = jtoken.Value<string>(StartScanParams.website.ToString());
                                domain = jtoken.Value<string>(StartScanParams.domain.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.WriteLine(className, "Exception while JsonConvert.DeserializeObject");
                        }
                        if (string.IsNullOrWhiteSpace(website))
                        {
                            resultJObject[key] = StartScanCmdResult.REJECT_INVALIDREQUEST.ToString();
                        }
                        else if (domain != StartScanDomainParams.Global.ToString() && domain != StartScanDomainParams.CN.ToString())
                        {
                            resultJObject[key] = StartScanCmdResult.REJECT_INVALIDREQUEST.ToString();
                        }
                        else
                        {
                            resultJObject[key] = StartScanCmdResult.SUCCESS.ToString();
                            // SCANNING is set on the request thread before the task starts, so a
                            // second StartScan arriving at once is rejected.
                            currentScanStatus = ScanStatus.SCANNING;
                            // Must run before the task, because the URL building inside
                            // CheckUpdate reads CurrentRegionAndLangTwo.
                            GetRegionAndLangTwo(website, domain == StartScanDomainParams.CN.ToString());
                            Task.Run(() =>
                            {
                                ScanProgressValue = 0;
                                // Each precheck sets its own FAILED_* status on failure, so
                                // returning here leaves that status for clients to read.
                                if (!ContinuePreCheck_Service() || !ContinuePreCheck_Internet())
                                    return;
                                // First tick fires at once, then every 200 ms, each adding 5 while
                                // the status stays SCANNING.
                                ScanProgressTimer = new Timer(RunScanProgressTimer, null, 0, 200);
                                var checkUpdate = CheckUpdate();
                                if (checkUpdate)
                                {
                                    // Status is changed before 100 is written because the setter
                                    // holds values above 90 at 90 while SCANNING; the lock keeps a
                                    // tick from landing between these steps.
                                    lock (scanProgressLock)
                                    {
                                        currentScanStatus = ScanStatus.SCANCOMPLETE;
                                        ScanProgressTimer?.Dispose();
                                        ScanProgressValue = 100;
                                    }
                                }
                                else
                                {
                                    // Any CheckUpdate failure, including an empty URI from the
                                    // support site, is reported as an Internet issue.
                                    currentScanStatus = ScanStatus.FAILED_INTERNETISSUE;
                                    ScanProgressTimer?.Dispose();
                                }
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Status and progress are always written. ScanList holds items only after SCANCOMPLETE,
        /// and is null when the scan is not complete or no item qualifies.
        /// </summary>
        public void GetScanResult(HttpListenerRequest request, ref JObject resultJObject)
        {
            GetQueryString(request.QueryString, "version");
            try
            {
                // Refreshes the version before it is read back as CurrentDisplayVersion.
                ServiceVersionManager.Instance.GetCurrentVersion();
                resultJObject["ASCIVersion"] = ServiceVersionManager.Instance.CurrentDisplayVersion;
                resultJObject["ScanStatus"] = this.currentScanStatus.ToString();
                resultJObject["ScanProgress"] = ScanProgressValue.ToString();
                JArray jarr = new JArray();
                if (currentScanStatus == ScanStatus.SCANCOMPLETE)
                {
                    foreach (LUItem luItem in LUItems)
                    {
                        // Pairs items by Title; the first match wins if titles repeat. Only items
                        // whose matched package source is Live_Update are listed, and a missing
                        // match is logged and omitted.
                        UpdateItemNewPara newPara = LUItems_NewPara?.FirstOrDefault(item_NewPara => item_NewPara.item_title == luItem.Title);
                        if (newPara?.item_PackageSource == (int)ItemSourceType.Live_Update)
                        {
                            jarr.Add(GetUpdateItemInJObject(luItem, newPara));
                        }
                        else
                        {
                            LogManager.WriteLine(className, string.Format("Omit, [{0}][{1}]", luItem.Name, newPara?.item_PackageSource));
                        }
                    }
                }
                if (jarr.Count > 0)
                {
                    resultJObject["ScanList"] = jarr;
                }
                else
                {
                    resultJObject["ScanList"] = null;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(this.className, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Requires SCANCOMPLETE. Every requested ID gets one InstallProgress entry: WAITING when
        /// it matches a listed Live_Update item, and NOTFOUND with an empty name otherwise. Matched
        /// items are then queued with the agent. The client follows progress through
        /// GetInstallResult.
        /// </summary>
        public void StartInstall(HttpListenerRequest request, ref JObject resultJObject)
        {
            GetQueryString(request.QueryString, "version");
            try
            {
                string key = "Action";
                if (IsServiceUpdating)
                {
                    resultJObject[key] = StartInstallCmdResult.REJECT_INSTALLING.ToString();
                }
                else if (currentScanStatus == ScanStatus.SCANNING)
                {
                    resultJObject[key] = StartInstallCmdResult.REJECT_SCANNING.ToString();
                }
                else if (currentScanStatus == ScanStatus.SCANCOMPLETE)
                {
                    // Replaces any earlier install's result at the start, so GetInstallResult from
                    // here on reports this request only.
                    installResult = new InstallResult();
                    string requestData = string.Empty;
                    List<LUItem> fwItems = new List<LUItem>();
                    List<LUItem> driverItems = new List<LUItem>();
                    InstallItemsContainer container = null;
                    try
                    {
                        using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        {
                            requestData = reader.ReadToEnd();
                            if (requestData != null)
                            {
                                LogManager.WriteLine(className, string.Format("requestData.Length: [{0}]", requestData.Length));
                                LogManager.WriteBuffer(Encoding.UTF8.GetBytes(requestData));
                                // Expects a JSON body with an InstallItems array of objects
                                // carrying ID; a parse failure leaves container null and leads to
                                // REJECT_INVALIDREQUEST below.
                                container = JsonConvert.DeserializeObject<InstallItemsContainer>(requestData);
                            }
                            else
                            {

                                LogManager.WriteLine(className, "requestData null");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.WriteLine(className, "Exception while JsonConvert.DeserializeObject");
                    }
                    if (container?.InstallItems != null && container.InstallItems.Count > 0)
                    {
                        foreach (InstallItem item in container.InstallItems)
                        {
                            string id = item.ID;
                            string name = string.Empty;
                            int percentageCompleted = 0;
                            InstallStatus status = InstallStatus.NOTFOUND;
                            // IDs come from the last CheckUpdate, so an ID from an earlier scan
                            // finds nothing and stays NOTFOUND.
                            LUItem luItem = LUItems.FirstOrDefault(candidate => candidate.ID == id);
                            if (luItem != null)
                            {
                                UpdateItemNewPara newPara = LUItems_NewPara?.FirstOrDefault(item_NewPara => item_NewPara.item_title == luItem.Title);
                                LogManager.WriteLine(className, string.Format("luItem: [{0}][{1}]", luItem.Title, newPara?.item_PackageSource));
                                if (newPara?.item_PackageSource == (int)ItemSourceType.Live_Update)
                                {
                                    name = luItem.Name;
                                    status = InstallStatus.WAITING;
                                    // Items whose Tid is BIOS go to the firmware list; every other
                                    // Live_Update item goes to the driver list.
                                    if (newPara?.item_Tid == (int)Tid.BIOS)
                                    {
                                        fwItems.Add(luItem);
                                    }
                                    else
                                    {
                                        driverItems.Add(luItem);
                                    }
                                }
                                
                            }
                            else
                            {
                                LogManager.WriteLine(className, "luItem null, [" + id + "]");
                            }

                            InstallProgress installProgress = new InstallProgress()
                            {
                                Name = name,
                                ID = id,
                                PercentageCompleted = percentageCompleted,
                                Status = status.ToString()
                            };
                            installResult.AllDriversProgress.Add(installProgress);
                        }
                        // Driver items are queued before BIOS items, one agent request per item. An
                        // item that the agent does not queue is marked failed.
                        foreach (LUItem driverItem in driverItems)
                        {
                            if (RunUpdate(driverItem) != (uint)RPCReturnCode.RPC_S_SUCCESS)
                                SetQueueFailed(driverItem);
                        }
                        foreach (LUItem fwItem in fwItems)
                        {
                            if (RunUpdate(fwItem) != (uint)RPCReturnCode.RPC_S_SUCCESS)
                                SetQueueFailed(fwItem);
                        }
                    }
                    // Any entry counts, even NOTFOUND ones, so a request of only unknown IDs still
                    // gets SUCCESS with all entries NOTFOUND.
                    if (installResult.AllDriversProgress.Count > 0)
                    {
                        resultJObject[key] = StartInstallCmdResult.SUCCESS.ToString();
                        // Moves status off SCANCOMPLETE so the same scan data cannot be installed
                        // twice; a later StartInstall gets REJECT_NOSCANDATA.
                        currentScanStatus = ScanStatus.FAILED_DEPRECATED;
                    }
                    else
                    {
                        resultJObject[key] = StartInstallCmdResult.REJECT_INVALIDREQUEST.ToString();
                        installResult = null;
                    }
                }
                else
                {
                    resultJObject[key] = StartInstallCmdResult.REJECT_NOSCANDATA.ToString();
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Each poll first refreshes installResult from the agent through CheckUpdateStatus, then
        /// serialises it whole.
        /// </summary>
        public void GetInstallResult(HttpListenerRequest request, ref JObject resultJObject)
        {
            GetQueryString(request.QueryString, "version");
            try
            {
                ServiceVersionManager.Instance.GetCurrentVersion();
                resultJObject["ASCIVersion"] = ServiceVersionManager.Instance.CurrentDisplayVersion;

                if (installResult == null)
                {
                    resultJObject["InstallResult"] = null;
                }
                else
                {
                    CheckUpdateStatus();
                    resultJObject["InstallResult"] = JObject.FromObject(installResult);
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// A pending BIOS file takes priority over a plain reboot file. SUCCESS is written before
        /// the agent call, so the reply does not show whether that call worked.
        /// </summary>
        public void StartReboot(HttpListenerRequest request, ref JObject resultJObject)
        {
            GetQueryString(request.QueryString, "version");
            try
            {
                string key = "Action";
                if (IsServiceUpdating)
                {
                    resultJObject[key] = StartRebootCmdResult.REJECT_INSTALLING.ToString();
                }
                else if (ALU_RPCClientRTObj.CheckIfBIOSFileExist())
                {
                    resultJObject[key] = StartRebootCmdResult.SUCCESS.ToString();
                    ALU_RPCClientRTObj.UpdateBIOSInUEFI();
                }
                else if (ALU_RPCClientRTObj.CheckIfRebootFileExist())
                {
                    resultJObject[key] = StartRebootCmdResult.SUCCESS.ToString();
                    ALU_RPCClientRTObj.RebootSystem();
                }
                else
                {
                    resultJObject[key] = StartRebootCmdResult.REJECT_NONEED.ToString();
                }
            }
            catch (Exception ex)
            {
                 LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the named query value. Both a missing or blank value and any lookup failure
        /// leave as ArgumentException; callers do not catch it.
        /// </summary>
        private string GetQueryString(NameValueCollection queryString, string target)
        {
            try
            {
                string queryStringValue = queryString.Get(target);
                if (string.IsNullOrWhiteSpace(queryStringValue))
                {
                    throw new ArgumentException("Missing query string: " + target);
                }

                LogManager.WriteLine(className, "[" + target + "]:[" + queryStringValue + "]");
                return queryStringValue;
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
                throw new ArgumentException("Fail to get query string: " + target);
            }
        }

        /// <summary>
        /// Get ASCI status
        /// </summary>
        public UpdateServiceStatus GetUpdateServiceStatus()
        {
            // Decides by the major service version: 0 gives not available; 1 gives need update, or
            // not available if the agent says it is unsupported. Higher versions pass only with
            // new-RPC support, live-update support and no pending service update. Any exception
            // gives SERVICENOTAVAILABLE.
            UpdateServiceStatus result = UpdateServiceStatus.AVAILABLE;
            try
            {
                ServiceVersionManager.Instance.GetCurrentVersion();
                LogManager.WriteLine(className, "CurrentVersion: [" + ServiceVersionManager.Instance.CurrentVersion + "]");
                if (ServiceVersionManager.Instance.MajorVersion == 0)
                {
                    result = UpdateServiceStatus.SERVICENOTAVAILABLE;
                }
                else if (ServiceVersionManager.Instance.MajorVersion == 1)
                {
                    bool isSupported = ALU_RPCClientRTObj.IsSupported();
                    LogManager.WriteLine(className, string.Format("IsSupported: [{0}]", isSupported));
                    if (!isSupported)
                    {
                        result = UpdateServiceStatus.SERVICENOTAVAILABLE;
                    }
                    else
                    {
                        result = UpdateServiceStatus.SERVICENEEDUPDATE;
                    }
                }
                else
                {
                    if (!ServiceVersionManager.Instance.IsSupportNewRpcVersion)
                    {
                        result = UpdateServiceStatus.SERVICENEEDUPDATE;
                    }
                    else
                    {
                        bool IsSupportLiveUpdate = RpcCmdRequestManager.Instance.CheckSupportLiveUpdate();
                        LogManager.WriteLine(className, string.Format("RpcCmdRequest CHECK_IF_LIVEUPDATE_SUPPORT: [{0}]", IsSupportLiveUpdate));
                        if (!IsSupportLiveUpdate)
                        {
                            result = UpdateServiceStatus.SERVICENOTAVAILABLE;
                        }
                        else if (ServiceVersionManager.Instance.Is_ASCI_NeedUpdate())
                        {
                            result = UpdateServiceStatus.SERVICENEEDUPDATE;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
                result = UpdateServiceStatus.SERVICENOTAVAILABLE;
            }
            LogManager.WriteLine(className, string.Format("return [{0}]", result));
            return result;
        }

        /// <summary>
        /// Passes only on AVAILABLE; each other status handled here is stored as the matching
        /// FAILED_* scan status, which GetScanResult then reports.
        /// </summary>
        public bool ContinuePreCheck_Service()
        {
            bool result = false;
            try
            {
                UpdateServiceStatus updateServiceStatus = GetUpdateServiceStatus();
                if (updateServiceStatus == UpdateServiceStatus.SERVICENOTFOUND)
                {
                    currentScanStatus = ScanStatus.FAILED_SERVICENOTFOUND;
                }
                else if (updateServiceStatus == UpdateServiceStatus.SERVICENOTAVAILABLE)
                {
                    currentScanStatus = ScanStatus.FAILED_NOTAVAILABLE;
                }
                else if (updateServiceStatus == UpdateServiceStatus.AVAILABLE)
                {
                    result = true;
                }
                else if (updateServiceStatus == UpdateServiceStatus.NOTSUPPORT)
                {
                    currentScanStatus = ScanStatus.FAILED_SERVICENOTSUPPORT;
                }
                else if (updateServiceStatus == UpdateServiceStatus.SERVICENEEDUPDATE)
                {
                    currentScanStatus = ScanStatus.FAILED_SERVICENEEDUPDATE;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            LogManager.WriteLine(className, string.Format("return [{0}]", result));
            return result;
        }

        public bool ContinuePreCheck_Internet()
        {
            // Starts true, so only a false connection state fails this check.
            bool result = true;
            try
            {
                if (!CheckInternetStatus())
                {
                    result = false;
                    currentScanStatus = ScanStatus.FAILED_INTERNETISSUE;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            LogManager.WriteLine(className, string.Format("return [{0}]", result));
            return result;
        }

        /// <summary>
        /// Check Internet
        /// </summary>
        public bool CheckInternetStatus()
        {
            // The P/Invoke is wrapped so a load or call failure counts as offline.
            try
            {
                return InternetGetConnectedState(out _, 0);
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// True when a BIOS file or reboot file is pending; failures in those checks are logged and
        /// give false.
        /// </summary>
        public  bool Cancel_NeedReboot()
        {
            bool result = false;
            try
            {
                if (ALU_RPCClientRTObj.CheckIfBIOSFileExist() || ALU_RPCClientRTObj.CheckIfRebootFileExist())
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            LogManager.WriteLine(className, string.Format("return [{0}]", result));
            return result;
        }

        /// <summary>
        /// Runs on a timer thread every 200 ms. Stops adding once status leaves SCANNING, and the
        /// setter caps the value at 90. For example, 85 plus 5 gives 90, and 90 plus 5 is held at
        /// 90.
        /// </summary>
        private void RunScanProgressTimer(Object state)
        {
            lock (scanProgressLock)
            {
                if (currentScanStatus == ScanStatus.SCANNING)
                    ScanProgressValue = ScanProgressValue + 5;
            }
        }

        /// <summary>
        /// Callers pass newPara only when its package source is Live_Update, so newPara is non-null
        /// here. Versions get a "V" form through LUItemTool, and Severity combines package source
        /// with the agent's severity.
        /// </summary>
        private JObject GetUpdateItemInJObject(LUItem luItem, UpdateItemNewPara newPara)
        {
            JObject ret = new JObject();
            try
            {
                ret["Name"] = luItem.Name;
                ret["ID"] = luItem.ID;
                ret["VersionOld"] = LUItemTool.GetVersionStringWithV(newPara?.item_CurrentVersion ?? string.Empty);
                ret["VersionNew"] = LUItemTool.GetVersionStringWithV(luItem.Version);                
                ret["PackageCategory"] = newPara?.item_PackageCategory ?? string.Empty;
                ret["Tid"] = newPara.item_Tid;
                ret["Size"] = luItem.Size;
                ret["Description"] = luItem.Description ?? string.Empty;
                // An empty or whitespace description is replaced by the item name, so the field is
                // never blank.
                if (string.IsNullOrWhiteSpace(ret["Description"].ToString()))
                {
                    ret["Description"] = luItem.Name;
                }
                ret["Severity"] = LUItemTool.GetGlobalSeverityString(newPara?.item_PackageSource, luItem.Severity).ToString();
                ret["ACPowerFlag"] = newPara?.item_acpower ?? false;
                ret["NeedReboot"] = newPara?.item_UIShowNeedReboot ?? false;
                LogManager.WriteLine(className, string.Format("[{0}][{1}][{2}][{3}][{4}][{5}]", luItem.Name, luItem.Version, newPara?.item_PackageCategory, newPara.item_Tid, newPara?.item_acpower, newPara?.item_UIShowNeedReboot));
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            return ret;
        }
        /// <summary>
        /// Blocks the scan task until the URL JSON is built. An empty result means the service is
        /// not contacted and the caller reports the scan as failed.
        /// </summary>
        private bool SendDriverRequestURIToService()
        {
            bool result = false;
            try
            {
                string requestURI = Task.Run(async () => await GetDriverRequestURIInJsonAsync()).Result;
                if (!string.IsNullOrEmpty(requestURI))
                {
                    RpcCmdRequestManager.Instance.SendDriverRequestURIToService(requestURI);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            return result;
        }

        private void GetLUItems()
        {
            try
            {
                // Clearing first means the list only ever holds the agent's current items. On an
                // exception it is cleared again, so a partly filled list is never kept.
                LUItems.Clear();
                ALU_RPCClientRTObj.m_Items.ForEach((SWITEM_RT s) =>
                {
                    LUItem item = new LUItem();
                    item.Type = LUItemTool.GetTypeString(s.bType);
                    item.Severity = LUItemTool.GetSeverityString(s.bSeverity);
                    item.Index = s.nIndex;
                    item.Name = s.wszName;
                    item.Version = s.wszVersion;
                    item.Description = s.wszDescription;
                    item.Size = LUItemTool.GetSizeString(s.dwSize);
                    item.DesPath = s.wszDestPath;
                    item.ReleaseTime = s.dwReleaseTime.ToString();
                    item.Title = s.wszTitle;
                    item.IsSpecial = s.bIsSpecial;
                    item.IsSpecial2 = s.bIsSpecial2;
                    LUItems.Add(item);
                });
            }
            catch (Exception)
            {
                LUItems.Clear();
            }
        }

        /// <summary>
        /// Sends the support-site URLs to the service, asks the agent for upgradable items,
        /// rebuilds LUItems and reloads LUItems_NewPara. Only then is result true. The semaphore is
        /// released in finally even when an exception is thrown.
        /// </summary>
        public bool CheckUpdate()
        {
            bool result = false;
            try
            {
                LogManager.WriteLine(className, "In");
                semaphoreGetUpgradableItems.Wait();
                //Send DriverRequestURI to the update service
                if (SendDriverRequestURIToService())
                {
                    ALU_RPCClientRTObj.GetUpgradableItems(ALU_RPCClientRTObj.GetRunningMode());
                    GetLUItems();
                    LUItems_NewPara = RpcCmdRequestManager.Instance.GetUpdateItemNewPara();
                    HashSet<string> idSet = new HashSet<string>();
                    // Each item gets a new GUID per scan. The set check and retry keep IDs unique
                    // within the list, so install requests can name an item unambiguously.
                    foreach (LUItem luItem in LUItems)
                    {
                        string id;
                        do
                        {
                            id = Guid.NewGuid().ToString();
                        } while (idSet.Contains(id));
                        idSet.Add(id);

                        luItem.ID = id;
                    }
                    result = true;
                }
                LogManager.WriteLine(className, "Out");
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            finally
            {
                semaphoreGetUpgradableItems.Release();
            }
            return result;
        }

        /// <summary>
        /// The agent item is found by name, and that single item is placed in m_UpdateItems, which
        /// is cleared first. Each call therefore queues exactly one item. Returns the agent's
        /// result code, or RPC_E_FAIL when an exception is thrown.
        /// </summary>
        public uint RunUpdate(LUItem luItem)
        {
            // Looks items up by Name in a copy of the agent's list, so an item whose name repeats
            // uses the first match.
            uint result = 0;
            try
            {
                var Items = ALU_RPCClientRTObj.m_Items.ToList();
                SWITEM_RT s = Items.Find(item => item.wszName == luItem.Name);

                ALU_RPCClientRTObj.m_UpdateItems.Clear();
                ALU_RPCClientRTObj.m_UpdateItems.Add(s);

                result = ALU_RPCClientRTObj.AddUpdateRequest((uint)CmdUpgradeType.UPDATE_SPECIFY, ALU_RPCClientRTObj.GetRunningMode(), (uint)ALU_RPCClientRTObj.m_UpdateItems.Count);
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
                result = (uint)RPCReturnCode.RPC_E_FAIL;
            }

            return result;
        }

        /// <summary>
        /// Marks the entries of an item that the agent did not queue as failed, so that its absence
        /// from the agent's result list is not taken as installed.
        /// </summary>
        private void SetQueueFailed(LUItem luItem)
        {
            // Every entry with this ID is marked, so duplicate IDs in the request all show FAIL.
            foreach (InstallProgress item in installResult.AllDriversProgress.Where(progress => progress.ID == luItem.ID))
            {
                item.Status = InstallStatus.FAIL.ToString();
                installResult.ExistFailItem = true;
            }
        }

        /// <summary>
        /// Maps the agent's result list onto installResult. An item missing from the list is taken
        /// as installed, unless it is marked failed. state_code values 0 to 4 map to WAITING,
        /// UPDATING, INSTALLED, FAIL and REBOOT. Per-item percentages only ever rise.
        /// </summary>
        public void CheckUpdateStatus()
        {
            // Only SUCCESS and NO_MORE_UPDATE change item statuses; any other code leaves them as
            // they are. Overall percentage and FinalResponse are still recomputed on every call.
            // Expects installResult to be non-null, which GetInstallResult checks first.
            try
            {
                uint result = ALU_RPCClientRTObj.GetUpdateResultItem();
                bool updating = false;
                LogManager.WriteLine(className, string.Format("GetUpdateResultItem dwResult: [{0}]", result));
                if (result == (uint)RPCReturnCode.RPC_E_NO_MORE_UPDATE)
                {
                    LogManager.WriteLine(className, "No more update. Force to clean MonitorQueue.");
                    // With no more updates, entries still WAITING or UPDATING are closed as
                    // INSTALLED at 100, while NOTFOUND, FAIL and REBOOT entries keep their status.
                    foreach (InstallProgress item in installResult.AllDriversProgress)
                    {
                        if (item.Status == InstallStatus.WAITING.ToString() || item.Status == InstallStatus.UPDATING.ToString())
                        {
                            item.Status = InstallStatus.INSTALLED.ToString();
                            item.PercentageCompleted = 100;
                        }
                    }
                }
                else if (result == (uint)RPCReturnCode.RPC_S_SUCCESS)
                {
                    var updateResultItems = ALU_RPCClientRTObj.m_UpdateResultItems.ToList();
                    foreach (InstallProgress item in installResult.AllDriversProgress)
                    {
                        // NOTFOUND and FAIL entries are left as they are; a FAIL set by
                        // SetQueueFailed is not overwritten by the agent's list.
                        if (item.Status != InstallStatus.NOTFOUND.ToString() && item.Status != InstallStatus.FAIL.ToString())
                        {
                            LUItem foundLUItem = LUItems.FirstOrDefault(luItem => luItem.ID == item.ID);
                            if (foundLUItem != null)
                            {
                                // Agent results are matched by title, so the entry's ID is first
                                // turned into its LUItem to get the title.
                                int index = updateResultItems.FindIndex(urt => urt.wszTitle == foundLUItem.Title);
                                if (index == -1)
                                {
                                    item.Status = InstallStatus.INSTALLED.ToString();
                                    item.PercentageCompleted = 100;
                                }
                                else
                                {
                                    UpdateResultItem_RT urt = updateResultItems[index];
                                    if (urt.state_code == 0)
                                    {
                                        item.Status = InstallStatus.WAITING.ToString();
                                        updating = true;
                                    }
                                    else if (urt.state_code == 1)
                                    {
                                        item.Status = InstallStatus.UPDATING.ToString();
                                        updating = true;
                                        // Reports the name of the last entry found in UPDATING on
                                        // this pass.
                                        installResult.CurrentItemName = item.Name;
                                    }
                                    else if (urt.state_code == 2)
                                    {
                                        item.Status = InstallStatus.INSTALLED.ToString();
                                    }
                                    else if (urt.state_code == 3)
                                    {
                                        item.Status = InstallStatus.FAIL.ToString();
                                        installResult.ExistFailItem = true;
                                    }
                                    else if (urt.state_code == 4)
                                    {
                                        item.Status = InstallStatus.REBOOT.ToString();
                                        installResult.ExistRebootItem = true;
                                    }
                                    // For example, an entry at 40 that now reads 25 stays at 40,
                                    // while a REBOOT read of 80 raises it to 80.
                                    if (item.PercentageCompleted < GetProgressValue(urt))
                                    {
                                        item.PercentageCompleted = (int)GetProgressValue(urt);
                                        LogManager.WriteLine(className, string.Format("Update ProgressValue: [{0}][{1}]", item.Name, item.PercentageCompleted));
                                    }
                                }
                            }
                            else
                            {
                                item.Status = InstallStatus.INSTALLED.ToString();
                                item.PercentageCompleted = 100;
                            }
                        }
                    }
                }
                if (installResult.AllDriversProgress.Count > 0)
                {
                    // Plain mean over all entries, NOTFOUND ones included at 0, truncated to int.
                    // For example, 100, 50 and 0 give 50.
                    installResult.OverallPercentage = (int)installResult.AllDriversProgress.Average(item => item.PercentageCompleted);
                }
                else
                {
                    LogManager.WriteLine(className, string.Format("AllDriversProgress.Count: [{0}]", installResult.AllDriversProgress.Count));
                }

                // FinalResponse is false while any entry is WAITING or UPDATING on this pass,
                // which tells the client to keep polling.
                if (updating)
                {
                    installResult.FinalResponse = false;
                }
                else
                {
                    installResult.FinalResponse = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Gives at most 50 while waiting or updating, 80 for a reboot state and 100 for every
        /// other state code.
        /// </summary>
        public uint GetProgressValue(UpdateResultItem_RT urt)
        {
            uint ProgressValue = 0;
            if (urt.state_code == 0 || urt.state_code == 1)
            {
                // XOR with 0x80000000 clears the top bit of the return code. For example,
                // 0x80000032 gives 50, which becomes 25. A code without the top bit set gives a
                // value far above 100, so progress stays 0.
                uint uiPercent = (urt.dwRetCode ^ 0x80000000);
                if (uiPercent >= 0 && uiPercent <= 100)
                {
                    ProgressValue = uiPercent / 2;
                }
            }
            else if (urt.state_code == 4)
            {
                ProgressValue = 80;
            }
            else
            {
                ProgressValue = 100;
            }
            return ProgressValue;
        }

        /// <summary>
        /// LangTwo is the website value unless CN is chosen, in which case it is "cn". The finished
        /// object replaces CurrentRegionAndLangTwo only at the end.
        /// </summary>
        public void GetRegionAndLangTwo(string website, bool isCN)
        {
            RegionAndLangTwo regionAndLangTwo = new RegionAndLangTwo();
            try
            {
                regionAndLangTwo.LangTwo = website;
                if (isCN)
                {
                    regionAndLangTwo.LangTwo = "cn";
                    regionAndLangTwo.IsCN = true;
                }
                else
                {
                    regionAndLangTwo.IsCN = false;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            LogManager.WriteLine(className, string.Format("[{0}][{1}]", regionAndLangTwo.LangTwo, regionAndLangTwo.IsCN));
            CurrentRegionAndLangTwo = regionAndLangTwo;
        }

        /// <summary>
        /// Returns the body only on HTTP 200. An empty URI, any other status or an exception
        /// returns an empty string. Callers parse the result as JSON.
        /// </summary>
        public async Task<string> GetHttpGetAsync(string webapiName, string requestURI)
        {
            string retStr = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(requestURI))
                {
                    LogManager.WriteLine(className, "requestURI IsNullOrEmpty");
                }
                else
                {
                    Stopwatch _sw = new Stopwatch();
                    _sw.Start();
                    LogManager.WriteLine(className, "Get [" + webapiName + "]: [" + requestURI + "]");
                    var httpResponseMessage = await webapi_http_client.GetAsync(requestURI);
                    LogManager.WriteLine(className, string.Format("[{0}]: [{1}]", webapiName, (int?)httpResponseMessage?.StatusCode));
                    if (httpResponseMessage.StatusCode == HttpStatusCode.OK)
                    {
                        retStr = await httpResponseMessage.Content.ReadAsStringAsync();
                    }
                    _sw.Stop();
                    LogManager.WriteLine(className, string.Format("[{0}] time = {1}(ms)", webapiName, _sw?.ElapsedMilliseconds));
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            LogManager.WriteLine(className, "retStr: [" + retStr + "]");
            return retStr;
        }

        /// <summary>
        /// Asks the support site whether the model has a CPU entry and which OS id applies. It then
        /// builds the driver and BIOS list URLs and returns them as JSON for the service. Any
        /// exception, including a failed parse in the helpers, returns an empty string, which makes
        /// CheckUpdate fail.
        /// </summary>
        public async Task<string> GetDriverRequestURIInJsonAsync()
        {
            string retStr = string.Empty;
            try
            {
                string baseurl_global = "www.vendor-support.example";
                string baseurl_cn = "www.vendor-support-cn.example";
                string ModelName = MachineStatus.MachineStatusHandler.Instance.GetModelName();
                // The CN host is used only when the scan request chose the CN domain.
                string baseurl = CurrentRegionAndLangTwo.IsCN ? baseurl_cn : baseurl_global;
                bool isCPUNameExists = await CheckIfCPUNameExists(baseurl, ModelName, CurrentRegionAndLangTwo.LangTwo);
                int OSID = await GetOSID(baseurl, ModelName, CurrentRegionAndLangTwo.LangTwo, isCPUNameExists);
                string urlbiosBRIVERIA = SupportSite(baseurl) + "/support/api/product.asmx/GetPDBIOS?website=" + WebUtility.UrlEncode(CurrentRegionAndLangTwo.LangTwo) + "&model=" + WebUtility.UrlEncode(ModelName);
                string urldrvBRIVERIA = SupportSite(baseurl) + "/support/api/product.asmx/GetPDDrivers?osid=" + WebUtility.UrlEncode(OSID.ToString()) + "&website=" + WebUtility.UrlEncode(CurrentRegionAndLangTwo.LangTwo) + "&model=" + WebUtility.UrlEncode(ModelName);
                //Check if need append cpu
                if (isCPUNameExists)
                {
                    // When a CPU entry exists, both URLs get a cpu parameter, filled with the
                    // model name.
                    urlbiosBRIVERIA = urlbiosBRIVERIA + "&cpu=" + WebUtility.UrlEncode(ModelName);
                    urldrvBRIVERIA = urldrvBRIVERIA + "&cpu=" + WebUtility.UrlEncode(ModelName);
                }

                //Get KEY_BUILD from service
                string osBuild = RpcCmdRequestManager.Instance.GetOSBuild();
                if (string.IsNullOrEmpty(osBuild))
                {
                    LogManager.WriteLine(className, "osBuild IsNullOrEmpty");
                }
                else if (osBuild == "-1")
                {
                    LogManager.WriteLine(className, "osBuild not support");
                }
                else
                {
                    urldrvBRIVERIA = urldrvBRIVERIA + "&ClientBuildNumber=" + WebUtility.UrlEncode(osBuild);
                }

                LogManager.WriteLine(className, "GetPDDrivers: [" + urldrvBRIVERIA + "]");
                LogManager.WriteLine(className, "GetPDBIOS: [" + urlbiosBRIVERIA + "]");
                JObject jObject = new JObject();
                jObject["DriverUrl"] = urldrvBRIVERIA;
                jObject["BIOSUrl"] = urlbiosBRIVERIA;
                // Sent as the string "1", not as a number or boolean.
                jObject["isReGetWebAPI"] = "1";
                retStr = jObject.ToString();
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            LogManager.WriteLine(className, "ret: [" + retStr + "]");
            return retStr;
        }

        /// <summary>
        /// "https://" + host, unless the SOLVEZA_SUPPORT_SITE setting points every support-site
        /// call at another address (for example the stand-in in stubs/support-site).
        /// </summary>
        private static string SupportSite(string host)
        {
            string setting = Environment.GetEnvironmentVariable("SOLVEZA_SUPPORT_SITE");
            // A setting that ends in '/' has it trimmed, so the path appended after it starts with
            // a single slash.
            return string.IsNullOrEmpty(setting) ? "https://" + host : setting.TrimEnd('/');
        }

        /// <summary>
        /// True only when the reply's Status is success, case ignored, and one entry under
        /// Result.Obj has a Name equal to the model name, case ignored. There is no try here: an
        /// empty or non-JSON reply makes JObject.Parse throw to the caller.
        /// </summary>
        public async Task<bool> CheckIfCPUNameExists(string baseurl, string modelName, string lang)
        {
            string webapiName = "GetPDCPUName";
            string requestURI = SupportSite(baseurl) + "/support/api/product.asmx/" + webapiName + "?website=" + WebUtility.UrlEncode(lang) + "&model=" + WebUtility.UrlEncode(modelName);
            bool isNameExist = false;

            JObject jsonObject = JObject.Parse(await GetHttpGetAsync(webapiName, requestURI));
            string status = jsonObject["Status"]?.ToString();
            if (string.Equals(status, "success", StringComparison.OrdinalIgnoreCase))
            {
                JToken objList = jsonObject.SelectToken("Result.Obj");
                isNameExist = objList.Any(obj => obj["Name"] != null && string.Equals(obj["Name"].ToString(), modelName, StringComparison.OrdinalIgnoreCase));
                LogManager.WriteLine(className, string.Format("isNameExist: [{0}]", isNameExist));
            }
            else
            {
                LogManager.WriteLine(className, "status: [" + status + "]");
            }

            return isNameExist;
        }

        /// <summary>
        /// Returns 52 when an entry name contains "11" and the machine reports Win11. Otherwise it
        /// returns 45 or 44 on a 64-bit or 32-bit OS whose major version is 10. Any other case, or
        /// a non-success status, returns 0, which still goes into the driver URL. Parse failures
        /// leave this method as exceptions.
        /// </summary>
        public async Task<int> GetOSID(string baseurl, string modelName, string lang, bool haveCpu = false)
        {
            string webapiName = "GetPDOS";
            int ret = 0;
            string requestURI = SupportSite(baseurl) + "/support/api/product.asmx/" + webapiName + "?website=" + WebUtility.UrlEncode(lang) + "&model=" + WebUtility.UrlEncode(modelName);
            if (haveCpu)
            {
                // The cpu parameter carries the model name, the same value CheckIfCPUNameExists
                // matched against.
                requestURI = requestURI + "&cpu=" + WebUtility.UrlEncode(modelName);
            }

            JObject jsonObject = JObject.Parse(await GetHttpGetAsync(webapiName, requestURI));
            string status = jsonObject["Status"]?.ToString();
            if (string.Equals(status, "success", StringComparison.OrdinalIgnoreCase))
            {
                JToken objList = jsonObject.SelectToken("Result.Obj");
                bool isWin11Listed = objList != null && objList.Any(obj => obj["Name"] != null && obj["Name"].ToString().Contains("11"));
                if (isWin11Listed && MachineStatus.MachineStatusHandler.Instance.IsRunningWin11())
                {
                    ret = 52;
                }
                else if (Environment.OSVersion.Version.Major == 10)
                {
                    if (Environment.Is64BitOperatingSystem)
                    {
                        ret = 45;
                    }
                    else
                    {
                        ret = 44;
                    }
                }
            }
            else
            {
                LogManager.WriteLine(className, "status: [" + status + "]");
            }
            LogManager.WriteLine(className, string.Format("ret: [{0}]", ret));
            return ret;
        }

        /// <summary>
        /// Asks the global site first, then the CN site if the global one gave no auto_install
        /// value or threw. A value from either site is cached in IsAutoinstall and returned from
        /// then on. If neither answers, false is returned and nothing is cached, so the next call
        /// asks again.
        /// </summary>
        public async Task<bool> GetAutoInstall()
        {
            bool ret = false;
            string webapiName = "CheckModelExists";
            try
            {
                if (IsAutoinstall != null)
                {
                    ret = (bool)IsAutoinstall;
                    LogManager.WriteLine(className, string.Format("Cached auto_install: [{0}]", ret));
                }
                else
                {
                    string ModelName = MachineStatus.MachineStatusHandler.Instance.GetModelName();
                    string sgUrl = SupportSite("www.vendor-support.example") + "/support/webapi/Product/" + webapiName + "?website=global&model=" + WebUtility.UrlEncode(ModelName);
                    string cnUrl = SupportSite("www.vendor-support-cn.example") + "/support/webapi/Product/" + webapiName + "?website=cn&model=" + WebUtility.UrlEncode(ModelName);
                    bool found = false;
                    try
                    {
                        LogManager.WriteLine(className, "Try WW");
                        JObject jsonObject = JObject.Parse(await GetHttpGetAsync(webapiName, sgUrl));
                        string status = jsonObject["Status"]?.ToString();
                        if (string.Equals(status, "success", StringComparison.OrdinalIgnoreCase))
                        {
                            JToken objList = jsonObject.SelectToken("Result.Obj.auto_install");
                            // A missing Result.Obj.auto_install gives null, which counts as not
                            // found and falls through to the CN site.
                            bool? result = objList?.Value<bool>();
                            if (result != null)
                            {
                                ret = (bool)(IsAutoinstall = result);
                                LogManager.WriteLine(className, string.Format("WW auto_install: [{0}]", ret));
                                found = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.WriteLine(className, ex.Message, ex.StackTrace);
                    }
                    if (!found)
                    {
                        try
                        {
                            LogManager.WriteLine(className, "Try CN");
                            JObject jsonObject = JObject.Parse(await GetHttpGetAsync(webapiName, cnUrl));
                            string status = jsonObject["Status"]?.ToString();
                            if (string.Equals(status, "success", StringComparison.OrdinalIgnoreCase))
                            {
                                JToken objList = jsonObject.SelectToken("Result.Obj.auto_install");
                                bool? result = objList?.Value<bool>();
                                if (result != null)
                                {
                                    ret = (bool)(IsAutoinstall = result);
                                    LogManager.WriteLine(className, string.Format("CN auto_install: [{0}]", ret));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.WriteLine(className, ex.Message, ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            return ret;
        }
    }    
}
