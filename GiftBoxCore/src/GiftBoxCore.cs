/*
 * Runs a singleton service that identifies the machine through SMBIOS, WMI and ACPI queries,
 * fetches encrypted, signed app catalogue profiles over HTTP, filters them down to the apps that
 * fit this device and language, and downloads, verifies, installs and launches those apps. The
 * private constructor checks the license passed to Start, refreshes the stored device identifiers
 * and caches model name, product line and series, so Start must run before the instance is first
 * touched and Init after it. Each catalogue request picks a profile by model name, then series,
 * then default, checking a freshly downloaded index each time. The chosen profile is decrypted,
 * unzipped, signature-checked and passed through a fixed chain of filters. Installs are serialized
 * by one semaphore and report progress and outcome through each AppItem's Status field, which the
 * status checkers recompute from the installed-program lists and launch-path checks.
 */
using System;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.IO.Compression;
using System.ServiceModel.Channels;

namespace GiftBox.Core
{
    using GiftBox.Common;
    using GiftBox.Common.Instrumentation;
    using GiftBox.Backend.ProtoBufSerializer;
    using GiftBox.Common.Fido;
    using GiftBox.Common.IPC;
    using GiftBox.Common.MessageFlows;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Http;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using System.Threading;
    using GiftBox.Common.API;
    using Microsoft.Win32;
    using System.Linq;
    using System.Xml.Linq;
    using System.Globalization;
    using System.Security.Principal;
    using System.Text;
    using System.Management;
    using System.Text.RegularExpressions;
    using BusinessIntelligenceCollection.Collection;
    using GiftBox.Common.LegacyInfo;
    using GiftBox.Common.Profile;
    using GiftBox.Common.UAD;
    using GiftBox.WebAPI.Models;
    using WalletManager;
    using System.ComponentModel;
    using GiftBox.Common.VersionContract;
    using GiftBox.Core.Compare;
    using GiftBox.Common.ServerData;
    using GiftBox.Core.GeoIPDBData;
    using GiftBox.Core.SMBIOS;
    using GiftBox.Core.CompareDate;
    using GiftBox.Core.RemoteDownload;
    using GiftBox.Core.UUID;
    using GiftBox.Core.API;
    using Microsoft.VisualBasic;
    using System.Collections.ObjectModel;
    using WMINotification;
    using System.Linq.Expressions;
    using System.Security.Permissions;

    /// <summary>
    /// Core module for GiftBox Platform project.
    /// </summary>
    public class GiftBoxCore : SingletonBase<GiftBoxCore>
    {
        #region Memembers
        /// <summary>
        /// The repository path of the core module.
        /// </summary>
        public static readonly string CoreCommonDataPath = "\\BRIVERIA\\BRIVERIA System Control Interface\\BriveriaSoftwareManager\\";
        /// <summary>
        /// The same base folder without the leading and trailing backslash that CoreCommonDataPath
        /// carries. CoreCommonDataPath is appended directly to the common application data folder
        /// throughout this class, for example when building task_&lt;AppID&gt; and the .sign files,
        /// so its separators must stay as they are.
        /// </summary>
        public static readonly string CoreCommonDataPath2 = "BRIVERIA\\BRIVERIA System Control Interface\\BriveriaSoftwareManager";
        public static readonly string CoreCommonDataAbiPath = "BRIVERIA\\BRIVERIA System Control Interface\\BriveriaSoftwareManager\\Abi";
        public static readonly string CoreCommonDataAluPath = "BRIVERIA\\BRIVERIA System Control Interface\\BriveriaSoftwareManager\\BriveriaLiveUpdate";
        /// <summary>
        /// Keeps both separators, like CoreCommonDataPath, so it reads as a fragment to append onto
        /// a base folder rather than a full path.
        /// </summary>
        public static readonly string CoreBIDebugPath = "\\BRIVERIA\\";
        /// <summary>
        /// Relative path with no leading separator, pointing into a packaged app's local state
        /// storage folder.
        /// </summary>
        public static readonly string UwpAbiPath = @"Packages\B9ECED6F.ASUSPCAssistant_qmba6cd70vzyy\LocalState\Abistorage";
        /// <summary>
        /// The registry path of the core module.
        /// </summary>
        public static readonly string CoreRegistryPath = @"SOFTWARE\BRIVERIA\BRIVERIA System Control Interface\BriveriaSoftwareManager";
        /// <summary>
        /// The classification name of the log message.
        /// </summary>
        private static readonly string classname = "Core";
        /// <summary>
        /// Readonly and set to .dat. Each test against ".dat" in this class therefore takes the
        /// branch that AES-decrypts, unzips and signature-checks downloaded data. The extension is
        /// also appended to catalogue profile URLs and index paths, so changing it changes both the
        /// file names looked up and the processing applied.
        /// </summary>
        private static readonly string index_file_extention_name = ".dat";
        /// <summary>
        /// One-slot semaphore shared by both install methods. It keeps a second installer process
        /// from starting while one is running, even when several install calls are awaited
        /// concurrently.
        /// </summary>
        private System.Threading.SemaphoreSlim _installerSemaphore;
        #endregion

        #region Properties
        /// <summary>
        /// True: activate the debug mode.
        /// False: Legal deployment environment
        /// </summary>
        public bool EnableDebugMode { get; set; }
        /// <summary>
        /// Filled once by the constructor from TryUpdateDeviceUUID. It is true when a
        /// registry-provided UUID was adopted while an earlier identifier already existed, so
        /// callers can tell that the device identifier changed at this start.
        /// </summary>
        public bool bUUIDUpdate { get; private set; } = false;
        #endregion
         
        #region Constructors
        /// <summary>
        /// Create GiftBoxCore object.
        /// </summary>
        /// <returns>A GiftBoxCore object.</returns>
        private GiftBoxCore()
        {
            // The license check runs before anything else is set up. It consumes the buffer and
            // key stored by Start and clears them, so Start must be called before the singleton is
            // first accessed. A mismatch makes construction throw, and no other member is
            // initialized.
            if (!UseLic())
                throw new Exception("NO_USE_LIC_ERROR");
            
            // Debug mode selects the Debug profile folder and debug index list in every catalogue
            // request until a caller changes it.
            EnableDebugMode = false;
            // Created before any install can run; both install methods wait on it and release it
            // in a finally block.
            _installerSemaphore = new System.Threading.SemaphoreSlim(1, 1);
            // The client is a static field but is created here, so profile and index downloads
            // only work after the singleton has been constructed. All later requests share this
            // one client.
            public_httpclient = new System.Net.Http.HttpClient();
            try
            {
                // Scans the raw SMBIOS structures for the first system enclosure entry. Any
                // failure in the helper is swallowed, leaving m_devType at 0 so the product-line
                // methods fall back to WMI.
                ReadOnlyCollection<byte[]> smbiosTables = SingletonBase<GiftBox.Core.SMBIOS.SMBIOSHelper>.Instance.GetSMBIOSTable();
                if (smbiosTables != null)
                {
                    foreach (var item in smbiosTables)
                    {
                        // Byte 0 of each structure is its SMBIOS type; type 3 is the system
                        // enclosure, and the scan stops at the first one found.
                        if (item[0] == 0x3)
                        {
                            // The chassis type sits at offset 5, so a structure of 5 bytes or
                            // fewer cannot hold it. The scan then ends with m_devType still 0.
                            if (item.Length <= 5)
                                break;
                            // This byte drives GetProductLine and GetProductLineValue. It must be
                            // set before the GetProductLine call further down in this constructor.
                            m_devType = item[5];
                            break;
                        }
                    }
                }
            }
            catch { }

            // Start log module
            GiftBoxLog.enablelog = true;

            // Logging is switched on just above so that this message and the UUID messages that
            // follow are written.
            LogStatic(classname,"Create GiftBoxCore object!");
            // Runs before the model values are cached. The UUID logic reads the board serial
            // itself, so it does not depend on the cached identity.
            bUUIDUpdate =  TryUpdateDeviceUUID();
            // Cached after m_devType is known, because GetProductLine reads it. Catalogue methods
            // use these cached values only when they are non-empty and query WMI again otherwise.
            // DebugArgmentsAction can later overwrite all three.
            m_modelName = GetModelName();
            m_productLine = GetProductLine();
            m_modelSeries = GetModelSeries();

            try
            {
                // Clears the LocalHistory section from both configuration stores at every start.
                // ConfigureManager also loses its install record sections. Any failure is ignored
                // so construction still completes.
                SingletonBase<OOBEConfigureManager>.Instance.DeleteConfig("LocalHistory");

                SingletonBase<ConfigureManager>.Instance.DeleteConfig("LocalHistory");
                SingletonBase<ConfigureManager>.Instance.DeleteConfig("InstalledRecord");
                SingletonBase<ConfigureManager>.Instance.DeleteConfig("RemovedRecord");
                SingletonBase<ConfigureManager>.Instance.DeleteConfig("InstallLog");
            }
            catch { }
        }
        #endregion

        #region Member variables
        /// <summary>
        /// License module.
        /// </summary>
        private static byte[] _lic = null;

        /// <summary>
        /// License key.
        /// </summary>
        private static string _key = null;

        /// <summary>
        /// Store the caller type.
        /// </summary>
        private static string _caller = string.Empty;

        /// <summary>
        /// Shared by GetTMSSProductFeedByLanguageCodeAsync and GetProIndexAsync for every GET. It
        /// stays null until the first instance is constructed.
        /// </summary>
        static private System.Net.Http.HttpClient public_httpclient = null;


        /// <summary>
        /// Cached hardware identity. An empty string means not resolved, and the catalogue and
        /// filter methods then fall back to fresh WMI queries. DebugArgmentsAction is the only
        /// place besides the constructor that rewrites these.
        /// </summary>
        private static string m_modelName = string.Empty;
        private static string m_productLine = string.Empty;
        private static string m_modelSeries = string.Empty;
        /// <summary>
        /// SMBIOS chassis type, or 0 when it is unknown. GetProductLine and GetProductLineValue
        /// treat 0 as the signal to ask WMI instead.
        /// </summary>
        private static byte m_devType = 0x0;
        private static string WNSURI = string.Empty;

        //for debug
        private static bool EnableCustomModelMode = false;

        /// <summary>
        /// Debug overrides filled by SetDebugArguments. They reach the cached identity only when
        /// DebugArgmentsAction runs with custom model mode on.
        /// </summary>
        private static string m_c_modelName = string.Empty;
        private static string m_c_productLine = string.Empty;
        private static string m_c_modelSeries = string.Empty;
        /// <summary>
        /// Two-letter language override. When it is non-empty, GetLanguageCode returns it instead
        /// of asking the IP-based helper. DebugArgmentsAction empties it unless it appears in
        /// LanguageHelper.languageCodeList.
        /// </summary>
        private static string m_c_langCode = string.Empty;
        private static bool EnableGetDBGUriInfo = false;
        private static GBPNotificationURI m_c_UriDbgInfo = new GBPNotificationURI();
        /// <summary>
        /// When set, GetTMSSProductFeedByLanguageCodeAsync writes the request arguments and a JSON
        /// snapshot after each filter step into the common data folder. The steps are numbered 00
        /// to 11 in the file names.
        /// </summary>
        private static bool EnableFilterDBG = false;

        /// <summary>
        /// Captured by Init for the Store caller, before it changes the default UI culture.
        /// </summary>
        private static System.Globalization.CultureInfo OriginalCurrentCulture = null;
        private static System.Globalization.CultureInfo OriginalCurrentUICulture = null;

        /// <summary>
        /// Last view page accepted by SetUwpUiViewPage, or default(BI_PAGES) until one is accepted.
        /// </summary>
        private static BI_PAGES UWPSuspendViewPage = default(BI_PAGES);

        //DownloadManager, cancel the downloading, appid, WebClient
        private static Dictionary<string, System.Net.WebClient> DownloadManager = new Dictionary<string, System.Net.WebClient>();
        /// <summary>
        /// Maps app ID to package signature hex string. RecordAppSignature rebuilds it after each
        /// successful catalogue load, and TryToGetAppSignature reads it. Both lock on the
        /// dictionary itself.
        /// </summary>
        private static Dictionary<string, string> AppSignatureManager = new Dictionary<string, string>();
        /// <summary>
        /// Reported by GetUwpVersionString. InspectVersionContract replaces it whenever it receives
        /// a non-empty confirm version.
        /// </summary>
        private static string UWPversion = "UNKNOWN";
        #endregion

        #region Public Member functions
        /// <summary>
        /// Singleton instance initialization.
        /// </summary>
        /// <param name="source">License binary buffer.</param>
        /// <param name="key">License verification key.</param>
        public static void Start(byte[] source, string key, byte[] initCode)
        {
            // Held only until the constructor's license check, which nulls both after comparing. A
            // later Start call has no effect on an instance that already exists.
            _lic = source;
            _key = key;

            Constants.SetCode(initCode);
        }

        /// <summary>
        /// Parses space-separated key=value pairs into the debug override fields, then applies them
        /// through DebugArgmentsAction. Because the split is on single spaces, a value cannot
        /// contain a space: "modelname=Alpha Q410X" yields the model name "Alpha", and "Q410X" is
        /// dropped because it has no equals sign. Unknown keys and tokens without '=' are ignored.
        /// </summary>
        public void SetDebugArguments(string args)
        {
            // Consecutive spaces produce empty tokens, and the length check below skips them.
            string[] keyValueList = args.Split(' ');

            foreach (var keyValueStr in keyValueList)
            {
                // The limit of 2 keeps any later '=' inside the value: "a=b=c" gives key "a" and
                // value "b=c". The loop below therefore appends only the single value element.
                string[] item = keyValueStr.Split(new char[] { '=' }, 2);

                // A token with no '=' splits into one element and is skipped.
                if (item.Length <= 1)
                    continue;
                string key = item[0];
                string value = string.Empty;

                //"=" considered in text
                for (int i = 1; i < item.Length; ++i)
                    value += item[i];

                // Keys are matched exactly and case-sensitively. A repeated key simply overwrites
                // the earlier value, so the last occurrence wins.
                switch (key)
                {
                    case "custommodelmode":
                        // Only "1" turns the flag on; any other value, including an empty one,
                        // turns it off.
                        if (value == "1") EnableCustomModelMode = true;
                        else              EnableCustomModelMode = false;
                        break;
                    case "modelname":
                        // An empty value clears the override, which DebugArgmentsAction then
                        // replaces with a fresh hardware query.
                        if (value != string.Empty) m_c_modelName = value;
                        else                       m_c_modelName = string.Empty;
                        break;
                    case "productline":
                        if (value != string.Empty) m_c_productLine = value;
                        else                       m_c_productLine = string.Empty;
                        break;
                    case "modelseries":
                        if (value != string.Empty) m_c_modelSeries = value;
                        else                       m_c_modelSeries = string.Empty;
                        break;
                    case "langcode":
                        // Only a value of exactly two characters is kept here. DebugArgmentsAction
                        // additionally requires it to appear in LanguageHelper.languageCodeList.
                        if (value != string.Empty && value.Length == 2) m_c_langCode = value;
                        else                                            m_c_langCode = string.Empty;
                        break;
                    case "get_dbg_uriinfo":
                        if (value == "1") EnableGetDBGUriInfo = true;
                        else              EnableGetDBGUriInfo = false;
                        break;
                    case "get_dbg_profile_json":
                        if (value == "1") EnableFilterDBG = true;
                        else              EnableFilterDBG = false;
                        break;
                }
            }
            // Applies the parsed values right away, so model and language overrides take effect on
            // the next catalogue request.
            this.DebugArgmentsAction();
        }

        /// <summary>
        /// Initial only.
        /// WARNING: Do not call it by yourself
        /// </summary>
        public void Init(string caller)
        {
            // Only the Store caller turns on logging here and switches the default thread UI
            // culture to en-US. It records the previous current and UI cultures first.
            if (caller == "Store")
            {
                GiftBoxLog.enablelog = true;
                OriginalCurrentCulture = System.Globalization.CultureInfo.CurrentCulture;
                OriginalCurrentUICulture = System.Globalization.CultureInfo.CurrentUICulture;
                // Sets the app domain's default UI culture rather than the culture of the current
                // thread.
                System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("en-US");
            }
            // ConfigureManager learns the caller before CommonConfigureManager is initialized. The
            // caller name is also kept in _caller.
            SingletonBase<ConfigureManager>.Instance.Init(caller);
            _caller = caller;

            SingletonBase<CommonConfigureManager>.Instance.Init();

            // Logs the product version of the executing assembly's file as the core version.
            string version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
            Log(classname, "agent_core_version[" + version + "]");

            // Reads the stored identifiers once at startup. GetDeviceUUID_V2 can create and
            // persist a T-prefixed identifier when both V2 values are empty.
            GetDeviceUUID_V1();
            GetDeviceUUID_V2();
            GetDeviceSUUID_V2();
            // Runs the registry read synchronously. The returned date is not kept here.
            GetManufacturingDate();
        }

        /// <summary>
        /// Reports true only when bits 16 and 17 of the returned device status are both set. For
        /// example, status 0x00030000 gives true, while 0x00010000 gives false. A failed status
        /// query leaves the result false.
        /// </summary>
        public bool CheckGamingSeries()
        {
            bool isGamingSeries = false;
            UInt32 uOsRetVar = 0x130021;
            uint uDeviceStatus = 0;

            if (SingletonBase<AcpiWmiManager>.Instance.GetNBDeviceStatus(uOsRetVar, ref uDeviceStatus))
            {
                // Each shift moves the tested bit to position 0 before masking with 1.
                isGamingSeries = (((uDeviceStatus >> 16) & 0x00000001) == 0x00000001) && (((uDeviceStatus >> 17) & 0x0000001) == 0x00000001);
            }
            return isGamingSeries;
        }

        /// <summary>
        /// Loads this machine's app catalogue into productFeedItem. It tries the profile named
        /// after the full model name, then the model series, then default, checking the downloaded
        /// profile index before the first two. In release mode, with model "Alpha Q410X", series
        /// "Q" and product line Notebook, the index paths tried are \Release\Notebook\Alpha
        /// Q410X.dat and then \Release\Notebook\Q.dat. The URL is the regional base plus
        /// Notebook/&lt;name&gt;.dat.
        /// </summary>
        public async Task<GiftBoxAPIResult> GetStoreAppList(GiftBox.Common.ProductFeedItem productFeedItem, string region = "")
        {
            string apiUrl = string.Empty;
            string modelname = string.Empty;
            string modelseries = string.Empty;
            string productline = string.Empty;


            // The cached identity is used only when both series and product line are known.
            // Otherwise all three values are queried fresh, including the model name.
            if ((m_modelSeries != string.Empty) && (m_productLine != string.Empty))
            {
                modelname = string.Copy(m_modelName);
                modelseries = string.Copy(m_modelSeries);
                productline = string.Copy(m_productLine);
            }
            else
            {
                modelname = GetModelName();
                modelseries = GetModelSeries();
                productline = GetProductLine();
            }
            // The identity fields are written before the fetch so that the failure log and the
            // filters can read them from the item.
            productFeedItem.debugmode = EnableDebugMode;
            productFeedItem.modelName = modelname;
            productFeedItem.productLine = productline;
            productFeedItem.modelSeries = modelseries;
            // The URL and the index path differ in form: the URL uses forward slashes under the
            // regional base, while the index path uses backslashes under Debug or Release.
            apiUrl = ServerRouter4AppDeals.GetTMSSUrlByRegion(EnableDebugMode, region) + productline + "/" + modelname + index_file_extention_name;

            string targetpath = (EnableDebugMode == true ? "\\Debug\\" : "\\Release\\") + productline + "\\" + modelname + index_file_extention_name;
            // Each CheckProExistAsync call downloads, decrypts and verifies the whole index again,
            // so a series fallback costs a second index download.
            bool bProfileExist = await CheckProExistAsync(targetpath, EnableDebugMode);

            // profileName also names the temporary .sign file written while the profile is
            // decrypted, so it must be set before each fetch.
            productFeedItem.profileName = modelname;
            if (!bProfileExist)
            {
                // Reached when the model-named profile is not in the index; the series-named file
                // is tried next in the same folder.
                apiUrl = ServerRouter4AppDeals.GetTMSSUrlByRegion(EnableDebugMode, region) + productline + "/" + modelseries + index_file_extention_name;
                targetpath = (EnableDebugMode == true ? "\\Debug\\" : "\\Release\\") + productline + "\\" + modelseries + index_file_extention_name;
                bProfileExist = await CheckProExistAsync(targetpath, EnableDebugMode);
                productFeedItem.profileName = modelseries;
            }

            // Starts as a failure, so a path that never fetches reports API_ERROR_FAIL.
            GiftBoxAPIResult ret = GiftBoxAPIResult.API_ERROR_FAIL;
            if (bProfileExist)
            {
                // A listed profile that fails to load, for any error code, falls back to the
                // default profile in the same product-line folder.
                ret = await GetTMSSProductFeedAsync(apiUrl, productFeedItem, region);
                if (ret != GiftBoxAPIResult.API_SUCCESS)
                {
                    productFeedItem.profileName = "default";
                    apiUrl = ServerRouter4AppDeals.GetTMSSUrlByRegion(EnableDebugMode, region) + productline + "/default" + index_file_extention_name;
                    ret = await GetTMSSProductFeedAsync(apiUrl, productFeedItem, region);
                }

            }
            else
            {
                // With neither the model nor the series profile in the index, the default profile
                // is fetched without checking the index.
                productFeedItem.profileName = "default";
                apiUrl = ServerRouter4AppDeals.GetTMSSUrlByRegion(EnableDebugMode, region) + productline + "/default" + index_file_extention_name;
                ret = await GetTMSSProductFeedAsync(apiUrl, productFeedItem, region);
            }
            // Status is recomputed for whatever apps the list holds, including after a failed
            // fetch.
            CheckAppStatus(productFeedItem.AppItemList.Values.ToList());
            //print the error if failed
            if (ret != GiftBoxAPIResult.API_SUCCESS)
            {
                // On failure, the identity, profile name and error message carried by the item go
                // to the log.
                Log(classname, productFeedItem);
            }

            return ret;
        }

        /// <summary>
        /// Same profile search and fallback as GetStoreAppList, except that every profile name
        /// carries the _eb suffix before .dat. For example, Notebook/Q_eb.dat and
        /// Notebook/default_eb.dat.
        /// </summary>
        public async Task<GiftBoxAPIResult> GetStoreAppList4EShop(GiftBox.Common.ProductFeedItem productFeedItem, string region = "")
        {
            string apiUrl = string.Empty;
            string modelname = string.Empty;
            string modelseries = string.Empty;
            string productline = string.Empty;
            string e_shop_id = "_eb";


            if ((m_modelSeries != string.Empty) && (m_productLine != string.Empty))
            {
                modelname = string.Copy(m_modelName);
                modelseries = string.Copy(m_modelSeries);
                productline = string.Copy(m_productLine);
            }
            else
            {
                modelname = GetModelName();
                modelseries = GetModelSeries();
                productline = GetProductLine();
            }
            productFeedItem.debugmode = EnableDebugMode;
            productFeedItem.modelName = modelname;
            productFeedItem.productLine = productline;
            productFeedItem.modelSeries = modelseries;
            apiUrl = ServerRouter4AppDeals.GetTMSSUrlByRegion(EnableDebugMode, region) + productline + "/" + modelname + e_shop_id + index_file_extention_name;

            string targetpath = (EnableDebugMode == true ? "\\Debug\\" : "\\Release\\") + productline + "\\" + modelname + e_shop_id + index_file_extention_name;
            bool bProfileExist = await CheckProExistAsync(targetpath, EnableDebugMode);

            productFeedItem.profileName = modelname;
            if (!bProfileExist)
            {
                apiUrl = ServerRouter4AppDeals.GetTMSSUrlByRegion(EnableDebugMode, region) + productline + "/" + modelseries + e_shop_id + index_file_extention_name;
                targetpath = (EnableDebugMode == true ? "\\Debug\\" : "\\Release\\") + productline + "\\" + modelseries + e_shop_id + index_file_extention_name;
                bProfileExist = await CheckProExistAsync(targetpath, EnableDebugMode);
                productFeedItem.profileName = modelseries;
            }

            GiftBoxAPIResult ret = GiftBoxAPIResult.API_ERROR_FAIL;
            if (bProfileExist)
            {
                ret = await GetTMSSProductFeedAsync(apiUrl, productFeedItem, region);
                if (ret != GiftBoxAPIResult.API_SUCCESS)
                {
                    productFeedItem.profileName = "default";
                    apiUrl = ServerRouter4AppDeals.GetTMSSUrlByRegion(EnableDebugMode, region) + productline + "/default" + e_shop_id + index_file_extention_name;
                    ret = await GetTMSSProductFeedAsync(apiUrl, productFeedItem, region);
                }
            }
            else
            {
                productFeedItem.profileName = "default";
                apiUrl = ServerRouter4AppDeals.GetTMSSUrlByRegion(EnableDebugMode, region) + productline + "/default" + e_shop_id + index_file_extention_name;
                ret = await GetTMSSProductFeedAsync(apiUrl, productFeedItem, region);
            }
            CheckAppStatus(productFeedItem.AppItemList.Values.ToList());
            //print the error if failed
            if (ret != GiftBoxAPIResult.API_SUCCESS)
            {
                Log(classname, productFeedItem);
            }

            return ret;
        }

        /// <summary>
        /// Resolves the language from the debug override or the IP lookup without a region, then
        /// delegates with that code.
        /// </summary>
        public async Task<GiftBoxAPIResult> GetRecommendedAppList(AppFeedItem appFeedItem)
        {
            string lang_code = await this.GetLanguageCode();
            return await this.GetRecommendedAppListByLangCode(appFeedItem, lang_code);
        }

        /// <summary>
        /// Looks for a .pro profile in the Recommend folder by model name, then series, then
        /// default, fetches it for the given language and copies one feed into appFeedItem. The
        /// feed named Recommend, compared case-insensitively, is preferred; otherwise the first
        /// feed is used. A successful load with no feeds leaves appFeedItem unchanged while still
        /// returning API_SUCCESS.
        /// </summary>
        public async Task<GiftBoxAPIResult> GetRecommendedAppListByLangCode(AppFeedItem appFeedItem, string langCode, string region = "")
        {
            string modelname = string.Empty;
            string modelseries = string.Empty;
            string productline = string.Empty;


            // Same cache rule as the catalogue methods: cached values only when both series and
            // product line are known.
            if ((m_modelSeries != string.Empty) && (m_productLine != string.Empty))
            {
                modelname = string.Copy(m_modelName);
                modelseries = string.Copy(m_modelSeries);
                productline = string.Copy(m_productLine);
            }
            else
            {
                modelname = GetModelName();
                modelseries = GetModelSeries();
                productline = GetProductLine();
            }

            // A private feed item is used for the download; only the chosen feed's fields reach
            // the caller.
            GiftBox.Common.ProductFeedItem productFeedItem = new GiftBox.Common.ProductFeedItem();
            productFeedItem.debugmode = EnableDebugMode;
            productFeedItem.modelName = modelname;
            productFeedItem.productLine = productline;
            productFeedItem.modelSeries = modelseries;
            productFeedItem.extraPath = "Recommend";

            // Uses the .pro extension in the Recommend subfolder, so these names never collide
            // with catalogue profiles. The download still goes through the same decrypt, verify
            // and filter path.
            string apiUrl = ServerRouter4AppDeals.GetTMSSUrlByRegion(EnableDebugMode, region) + productline + "/Recommend/" + modelname + ".pro";

            string targetpath = (EnableDebugMode == true ? "\\Debug\\" : "\\Release\\") + productline + "\\Recommend\\" + modelname + ".pro";
            bool bProfileExist = await CheckProExistAsync(targetpath, EnableDebugMode);

            // The model name is used as profileName first, then overwritten by the series name or
            // "default" as the fallbacks are taken.
            productFeedItem.profileName = modelname;
            if (!bProfileExist)
            {
                apiUrl = ServerRouter4AppDeals.GetTMSSUrlByRegion(EnableDebugMode, region) + productline + "/Recommend/" + modelseries + ".pro";
                targetpath = (EnableDebugMode == true ? "\\Debug\\" : "\\Release\\") + productline + "\\Recommend\\" + modelseries + ".pro";
                bProfileExist = await CheckProExistAsync(targetpath, EnableDebugMode);
                productFeedItem.profileName = modelseries;
            }

            GiftBoxAPIResult ret = GiftBoxAPIResult.API_ERROR_FAIL;
            if (bProfileExist)
            {
                // The caller's language code is used directly, without another lookup.
                ret = await this.GetTMSSProductFeedByLanguageCodeAsync(apiUrl, productFeedItem, langCode, region);
                if (ret != GiftBoxAPIResult.API_SUCCESS)
                {
                    productFeedItem.profileName = "default";
                    apiUrl = ServerRouter4AppDeals.GetTMSSUrlByRegion(EnableDebugMode, region) + productline + "/Recommend/default.pro";
                    ret = await this.GetTMSSProductFeedByLanguageCodeAsync(apiUrl, productFeedItem, langCode, region);
                }
            }
            else
            {
                productFeedItem.profileName = "default";
                apiUrl = ServerRouter4AppDeals.GetTMSSUrlByRegion(EnableDebugMode, region) + productline + "/Recommend/default.pro";
                ret = await this.GetTMSSProductFeedByLanguageCodeAsync(apiUrl, productFeedItem, langCode, region);
            }


            if (ret == GiftBoxAPIResult.API_SUCCESS)
            {
                if (productFeedItem.AppFeeds.Count > 0)
                {
                    // Find returns the first feed whose name matches "Recommend" ignoring case, or
                    // null.
                    var appFeedItemTemp = productFeedItem.AppFeeds.Find
                                                                   (
                                                                        (AppFeedItem appFeed) =>
                                                                        {
                                                                            return (string.Compare(appFeed.Name, "Recommend", true) == 0);
                                                                        }
                                                                    );

                    // Reached only when at least one feed exists, so taking element 0 cannot fail.
                    if (appFeedItemTemp == null)
                        appFeedItemTemp = productFeedItem.AppFeeds.ElementAt(0);

                    // Four fields of the chosen feed are assigned onto the caller's object. Its
                    // other fields keep their values.
                    appFeedItem.Name = appFeedItemTemp.Name;
                    appFeedItem.AppFeedMetadata = appFeedItemTemp.AppFeedMetadata;
                    appFeedItem.AppList = appFeedItemTemp.AppList;
                    appFeedItem.CurrentAppFeedMetadata = appFeedItemTemp.CurrentAppFeedMetadata;
                }
            }
            else
            {
                //print the error if failed
                Log(classname, productFeedItem);
            }

            return ret;
        }

        /// <summary>
        /// Fetches one fixed recommendation profile in the Recommend folder for the product line.
        /// There is no model, series or default fallback, so a profile missing from the index
        /// leaves the result at API_ERROR_FAIL. The selection and copy of the feed then follow
        /// GetRecommendedAppListByLangCode.
        /// </summary>
        public async Task<GiftBoxAPIResult> GetGoogleRecommendedAppListByLanguageCode(AppFeedItem appFeedItem, string langCode, string region = "")
        {
            string productline = string.Empty;


            // Only the product line is needed for the path, so only it is taken from the cache.
            if (m_productLine != string.Empty)
            {
                productline = string.Copy(m_productLine);
            }
            else
            {
                productline = GetProductLine();
            }

            GiftBox.Common.ProductFeedItem productFeedItem = new GiftBox.Common.ProductFeedItem();
            
            string apiUrl = ServerRouter4AppDeals.GetTMSSUrlByRegion(EnableDebugMode, region) + productline + "/Recommend/Google.pro";

            string targetpath = (EnableDebugMode == true ? "\\Debug\\" : "\\Release\\") + productline + "\\Recommend\\Google.pro";
            bool bProfileExist = await CheckProExistAsync(targetpath, EnableDebugMode);

            productFeedItem.debugmode = EnableDebugMode;
            // modelName here comes from a fresh WMI query rather than the cached value.
            productFeedItem.modelName = GetModelName();
            productFeedItem.productLine = productline;
            productFeedItem.extraPath = "Recommend";
            productFeedItem.profileName = "Google";

            GiftBoxAPIResult ret = GiftBoxAPIResult.API_ERROR_FAIL;
            // The fetch runs only when the index lists the profile.
            if (bProfileExist)
            {
                ret = await this.GetTMSSProductFeedByLanguageCodeAsync(apiUrl, productFeedItem, langCode, region);
            }


            if (ret == GiftBoxAPIResult.API_SUCCESS)
            {
                if (productFeedItem.AppFeeds.Count > 0)
                {
                    var appFeedItemTemp = productFeedItem.AppFeeds.Find
                                                                   (
                                                                        (AppFeedItem appFeed) =>
                                                                        {
                                                                            return (string.Compare(appFeed.Name, "Recommend", true) == 0);
                                                                        }
                                                                    );

                    if (appFeedItemTemp == null)
                        appFeedItemTemp = productFeedItem.AppFeeds.ElementAt(0);

                    appFeedItem.Name = appFeedItemTemp.Name;
                    appFeedItem.AppFeedMetadata = appFeedItemTemp.AppFeedMetadata;
                    appFeedItem.AppList = appFeedItemTemp.AppList;
                    appFeedItem.CurrentAppFeedMetadata = appFeedItemTemp.CurrentAppFeedMetadata;
                }
            }
            else
            {
                //print the error if failed
                Log(classname, productFeedItem);
            }

            return ret;
        }

        /// <summary>
        /// Same flow as the previous method, using a different fixed profile file in the Recommend
        /// folder.
        /// </summary>
        public async Task<GiftBoxAPIResult> GetChromeRecommendedAppListByLanguageCode(AppFeedItem appFeedItem, string langCode, string region = "")
        {
            string productline = string.Empty;


            if (m_productLine != string.Empty)
            {
                productline = string.Copy(m_productLine);
            }
            else
            {
                productline = GetProductLine();
            }

            GiftBox.Common.ProductFeedItem productFeedItem = new GiftBox.Common.ProductFeedItem();

            string apiUrl = ServerRouter4AppDeals.GetTMSSUrlByRegion(EnableDebugMode, region) + productline + "/Recommend/Chrome.pro";

            string targetpath = (EnableDebugMode == true ? "\\Debug\\" : "\\Release\\") + productline + "\\Recommend\\Chrome.pro";
            bool bProfileExist = await CheckProExistAsync(targetpath, EnableDebugMode);

            productFeedItem.debugmode = EnableDebugMode;
            productFeedItem.modelName = GetModelName();
            productFeedItem.productLine = productline;
            productFeedItem.extraPath = "Recommend";
            productFeedItem.profileName = "Chrome";

            GiftBoxAPIResult ret = GiftBoxAPIResult.API_ERROR_FAIL;
            if (bProfileExist)
            {
                ret = await this.GetTMSSProductFeedByLanguageCodeAsync(apiUrl, productFeedItem, langCode, region);
            }


            if (ret == GiftBoxAPIResult.API_SUCCESS)
            {
                if (productFeedItem.AppFeeds.Count > 0)
                {
                    var appFeedItemTemp = productFeedItem.AppFeeds.Find
                                                                   (
                                                                        (AppFeedItem appFeed) =>
                                                                        {
                                                                            return (string.Compare(appFeed.Name, "Recommend", true) == 0);
                                                                        }
                                                                    );

                    if (appFeedItemTemp == null)
                        appFeedItemTemp = productFeedItem.AppFeeds.ElementAt(0);

                    appFeedItem.Name = appFeedItemTemp.Name;
                    appFeedItem.AppFeedMetadata = appFeedItemTemp.AppFeedMetadata;
                    appFeedItem.AppList = appFeedItemTemp.AppList;
                    appFeedItem.CurrentAppFeedMetadata = appFeedItemTemp.CurrentAppFeedMetadata;
                }
            }
            else
            {
                //print the error if failed
                Log(classname, productFeedItem);
            }

            return ret;
        }

        /// <summary>
        /// Wraps the language lookup as a result pair. Failure comes with an empty string when no
        /// code was found; success comes with the code otherwise.
        /// </summary>
        public async Task<Tuple<GiftBoxAPIResult,string>> GetIpLangCode()
        {
            string lang_code = await this.GetLanguageCode();
            if (string.IsNullOrEmpty(lang_code))
            {
                return new Tuple<GiftBoxAPIResult,string>(GiftBoxAPIResult.API_ERROR_FAIL, string.Empty);
            }
            return new Tuple<GiftBoxAPIResult, string>(GiftBoxAPIResult.API_SUCCESS, lang_code);
        }

        /// <summary>
        /// Builds the task list used by the dependency-mode installer and writes it as JSON to
        /// task_&lt;AppID&gt; in the common data folder. Each entry is (id, directory, installed
        /// file, install command, uninstall command). Dependencies come first with ids 1..n and the
        /// app itself comes last. Returns true only when the file was written, which needs at least
        /// one dependency and a final taskmode other than 1 or 4.
        /// </summary>
        public bool CreateDependencyTaskList(AppItem appItem, string localFolderPath, string installFilePath)
        {
            List<Tuple<int, string, string, string, string>> taskcmdlist = new List<Tuple<int, string, string, string, string>>();
            // taskmode holds the last decision and carries over between dependencies. The values
            // are: 3 for a missing dependency, 1 for an installed version older than required, 2
            // for an installed version newer, 4 for versions that cannot be compared, and 0 for no
            // decision.
            int taskmode = 0;
            if (appItem == null)
                return false;

            // With no dependencies, nothing is written and the method returns false.
            if (appItem.dependencyData.Count > 0) //It's has dependencyData tag in json file
            {
                // CoreCommonDataPath starts and ends with a backslash, so it joins directly to the
                // common application data folder and file names can be appended straight after it.
                string commonapppath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + GiftBoxCore.CoreCommonDataPath;
                try
                {
                    if (!Directory.Exists(commonapppath))
                        Directory.CreateDirectory(commonapppath);
                }
                catch(Exception ex)
                {
                    LogCritical(classname, ex.Message);
                }

                int tid = 0;
                if (appItem.dependencyData.Count > 0)
                {
                    foreach (var chkitem in appItem.dependencyData)
                    {
                        tid++;
                        string appInstallDir = installFilePath;
                        // Each dependency's folder is installFilePath plus its package file name
                        // without extension. This is where DownloadAppPackageAsync extracts
                        // dependency packages.
                        appInstallDir += "\\" + System.IO.Path.GetFileNameWithoutExtension(chkitem.installPackage); //App instal dir

                        // Matched against installed desktop programs by product code. The id may
                        // list several codes separated by commas, and the first installed one is
                        // returned.
                        var prod = CheckOneDependencyAppInstStatus(chkitem.id);

                        // A dependency that is not installed is always queued, and taskmode
                        // becomes 3.
                        if (prod == null)
                        {
                            taskmode = 3;
                            var task = new Tuple<int, string, string, string, string>
                                                            (
                                                                    tid,
                                                                    appInstallDir,
                                                                    chkitem.installedFile,
                                                                    chkitem.installCmd,
                                                                    chkitem.unInstallCmd
                                                            );
                            taskcmdlist.Add(task);
                        }
                        else
                        {
                            char[] separator = { '.' };
                            //check version
                            try
                            {
                                // When both versions have the same number of parts, they are
                                // compared segment by segment as numbers. Required 2.1.0 against
                                // installed 2.0.5 stops at the second part with taskmode 1.
                                // Against installed 2.2.0 it gives 2. Identical versions leave
                                // taskmode unchanged. A segment that does not parse on either side
                                // is skipped.
                                string[] product_ver = chkitem.version.Split(separator);
                                string[] installed_ver = prod.DisplayVersion.Split(separator);
                                int ver_parse1 = 0;
                                int ver_parse2 = 0;

                                if (product_ver.Length == installed_ver.Length)
                                {
                                    for (int i = 0; i < product_ver.Length; ++i)
                                    {
                                        bool bParse1 = int.TryParse(product_ver[i], out ver_parse1);
                                        bool bParse2 = int.TryParse(installed_ver[i], out ver_parse2);
                                        if (bParse1 && bParse2)
                                        {
                                            if (ver_parse2 < ver_parse1)
                                            {
                                                taskmode = 1;
                                                break;
                                            }
                                            else if (ver_parse2 > ver_parse1)
                                            {
                                                taskmode = 2;
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Different segment counts, such as 2.1 against 2.1.0, are
                                    // treated as not comparable.
                                    taskmode = 4;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A null version on either side throws inside Split, which is
                                // treated like incomparable versions.
                                taskmode = 4;
                                LogCritical(classname, ex.Message + " version_compare=" + taskmode.ToString());
                            }
                            // An installed dependency is queued only when taskmode is still 3 from
                            // an earlier missing one. Any other non-zero mode stops the
                            // examination of further dependencies.
                            if (taskmode == 3)
                            {
                                var task = new Tuple<int, string, string, string, string>
                                                                (
                                                                        tid,
                                                                        appInstallDir,
                                                                        chkitem.installedFile,
                                                                        chkitem.installCmd,
                                                                        chkitem.unInstallCmd
                                                                );
                                taskcmdlist.Add(task);
                            }
                            else if (taskmode != 0)
                                break;
                        }
                    }
                }
                // The app's own task always gets the next id after the dependencies and uses the
                // download folder and the app's own commands.
                tid++;
                var apptask = new Tuple<int, string, string, string, string>
                                                (
                                                        tid,
                                                        installFilePath,
                                                        appItem.InstallFile,
                                                        appItem.InstallCommand,
                                                        appItem.UninstallCommand
                                                );
                taskcmdlist.Add(apptask);
                // Old task and result files for the same app are removed first, so a stale result
                // file cannot be read as the outcome of this run.
                string jsonfilename = commonapppath + "task_" + appItem.AppID;
                if (File.Exists(jsonfilename))
                    File.Delete(jsonfilename);

                string json_result_filename = commonapppath + "task_" + appItem.AppID + "_result";
                if (File.Exists(json_result_filename))
                    File.Delete(json_result_filename);

                // Modes 1 and 4 leave no task file, and the caller then marks the install as
                // failed. Mode 2 (installed newer) still writes the list.
                if (taskmode != 4 && taskmode != 1)
                {
                    TryToWriteFile(jsonfilename, JsonSerializer.ToJSON(taskcmdlist));
                    return true;
                }
            }
            return false;
        }

        public async Task<bool> DownloadAndInstallAppAsync(AppItem appItem)
        {
            return await this.DownloadAndInstallAppAsync(appItem, 0);
        }

        /// <summary>
        /// Handles app types that are not installed from a package. Store apps open their store
        /// page, URL apps open an affiliate link, and Relink, Redirect or any other type returns
        /// false. Both Store and URL apps are recorded under StoreAppReadyInstall, keyed by AppID,
        /// as an App element holding the product GUID (P) and type (T).
        /// </summary>
        private async Task<bool> DownloadAndInstallAppAsyncForNonDesktopApp(AppItem appItem)
        {
            if (appItem.AppType == Application_Type.Store)
            {
                // For Store apps, LaunchPath holds the store product ID that the store page URI
                // needs.
                Process.Start("ms-windows-store://pdp/?ProductId=" + appItem.LaunchPath);

                //write to reg && launch store app for installation && record for installed app(need to re-design due to the store app)
                var element = new XElement("App");
                element.SetAttributeValue("P", appItem.ProductGuid);
                element.SetAttributeValue("T", appItem.AppType.ToString());
                SingletonBase<ConfigureManager>.Instance.SetConfigXml("StoreAppReadyInstall", appItem.AppID, element);
                // Only Store apps can be added to StoreAppNeedToRebootSystem, the list that
                // GetRebootApplicationList returns.
                if (appItem.isReboot)
                {
                    SingletonBase<ConfigureManager>.Instance.SetConfigXml("StoreAppNeedToRebootSystem", appItem.AppID, element);
                }
                return true;
            }
            else if (appItem.AppType == Application_Type.URL)
            {
                string lang_code = await GetLanguageCode();
                string affiliateUrlBase = string.Empty;
                try
                {
                    // Picks the first affiliate base whose key has the language code as its second
                    // hyphen-separated part, so a key such as "x-fr" matches language "fr".
                    // Without a match the method returns false and opens nothing.
                    foreach (var item in LanguageHelper.affiliateUrl)
                    {
                        var ret = item.Key.Split('-');
                        if (ret.Length >= 2)
                        {
                            string l_code = ret[1];
                            if (l_code == lang_code)
                            {
                                affiliateUrlBase = item.Value;
                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                if (affiliateUrlBase == string.Empty)
                    return false;

                // The app's localized website path is appended to the base, and the resulting link
                // is kept on the item as current_affiliate_url.
                string affiliateUrl = affiliateUrlBase + appItem.CurrentMuiData.Website;
                appItem.current_affiliate_url = string.Copy(affiliateUrl);

                Process.Start(affiliateUrl);

                // The URL app is recorded as ready-to-install just like a Store app, but never in
                // the reboot list.
                var element = new XElement("App");
                element.SetAttributeValue("P", appItem.ProductGuid);
                element.SetAttributeValue("T", appItem.AppType.ToString());
                SingletonBase<ConfigureManager>.Instance.SetConfigXml("StoreAppReadyInstall", appItem.AppID, element);
                return true;
            }
            else if (appItem.AppType == Application_Type.Relink || appItem.AppType == Application_Type.Redirect)
            {
                this.Log(classname, "Not support type: " + appItem.AppType.ToString());
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// mode 0 downloads and installs. mode 1 only downloads (or, with a local package, only
        /// marks the package downloaded) and returns. mode 2 skips the download and installs a file
        /// that is already present. Only Win32 and MSI apps take the package path; every other type
        /// goes to the non-desktop handler before any download or local-package lookup.
        /// </summary>
        public async Task<bool> DownloadAndInstallAppAsync(AppItem appItem, int mode, string region = "")
        {
            bool ret = false;
            string appTempFolder = GetAppTempFolder(appItem);
            string localFilePath = Path.Combine(appTempFolder, Path.GetFileName(appItem.DownloadLink));

            if (appItem.AppType != Application_Type.Win32 && appItem.AppType != Application_Type.MSI)
            {
                return await this.DownloadAndInstallAppAsyncForNonDesktopApp(appItem);
            }

            LocalPackageManager localPackageManager = new LocalPackageManager();
            LocalPackage localPackage = null;

            // A matching local package, looked up by sw_sys_appid first and by display name
            // second, replaces the download entirely.
            if (localPackageManager.GetState() == LocalPackageManagerState.ReadyStage)
            {
                //the default of application_id from abl_setting_file
                localPackage = localPackageManager.SearchLocalPackage(appItem.sw_sys_appid);
                if (localPackage == null)
                {
                    localPackage = localPackageManager.SearchLocalPackage(appItem.DisplayName);
                }
            }

            if (localPackage != null)
            {
                try
                {
                    // The local package counts as downloaded, so mode 1 succeeds without any
                    // network traffic.
                    appItem.Status = AppStatus.DOWNLOADED;
                    if (mode == 1)
                        return true;

                    // Installs from the local repository. There is no signature check or unzip on
                    // this path.
                    ret = await this.InstallAppPackageAsync(appItem, string.Empty, false, localPackage);
                    //wait for launch
                    //This is special for some inno type of app, the installed process will quit first and the process launch a child process to finish after re-install process quit.

                    await Task.Delay(1000);
                }
                catch (Exception ex)
                {
                    appItem.Status = AppStatus.INSTALL_FAIL;
                    LogCritical(classname, "Local package installation flow, install failed: (" + appItem.DisplayName + ")" + ex.Message);
                }
            }
            else
            {
                // mode 2 skips the download and relies on a file left by an earlier call.
                if (mode != 2)
                {
                    ret = await this.DownloadAppPackageAsync(appItem, localFilePath, region);
                    if (mode == 1)
                        return ret;
                }
                
                // Continues only when the file exists and the status is still DOWNLOADED. In mode
                // 2 the status must already be DOWNLOADED from an earlier mode 1 call on the same
                // item.
                if (!(File.Exists(localFilePath) && appItem.Status == AppStatus.DOWNLOADED))
                {
                    appItem.Status = AppStatus.DOWNLOAD_FAIL;
                    ret = false;
                    return ret;
                }
                // The verification of *.zip    
                if ((index_file_extention_name == ".dat") && true)
                {
                    bool isSignValid = false;

                    // SHA-256 of the whole downloaded file is checked against the app_sig hex
                    // string before anything is unpacked. The signature string must be at least
                    // 512 characters. Status becomes VERIFY_SUCCESS, VERIFY_FAIL or, on any
                    // exception, VERIFY_ERROR. Only a valid signature lets installation continue.
                    SHA256Cng sha256CNG = new SHA256Cng();
                    FileStream fileStream = File.Open(localFilePath, FileMode.Open);
                    try
                    {
                        if (appItem.app_sig == null || appItem.app_sig == string.Empty || appItem.app_sig.Length < 512)
                            throw new Exception("Bad package signature format!");

                        if (fileStream != null)
                        {
                            var fileHash = sha256CNG.ComputeHash(fileStream);
                            isSignValid = AluIndexVerify.SigVerification(StringToByteArray(appItem.app_sig), fileHash, 1);

                            // The stream is closed early and set to null so the finally block does
                            // not close it a second time.
                            fileStream.Close();
                            fileStream = null;

                            if (isSignValid == true)
                            {
                                Log(classname, "Sign verification success(" + appItem.AppID + ")!");
                                appItem.Status = AppStatus.VERIFY_SUCCESS;
                            }
                            else
                            {
                                Log(classname, "Sign verification failed(" + appItem.AppID + ")!");
                                appItem.Status = AppStatus.VERIFY_FAIL;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        appItem.Status = AppStatus.VERIFY_ERROR;
                        LogCritical(classname, "Sign verification failed: " + ex.Message);
                    }
                    finally
                    {
                        if (fileStream != null)
                        {
                            fileStream.Close();
                            fileStream = null;
                        }
                    }
                    ret = isSignValid;
                }
                else
                {
                    ret = true;
                }

                // Dependency packages were downloaded into this same folder, which is why it is
                // passed to CreateDependencyTaskList.
                string localDownloadPath = System.IO.Path.GetDirectoryName(localFilePath);

                if (ret == true)
                {
                    // ret is reset so that only a completed install below can report success.
                    ret = false;
                    try
                    {
                        // Extracts into an installer subfolder of the app's temp folder, removing
                        // any stale copy first.
                        string unzipFolder = System.IO.Path.Combine(appTempFolder, "installer");
                        if (System.IO.Directory.Exists(unzipFolder))
                        {
                            try
                            {
                                System.IO.Directory.Delete(unzipFolder, true);
                            }
                            catch (Exception) { }
                        }

                        // If the stale folder could not be deleted, installer1 to installer9 are
                        // tried in turn, each deleted if possible. The loop ends when a name is
                        // free or once installer9 has been tried.
                        int cnt = 1;
                        while (System.IO.Directory.Exists(unzipFolder))
                        {
                            unzipFolder = System.IO.Path.Combine(appTempFolder, "installer" + cnt++);
                            
                            if (System.IO.Directory.Exists(unzipFolder))
                            {
                                try
                                {
                                    System.IO.Directory.Delete(unzipFolder, true);
                                }
                                catch (Exception) { }
                            }

                            if (cnt == 10)
                                break;
                        }
                        // ExtractToDirectory throws when a file it would write already exists. The
                        // outer catch turns that into INSTALL_FAIL.
                        System.IO.Compression.ZipFile.ExtractToDirectory(localFilePath, unzipFolder);

                        //wait for copy for installation in AV case
                        await Task.Delay(1000);
                        //get executable file position
                        string installDir = string.Empty;
                        // The folder holding a file whose name equals InstallFile exactly
                        // (case-sensitive) becomes the install directory. Without a match, the
                        // extraction root is used.
                        foreach (var file in System.IO.Directory.EnumerateFiles(unzipFolder, "*.*", SearchOption.AllDirectories))
                        {
                            string fileName = System.IO.Path.GetFileName(file);
                            if (fileName == appItem.InstallFile)
                            {
                                installDir = Path.GetDirectoryName(file);
                                break;
                            }
                        }

                        if (installDir == string.Empty)
                        {
                            installDir = unzipFolder;
                        }
                        //InstallBeforeTask
                        if ((appItem.dependencyData != null) && (appItem.dependencyData.Count > 0))
                        {
                            // With dependencies, the task file is generated first and the
                            // installer then runs in dependency mode reading it. If generation
                            // fails because of a version conflict or unreadable versions, the app
                            // is marked INSTALL_FAIL and nothing runs.
                            bool bGen = CreateDependencyTaskList(appItem, appTempFolder, localDownloadPath); //This method will create the json file for installation process
                            string commonapppath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + GiftBoxCore.CoreCommonDataPath;
                            string jsonfilename = commonapppath + "task_" + appItem.AppID;
                            string json_result_filename = commonapppath + "task_" + appItem.AppID + "_result";
                            if (File.Exists(jsonfilename) && bGen)
                            {
                                ret = await this.InstallAppPackageAsync(appItem, installDir, true, null);
                                if (ret == false)
                                {
                                    if (File.Exists(json_result_filename))
                                    {
                                        var result_json = File.ReadAllText(json_result_filename);
                                        // After a failed run, the installer's result file is
                                        // deserialized as a list of (int, int, string) entries,
                                        // logged raw and deleted.
                                        var listResult = JsonSerializer.DeserializeJSon<List<Tuple<int, Int32, string>>>(result_json);
                                        Log(classname, result_json);
                                        File.Delete(json_result_filename);
                                    }
                                }

                            }
                            else
                            {
                                appItem.Status = AppStatus.INSTALL_FAIL;
                                ret = false;
                            }
                            // The task file is removed whatever the outcome, so the next attempt
                            // starts clean.
                            if (File.Exists(jsonfilename))
                                File.Delete(jsonfilename);
                        }
                        else
                        {
                            //InstallMain
                            try
                            {
                                // Without dependencies, the main installer runs directly. An
                                // exception leaves ret false.
                                ret = await this.InstallAppPackageAsync(appItem, installDir, false, null);
                            }
                            catch (Exception ex)
                            {
                                LogCritical(classname, "InstallAppPackageAsync Ex: " + ex.Message);
                            }
                            
                        }

                        //InstallAfterTask
                        if (ret == true)
                        {
                            //check execute path exist. The destination of downloaded app will be replace with local installed.
                            if (appItem.LaunchPath.StartsWith("%APPDATA%"))
                            {
                                // After a successful install the launch path is checked, with
                                // %APPDATA% paths expanded first. A missing file sets
                                // CHECKSUM_FAIL, but ret stays true.
                                string path_env = Environment.ExpandEnvironmentVariables(appItem.LaunchPath);
                                if (!File.Exists(path_env))
                                {
                                    LogCritical(classname, "App launch path(" + path_env + ") doesn't exist!");
                                    appItem.Status = AppStatus.CHECKSUM_FAIL;
                                }
                            }
                            else
                            if (!File.Exists(appItem.LaunchPath))
                            {
                                LogCritical(classname, "App launch path(" + appItem.LaunchPath + ") doesn't exist!");
                                appItem.Status = AppStatus.CHECKSUM_FAIL;
                            }
                        }

                        //clean
                        await Task.Delay(1000);
                        //delete *.zip and unzipped folder
                        if ((appItem.dependencyData != null) && (appItem.dependencyData.Count > 0))
                        {
                            // Removes each dependency's downloaded package and its extraction
                            // folder, both next to the main package. Failures are only logged.
                            foreach (var delitem in appItem.dependencyData)
                            {
                                string strfilename = System.IO.Path.GetFileName(delitem.installPackage);
                                string downolderpath = System.IO.Path.GetDirectoryName(localFilePath);
                                string unzipfolderpath = downolderpath + @"\" + System.IO.Path.GetFileNameWithoutExtension(strfilename);
                                string fullfilepath = downolderpath + @"\" + strfilename;
                                try
                                {
                                    Directory.Delete(unzipfolderpath, true);
                                }
                                catch (Exception ex)
                                {
                                    LogCritical(classname, "Directory delete failed: (" + unzipfolderpath + ")" + ex.Message);
                                }

                                try
                                {
                                    if (File.Exists(fullfilepath))
                                        File.Delete(fullfilepath);
                                }
                                catch (Exception ex)
                                {
                                    LogCritical(classname, "File delete failed: (" + fullfilepath + ")" + ex.Message);
                                }
                            }
                        }
                        // The extraction folder and the package are deleted after a one-second
                        // wait. Failures are logged, and ret is left unchanged.
                        try
                        {
                            Directory.Delete(unzipFolder, true);
                        }
                        catch (Exception ex)
                        {
                            LogCritical(classname, "Directory delete failed: (" + appItem.DisplayName + ")" + ex.Message);
                        }

                        try
                        {
                            File.Delete(localFilePath);
                        }
                        catch (Exception ex)
                        {
                            LogCritical(classname, "File delete failed: (" + appItem.DisplayName + ")" + ex.Message);
                        }

                    }
                    catch (Exception ex)
                    {
                        appItem.Status = AppStatus.INSTALL_FAIL;
                        LogCritical(classname, "Download or install failed: (" + appItem.DisplayName + ")" + ex.Message);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Refreshes the item's status, then starts the app according to its type. URL and Redirect
        /// return false without starting anything. A failure to start desktop apps is logged, and
        /// the result stays false.
        /// </summary>
        public bool LaunchApp(AppItem appItem)
        {
            bool bRet = false;
            Process proc = null;
            //check status before execute
            this.CheckOneAppStatus(appItem);
            if (appItem.AppType == Application_Type.URL || appItem.AppType == Application_Type.Redirect)
                return bRet;

            // Relink starts LaunchPath through the shell as given, without checking that a file
            // exists.
            if (appItem.AppType == Application_Type.Relink)
            {
                proc = Process.Start(appItem.LaunchPath);
                bRet = true;
            }
            else if (appItem.AppType == Application_Type.Store)
            {
                // An installed Store app with an AUMID opens through the shell apps folder.
                // Otherwise its store page is opened by package family name from ProductGuid.
                if ((appItem.ap_aumid != string.Empty) &&
                    (appItem.Status == AppStatus.INSTALLED))
                {
                    proc = Process.Start("explorer.exe", "shell:Appsfolder\\" + appItem.ap_aumid);
                }
                else
                {
                    proc = Process.Start("ms-windows-store://pdp/?pfn=" + appItem.ProductGuid);
                }
                bRet = true;
            }
            else
            {
                try
                {
                    // Desktop types prefer a local package's execute path, looked up by
                    // sw_sys_appid and then by display name.
                    LocalPackageManager localPackageManager = new LocalPackageManager();
                    LocalPackage localPackage = null;
                    if (localPackageManager.GetState() == LocalPackageManagerState.ReadyStage)
                    {
                        //the default of application_id from abl_setting_file
                        localPackage = localPackageManager.SearchLocalPackage(appItem.sw_sys_appid);
                        if (localPackage == null)
                        {
                            localPackage = localPackageManager.SearchLocalPackage(appItem.DisplayName);
                        }
                    }

                    // The local package wins when it has both an execute path and an app ID, and
                    // %APPDATA% paths are expanded. If that file is missing, LaunchPath is not
                    // tried and the result stays false.
                    if ((localPackage != null) && (localPackage.execute_path != string.Empty) && (localPackage.appid != string.Empty))
                    {
                        if (localPackage.execute_path != string.Empty)
                        {
                            if (localPackage.execute_path.StartsWith("%APPDATA%"))
                            {
                                string path_env = Environment.ExpandEnvironmentVariables(localPackage.execute_path);
                                if (File.Exists(path_env))
                                {
                                    proc = Process.Start(path_env);
                                    bRet = true;
                                }
                            }
                            else
                            {
                                if (File.Exists(localPackage.execute_path))
                                {
                                    proc = Process.Start(localPackage.execute_path);
                                    bRet = true;
                                }
                            }
                        }
                    }
                    //local installed first
                    else if (appItem.LaunchPath.StartsWith("%APPDATA%"))
                    {
                        // Without a usable local package, LaunchPath is used, with %APPDATA%
                        // expanded. The file must exist.
                        string path_env = Environment.ExpandEnvironmentVariables(appItem.LaunchPath);
                        if (File.Exists(path_env))
                        {
                            proc = Process.Start(path_env);
                            bRet = true;
                        }
                    }
                    else
                    {
                        if (File.Exists(appItem.LaunchPath))
                        {
                            proc = Process.Start(appItem.LaunchPath);
                            bRet = true;
                        }
                    }
                }
                catch(Exception ex)
                {
                    LogCritical(classname, ex.Message);
                }
            }

            //after launch the app, focus the app
            try
            {
                // Waits up to one second for the new process to become idle, then brings it to the
                // foreground. When no process was started, or it has no window, the exception is
                // swallowed and the launch result is kept.
                proc.WaitForInputIdle(1000);
                Microsoft.VisualBasic.Interaction.AppActivate(proc.Id);
            }
            catch(Exception)
            { }
            
            return bRet;
        }

        /// <summary>
        /// Runs a WMI query on a pool thread and stores the trimmed BIOS serial number. Success
        /// needs at least one Win32_BIOS instance, and with several the last one wins. Any WMI
        /// error, including a null serial value, leaves API_ERROR_FAIL.
        /// </summary>
        public async Task<GiftBoxAPIResult> GetLegacyInfo(LegacyInfo data)
        {
            GiftBoxAPIResult ret = GiftBoxAPIResult.API_ERROR_FAIL;
            await Task.Run(()=> 
            {
                try
                {
                    ManagementObjectSearcher mos = new ManagementObjectSearcher("Select * From Win32_BIOS");
                    foreach (ManagementObject mo in mos.Get())
                    {
                        data.SerialNumber = mo["SerialNumber"].ToString().Trim();
                        ret = GiftBoxAPIResult.API_SUCCESS;
                    }
                }
                catch (Exception)
                { }
            });
            return ret;
        }

        /// <summary>
        /// Always reports success. Failed lookups show up only as an empty model name or serial, or
        /// a type of 0.
        /// </summary>
        public GiftBoxAPIResult GetMachineInfo(out string modelname, out int type, out string id)
        {
            modelname = GetModelName();
            // Raw chassis type: the SMBIOS byte, or the first WMI chassis type when that byte is
            // 0.
            type = GetProductLineValue();
            // Uses the status-dependent serial, which can be the baseboard serial rather than the
            // BIOS serial.
            id = GetComputerSerialNumber();

            return GiftBoxAPIResult.API_SUCCESS;
        }

        /// <summary>
        /// Empty or null input returns an empty string without hashing.
        /// </summary>
        public string GetComputeHashString(string source)
        {
            if (string.IsNullOrEmpty(source))
                return string.Empty;
            ShaComputeHash scm = new ShaComputeHash();
            string result = scm.ComputeHash(source);
            return result;
        }

        public GiftBoxAPIResult GetOSversionInfo(out string version)
        {
            // An empty version is the only failure reported. GetOSVersion itself throws if the WMI
            // query fails.
            version = GetOSVersion();
            if (version == string.Empty)
                return GiftBoxAPIResult.API_ERROR_FAIL;

            return GiftBoxAPIResult.API_SUCCESS;
        }

        /// <summary>
        /// Returns the reboot-pending Store apps recorded by the non-desktop install path, keyed by
        /// AppID.
        /// </summary>
        public GiftBoxAPIResult GetRebootApplicationList(out Dictionary<string, XElement> list)
        {
            list = SingletonBase<ConfigureManager>.Instance.GetConfigXml("StoreAppNeedToRebootSystem");
            return GiftBoxAPIResult.API_SUCCESS;
        }

        /// <summary>
        /// Removes one reboot-pending entry by AppID and always reports success.
        /// </summary>
        public GiftBoxAPIResult DeleteRebootApplicationByKey(string key)
        {
            SingletonBase<ConfigureManager>.Instance.DeleteConfig("StoreAppNeedToRebootSystem", key);
            return GiftBoxAPIResult.API_SUCCESS;
        }

        /// <summary>
        /// Clears the whole reboot-pending section and always reports success.
        /// </summary>
        public GiftBoxAPIResult DeleteRebootApplicationList()
        {
            SingletonBase<ConfigureManager>.Instance.DeleteConfig("StoreAppNeedToRebootSystem");
            return GiftBoxAPIResult.API_SUCCESS;
        }

        /// <summary>
        /// Runs VersionContractManager on a pool thread with the caller's version and copies its
        /// remote version and result into inspectInfo. Any exception gives API_ERROR_FAIL and
        /// leaves inspectInfo's result fields as they were.
        /// </summary>
        public async Task<GiftBoxAPIResult> InspectVersionContract(VersionContractInfo inspectInfo)
        {
            GiftBoxAPIResult ret = GiftBoxAPIResult.API_ERROR_FAIL;
            await Task.Run(()=> {
                try
                {
                    // A non-empty confirmVersion is remembered for GetUwpVersionString even if the
                    // check then fails.
                    if (inspectInfo.confirmVersion != string.Empty && inspectInfo.confirmVersion != null)
                    {
                        UWPversion = inspectInfo.confirmVersion;
                    }
                    using (VersionContractManager versionMgr = new VersionContractManager(inspectInfo.confirmVersion))
                    {
                        var retResult = versionMgr.GetVersionContractResult();
                        inspectInfo.remoteVersion = retResult.Item2.remoteVersion;
                        inspectInfo.result = retResult.Item2.result;
                        ret = GiftBoxAPIResult.API_SUCCESS;
                    }
                }
                catch (Exception)
                {
                    ret = GiftBoxAPIResult.API_ERROR_FAIL;
                }
            });
            return ret;
        }

        public string GetUwpVersionString()
        {
            return UWPversion;
        }

        /// <summary>
        /// Accepts a page name case-insensitively. Enum.TryParse also accepts numeric strings, so
        /// Enum.IsDefined is what rejects a value such as "99" that names no member. Invalid input
        /// returns false and leaves the stored page unchanged.
        /// </summary>
        public async Task<bool> SetUwpUiViewPage(string viewPage)
        {
            return await Task.Run(()=> {
                bool bRet = false;
                try
                {
                    BI_PAGES viewPageObject = default(BI_PAGES);
                    if (Enum.TryParse(viewPage, true, out viewPageObject) && Enum.IsDefined(typeof(BI_PAGES), viewPageObject))
                    {
                        UWPSuspendViewPage = viewPageObject;
                        bRet = true;
                    }
                }
                catch (Exception)
                {
                    UWPSuspendViewPage = default(BI_PAGES);
                }
                return bRet;
            });
        }

        /// <summary>
        /// Returns the stored page without validation, or default(BI_PAGES) before any page was
        /// set.
        /// </summary>
        public BI_PAGES GetUwpUiViewPage()
        {
            return UWPSuspendViewPage;
        }

        /// <summary>
        /// Uses the same parsing as SetUwpUiViewPage, but returns the page instead of storing it.
        /// Anything invalid returns default(BI_PAGES).
        /// </summary>
        public async Task<BI_PAGES> GetUwpInstallUiViewPage(string viewPage)
        {
            return await Task.Run(() => {
                try
                {
                    BI_PAGES viewPageObject = default(BI_PAGES);
                    if (Enum.TryParse(viewPage, true, out viewPageObject) && Enum.IsDefined(typeof(BI_PAGES), viewPageObject))
                    {
                        return viewPageObject;
                    }
                }
                catch (Exception ex)
                {
                    LogCritical(classname, ex.Message);
                }
                return default(BI_PAGES);
            });
        }

        public void SetInstallManagerArgument(object obj)
        {
            SingletonBase<InstalledAppManager>.Instance.SetArgument(obj);
        }

        #endregion

        #region Other Public method
        /// <summary>
        /// Log message.
        /// </summary>
        /// <param name="module">Classification name.</param>
        /// <param name="message">Message string.</param>
        public void Log(string module, string message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            // Each log line has the form "[module] message: N", where N is the caller's source
            // line, supplied by the compiler.
            GiftBoxLog.Write("[" + module + "] " + message + ": " + lineNumber.ToString());
        }

        /// <summary>
        /// Log static message.
        /// </summary>
        /// <param name="module">Classification name.</param>
        /// <param name="message">Message string.</param>
        public static void LogStatic(string module, string message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            // Static twin of Log for code with no instance available, such as the constructor
            // before the singleton is returned.
            GiftBoxLog.Write("[" + module + "] " + message + ": " + lineNumber.ToString());
        }

        /// <summary>
        /// Log critical error message.
        /// </summary>
        /// <param name="module">Classification name.</param>
        /// <param name="message">Message string.</param>
        public void LogCritical(string module, string message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            // Same format as Log, written with the critical message type.
            GiftBoxLog.Write(LogType.CRITICAL_MESSAGE, "[" + module + "] " + message + ": " + lineNumber.ToString());
        }

        /// <summary>
        /// Log critical error message.
        /// </summary>
        /// <param name="module">Classification name.</param>
        /// <param name="message">Message string.</param>
        public static void LogCriticalStatic(string module, string message, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            // Static twin of LogCritical, with the same format and message type.
            GiftBoxLog.Write(LogType.CRITICAL_MESSAGE, "[" + module + "] " + message + ": " + lineNumber.ToString());
        }
        #endregion

        #region Other member functions
        /// <summary>
        /// Reads the factory manufacturing date from the 64-bit registry view on a pool thread. The
        /// default 1900/1/1 is returned when the key or value is missing or empty, and also when
        /// the stored text fails to parse, because the exception is caught after logging.
        /// </summary>
        private async Task<DateTime> GetManufacturingDateAsync()
        {
            return await Task.Run(()=> {

                // Sets en-US on the pool thread running this lambda, so both the default and the
                // stored text are parsed with en-US rules whatever the user's culture is.
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                string date = "1900/1/1";
                DateTime ManufacturingDate = Convert.ToDateTime(date);

                try
                {
                    // The 64-bit view is opened explicitly so that a 32-bit process reads the same
                    // key as a 64-bit one instead of the WOW6432Node copy.
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    if (baseKey != null)
                    {
                        using (RegistryKey factoryKey = baseKey.OpenSubKey(@"SOFTWARE\BRIVERIA\FactoryConfig", false))
                        if (factoryKey != null)
                        {
                            string tempValue = string.Empty;
                            tempValue = (string)factoryKey.GetValue("ManufacturingDate");

                            // An empty value falls back to the default date rather than throwing.
                            if (tempValue != null && tempValue != string.Empty)
                            {
                                ManufacturingDate = Convert.ToDateTime(tempValue);
                            }
                            else
                                ManufacturingDate = Convert.ToDateTime(date);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SingletonBase<GiftBoxCore>.Instance.LogCritical(classname, ex.Message);
                }

                return ManufacturingDate;
            });
            
        }

        /// <summary>
        /// Blocks the caller until the registry read finishes. The task catches its own errors, so
        /// it normally completes with a date.
        /// </summary>
        public System.DateTime GetManufacturingDate()
        {
            Task<DateTime> task = this.GetManufacturingDateAsync();
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Builds the prefix, then the GUID in lower-case hex, then a lower-case hex timestamp, all
        /// in one string.
        /// </summary>
        private string LocalUUIDGen(string prefix = "G")
        {
            // Milliseconds since the Unix epoch, with the local clock's millisecond part added
            // once more. A total of 1000.0 gives the suffix 3e8.
            double ts = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds * 1000.0 + DateTime.Now.Millisecond;
            // The {0:x} format produces lower-case hex, and the GUID string is lower case too.
            return string.Format("{0}{1}{2}", prefix, Guid.NewGuid().ToString(), string.Format("{0:x}", (long)ts));//lower only
        }

        /// <summary>
        /// Reconciles the stored device identifiers. DeviceUUID_V2 (the local DeviceUUID_V1) holds
        /// the preferred registry-provided UUID, and SDeviceUUID_V2 (the local DeviceV2Converted)
        /// holds a secondary or generated one. Stored values are reused only while the board serial
        /// matches SN4DeviceUUID or no serial is stored; after a serial change, everything is
        /// rebuilt from scratch. Returns true when a registry UUID was adopted while an older
        /// identifier existed.
        /// </summary>
        public bool TryUpdateDeviceUUID()
        {
            // The local bUUIDUpdate hides the property of the same name. The constructor copies
            // the return value into the property.
            bool bUUIDUpdate = false;
            string oldUUID = string.Empty;
            string DeviceUUID_V1 = string.Empty;
            string DeviceV2Converted = string.Empty;
            string strUUID = string.Empty;

            LogStatic(classname, "Call TryUpdateDeviceUUID");
            try
            {
                //1.MB's serial number
                string MB_SN = GetComputerSerialNumber();
                //2.Config's MB_SN
                string config_mb_sn = SingletonBase<CommonConfigureManager>.Instance.GetConfig("CommonInformation", "SN4DeviceUUID");

                // Both serials are logged so a mismatch that forces a rebuild can be traced.
                LogStatic(classname, "SN4DeviceUUID ++Current SN:" + MB_SN);
                LogStatic(classname, "SN4DeviceUUID ++Config SN:"  + config_mb_sn);

                // An empty stored serial counts as a match, so the first start after installation
                // keeps any existing identifiers.
                if (string.IsNullOrWhiteSpace(config_mb_sn) || (MB_SN == config_mb_sn))
                {
                    LogStatic(classname, "SN4DeviceUUID ++SN4DeviceUUID == sn_config: TRUE");

                    // DeviceUUID is the older identifier. It is read only to seed or move into the
                    // V2 values below.
                    oldUUID = SingletonBase<CommonConfigureManager>.Instance.GetConfig("CommonInformation", "DeviceUUID");
                    DeviceUUID_V1 = SingletonBase<CommonConfigureManager>.Instance.GetConfig("CommonInformation", "DeviceUUID_V2");
                    DeviceV2Converted = SingletonBase<CommonConfigureManager>.Instance.GetConfig("CommonInformation", "SDeviceUUID_V2");
                    
                }
                else
                {
                    // On a serial change, all three locals stay empty, which leads to a new
                    // identifier below.
                    LogStatic(classname, "SN4DeviceUUID ++SN4DeviceUUID == sn_config: FALSE");
                }
                // Normalizes null reads to empty strings so the comparisons below only need to
                // test against String.Empty.
                if (String.IsNullOrEmpty(oldUUID))
                    oldUUID = String.Empty;
                if (String.IsNullOrEmpty(DeviceUUID_V1))
                    DeviceUUID_V1 = String.Empty;
                if (String.IsNullOrEmpty(DeviceV2Converted))
                    DeviceV2Converted = String.Empty;
                // The registry lookup runs only when DeviceUUID_V2 is empty. Once it is set, the
                // stored values are written back unchanged.
                if (DeviceUUID_V1 == String.Empty)
                {
                    // The older DeviceUUID seeds DeviceUUID_V1. If it differs from the registry
                    // value found next, it is moved to the secondary slot.
                    if (oldUUID != String.Empty)
                    {
                        DeviceUUID_V1 = oldUUID;
                    }

                    try
                    {
                        // RandomUUID is read from the vendor Config key in the 64-bit view first,
                        // and from the WOW6432Node copy only if that yields nothing.
                        using (Microsoft.Win32.RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                        if (baseKey != null)
                        {
                            using (RegistryKey briveriaKey = baseKey.OpenSubKey(@"SOFTWARE\BRIVERIA\Config", false))
                            if (briveriaKey != null)
                            {
                                strUUID = (string)briveriaKey.GetValue("RandomUUID");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        strUUID = string.Empty;
                        LogCritical(classname, ex.Message);
                    }

                    // Worked case: stored DeviceUUID "u1", empty DeviceUUID_V2, registry value
                    // "r1". DeviceUUID_V1 first becomes "u1" and differs from "r1", so the flag is
                    // set, "u1" moves to DeviceV2Converted and "r1" becomes DeviceUUID_V1.
                    if (strUUID != String.Empty)
                    {
                        LogStatic(classname, "Use UUID type 1(System Analysis)!");
                        // With nothing stored before, the registry value is simply adopted. The
                        // flag is set only when a secondary identifier already existed.
                        if (DeviceUUID_V1 == String.Empty)
                        {
                            if (DeviceV2Converted != string.Empty)
                            {
                                bUUIDUpdate = true;
                            }
                            DeviceUUID_V1 = strUUID;
                        }
                        else if (DeviceUUID_V1 != string.Empty && DeviceUUID_V1 != strUUID)
                        {
                            // An existing identifier differs from the registry one: the registry
                            // value takes over, and the older DeviceUUID is kept as the secondary
                            // identifier.
                            bUUIDUpdate = true;
                            DeviceV2Converted = oldUUID;
                            DeviceUUID_V1 = strUUID;
                        }
                        else
                        {
                            // Same value as stored, so nothing changes and no update is flagged.
                            DeviceUUID_V1 = strUUID;
                        }
                    }
                    else
                    {
                        // Second source: the same value under the WOW6432Node registry path,
                        // handled with identical rules.
                        try
                        {
                            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                            if (baseKey != null)
                            {
                                using (RegistryKey briveriaKey = baseKey.OpenSubKey(@"SOFTWARE\WOW6432Node\BRIVERIA\Config", false))
                                if (briveriaKey != null)
                                {
                                    strUUID = (string)briveriaKey.GetValue("RandomUUID");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            strUUID = string.Empty;
                            LogCritical(classname, ex.Message);
                        }

                        if (strUUID != String.Empty)
                        {
                            LogStatic(classname, "Use UUID type 2(Device Activation)!");
                            if (DeviceUUID_V1 == String.Empty)
                            {
                                if (DeviceV2Converted != string.Empty)
                                {
                                    bUUIDUpdate = true;
                                }
                                DeviceUUID_V1 = strUUID;
                            }
                            else if (DeviceUUID_V1 != string.Empty && DeviceUUID_V1 != strUUID)
                            {
                                bUUIDUpdate = true;
                                DeviceV2Converted = oldUUID;
                                DeviceUUID_V1 = strUUID;
                            }
                            else
                            {
                                DeviceUUID_V1 = strUUID;
                            }
                        }
                        else if (!string.IsNullOrEmpty(DeviceV2Converted))
                        {
                            // No registry value in either place: an existing secondary identifier
                            // is kept as it is.
                            LogStatic(classname, "Use UUID type (Old UUID)!");
                        }
                        else
                        {

                            DeviceV2Converted = string.Empty;
                            // Otherwise a fresh secondary identifier comes from
                            // RandomDeviceUUIDProvider.
                            RandomDeviceUUIDProvider randomDUP = new RandomDeviceUUIDProvider();
                            DeviceV2Converted = randomDUP.GetUniqueDeviceUUID();

                            if (DeviceV2Converted != String.Empty)
                            {
                                LogStatic(classname, "Use UUID type 3(Random)!");
                            }
                        }
                    }

                    // Last resort when both are still empty: a locally generated R-prefixed
                    // identifier.
                    if ((DeviceV2Converted == String.Empty) && (DeviceUUID_V1 == String.Empty))
                    {
                        LogStatic(classname, "Use UUID type 4(Local Random R)!");
                        DeviceV2Converted = LocalUUIDGen("R");
                    }
                }
                // Both values are written back even when unchanged.
                SingletonBase<CommonConfigureManager>.Instance.SetConfig("CommonInformation", "DeviceUUID_V2", DeviceUUID_V1);
                SingletonBase<CommonConfigureManager>.Instance.SetConfig("CommonInformation", "SDeviceUUID_V2", DeviceV2Converted);

                // Read back after writing, so the locals reflect what the store actually holds.
                DeviceUUID_V1 = SingletonBase<CommonConfigureManager>.Instance.GetConfig("CommonInformation", "DeviceUUID_V2");
                DeviceV2Converted = SingletonBase<CommonConfigureManager>.Instance.GetConfig("CommonInformation", "SDeviceUUID_V2");

                // The current serial is stored last, so the next start can tell whether the board
                // changed.
                SingletonBase<CommonConfigureManager>.Instance.SetConfig("CommonInformation", "SN4DeviceUUID", MB_SN);
                LogStatic(classname, "SN4DeviceUUID ++Write SN4DeviceUUID");

            }
            catch(Exception ex)
            {
                LogStatic(classname, ex.Message);
                LogStatic(classname, "SN4DeviceUUID ++ Exception");
            }
            // Any exception before this point skips the writes, and the flag keeps whatever value
            // it had reached.
            return bUUIDUpdate;
        }

        /// <summary>
        /// Returns the stored secondary identifier, or empty when the read fails.
        /// </summary>
        public string GetDeviceSUUID_V2()
        {
            string strUUID = string.Empty;
            try
            {
                strUUID = SingletonBase<CommonConfigureManager>.Instance.GetConfig("CommonInformation", "SDeviceUUID_V2");
            }
            catch (Exception ex)
            {
                this.LogCritical(classname, ex.Message);
            }
            return strUUID;
        }

        /// <summary>
        /// Returns the older DeviceUUID value without any fallback.
        /// </summary>
        public string GetDeviceUUID_V1()
        {
            string strUUID = string.Empty;
            try
            {
                strUUID = SingletonBase<CommonConfigureManager>.Instance.GetConfig("CommonInformation", "DeviceUUID");
            }
            catch (Exception ex)
            {
                this.LogCritical(classname, ex.Message);
            }
            return strUUID;
        }

        /// <summary>
        /// Prefers DeviceUUID_V2, then SDeviceUUID_V2. When both are empty or the reads fail, a
        /// T-prefixed identifier is generated and stored as SDeviceUUID_V2, so later calls return
        /// that stored value.
        /// </summary>
        public string GetDeviceUUID_V2()
        {
            string strUUID = string.Empty;
            string strSUUID = string.Empty;
            try
            {
                strUUID = SingletonBase<CommonConfigureManager>.Instance.GetConfig("CommonInformation", "DeviceUUID_V2");
                strSUUID = SingletonBase<CommonConfigureManager>.Instance.GetConfig("CommonInformation", "SDeviceUUID_V2");
                if (!String.IsNullOrEmpty(strUUID))
                    return strUUID;
                else if (!String.IsNullOrEmpty(strSUUID))
                    return strSUUID;
            }
            catch (Exception ex)
            {
                this.LogCritical(classname, ex.Message);
            }

            if (string.IsNullOrEmpty(strSUUID))
            {
                LogStatic(classname, "Use UUID type T(Exception)!");
                strSUUID = LocalUUIDGen("T");
                SingletonBase<CommonConfigureManager>.Instance.SetConfig("CommonInformation", "SDeviceUUID_V2", strSUUID);
            }

            return strSUUID;
        }

        /// <summary>
        /// Collects the identifier, serial and product line into one result. result is true only
        /// when both the identifier and the serial are non-empty.
        /// </summary>
        public DeviceData GetDeviceUUID_SN()
        {
            DeviceData ret = new DeviceData();
            ret.result = false;
            try
            {
                string modelname = string.Empty;
                int type = 0;
                string id = string.Empty;
                this.GetMachineInfo(out modelname, out type, out id);
                ret.UUID = this.GetDeviceUUID_V2();
                ret.SN = id;
                ret.product_line = GetProductLine();
                ret.product_line_num = type;

                // The identifier is normally non-empty because GetDeviceUUID_V2 generates one, so
                // an empty serial is the usual cause of false.
                if ((!string.IsNullOrEmpty(ret.UUID)) && (!string.IsNullOrEmpty(ret.SN)))
                {
                    ret.result = true;
                }
                else
                {
                    ret.result = false;
                }
            }
            catch (Exception ex)
            {
                this.LogCritical(classname, ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Cancels the WebClient registered for this app ID. For an ID with no active download, the
        /// dictionary indexer throws KeyNotFoundException, which is logged and returns false.
        /// Cancelling a live download returns true, and the completion handler then marks the app
        /// DOWNLOAD_FAIL.
        /// </summary>
        public bool DownloadAppCancel(string appid)
        {
            bool ret = true;
            try
            {
                System.Net.WebClient client = DownloadManager[appid];
                if (client != null)
                {
                    client.CancelAsync();
                }
            }
            catch (Exception ex)
            {
                this.LogCritical(classname, ex.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Returns the signature recorded by the last successful catalogue load, or an empty string
        /// when the ID is unknown or no signature was stored.
        /// </summary>
        public string TryToGetAppSignature(string appid)
        {
            string sig = string.Empty;
            try
            {
                // Takes the same lock that RecordAppSignature holds while it rebuilds the table,
                // so a read never sees a half-filled table.
                lock (AppSignatureManager)
                {
                    if (AppSignatureManager.ContainsKey(appid))
                    {
                        sig = AppSignatureManager[appid];
                    }
                }

                if (sig == null)
                {
                    sig = string.Empty;
                }
            }
            catch (Exception ex)
            {
                this.LogCritical(classname, ex.Message);
            }
            return sig;
        }

        public bool CheckNetworkIsConnected()
        {
            return NetworkUtils.IsConnected;
        }

        /// <summary>
        /// Asks the ACPI WMI agent for request 2 into a 128-byte buffer and decodes the buffer as
        /// UTF-16. Any exception returns the EMPTY_VERSION default.
        /// </summary>
        public string GetSciDriverVersion()
        {
            UInt32 length = 0;
            byte[] responseData = new byte[128];
            string briveriaSciVersion = "EMPTY_VERSION";

            try
            {
                SingletonBase<AcpiWmiManager>.Instance.AgentRequest(2, responseData, out length);
                string briveriaSciVersionUnicode = Encoding.Unicode.GetString(responseData);
                // Trailing NUL characters and U+FEFE characters are trimmed, so unused buffer
                // space does not appear in the text.
                briveriaSciVersion = briveriaSciVersionUnicode.TrimEnd('\0', (char)0xFEFE);
            }
            catch (Exception)
            {

            }
            return briveriaSciVersion;
        }

        /// <summary>
        /// Fetches the device list JSON with agent request 3, making at most two attempts. Without
        /// a successful answer, the fallback JSON with get_list_status 0 and a null device_list is
        /// returned.
        /// </summary>
        public string GetDeviceInformationList()
        {
            UInt32 length = 0;
            byte[] responseData = new byte[0xA000];

            string errorJsonString = "{\"get_list_status\":\"0\", \"device_list\": null}";
            int tryTimes = 2;

            try
            {
                while (tryTimes > 0)
                {
                    // A returned length of 0 means the buffer holds the answer, which is decoded
                    // as UTF-8 with trailing NULs and whitespace trimmed. UInt32.MaxValue stops
                    // further tries.
                    if (SingletonBase<AcpiWmiManager>.Instance.AgentRequest(3, responseData, out length))
                    {
                        if (length == 0x0)
                        {
                            errorJsonString = System.Text.Encoding.UTF8.GetString(responseData);
                            errorJsonString = errorJsonString.TrimEnd('\0');
                            errorJsonString = errorJsonString.TrimEnd();
                            break;
                        }
                        else if (length == UInt32.MaxValue)
                        {
                            break;
                        }
                        else
                        {
                            //buffer too small and try again
                            responseData = new byte[length + 1];
                        }
                    }
                    // Any other length is the size needed, so the buffer is reallocated to length
                    // + 1 and the request is repeated. A false return also uses up an attempt.
                    tryTimes--;
                }
            }
            catch (Exception ex)
            {
                this.LogCritical(classname, ex.Message);
            }

            return errorJsonString;
        }

        /// <summary>
        /// Returns the part after the dot when the BIOS version has exactly one dot; for example
        /// "ABC.305" gives "305". Other forms are returned whole. There is no try block, so a WMI
        /// failure reaches the caller.
        /// </summary>
        public string GetBIOSVersion()
        {
            string verShort = string.Empty;
            string verStr = string.Empty;
            ManagementClass biosClass = new ManagementClass("Win32_BIOS");

            // With several BIOS instances, the last one's version is used.
            foreach (ManagementObject mo in biosClass.GetInstances())
            {
                verStr = mo.Properties["SMBIOSBIOSVersion"].Value.ToString();
            }

            var termVer = verStr.Split('.');
            if (termVer.Length == 2)
                verShort = termVer[1];
            else
                verShort = verStr;
            return verShort;
        }

        /// <summary>
        /// Returns 1, -1 or 0 when comparing dot-separated numeric versions, after dropping one
        /// leading V or v. Segments are compared over the longer of the two lengths, and a missing
        /// or non-numeric segment counts as 0. So "v1.2" equals "1.2.0", and "1.10" is greater than
        /// "1.9" because 10 &gt; 9.
        /// </summary>
        public int CompareVersion(string current_version, string target_version)
        {
            int ret = 0;
            char[] separator = { '.' };
            if (current_version.StartsWith("V") || current_version.StartsWith("v"))
            {
                current_version = current_version.Substring(1);
            }
            if (target_version.StartsWith("V") || target_version.StartsWith("v"))
            {
                target_version = target_version.Substring(1);
            }
            string[] current_ver = current_version.Split(separator);
            string[] target_ver = target_version.Split(separator);

            int ver_parse1 = 0;
            int ver_parse2 = 0;

            // Takes the larger part count, so trailing parts of the longer version are compared
            // against 0.
            int shortest_length = ((current_ver.Length > target_ver.Length) ? current_ver.Length : target_ver.Length);
            for (int i = 0; i < shortest_length; ++i)
            {
                ver_parse1 = 0;
                ver_parse2 = 0;

                if (i < current_ver.Length)
                    Int32.TryParse(current_ver[i], out ver_parse1);
                if (i < target_ver.Length)
                    Int32.TryParse(target_ver[i], out ver_parse2);

                if (ver_parse1 > ver_parse2)
                {
                    ret = 1;
                    break;
                }
                else if (ver_parse1 < ver_parse2)
                {
                    ret = -1;
                    break;
                }
            }
            return ret;
        }
        #endregion

        #region Other Determine functions
        /// <summary>
        /// Get the computer serial number.
        /// </summary>
        /// <returns>Serial number if successful, else a empty string.</returns>
        internal string GetComputerSerialNumberType1()
        {
            // The license check uses this variant, which reads the BIOS serial regardless of the
            // device status bit. It takes the last property value of the last Win32_BIOS instance
            // and returns empty on failure.
            string serialNo = string.Empty;

            try
            {
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS");

                foreach (ManagementObject mo in mos.Get())
                {
                    foreach (PropertyData property in mo.Properties)
                    {
                        serialNo = property.Value.ToString();
                    }
                }
                mos.Dispose();
            }
            catch (Exception ex)
            {
                LogCritical(classname, ex.Message);
            }

            return serialNo;
        }

        /// <summary>
        /// Chooses the serial source from a device status word. When the status query succeeds and
        /// bit 16 is set, the baseboard serial is returned; otherwise, including when the query
        /// fails, the BIOS serial is returned. Any WMI error returns whatever value had been read
        /// so far, usually empty.
        /// </summary>
        internal string GetComputerSerialNumber()
        {
            string serialNo = string.Empty;

            try
            {
                bool bIsMbProduct = false;
                bool bHasId = false;
                const uint Id = 0x0013_0014;
                uint Value = 0;

                try
                {
                    bHasId = SingletonBase<AcpiWmiManager>.Instance.GetNBDeviceStatus(Id, ref Value);
                }
                catch (Exception ex)
                {
                    LogCritical(classname, ex.Message);
                }
                
                // Bit 16 is tested only when the query reported success, so a failed query cannot
                // select the baseboard.
                if (bHasId && ((Value >> 16) & 0x01) == 0x01)
                {
                    bIsMbProduct = true;
                }
                Log(classname, string.Format("bIsMbProduct={0}, bHasId={1}, value=0x{2}", bIsMbProduct, bHasId, Value.ToString("X8")));

                if (!bIsMbProduct)
                {
                    Log(classname, "GetComputerSerialNumber from Type1");
                    ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BIOS");

                    foreach (ManagementObject mo in mos.Get())
                    {
                        foreach (PropertyData property in mo.Properties)
                        {
                            serialNo = property.Value.ToString();
                        }
                    }
                    mos.Dispose();
                }
                else
                {
                    Log(classname, "GetComputerSerialNumber from Type2");
                    ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard");

                    foreach (ManagementObject mo in mos.Get())
                    {
                        foreach (PropertyData property in mo.Properties)
                        {
                            serialNo = property.Value.ToString();
                        }
                    }
                    mos.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogCritical(classname, ex.Message);
            }

            return serialNo;
        }

        /// <summary>
        /// Get the model name property.
        /// </summary>
        /// <returns>Model name if successful, else a empty string.</returns>
        internal string GetModelName()
        {
            // Reads BaseBoardProduct from the root\WMI MS_SystemInformation class; this value
            // serves as the model name throughout the catalogue logic. Returns empty on failure.
            string modelname_WMI = string.Empty;

            try
            {
                ManagementObjectSearcher mos = new ManagementObjectSearcher(@"root\WMI", "SELECT BaseBoardProduct FROM MS_SystemInformation");

                foreach (ManagementObject mo in mos.Get())
                {
                    foreach (PropertyData property in mo.Properties)
                    {
                        modelname_WMI = property.Value.ToString();
                    }
                }
                mos.Dispose();
            }
            catch (Exception ex)
            {
                LogCritical(classname, ex.Message);
            }

            return modelname_WMI;
        }

        /// <summary>
        /// Derives the series from the model name: the text after the last space, cut at its first
        /// digit. "Alpha Q410X" gives "Q410X" and then "Q". A name with no space, or only a leading
        /// one, is used whole. A token starting with a digit gives an empty series.
        /// </summary>
        internal string GetModelSeries()
        {
            string modelname = GetModelName();
            string modelseries = string.Empty;

            try
            {
                // A space at index 0 fails the > 0 test, so such a name is treated as having no
                // space.
                int last_space = modelname.LastIndexOf(' ');
                if (last_space > 0)
                {
                    modelseries = modelname.Substring(last_space + 1);
                }
                else
                {
                    modelseries = modelname;
                }

                Regex numberRegex = new Regex(@"\d"); //Regular expression
                var numberMatch = numberRegex.Match(modelseries);
                if (numberMatch.Success)
                    modelseries = modelseries.Substring(0, numberMatch.Index);
            }
            catch (Exception) { }

            return modelseries;
        }

        //Product line : Notebook , Desktop
        internal string GetProductLine()
        {
            // Maps the SMBIOS chassis type to Desktop for 0x03, All-In-One for 0x0D and Notebook
            // for the listed portable types. Each value with bit 7 set, such as 0x83 or 0x8A, maps
            // like its plain form. Any other type, and any failure, yields the default Notebook.
            string productline = "Notebook";
            if (m_devType != 0x0)
            {
                if ((m_devType == 0x03) || (m_devType == 0x83))
                    productline = "Desktop";
                else if ((m_devType == 0x0A) ||
                         (m_devType == 0x1E) ||
                         (m_devType == 0x1F) ||
                         (m_devType == 0x20) ||
                         (m_devType == 0x8A) ||
                         (m_devType == 0x9E) ||
                         (m_devType == 0x9F) ||
                         (m_devType == 0xA0))
                    productline = "Notebook";
                else if ((m_devType == 0x0D) || (m_devType == 0x8D))
                    productline = "All-In-One";
            }
            else
            {
                // Without an SMBIOS value, Win32_SystemEnclosure chassis types are scanned. 0x03
                // or 0x09/0x0A decide and stop. 0x0D sets All-In-One but keeps scanning, so a
                // later 0x03, 0x09 or 0x0A overrides it.
                try
                {
                    //Tablet Mode detection
                    ManagementClass mc = new ManagementClass("Win32_SystemEnclosure");
                    foreach (ManagementObject mo in mc.GetInstances())
                    {
                        foreach (ushort chassistype in (ushort[])mo["ChassisTypes"])
                        {
                            if (chassistype == 0x03)
                            {
                                productline = "Desktop";
                                break;
                            }
                            else if ((chassistype == 0x09) || (chassistype == 0x0A))
                            {
                                productline = "Notebook";
                                break;
                            }
                            else if (chassistype == 0x0D)
                                productline = "All-In-One";
                        }
                    }

                }
                catch (Exception ex)
                {
                    LogCritical(classname, ex.Message);
                }
            }
            return productline;
        }

        /// <summary>
        /// Returns the raw SMBIOS chassis byte, or the first WMI chassis type when that byte is 0.
        /// Returns 0 on failure or when there is no enclosure entry.
        /// </summary>
        internal int GetProductLineValue()
        {
            int type = 0;

            try
            {
                if (m_devType != 0)
                {
                    type = m_devType;
                }
                else
                {
                    //Tablet Mode detection
                    ManagementClass mc = new ManagementClass("Win32_SystemEnclosure");
                    foreach (ManagementObject mo in mc.GetInstances())
                    {
                        // Only element 0 is taken; the loop breaks after its first pass.
                        ushort[] chassistype = (ushort[])mo["ChassisTypes"];
                        for (int i = 0; i < chassistype.Length; ++i)
                        {
                            type = chassistype[i];
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogCritical(classname, ex.Message);
            }

            return type;
        }

        /// <summary>
        /// Appends the update build revision from the registry to the WMI version, so version a.b.c
        /// with UBR d gives a.b.c.d. If the registry read fails, the WMI version is returned alone.
        /// A failing WMI query throws, because it sits outside the try.
        /// </summary>
        internal string GetOSVersion()
        {
            string osVersion = string.Empty;
            ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT Version FROM Win32_OperatingSystem");
            foreach (ManagementObject mo in mos.Get())
            {
                foreach (PropertyData property in mo.Properties)
                {
                    osVersion = property.Value.ToString();
                }
            }
            mos.Dispose();

            try
            {
                RegistryKey micKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                osVersion += "." + micKey.GetValue("UBR").ToString();
            }
            catch (Exception ex)
            {
                LogCritical(classname, ex.Message);
            }

            return osVersion;
        }

        /// <summary>
        /// Creates %TEMP%\GiftBox, or reuses it if it exists, plus a subfolder named after the
        /// AppID when an item is given. Returns the full path.
        /// </summary>
        internal string GetAppTempFolder(AppItem appItem = null)
        {
            string app_temp_folder_path = string.Empty;

            app_temp_folder_path = (System.IO.Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "GiftBox"))).FullName;
            if (appItem != null)
                app_temp_folder_path = (System.IO.Directory.CreateDirectory(Path.Combine(app_temp_folder_path, appItem.AppID))).FullName;

            return app_temp_folder_path;
        }

        /* Tool function */
        private void RedirectLinksInAppItems(List<AppItem> list, string region)
        {
            // Rewrites the download link, and each localized image and content URL of every app,
            // through the region router.
            foreach (var appItem in list)
            {
                appItem.DownloadLink = ServerRouter4AppDeals.RedirectAppItemUrlByRegion(appItem.DownloadLink, region);

                foreach (var item in appItem.MuiDataTable)
                {
                    AppItemMuiData muiData = item.Value;
                    muiData.e_bg = ServerRouter4AppDeals.RedirectAppItemUrlByRegion(muiData.e_bg, region);
                    muiData.Icon = ServerRouter4AppDeals.RedirectAppItemUrlByRegion(muiData.Icon, region);
                    muiData.ExclusiveTile = ServerRouter4AppDeals.RedirectAppItemUrlByRegion(muiData.ExclusiveTile, region);
                    muiData.CarouselCover = ServerRouter4AppDeals.RedirectAppItemUrlByRegion(muiData.CarouselCover, region);
                    muiData.RecommendTile = ServerRouter4AppDeals.RedirectAppItemUrlByRegion(muiData.RecommendTile, region);
                    
                    // Content entries are replaced in place by index.
                    for (int i = 0; i < muiData.Content.Count; ++i)
                    {
                        muiData.Content[i] = ServerRouter4AppDeals.RedirectAppItemUrlByRegion(muiData.Content[i], region);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the language code for the region, then fetches with it.
        /// </summary>
        private async Task<GiftBoxAPIResult> GetTMSSProductFeedAsync(string url, GiftBox.Common.ProductFeedItem productFeedItem, string region = "")
        {
            string lang_code = await this.GetLanguageCode(region);
            return await this.GetTMSSProductFeedByLanguageCodeAsync(url, productFeedItem, lang_code, region);
        }

        /// <summary>
        /// Downloads one profile and turns it into the filtered app list in productFeedItem. The
        /// bytes are AES-CBC decrypted, unzipped, written to &lt;profileName&gt;.sign for
        /// verification, stripped of their first 544 bytes and deserialized as protobuf. Four
        /// filters run on the raw app data, the result is converted and given statuses, seven more
        /// filters run, empty feeds are dropped, URLs are redirected and signatures are recorded.
        /// </summary>
        private async Task<GiftBoxAPIResult> GetTMSSProductFeedByLanguageCodeAsync(string url, GiftBox.Common.ProductFeedItem productFeedItem, string langCode, string region = "")
        {
            GiftBoxAPIResult ret = GiftBoxAPIResult.API_ERROR_FAIL;
            // The common data folder is created if missing, because the .sign file and the debug
            // dumps are written there.
            string FilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + GiftBoxCore.CoreCommonDataPath;

            try
            {
                if (!Directory.Exists(FilePath))
                    Directory.CreateDirectory(FilePath);
            }
            catch (Exception ex)
            {
                LogCritical(classname, ex.Message);
            }

            //Debug info
            if (EnableFilterDBG)
            {
                TryToWriteFile(FilePath + "profile_args.log", url + ", " + langCode);
            }

            try
            {
                var httpclient = GiftBoxCore.public_httpclient;
                byte[] strBuf = null;

                try
                {
                    var response = await httpclient.GetAsync(url);
                    Log(classname, "Http reponse status code = " + ((int)response.StatusCode).ToString());

                    // Any status other than 200 is reported as a missing model profile, which
                    // makes catalogue callers fall back to default.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        strBuf = await response.Content.ReadAsByteArrayAsync();
                    }
                    else if (index_file_extention_name == ".dat")
                    {
                        return GiftBoxAPIResult.API_ERROR_NO_MODEL_PROFILE;
                    }
                    // Reached only if the body read returned null.
                    if (strBuf == null)
                    {
                        Log(classname, "buffer is null");
                        ret = GiftBoxAPIResult.API_ERROR_SERVER;
                        return ret;
                    }
                    Log(classname, "buffer size = " + strBuf.Length.ToString());
                }
                catch (HttpRequestException ex)
                {
                    // The HTTP error text is stored on the item so the failure log shows it.
                    if (productFeedItem != null)
                        productFeedItem.errorMsg = ex.Message;

                    Log(classname, "request error:" + ex.Message);
                    if (ex.InnerException != null)
                    {
                        if (ex.InnerException.Message != null)
                            LogCritical(classname, "inner error:" + ex.InnerException.Message);
                    }
                    ret = GiftBoxAPIResult.API_ERROR_SERVER;
                    return ret;
                }
                catch (Exception ex)
                {
                    if (productFeedItem != null)
                        productFeedItem.errorMsg = ex.Message;
                    LogCritical(classname, "request error:" + ex.Message);
                    ret = GiftBoxAPIResult.API_ERROR_SERVER;
                    return ret;
                }

                var strBufTemp = strBuf;

                if (index_file_extention_name == ".dat")
                {
                    // A leftover .sign file from an earlier run is deleted first; File.Delete does
                    // nothing when the file is missing.
                    string sourceFile = FilePath + productFeedItem.profileName + ".sign";
                    File.Delete(sourceFile);
                    /* AES decryption */
                    try
                    {
                        // The key and IV come from Constants. Wrong keys or corrupt data make
                        // FlushFinalBlock throw on padding, which is reported as
                        // API_SERVER_NETWORK.
                        var provider = new AesCryptoServiceProvider();
                        provider.Mode = CipherMode.CBC;
                        provider.Key = Constants.GetAKEY();
                        provider.IV = Constants.GetAIV();
                        var stream = new MemoryStream();
                        var transform = new CryptoStream(stream, provider.CreateDecryptor(), CryptoStreamMode.Write);
                        transform.Write(strBufTemp, 0, strBufTemp.Length);
                        transform.FlushFinalBlock();
                        strBuf = stream.ToArray();
                    }
                    catch
                    {
                        LogCritical(classname, "Index AES decryption failed!");
                        ret = GiftBoxAPIResult.API_SERVER_NETWORK;
                        return ret;
                    }

                    /* Unzip *.zip */
                    System.Byte[] zipProfile = UnzipSingleEntry(strBuf);

                    // Null means the archive had no entries. A damaged archive throws instead, and
                    // the outer handler reports API_ERROR_FAIL.
                    if (zipProfile == null)
                    {
                        LogCritical(classname, "Unzip index failed!");
                        ret = GiftBoxAPIResult.API_SERVER_NETWORK;
                        return ret;
                    }
                    // Save the profile with the signature.
                    strBuf = zipProfile;

                    // Verification works on a file, so the unzipped bytes are written out and
                    // deleted right after the check.
                    File.WriteAllBytes(sourceFile, strBuf);

                    // The verification of the json.p7b in *.sign
                    if (File.Exists(sourceFile) == false)
                    {
                        LogCritical(classname, "The sign profile doesn't exist!");
                        ret = GiftBoxAPIResult.API_SERVER_NETWORK;
                        return ret;
                    }

                    bool isSignProfileVerified = AluIndexVerify.IndexFileVerification(sourceFile);
                    File.Delete(sourceFile);

                    if (isSignProfileVerified == false)
                    {
                        LogCritical(classname, "The sign profile verification failed!");
                        ret = GiftBoxAPIResult.API_ERROR_INDEX_SIGN_VERIFY;
                        return ret;
                    }
                    else
                    {
                        Log(classname, "The sign profile verification success!");
                    }

                    // Remove the p7b signature from profile.
                    var slicedBuf = zipProfile;

                    // The verified data must be longer than 544 bytes, and only the part after
                    // them is the protobuf payload.
                    if (slicedBuf.Length <= 544)
                    {
                        LogCritical(classname, "The sign profile size is too small!");
                        ret = GiftBoxAPIResult.API_ERROR_SERVER;
                        return ret;
                    }

                    // Skips exactly 544 bytes: a 1000-byte file leaves a 456-byte payload.
                    strBuf = new byte[slicedBuf.Length - 544];
                    Array.Copy(slicedBuf, 544, strBuf, 0, slicedBuf.Length - 544);
                }

                // A null result means the payload could not be deserialized, and the request ends
                // with a server error.
                var protoArg = ProtobufSerializer.ProtoDeserialize<ProductFeeds>(strBuf);

                if (protoArg == null)
                {
                    Log(classname, "Can't serialize the index file data");
                    if (productFeedItem != null)
                        productFeedItem.errorMsg = "Can't serialize the index file data";
                    ret = GiftBoxAPIResult.API_ERROR_SERVER;
                    return ret;
                }

                //Debug info
                if (EnableFilterDBG)
                {
                    TryToWriteFile(FilePath + "profile_sourceProductFeed_00.json", JsonSerializer.ToJSON(protoArg));
                }

                // These four filters remove entries from the raw app data dictionary before
                // conversion, so excluded apps never reach the converted lists.
                FilterUnsupportedAppByLanguage(protoArg.appdatas, langCode);

                //Debug info
                if (EnableFilterDBG)
                {
                    TryToWriteFile(FilePath + "profile_FilterUnsupportedAppByLang_01.json", JsonSerializer.ToJSON(protoArg));
                }

                FilterUnsupportedAppByDateRange(protoArg.appdatas);

                //Debug info
                if (EnableFilterDBG)
                {
                    TryToWriteFile(FilePath + "profile_FilterUnsupportedAppByDateRange_02.json", JsonSerializer.ToJSON(protoArg));
                }

                FilterUnsupportedAppType(protoArg.appdatas);

                //Debug info
                if (EnableFilterDBG)
                {
                    TryToWriteFile(FilePath + "profile_FilterUnsupportedAppType_03.json", JsonSerializer.ToJSON(protoArg));
                }

                FilterUnsupportedArchitecture(protoArg.appdatas);

                //Debug info
                if (EnableFilterDBG)
                {
                    TryToWriteFile(FilePath + "profile_FilterUnsupportedArchitecture_04.json", JsonSerializer.ToJSON(protoArg));
                }

                // Conversion builds the feeds and the app dictionary that the remaining filters
                // work on.
                var result = protoArg.ToProductFeedItem();
                //copy the information to productFeedItem prarm from server
                productFeedItem.AppFeeds = result.AppFeeds;
                productFeedItem.AppItemList = result.AppItemList;
                // Statuses must be known before FilterByDisplayCondition and
                // FilterAbnormalApplication, which decide on installed state.
                CheckAppStatus(productFeedItem.AppItemList.Values.ToList());

                FilterByDisplayCondition(productFeedItem);

                //Debug info
                if (EnableFilterDBG)
                {
                    TryToWriteFile(FilePath + "profile_FilterByDisplayCondition_05.json", JsonSerializer.ToJSON(result));
                }

                // Takes out installed desktop apps whose launch files are missing.
                FilterAbnormalApplication(productFeedItem);
                if (EnableFilterDBG)
                {
                    TryToWriteFile(FilePath + "profile_FilterAbnormalApplication_06.json", JsonSerializer.ToJSON(result));
                }

                // Model include/exclude lists are applied next, then product type, ACPI status,
                // hardware IDs and installed-product conditions.
                FilterUnsupportModel(productFeedItem);
                if (EnableFilterDBG)
                {
                    TryToWriteFile(FilePath + "profile_FilterUnsupportModel_07.json", JsonSerializer.ToJSON(result));
                }

                FilterUnsupportProductType(productFeedItem);
                if (EnableFilterDBG)
                {
                    TryToWriteFile(FilePath + "FilterUnsupportProductType_08.json", JsonSerializer.ToJSON(result));
                }
                FilterByAcpiWmiMethod(productFeedItem);
                if (EnableFilterDBG)
                {
                    TryToWriteFile(FilePath + "FilterByAcpiWmiMethod_09.json", JsonSerializer.ToJSON(result));
                }
                FilterByHWID(productFeedItem);
                if (EnableFilterDBG)
                {
                    TryToWriteFile(FilePath + "FilterByHWID_10.json", JsonSerializer.ToJSON(result));
                }
                
                FilterByDtVersion(productFeedItem);

                if (EnableFilterDBG)
                {
                    TryToWriteFile(FilePath + "FilterByDT_11.json", JsonSerializer.ToJSON(result));
                }

                // Feeds emptied by the filters are removed. ToList takes a snapshot so that
                // removing a feed does not disturb the loop.
                foreach (var item in productFeedItem.AppFeeds.ToList())
                {
                    if (item.AppList.Count == 0)
                    {
                        productFeedItem.AppFeeds.Remove(item);
                    }
                }

                //Debug info
                if (EnableFilterDBG)
                {
                    TryToWriteFile(FilePath + "profile_Final.json", JsonSerializer.ToJSON(result));
                }

                // Runs last so that only surviving apps are rewritten. RecordAppSignature then
                // replaces the whole signature table with this catalogue's apps.
                this.RedirectLinksInAppItems(productFeedItem.AppItemList.Values.ToList(), region);

                this.RecordAppSignature(productFeedItem);
                ret = GiftBoxAPIResult.API_SUCCESS;
                // errorMsg is set to "Success" so the item never carries an earlier error text
                // after a good load.
                productFeedItem.errorMsg = "Success";
            }
            catch (Exception ex)
            {
                LogCritical(classname, ex.Message);
                if (productFeedItem != null)
                    productFeedItem.errorMsg = ex.Message;
                ret = GiftBoxAPIResult.API_ERROR_FAIL;
            }
            return ret;
        }

        /// <summary>
        /// Downloads the profile index from the URL given by Constants, then decrypts, unzips and
        /// verifies it like a profile. It copies the debug list, release list and generation date
        /// into the caller's table. A non-200 response gives API_ERROR_NO_MODEL_PROFILE; other
        /// failures give API_ERROR_SERVER or API_ERROR_INDEX_SIGN_VERIFY.
        /// </summary>
        private async Task<GiftBoxAPIResult> GetProIndexAsync(ProIndexTable table)
        {
            GiftBoxAPIResult ret = GiftBoxAPIResult.API_ERROR_FAIL;

            try
            {
                var httpclient = GiftBoxCore.public_httpclient;
                byte[] strBuf = null;

                try
                {
                    // The URL depends on the index extension, which is .dat here.
                    string url = Constants.GetProIndexUrl(index_file_extention_name);
                    var result = await httpclient.GetAsync(url);
                    Log(classname, "Http reponse status code = " + ((int)result.StatusCode).ToString());

                    if (result.StatusCode == HttpStatusCode.OK)
                    {
                        strBuf = await result.Content.ReadAsByteArrayAsync();
                    }
                    else if (index_file_extention_name == ".dat")
                    {
                        return GiftBoxAPIResult.API_ERROR_NO_MODEL_PROFILE;
                    }
                    if (strBuf == null)
                    {
                        Log(classname, "buffer is null");
                        return GiftBoxAPIResult.API_ERROR_SERVER;
                    }
                    Log(classname, "buffer size = " + strBuf.Length.ToString());
                }
                catch (HttpRequestException ex)
                {
                    LogCritical(classname, "request error:" + ex.Message);
                    if (ex.InnerException != null)
                    {
                        Log(classname, "inner error:" + ex.InnerException.Message);
                    }

                    return GiftBoxAPIResult.API_ERROR_SERVER;
                }
                catch (Exception ex)
                {
                    LogCritical(classname, "request error:" + ex.Message);
                    return GiftBoxAPIResult.API_ERROR_SERVER;
                }

                if (strBuf == null)
                {
                    ret = GiftBoxAPIResult.API_ERROR_SERVER;
                    return ret;
                }

                if (index_file_extention_name == ".dat")
                {
                    /* AES decryption */
                    var tempStrBuf = strBuf;
                    try
                    {
                        var provider = new AesCryptoServiceProvider();
                        provider.Mode = CipherMode.CBC;
                        provider.Key = Constants.GetAKEY();
                        provider.IV = Constants.GetAIV();
                        var stream = new MemoryStream();
                        var transform = new CryptoStream(stream, provider.CreateDecryptor(), CryptoStreamMode.Write);
                        transform.Write(tempStrBuf, 0, tempStrBuf.Length);
                        transform.FlushFinalBlock();

                        // A null unzip result makes the length check throw, and the surrounding
                        // catch reports that as API_ERROR_SERVER.
                        tempStrBuf = UnzipSingleEntry(stream.ToArray());

                        if (tempStrBuf.Length <= 544)
                        {
                            LogCritical(classname, "The proindex sign file is too small!");
                            return GiftBoxAPIResult.API_ERROR_SERVER;
                        }
                        // The verifier reads a file, so the data goes to proindex.sign in the
                        // common data folder and is deleted right after the check.
                        string sourceFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + GiftBoxCore.CoreCommonDataPath + "proindex.sign";
                        File.WriteAllBytes(sourceFile, tempStrBuf);

                        bool isSignProfileVerified = AluIndexVerify.IndexFileVerification(sourceFile);

                        File.Delete(sourceFile);

                        if (isSignProfileVerified == false)
                        {
                            LogCritical(classname, "The proindex sign verification failed!");
                            return GiftBoxAPIResult.API_ERROR_INDEX_SIGN_VERIFY;
                        }
                        else
                        {
                            Log(classname, "The proindex sign verification success!");
                        }
                        // The first 544 bytes are skipped as in the profile path; the rest is the
                        // protobuf index.
                        strBuf = new byte[tempStrBuf.Length - 544];
                        Array.Clear(strBuf, 0, strBuf.Length);
                        Array.Copy(tempStrBuf, 544, strBuf, 0, tempStrBuf.Length - 544);

                    }
                    catch (Exception ex)
                    {
                        strBuf = null;
                        LogCritical(classname, "proindex error:" + ex.Message);
                        ret = GiftBoxAPIResult.API_ERROR_SERVER;
                        return ret;
                    }
                }

                var protoArg = ProtobufSerializer.ProtoDeserialize<ProIndexTable>(strBuf);

                // Only these three fields of the caller's table are overwritten.
                table.DebugProList = protoArg.DebugProList;
                table.ReleaseProList = protoArg.ReleaseProList;
                table.TableGenerateDate = protoArg.TableGenerateDate;

                ret = GiftBoxAPIResult.API_SUCCESS;
            }
            catch (Exception ex)
            {
                ret = GiftBoxAPIResult.API_ERROR_SERVER;
                Log(classname, ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// Returns true when the freshly downloaded index lists target as a ShortPath in the debug
        /// or release list, chosen by the Debug flag. The match is exact and case-sensitive. Any
        /// failure to fetch the index counts as not present, which sends catalogue callers straight
        /// to the default profile.
        /// </summary>
        private async Task<bool> CheckProExistAsync(string target, bool Debug)
        {
            bool ret = false;
            try
            {
                // A new table is filled on every call; no index is kept between calls.
                ProIndexTable table = new ProIndexTable(0x00000001);

                if ((await this.GetProIndexAsync(table)) != GiftBoxAPIResult.API_SUCCESS)
                {
                    return false;
                }
                List<ProFileInfo> proList;
                if (Debug == true)
                    proList = table.DebugProList;
                else
                    proList = table.ReleaseProList;

                foreach (var proItem in proList)
                {
                    if (proItem.ShortPath == target)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogCritical(classname, "Get index failed:" + ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Downloads each dependency package and then the app package with one WebClient on a pool
        /// thread, blocking on each transfer in turn. Dependencies land next to the main package
        /// and are extracted at once into folders named after their files. While a transfer runs,
        /// the client is registered in DownloadManager under the AppID so DownloadAppCancel can
        /// stop it.
        /// </summary>
        private async Task<bool> DownloadAppPackageAsync(AppItem appItem, string localFilePath, string region = "")
        {
            bool ret = false;
            string CDNPrefixPath = ServerRouter4AppDeals.GetDownloadAppPackageServerURLByRegion(region);

            // Set before the work starts, so the UI sees DOWNLOADING right away.
            appItem.Status = AppStatus.DOWNLOADING;

            return await Task.Run(async () =>
            {
                try
                {
                    int percentage = -1;
                    int processing_count = 0;
                    // Total number of files, used to scale progress: one per dependency plus the
                    // app.
                    int download_item_count = ((appItem.dependencyData.Count > 0) ? appItem.dependencyData.Count : 0 ) + 1;

                    System.Net.WebClient client = new System.Net.WebClient();
                    client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler
                                                    (
                                                        (object sender, System.ComponentModel.AsyncCompletedEventArgs e) =>
                                                        {
                                                            // Runs after every file. A cancelled transfer marks
                                                            // DOWNLOAD_FAIL. Otherwise progress is set to
                                                            // processing_count divided by the total, and
                                                            // DOWNLOADED is set only after the last file; for
                                                            // example, 1 of 2 gives 50 and 2 of 2 gives 100.
                                                            if (e.Cancelled == true)
                                                            {
                                                                LogCritical(classname, "Download cancelled: " + appItem.AppID);
                                                                appItem.Status = AppStatus.DOWNLOAD_FAIL;
                                                                return;
                                                            }
                                                            LogCritical(classname, "Download completed: " + appItem.AppID + ", " + string.Format("download_item_count={0}, ", download_item_count) + string.Format("processing_count={0}", processing_count));
                                                            float download_progress = (float)processing_count / download_item_count * 100;
                                                            // The percentage sits in the low bits, combined by
                                                            // OR with the DOWNLOADPERCENT event flag, and is
                                                            // capped at 100.
                                                            int event_code = (int)DL_EVENT.DOWNLOADPERCENT | (int)((download_progress < 100.0f) ? download_progress : 100.0f);
                                                            appItem.DownloadProgressPercentage = event_code;

                                                            if (processing_count == download_item_count)
                                                                appItem.Status = AppStatus.DOWNLOADED;
                                                            ret = true;
                                                        }
                                                    );

                    client.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler
                                                    (
                                                        (object sender, DownloadProgressChangedEventArgs e) =>
                                                        {
                                                            // Progress within the current file is scaled by the
                                                            // total and added to the share of files already
                                                            // done. With two files, 40% of the second gives 40 /
                                                            // 2 + 50 = 70. Only increases are reported, and
                                                            // percentage is reset to -1 before each file.
                                                            if (e.ProgressPercentage > percentage)
                                                            {
                                                                percentage = e.ProgressPercentage;
                                                                float previous_progress = ((float)(processing_count - 1) / download_item_count * 100);
                                                                // percentage and download_item_count are both int,
                                                                // so the current file's share is rounded down before
                                                                // being added.
                                                                float download_progress = percentage / download_item_count + previous_progress;
                                                                int event_code = (int)DL_EVENT.DOWNLOADPERCENT | (int)((download_progress < 100.0f) ? download_progress : 100.0f);
                                                                appItem.DownloadProgressPercentage = event_code;
                                                                Log(classname, "appid=" + appItem.AppID + ", " + string.Format("percentage={0}, ", percentage) + "event_code=0x" + event_code.ToString("X8"));
                                                            }
                                                        }
                                                    );

                    /* Download the dependency */
                    if ((appItem.dependencyData != null) && (appItem.dependencyData.Count > 0))
                    {
                        foreach (DependencyData depItem in appItem.dependencyData)
                        {
                            percentage = -1;
                            // Counts the file now starting, so the completion handler sees the
                            // running total.
                            processing_count++;

                            string depFileName = System.IO.Path.GetFileName(depItem.installPackage);
                            string localDownloadPath = System.IO.Path.GetDirectoryName(localFilePath);
                            // The extraction folder for the dependency is the package name without
                            // extension, matching the directory that CreateDependencyTaskList
                            // records.
                            string unzipFolder = localDownloadPath + @"\" + System.IO.Path.GetFileNameWithoutExtension(depFileName);
                            /* depItem.installPackage start with a backslash */
                            Task TaskDependency = client.DownloadFileTaskAsync(CDNPrefixPath + depItem.installPackage, localDownloadPath + @"\" + depFileName);

                            try
                            {
                                // Add throws when the AppID is already registered. That case, like
                                // a failed or cancelled transfer, cancels the client, marks
                                // DOWNLOAD_FAIL and returns.
                                DownloadManager.Add(appItem.AppID, client);
                                TaskDependency.Wait();
                            }
                            catch (System.Exception ex)
                            {
                                LogCritical(classname, "DownloadManager Exception: " + ex.Message);
                                client?.CancelAsync();
                                appItem.Status = AppStatus.DOWNLOAD_FAIL;
                                return ret;
                            }
                            finally
                            {
                                // The registration is removed whether the transfer succeeded or
                                // not.
                                DownloadManager.Remove(appItem.AppID);
                            }

                            //unzip
                            if (Directory.Exists(unzipFolder))
                            {
                                try
                                {
                                    Directory.Delete(unzipFolder, true);
                                }
                                catch (Exception ex)
                                {
                                    LogCritical(classname, ex.Message);
                                }
                            }

                            // A stale extraction folder was deleted just above, so the files
                            // extract fresh.
                            System.IO.Compression.ZipFile.ExtractToDirectory(localDownloadPath + @"\" + depFileName, unzipFolder);
                        }
                    }

                    /* Download the app itself */
                    percentage = -1;
                    // The app itself is the last file counted, which makes processing_count equal
                    // the total at its completion.
                    processing_count++;

                    // The app package URL gets a CDN token for the region when one is available.
                    // An empty result falls back to the plain link.
                    string url = await GetCdnToken.GetNewUrlWithTokenAsync(appItem.DownloadLink, region);
                    url = string.IsNullOrEmpty(url) ? appItem.DownloadLink : url;

                    Task TaskMain = client.DownloadFileTaskAsync(url, localFilePath);

                    try
                    {
                        DownloadManager.Add(appItem.AppID, client);
                        // Blocks the pool thread until the file is written. A failure is rethrown
                        // to the outer catch, which marks DOWNLOAD_FAIL and clears the
                        // registration.
                        TaskMain.Wait();
                    }
                    catch (System.Exception ex)
                    {
                        LogCritical(classname, "DownloadManager Exception stage 1: " + ex.Message); //Not normal
                        throw ex;
                    }

                    try
                    {
                        DownloadManager.Remove(appItem.AppID);
                    }
                    catch (System.Exception ex)
                    {
                        LogCritical(classname, "DownloadManager Exception stage 2: " + ex.Message); //Not normal
                        throw ex;
                    }

                    // Success here comes from the task's state. The completion handler also sets
                    // ret and the DOWNLOADED status.
                    if (TaskMain.Status == TaskStatus.RanToCompletion)
                    {
                        ret = true;
                    }
                    Thread.Sleep(100);

                }
                catch (Exception ex)
                {
                    // Any failure after the dependency stage marks the app failed and drops its
                    // DownloadManager entry if it is still present.
                    appItem.Status = AppStatus.DOWNLOAD_FAIL;

                    if (DownloadManager.ContainsKey(appItem.AppID) && DownloadManager[appItem.AppID] != null)
                        DownloadManager.Remove(appItem.AppID);
                    LogCritical(classname, "DownloadAppPackageAsync Exception: " + ex.Message);
                }
                return ret;
            });
        }

        /* install task dependency */
        private async Task<bool> InstallAppPackageWithDependencyAsync(AppItem appItem, string localFolderPath, string taskPath)
        {
            bool ret = false;

            // Runs the dependency setup helper with the package folder and the task path, holding
            // the install semaphore so no other install overlaps. Success needs exit code 0 and an
            // INSTALLED or CHECKSUM_FAIL status after a five-second wait. The status check also
            // runs after a non-zero exit code, but then it only confirms the failure.
            await _installerSemaphore.WaitAsync();
            try
            {
                try
                {
                    /* Foreground: Execute */
                    Process proc = new Process();
                    proc.StartInfo = new ProcessStartInfo();
                    proc.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
                    proc.StartInfo.FileName = "BriveriaSetupEx.exe";
                    proc.StartInfo.Arguments = '\u0022' + localFolderPath + '\u0022' + " " + taskPath;

                    appItem.Status = AppStatus.INSTALLING;

                    proc.OutputDataReceived +=
                        (object sender, DataReceivedEventArgs e) =>
                        {
                            Log(classname, "Install package output: " + e.Data);
                        };

                    // -1 marks a run in progress until the real exit code is known.
                    appItem.InstallerExitCode = -1;
                    proc.Start();

                    // The blocking wait runs on a pool thread so the awaiting caller's thread is
                    // not held.
                    await Task.Run(()=> { proc.WaitForExit(); });

                    Log(classname, "Install package: " + appItem.DisplayName + ", return: " + proc.ExitCode.ToString());
                    appItem.InstallerExitCode = proc.ExitCode;

                    AppStatus installStatus = AppStatus.INSTALLING;

                    if (proc.ExitCode == 0)
                    {
                        await Task.Delay(5000);
                    }

                    {
                        installStatus = this.CheckOneAppStatus(appItem, null);
                        if ((installStatus == AppStatus.INSTALLED) || (installStatus == AppStatus.CHECKSUM_FAIL))
                        {
                            if (proc.ExitCode == 0)
                            {
                                Log(classname, "App installation success: " + appItem.DisplayName + ", return: " + proc.ExitCode.ToString());
                                //some of result is 0 but the app install folder may not be installed
                                ret = true;
                                appItem.Status = installStatus;
                            }
                            else
                            {
                                LogCritical(classname, "App installation failed: " + appItem.DisplayName + ", return: " + proc.ExitCode.ToString());
                                ret = false;
                                appItem.Status = AppStatus.INSTALL_FAIL;
                            }
                        }
                        else
                        {
                            LogCritical(classname, "App installation failed: " + appItem.DisplayName + ", return: " + proc.ExitCode.ToString());
                            ret = false;
                            appItem.Status = AppStatus.INSTALL_FAIL;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    appItem.Status = AppStatus.INSTALL_FAIL;
                    LogCritical(classname, "InstallAppPackageAsync Exception: " + ex.Message);
                }
            }
            finally
            {
                _installerSemaphore.Release();
            }

            return ret;
        }

        /* Foreground: Execute/Wait */
        private async Task<bool> InstallAppPackageAsync(AppItem appItem, string localFolderPath, bool dependency_mode, LocalPackage localPackage)
        {
            // Chooses the installer command, runs it, waits for it to exit and decides the outcome
            // from the exit code and a fresh status check. Dependency mode runs the setup helper
            // with the extracted folder and the task_<AppID> file written by
            // CreateDependencyTaskList. An .msi goes through the MSI helper in the current
            // directory. Any other file runs directly from its folder with InstallCommand.
            bool ret = false;

            // Held until the finally block, so the 10-second wait below also keeps other installs
            // waiting.
            await _installerSemaphore.WaitAsync();
            try
            {
                try
                {
                    Process proc = new Process();
                    proc.StartInfo = new ProcessStartInfo();
                    proc.StartInfo.UseShellExecute = false;
                    if (dependency_mode == true)
                    {
                        string commonapppath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + GiftBoxCore.CoreCommonDataPath;
                        proc.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
                        proc.StartInfo.FileName = Environment.CurrentDirectory + @"\AsusSetupEx.exe";
                        proc.StartInfo.Arguments = '\u0022' + localFolderPath + '\u0022' + " " + '\u0022' + commonapppath + "task_" + appItem.AppID + '\u0022';
                    }
                    else
                    {
                        if (localPackage == null)
                        {
                            // The extension test ignores case, so .MSI and .msi take the same
                            // helper path.
                            if (appItem.InstallFile.EndsWith(".msi", true, null))
                            {
                                proc.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
                                proc.StartInfo.FileName = Environment.CurrentDirectory + @"\AsusSetup.exe";
                                // Only the folder is quoted; the file name and the install command
                                // are passed as they are.
                                proc.StartInfo.Arguments = '\u0022' + localFolderPath + '\u0022' + " " + appItem.InstallFile + " " + appItem.InstallCommand;
                            }
                            else
                            {
                                proc.StartInfo.WorkingDirectory = localFolderPath;
                                proc.StartInfo.FileName = localFolderPath + @"\" + appItem.InstallFile;
                                proc.StartInfo.Arguments = appItem.InstallCommand;
                            }
                        }
                        else  //from abl_local_packageinfo
                        {
                            // Local packages use paths relative to the repository root from
                            // LocalPackageManager, which is concatenated directly in front of
                            // install_file.
                            if (localPackage.install_file.EndsWith(".msi", true, null))
                            {
                                proc.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
                                proc.StartInfo.FileName = Environment.CurrentDirectory + @"\AsusSetup.exe";
                                proc.StartInfo.Arguments = LocalPackageManager.GetFileRepoPath() + localPackage.install_file + " " + localPackage.install_argument;
                            }
                            else
                            {
                                proc.StartInfo.WorkingDirectory = LocalPackageManager.GetFileRepoPath() + Path.GetDirectoryName(localPackage.install_file);
                                proc.StartInfo.FileName = LocalPackageManager.GetFileRepoPath() + Path.GetDirectoryName(localPackage.install_file) + @"\" + Path.GetFileName(localPackage.install_file);
                                proc.StartInfo.Arguments = localPackage.install_argument;
                            }
                        }
                    }

                    // INSTALLING is set before the process starts, so a failure to start is
                    // reported through the catch as INSTALL_FAIL.
                    appItem.Status = AppStatus.INSTALLING;

                    proc.OutputDataReceived +=
                        (object sender, DataReceivedEventArgs e) =>
                        {
                            Log(classname, "Install package output: " + e.Data);
                        };

                    appItem.InstallerExitCode = -1;
                    proc.Start();

                    await Task.Run(() => { proc.WaitForExit(); });

                    Log(classname, "Install package: " + appItem.DisplayName + ", return: " + proc.ExitCode.ToString());
                    appItem.InstallerExitCode = proc.ExitCode;

                    AppStatus installStatus = AppStatus.INSTALLING;

                    // After a clean exit, the method waits 10 seconds before checking, which
                    // covers installers that finish their work in a child process.
                    if(proc.ExitCode == 0)
                    {
                        Log(classname, "Install package: Wait for 10s");
                        await Task.Delay(10000);
                    }

                    {
                        // CHECKSUM_FAIL (registered but the launch file is missing) still counts
                        // as success when the exit code is 0, and it is kept as the item's status.
                        installStatus = this.CheckOneAppStatus(appItem, localPackage);
                        if ((installStatus == AppStatus.INSTALLED) || (installStatus == AppStatus.CHECKSUM_FAIL))
                        {
                            if (proc.ExitCode == 0)
                            {
                                Log(classname, "App installation success: " + appItem.DisplayName + ", return: " + proc.ExitCode.ToString());
                                //some of result is 0 but the app install folder may not be installed
                                ret = true;
                                appItem.Status = installStatus;
                            }
                            else
                            {
                                LogCritical(classname, "App installation failed: " + appItem.DisplayName + ", return: " + proc.ExitCode.ToString());
                                ret = false;
                                appItem.Status = AppStatus.INSTALL_FAIL;
                            }
                        }
                        else
                        {
                            LogCritical(classname, "App installation failed: " + appItem.DisplayName + ", return: " + proc.ExitCode.ToString());
                            ret = false;
                            appItem.Status = AppStatus.INSTALL_FAIL;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    appItem.Status = AppStatus.INSTALL_FAIL;
                    LogCritical(classname, "InstallAppPackageAsync Exception: " + ex.Message);
                }
            }
            finally
            {
                _installerSemaphore.Release();
            }

            return ret;
        }

        /* Tool function */
        private void FilterUnsupportedAppByLanguage(Dictionary<string, AppDatas> appList, string langCode)
        {
            // Removes apps whose language targeting rejects langCode. With a non-empty include
            // list, an app stays only when the code is known to LanguageHelper and is listed.
            // Otherwise, with a non-empty exclude list, it is removed when the code is unknown or
            // listed. With neither list it stays. For include [fr, de], "fr" stays and "en" is
            // removed.
            List<string> unsupportilist = new List<string>();
            foreach (var element in appList)
            {
                try
                {
                    // Checked per app but independent of it; an unknown code fails every app that
                    // has either list.
                    bool isLanguageCodeValid = LanguageHelper.languageCodeList.Contains(langCode);
                    var element_product = element.Value;
                    language languageTargeting = element_product.region;
                    if (languageTargeting.include != null && languageTargeting.include.Count > 0)
                    {
                        if (isLanguageCodeValid == true)
                        {
                            if (!languageTargeting.include.Contains(langCode))
                            {
                                unsupportilist.Add(element.Key);
                            }
                        }
                        else
                        {
                            unsupportilist.Add(element.Key);
                        }
                    }
                    else if (languageTargeting.exclude != null && languageTargeting.exclude.Count > 0)
                    {
                        if (isLanguageCodeValid == true)
                        {
                            if (languageTargeting.exclude.Contains(langCode))
                            {
                                unsupportilist.Add(element.Key);
                            }
                        }
                        else
                        {
                            unsupportilist.Add(element.Key);
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            // Keys are collected first and removed after the loop, because a dictionary cannot
            // change while it is being enumerated.
            foreach (var element in unsupportilist)
            {
                appList.Remove(element);
            }
        }

        /// <summary>
        /// Keeps only apps whose keys also appear in the full catalogue loaded by GetStoreAppList,
        /// which runs the whole download and filter pipeline again. If that load fails, the list is
        /// left as it is.
        /// </summary>
        private async Task FilterUnsupportedAppByStoreApps(Dictionary<string, AppDatas> appList)
        {
            GiftBox.Common.ProductFeedItem storeProductFeedItem = new GiftBox.Common.ProductFeedItem();

            if ((await this.GetStoreAppList(storeProductFeedItem)) == GiftBoxAPIResult.API_SUCCESS)
            {
                List<string> unsupportilist = new List<string>();
                foreach (var element in appList)
                {
                    try
                    {
                        if (!storeProductFeedItem.AppItemList.ContainsKey(element.Key))
                        {
                            unsupportilist.Add(element.Key);
                        }
                    }
                    catch (Exception) { }
                }
                foreach (var element in unsupportilist)
                {
                    appList.Remove(element);
                }
            }
        }

        /// <summary>
        /// Drops apps that DifferenceDateTime, built from each app's effective and expire dates,
        /// says to remove. An exception during the check keeps the app.
        /// </summary>
        private void FilterUnsupportedAppByDateRange(Dictionary<string, AppDatas> appList)
        {
            List<string> unsupportilist = new List<string>();
            foreach (var element in appList)
            {
                using (DifferenceDateTime DateTimeCheck = new DifferenceDateTime(element.Value.effective_date, element.Value.expire_date))
                {
                    try
                    {
                        if (DateTimeCheck.NeedRemoveAppFromListByDateTime())
                        {
                            unsupportilist.Add(element.Key);
                        }
                    }
                    catch (Exception) { }
                }
            }
            foreach (var element in unsupportilist)
            {
                appList.Remove(element);
            }
        }

        /// <summary>
        /// Keeps only Win32, Store, URL, Relink, Win32Ex and MSI apps. Any other type, including
        /// Redirect, is removed before conversion.
        /// </summary>
        private void FilterUnsupportedAppType(Dictionary<string, AppDatas> appList)
        {
            List<string> unsupportilist = new List<string>();
            foreach (var element in appList)
            {
                try
                {
                    if ((element.Value.type != Application_Type.Win32) &&
                        (element.Value.type != Application_Type.Store) &&
                        (element.Value.type != Application_Type.URL) &&
                        (element.Value.type != Application_Type.Relink) &&
                        (element.Value.type != Application_Type.Win32Ex) &&
                        (element.Value.type != Application_Type.MSI)
                        )
                    {
                        unsupportilist.Add(element.Key);
                    }
                }
                catch (Exception) { }
            }
            foreach (var element in unsupportilist)
            {
                appList.Remove(element);
            }
        }

        /// <summary>
        /// An ARM64 process keeps only apps built for Arm64, and any other process drops those, so
        /// each app appears on one kind of machine only.
        /// </summary>
        private void FilterUnsupportedArchitecture(Dictionary<string, AppDatas> appList)
        {
            // The test uses the process architecture, so an emulated x64 process on an ARM64
            // device is treated as non-ARM64.
            bool bIsArm64 = (System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.Arm64);             
            List<string> unsupportilist = new List<string>();
            foreach (var element in appList)
            {
                try
                {
                    if(bIsArm64 && element.Value.Architecture != Architecture_Type.Arm64)
                    {
                        unsupportilist.Add(element.Key);
                        continue;
                    }

                    if (bIsArm64 == false && element.Value.Architecture == Architecture_Type.Arm64)
                    {
                        unsupportilist.Add(element.Key);
                        continue;
                    }
                }
                catch (Exception)
                {
                }
            }

            foreach (var element in unsupportilist)
            {
                appList.Remove(element);
            }
        }

        /// <summary>
        /// Applies each app's display condition against its computed status. ForceInstalled apps
        /// stay only when installed (INSTALLED or CHECKSUM_FAIL), WithOutInstalled apps stay only
        /// when not installed, and any condition value above WithOutInstalled is removed. Other
        /// conditions stay. Removal takes the app out of AppItemList and every feed, and drops a
        /// feed once its list is empty.
        /// </summary>
        private void FilterByDisplayCondition(GiftBox.Common.ProductFeedItem productFeedItem)
        {
            try
            {
                var removeAppList = new List<KeyValuePair<string, AppItem>>();

                // Candidates are only collected here; the dictionary is changed after the loop.
                for (int i = 0; i < productFeedItem.AppItemList.Count; ++i)
                {
                    var app = productFeedItem.AppItemList.ElementAt(i);
                    if ((app.Value.DisplayCondition == Launch_Type.ForceInstalled) &&
                        (app.Value.Status != AppStatus.INSTALLED) &&
                        (app.Value.Status != AppStatus.CHECKSUM_FAIL)
                       )
                    {
                        removeAppList.Add(app);
                    }
                    else if (
                             (app.Value.DisplayCondition == Launch_Type.WithOutInstalled) &&
                             (app.Value.Status == AppStatus.INSTALLED) ||
                             (app.Value.DisplayCondition == Launch_Type.WithOutInstalled) &&
                             (app.Value.Status == AppStatus.CHECKSUM_FAIL) ||
                             (app.Value.DisplayCondition > Launch_Type.WithOutInstalled)
                             )
                    {
                        removeAppList.Add(app);
                    }
                }

                // Feed entries are matched against the dictionary key by AppID, and snapshots via
                // ToList allow removal during the loops.
                if (removeAppList.Count != 0)
                {
                    foreach (var removeAppItem in removeAppList)
                    {
                        productFeedItem.AppItemList.Remove(removeAppItem.Key);
                        foreach (var appFeed in productFeedItem.AppFeeds.ToList())
                        {
                            foreach (var app in appFeed.AppList.ToList())
                            {
                                if (app.AppID == removeAppItem.Key)
                                {
                                    appFeed.AppList.Remove(app);
                                }
                            }
                            if (appFeed.AppList.Count == 0)
                            {
                                productFeedItem.AppFeeds.Remove(appFeed);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogCritical(classname, ex.Message);
                return;
            }
        }

        /// <summary>
        /// Removes installed desktop apps (Win32, MSI, Win32Ex) whose launch file is missing. It
        /// checks a local package's execute path when a package with both a path and an ID is
        /// found, and the item's LaunchPath otherwise. A path of "none" skips the check and keeps
        /// the app, and %APPDATA% paths are expanded first.
        /// </summary>
        private void FilterAbnormalApplication(GiftBox.Common.ProductFeedItem productFeedItem)
        {
            try
            {
                // One manager instance serves every app in this pass.
                LocalPackageManager localPackageManager = new LocalPackageManager();
                var removeAppList = new List<KeyValuePair<string, AppItem>>();
                for (int i = 0; i < productFeedItem.AppItemList.Count; ++i)
                {
                    var app = productFeedItem.AppItemList.ElementAt(i);
                    if (app.Value.Status == AppStatus.INSTALLED)
                    {
                        if ((app.Value.AppType == Application_Type.Win32) ||
                            (app.Value.AppType == Application_Type.MSI) ||
                            (app.Value.AppType == Application_Type.Win32Ex))
                        {
                            LocalPackage localPackage = null;
                            
                            if (localPackageManager.GetState() == LocalPackageManagerState.ReadyStage)
                            {
                                //the default of application_id from abl_setting_file
                                localPackage = localPackageManager.SearchLocalPackage(app.Value.sw_sys_appid);
                                if (localPackage == null)
                                {
                                    localPackage = localPackageManager.SearchLocalPackage(app.Value.DisplayName);
                                }
                            }

                            if ((localPackage != null) && (localPackage.execute_path != string.Empty) && (localPackage.appid != string.Empty))
                            {
                                // A local package whose execute path is "none" is kept without a
                                // file check, and its LaunchPath is not consulted.
                                if (localPackage.execute_path != "none")
                                {
                                    if (localPackage.execute_path.StartsWith("%APPDATA%"))
                                    {
                                        string path_env = Environment.ExpandEnvironmentVariables(localPackage.execute_path);
                                        if (!File.Exists(path_env))
                                        {
                                            Log(classname, "App launch path(" + path_env + ") doesn't exist!");
                                            productFeedItem.AppItemList.Remove(app.Key);
                                            removeAppList.Add(app);
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (!File.Exists(localPackage.execute_path))
                                        {
                                            Log(classname, "App launch path(" + localPackage.execute_path + ") doesn't exist!");
                                            productFeedItem.AppItemList.Remove(app.Key);
                                            removeAppList.Add(app);
                                            continue;
                                        }
                                    }
                                }
                            }
                            else if (app.Value.LaunchPath != "none")
                            {
                                if (app.Value.LaunchPath.StartsWith("%APPDATA%"))
                                {
                                    string path_env = Environment.ExpandEnvironmentVariables(app.Value.LaunchPath);
                                    if (!File.Exists(path_env))
                                    {
                                        Log(classname, "App launch path(" + path_env + ") doesn't exist!");
                                        productFeedItem.AppItemList.Remove(app.Key);
                                        removeAppList.Add(app);
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (!File.Exists(app.Value.LaunchPath))
                                    {
                                        Log(classname, "App launch path(" + app.Value.LaunchPath + ") doesn't exist!");
                                        productFeedItem.AppItemList.Remove(app.Key);
                                        removeAppList.Add(app);
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }

                if (removeAppList.Count != 0)
                {
                    foreach (var removeAppItem in removeAppList)
                    {
                        productFeedItem.AppItemList.Remove(removeAppItem.Key);
                        foreach (var appFeed in productFeedItem.AppFeeds.ToList())
                        {
                            foreach (var app in appFeed.AppList.ToList())
                            {
                                if (app.AppID == removeAppItem.Key)
                                {
                                    appFeed.AppList.Remove(app);
                                }
                            }
                            if (appFeed.AppList.Count == 0)
                            {
                                productFeedItem.AppFeeds.Remove(appFeed);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogCritical(classname, ex.Message);
                return;
            }
        }

        /// <summary>
        /// Applies the comma-separated include_series and exclude_series lists to the model name
        /// and the series. An app is removed when a non-empty include list names neither, or when
        /// the exclude list names either, but an include entry equal to the exact model name keeps
        /// it. With model "Alpha Q410X" and series "Q": include "Alpha Q410X" with exclude "Q"
        /// keeps the app; include "Q" with exclude "Alpha Q410X" removes it.
        /// </summary>
        private void FilterUnsupportModel(GiftBox.Common.ProductFeedItem productFeedItem)
        {
            try
            {
                string model_name = string.Empty;
                string model_series_name = string.Empty;

                // The cache is used only when both series and name are known; otherwise both are
                // queried fresh.
                if ((m_modelSeries != string.Empty) && (m_modelName != string.Empty))
                {
                    model_name = string.Copy(m_modelName);
                    model_series_name = string.Copy(m_modelSeries);
                }
                else
                {
                    model_name = GetModelName();
                    model_series_name = GetModelSeries();
                }

                var removeAppList = new List<KeyValuePair<string, AppItem>>();
                for (int i = 0; i < productFeedItem.AppItemList.Count; ++i)
                {
                    var app = productFeedItem.AppItemList.ElementAt(i);
                    if ((app.Value.include_series != string.Empty) || (app.Value.exclude_series != string.Empty))
                    {
                        char[] delimiterChars = { ',' };
                        List<String> include_series_list = new List<string>();
                        List<String> exclude_series_list = new List<string>();
                        if (app.Value.include_series != string.Empty)
                        {
                            // Empty entries are dropped, so "Q,,R" gives the list [Q, R]. Entries
                            // are not trimmed, so " R" does not match "R".
                            string[] includes = app.Value.include_series.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var item in includes)
                            {
                                include_series_list.Add(item);
                            }
                        }
                        if (app.Value.exclude_series != string.Empty)
                        {
                            string[] excludes = app.Value.exclude_series.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var item in excludes)
                            {
                                exclude_series_list.Add(item);
                            }
                        }

                        // A non-empty include list that names neither the model nor the series
                        // removes the app. An empty include list never removes anything by itself.
                        if (        (!include_series_list.Contains(model_name) && !include_series_list.Contains(model_series_name)) 
                                            && include_series_list.Count != 0 && !removeAppList.Contains(app))
                            removeAppList.Add(app);
                        //exclude_series_list exclude
                        if (       (exclude_series_list.Contains(model_name) || exclude_series_list.Contains(model_series_name)))
                        {
                            if (!removeAppList.Contains(app))
                                removeAppList.Add(app);
                        }
                        //include has name but exclude name
                        if (        (include_series_list.Contains(model_name) && removeAppList.Contains(app)))
                        {
                            // The exact model name in the include list overrides a series-based
                            // exclusion.
                            removeAppList.Remove(app);
                        }
                    }
                }
                if (removeAppList.Count != 0)
                {
                    foreach (var removeAppItem in removeAppList)
                    {
                        productFeedItem.AppItemList.Remove(removeAppItem.Key);
                        foreach (var appFeed in productFeedItem.AppFeeds.ToList())
                        {
                            foreach (var app in appFeed.AppList.ToList())
                            {
                                if (app.AppID == removeAppItem.Key)
                                {
                                    appFeed.AppList.Remove(app);
                                }
                            }
                            if (appFeed.AppList.Count == 0)
                            {
                                productFeedItem.AppFeeds.Remove(appFeed);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogCritical(classname, ex.Message);
                return;
            }
        }

        /// <summary>
        /// Same include/exclude scheme applied to the product line string (Notebook, Desktop,
        /// All-In-One), without the exact-name override. The app is removed when a non-empty
        /// include list lacks the product line, or when the exclude list contains it.
        /// </summary>
        private void FilterUnsupportProductType(GiftBox.Common.ProductFeedItem productFeedItem)
        {
            try
            {
                string model_name = string.Empty;
                string model_series_name = string.Empty;
                string product_type = string.Empty;

                // All three cached values must be known before the cache is used.
                if ((m_modelSeries != string.Empty) && (m_modelName != string.Empty) && (m_productLine != string.Empty))
                {
                    model_name = string.Copy(m_modelName);
                    model_series_name = string.Copy(m_modelSeries);
                    product_type = string.Copy(m_productLine);
                }
                else
                {
                    model_name = GetModelName();
                    model_series_name = GetModelSeries();
                    product_type = GetProductLine();
                }
                var removeAppList = new List<KeyValuePair<string, AppItem>>();
                for (int i = 0; i < productFeedItem.AppItemList.Count; ++i)
                {
                    var app = productFeedItem.AppItemList.ElementAt(i);
                    if ((app.Value.include_product_type != string.Empty) || (app.Value.exclude_product_type != string.Empty))
                    {
                        char[] delimiterChars = { ',' };
                        List<String> include_product_type_list = new List<string>();
                        List<String> exclude_product_type_list = new List<string>();
                        if (app.Value.include_product_type != string.Empty)
                        {
                            string[] includes = app.Value.include_product_type.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var item in includes)
                            {
                                include_product_type_list.Add(item);
                            }
                        }
                        if (app.Value.exclude_product_type != string.Empty)
                        {
                            string[] excludes = app.Value.exclude_product_type.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                            foreach (var item in excludes)
                            {
                                exclude_product_type_list.Add(item);
                            }
                        }
                        //include product_type
                        if (!include_product_type_list.Contains(product_type) && include_product_type_list.Count != 0 && !removeAppList.Contains(app))
                            removeAppList.Add(app);
                        //exclude product_type
                        if (exclude_product_type_list.Contains(product_type))
                        {
                            if (!removeAppList.Contains(app))
                                removeAppList.Add(app);
                        }
                    }
                }
                if (removeAppList.Count != 0)
                {
                    foreach (var removeAppItem in removeAppList)
                    {
                        productFeedItem.AppItemList.Remove(removeAppItem.Key);
                        foreach (var appFeed in productFeedItem.AppFeeds.ToList())
                        {
                            foreach (var app in appFeed.AppList.ToList())
                            {
                                if (app.AppID == removeAppItem.Key)
                                {
                                    appFeed.AppList.Remove(app);
                                }
                            }
                            if (appFeed.AppList.Count == 0)
                            {
                                productFeedItem.AppFeeds.Remove(appFeed);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogCritical(classname, ex.Message);
                return;
            }
        }

        /// <summary>
        /// On Notebook machines only, keeps an app when it names no WMI method, or when all of the
        /// following hold: its method is DSTS, its hex parameter (with optional 0x) and decimal
        /// return value parse, the status query succeeds, and the status has every bit of the
        /// return value set. A method with a missing parameter or return value, or any other method
        /// name, removes the app.
        /// </summary>
        private void FilterByAcpiWmiMethod(GiftBox.Common.ProductFeedItem productFeedItem)
        {
            try
            {
                string model_name = string.Empty;
                string model_series_name = string.Empty;
                string product_line = string.Empty;

                if ((m_modelSeries != string.Empty) && (m_modelName != string.Empty) && (m_productLine != string.Empty))
                {
                    model_name = string.Copy(m_modelName);
                    model_series_name = string.Copy(m_modelSeries);
                    product_line = string.Copy(m_productLine);
                }
                else
                {
                    model_name = GetModelName();
                    model_series_name = GetModelSeries();
                    product_line = GetProductLine();
                }

                //only for Notebook
                if (product_line != "Notebook")
                    return;
                //filter
                var removeAppList = new List<KeyValuePair<string, AppItem>>();
                for (int i = 0; i < productFeedItem.AppItemList.Count; ++i)
                {
                    bool no_remove = false;
                    var app = productFeedItem.AppItemList.ElementAt(i);
                    uint ret = 0;
                    if (
                        (app.Value.wmi_method != string.Empty) &&
                        (app.Value.wmi_parameter != string.Empty) &&
                        (app.Value.wmi_return_value != string.Empty)
                        )
                    {
                        uint uOsRetVar = 0;
                        uint wmi_return_value_check = 0;

                        // The parameter is parsed as hex and the expected value as decimal, so
                        // "0x10" and "10" name the same parameter, while a return value "10" means
                        // ten.
                        if (uint.TryParse(app.Value.wmi_parameter.StartsWith("0x") ? app.Value.wmi_parameter.Substring(2) : app.Value.wmi_parameter,
                                        NumberStyles.HexNumber,
                                        CultureInfo.InvariantCulture,
                                        out uOsRetVar)
                            && uint.TryParse(app.Value.wmi_return_value, out wmi_return_value_check) && app.Value.wmi_method == "DSTS")
                        {
                            //DEVS/DSTS
                            if (SingletonBase<AcpiWmiManager>.Instance.GetNBDeviceStatus(uOsRetVar, ref ret) == true)
                            {
                                // Every bit of the expected value must be set. With expected 3,
                                // status 7 keeps the app, and status 5 removes it because 5 & 3 =
                                // 1.
                                if ((ret & wmi_return_value_check) == wmi_return_value_check)
                                    no_remove = true;
                            }
                        }
                    }
                    else if (app.Value.wmi_method == string.Empty)
                    {
                        // No WMI method at all means the app does not depend on device status.
                        no_remove = true;
                    }

                    if (no_remove == false)
                    {
                        removeAppList.Add(app);
                    }
                }
                if (removeAppList.Count != 0)
                {
                    foreach (var removeAppItem in removeAppList)
                    {
                        productFeedItem.AppItemList.Remove(removeAppItem.Key);
                        foreach (var appFeed in productFeedItem.AppFeeds.ToList())
                        {
                            foreach (var app in appFeed.AppList.ToList())
                            {
                                if (app.AppID == removeAppItem.Key)
                                {
                                    appFeed.AppList.Remove(app);
                                }
                            }
                            if (appFeed.AppList.Count == 0)
                            {
                                productFeedItem.AppFeeds.Remove(appFeed);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogCritical(classname, ex.Message);
                return;
            }
        }

        /// <summary>
        /// Checks each semicolon-separated hardware ID with the ACPI WMI manager. When
        /// hardware_id_display is true, the app stays if any ID exists on this machine. When it is
        /// false, the app stays only if none exists. Apps without hardware IDs always stay.
        /// </summary>
        private void FilterByHWID(GiftBox.Common.ProductFeedItem productFeedItem)
        {
            try
            {
                string model_name = string.Empty;
                string model_series_name = string.Empty;
                string product_line = string.Empty;

                if ((m_modelSeries != string.Empty) && (m_modelName != string.Empty) && (m_productLine != string.Empty))
                {
                    model_name = string.Copy(m_modelName);
                    model_series_name = string.Copy(m_modelSeries);
                    product_line = string.Copy(m_productLine);
                }
                else
                {
                    model_name = GetModelName();
                    model_series_name = GetModelSeries();
                    product_line = GetProductLine();
                }
                //filter
                var removeAppList = new List<KeyValuePair<string, AppItem>>();
                for (int i = 0; i < productFeedItem.AppItemList.Count; ++i)
                {
                    bool no_remove = false;
                    var app = productFeedItem.AppItemList.ElementAt(i);
                    bool acpiret = false;
                    if (
                        (app.Value.hardware_id != null) &&
                        (app.Value.hardware_id != string.Empty)
                        )
                    {
                        Log(classname, "app.Value.DisplayName = " + app.Value.DisplayName);
                        Log(classname, "app.Value.hardware_id = " + app.Value.hardware_id.ToString());
                        Log(classname, "app.Value.hardware_id_display = " + app.Value.hardware_id_display.ToString());

                        char[] delimiterChars = { ';' };
                        // No empty-entry removal, so a trailing ";" adds an empty ID that is
                        // checked like any other.
                        string[] hwidlist = app.Value.hardware_id.ToString().Split(delimiterChars);

                        // Show-if-present: the first existing device keeps the app.
                        if (app.Value.hardware_id_display == true)
                        {
                            foreach (var hwid in hwidlist)
                            {
                                Log(classname, "hwidlist[" + hwid + "]");
                                acpiret = SingletonBase<AcpiWmiManager>.Instance.CheckDeviceIsExist(hwid);
                                Log(classname, "acpiret[" + hwid + "] = " + acpiret.ToString());
                                if (acpiret == true)
                                {
                                    no_remove = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Hide-if-present: the first existing device ends the loop with
                            // acpiret true, and the app is then removed.
                            foreach (var hwid in hwidlist)
                            {
                                Log(classname, "hwidlist[" + hwid + "]");
                                acpiret = SingletonBase<AcpiWmiManager>.Instance.CheckDeviceIsExist(hwid);
                                Log(classname, "acpiret[" + hwid + "] = " + acpiret.ToString());
                                if (acpiret == true)
                                {
                                    break;
                                }
                            }
                            if (acpiret == false)
                                no_remove = true;
                        }

                        Log(classname, "no_remove = " + no_remove.ToString());
                    }
                    else
                    {
                        no_remove = true;
                    }

                    if (no_remove == false)
                    {
                        removeAppList.Add(app);
                    }
                }
                if (removeAppList.Count != 0)
                {
                    foreach (var removeAppItem in removeAppList)
                    {
                        Log(classname, "loop remove = " + removeAppItem.Value.DisplayName.ToString());
                        productFeedItem.AppItemList.Remove(removeAppItem.Key);
                        foreach (var appFeed in productFeedItem.AppFeeds.ToList())
                        {
                            foreach (var app in appFeed.AppList.ToList())
                            {
                                if (app.AppID == removeAppItem.Key)
                                {
                                    appFeed.AppList.Remove(app);
                                }
                            }
                            if (appFeed.AppList.Count == 0)
                            {
                                productFeedItem.AppFeeds.Remove(appFeed);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogCritical(classname, ex.Message);
                return;
            }
        }

        /// <summary>
        /// Treats dt_version_guid as a comma-separated list of product codes. When one of them is
        /// installed, the app stays only if dt_version_display is true. When none is installed, or
        /// no codes are given, the app stays.
        /// </summary>
        private void FilterByDtVersion(GiftBox.Common.ProductFeedItem productFeedItem)
        {
            try
            {
                string model_name = string.Empty;
                string model_series_name = string.Empty;
                string product_line = string.Empty;

                if ((m_modelSeries != string.Empty) && (m_modelName != string.Empty) && (m_productLine != string.Empty))
                {
                    model_name = string.Copy(m_modelName);
                    model_series_name = string.Copy(m_modelSeries);
                    product_line = string.Copy(m_productLine);
                }
                else
                {
                    model_name = GetModelName();
                    model_series_name = GetModelSeries();
                    product_line = GetProductLine();
                }
                //filter
                var removeAppList = new List<KeyValuePair<string, AppItem>>();
                for (int i = 0; i < productFeedItem.AppItemList.Count; ++i)
                {
                    bool no_remove = false;
                    var app = productFeedItem.AppItemList.ElementAt(i);
                    
                    if (app.Value.dt_version_guid != null && app.Value.dt_version_guid != string.Empty)
                    {
                        // Uses the same installed-program lookup as the dependency check in
                        // CreateDependencyTaskList.
                        var prod = CheckOneDependencyAppInstStatus(app.Value.dt_version_guid);

                        if (prod != null)
                        {
                            if (app.Value.dt_version_display == true)
                            {
                                no_remove = true;
                            }
                        }
                        else
                        {
                            no_remove = true;
                        }
                    }
                    else
                    {
                        no_remove = true;
                    }

                    if (no_remove == false)
                    {
                        removeAppList.Add(app);
                    }
                }
                if (removeAppList.Count != 0)
                {
                    foreach (var removeAppItem in removeAppList)
                    {
                        productFeedItem.AppItemList.Remove(removeAppItem.Key);
                        foreach (var appFeed in productFeedItem.AppFeeds.ToList())
                        {
                            foreach (var app in appFeed.AppList.ToList())
                            {
                                if (app.AppID == removeAppItem.Key)
                                {
                                    appFeed.AppList.Remove(app);
                                }
                            }
                            if (appFeed.AppList.Count == 0)
                            {
                                productFeedItem.AppFeeds.Remove(appFeed);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogCritical(classname, ex.Message);
                return;
            }
        }

        /// <summary>
        /// Rebuilds the app-ID-to-signature table from the current catalogue, under the same lock
        /// that TryToGetAppSignature takes. Apps with a null signature are left out.
        /// </summary>
        private void RecordAppSignature(GiftBox.Common.ProductFeedItem productFeedItem)
        {
            try
            {
                
                lock (AppSignatureManager)
                {
                    // Cleared first, so signatures from a previous catalogue do not survive a new
                    // load.
                    AppSignatureManager.Clear();
                    for (int i = 0; i < productFeedItem.AppItemList.Count; ++i)
                    {
                        var app = productFeedItem.AppItemList.ElementAt(i);
                        if (app.Value.app_sig != null)
                        {
                            if (AppSignatureManager.ContainsKey(app.Value.AppID))
                            {
                                AppSignatureManager[app.Value.AppID] = app.Value.app_sig;
                            }
                            else
                            {
                                AppSignatureManager.Add(app.Value.AppID, app.Value.app_sig);
                            }
                        }
                    }
                }
                
            }
            catch (System.Exception ex)
            {
                LogCritical(classname, ex.Message);
                return;
            }
        }

        /// <summary>
        /// Returns the installed desktop program matching the first product code in the
        /// comma-separated id that is found, or null when none is installed. An empty id yields no
        /// codes and returns null.
        /// </summary>
        private InstalledAppInfo CheckOneDependencyAppInstStatus(string id)
        {
            string[] productGuidSplit = { "," };
            List<InstalledAppInfo> listDesktop = SingletonBase<InstalledAppManager>.Instance.GetInstalledDesktopAppList();
            string[] ids = id.Split(productGuidSplit, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < ids.Length; ++i)
            {
                var appGuidItem = ids[i];
                InstalledAppInfo prod = null;

                if ((prod = listDesktop.Find((InstalledAppInfo a) => { return (a.ProductCode == appGuidItem); })) != null)
                {
                    return prod;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Stores the recomputed status on the item itself.
        /// </summary>
        private void CheckOneAppStatus(AppItem app)
        {
            app.Status = CheckOneAppStatus(app, null);
        }

        /// <summary>
        /// Computes status for one app from fresh installed-program lists. Store apps are INSTALLED
        /// when a product GUID matches a store app, and desktop types when one matches a desktop
        /// program; a missing launch file (the local package path when available, else LaunchPath)
        /// turns that into CHECKSUM_FAIL. Other types stay UNINSTALL. A supplied pkg replaces the
        /// local-package lookup. The first matching GUID decides and supplies InstalledVersion.
        /// </summary>
        private AppStatus CheckOneAppStatus(AppItem app, LocalPackage pkg)
        {
            string[] productGuidSplit = { "," };
            List<InstalledAppInfo> listDesktop = SingletonBase<InstalledAppManager>.Instance.GetInstalledDesktopAppList();
            List<InstalledAppInfo> listStore = SingletonBase<InstalledAppManager>.Instance.GetInstalledStoreAppList();
            // ProductGuid may list several codes separated by commas. Empty entries are dropped,
            // so an empty ProductGuid leaves the status at UNINSTALL.
            string[] appGuids = app.ProductGuid.Split(productGuidSplit, StringSplitOptions.RemoveEmptyEntries);
            AppStatus appStatus = AppStatus.UNINSTALL;
            if (app.AppType == Application_Type.Store)
            {
                foreach (var appGuidItem in appGuids)
                {
                    InstalledAppInfo prod = null;

                    if ((prod = listStore.Find((InstalledAppInfo a) => { return (a.ProductCode == appGuidItem); })) != null)
                    {
                        appStatus = AppStatus.INSTALLED;
                        app.InstalledVersion = prod.DisplayVersion;
                        break;
                    }
                }
            }
            else if (app.AppType == Application_Type.Win32 || app.AppType == Application_Type.MSI || app.AppType == Application_Type.Win32Ex)
            {
                foreach (var appGuidItem in appGuids)
                {
                    InstalledAppInfo prod = null;

                    if ((prod = listDesktop.Find((InstalledAppInfo a) => { return (a.ProductCode == appGuidItem); })) != null)
                    {
                        appStatus = AppStatus.INSTALLED;
                        app.InstalledVersion = prod.DisplayVersion;
                        //check file exist
                        LocalPackageManager localPackageManager = new LocalPackageManager();
                        LocalPackage localPackage = null;

                        // Without a supplied package, the lookup is by sw_sys_appid and then by
                        // display name, as in the launch and install paths.
                        if (pkg == null)
                        {
                            if (localPackageManager.GetState() == LocalPackageManagerState.ReadyStage)
                            {
                                //the default of application_id from abl_setting_file
                                localPackage = localPackageManager.SearchLocalPackage(app.sw_sys_appid);
                                if (localPackage == null)
                                {
                                    localPackage = localPackageManager.SearchLocalPackage(app.DisplayName);
                                }
                            }
                        }
                        else
                        {
                            localPackage = pkg;
                        }

                        if ((localPackage != null) && (localPackage.execute_path != string.Empty) && (localPackage.appid != string.Empty))
                        {
                            if (localPackage.execute_path.StartsWith("%APPDATA%"))
                            {
                                string path_env = Environment.ExpandEnvironmentVariables(localPackage.execute_path);
                                if (File.Exists(path_env))
                                {
                                    break;
                                }
                                else
                                {
                                    Log(classname, "App(local) launch path(" + path_env + ") doesn't exist!");
                                    appStatus = AppStatus.CHECKSUM_FAIL;
                                    break;
                                }
                            }
                            else
                            {
                                if (File.Exists(localPackage.execute_path))
                                {
                                    break;
                                }
                                else
                                {
                                    Log(classname, "App(local) launch path(" + localPackage.execute_path + ") doesn't exist!");
                                    appStatus = AppStatus.CHECKSUM_FAIL;
                                    break;
                                }
                            }
                        }
                        else if (app.LaunchPath.StartsWith("%APPDATA%"))
                        {
                            string path_env = Environment.ExpandEnvironmentVariables(app.LaunchPath);
                            if (File.Exists(path_env))
                            {
                                break;
                            }
                            else
                            {
                                Log(classname, "App launch path(" + path_env + ") doesn't exist!");
                                appStatus = AppStatus.CHECKSUM_FAIL;
                                break;
                            }
                        }
                        else
                        {
                            if (File.Exists(app.LaunchPath))
                            {
                                break;
                            }
                            else
                            {
                                Log(classname, "App launch path(" + app.LaunchPath + ") doesn't exist!");
                                appStatus = AppStatus.CHECKSUM_FAIL;
                                break;
                            }
                        }
                    }
                }
            }
            return appStatus;
        }

        /// <summary>
        /// Batch form of the status check that reads both installed lists once for the whole list.
        /// It applies the same rules as CheckOneAppStatus, except that a null LaunchPath leaves a
        /// registered desktop app INSTALLED without a file check.
        /// </summary>
        private void CheckAppStatus(List<AppItem> list)
        {
            string[] productGuidSplit = { "," };
            List<InstalledAppInfo> listDesktop = SingletonBase<InstalledAppManager>.Instance.GetInstalledDesktopAppList();
            List<InstalledAppInfo> listStore = SingletonBase<InstalledAppManager>.Instance.GetInstalledStoreAppList();

            foreach (var app in list)
            {
                string[] appGuids = app.ProductGuid.Split(productGuidSplit, StringSplitOptions.RemoveEmptyEntries);
                // Status starts at UNINSTALL, so a previous state never survives a recheck.
                app.Status = AppStatus.UNINSTALL;

                if (app.AppType == Application_Type.Store)
                {
                    foreach (var appGuidItem in appGuids)
                    {
                        InstalledAppInfo prod = null;

                        if ((prod = listStore.Find((InstalledAppInfo a) => { return (a.ProductCode == appGuidItem); })) != null)
                        {
                            app.Status = AppStatus.INSTALLED;
                            app.InstalledVersion = prod.DisplayVersion;
                            break;
                        }
                    }
                }
                else if (app.AppType == Application_Type.Win32 || app.AppType == Application_Type.MSI || app.AppType == Application_Type.Win32Ex)
                {
                    foreach (var appGuidItem in appGuids)
                    {
                        InstalledAppInfo prod = null;

                        if ((prod = listDesktop.Find((InstalledAppInfo a) => { return (a.ProductCode == appGuidItem); })) != null)
                        {
                            app.Status = AppStatus.INSTALLED;
                            app.InstalledVersion = prod.DisplayVersion;
                            //check file exist
                            LocalPackageManager localPackageManager = new LocalPackageManager();
                            LocalPackage localPackage = null;

                            if (localPackageManager.GetState() == LocalPackageManagerState.ReadyStage)
                            {
                                //the default of application_id from abl_setting_file
                                localPackage = localPackageManager.SearchLocalPackage(app.sw_sys_appid);
                                if (localPackage == null)
                                {
                                    localPackage = localPackageManager.SearchLocalPackage(app.DisplayName);
                                }
                            }
                            
                            if ((localPackage != null) && (localPackage.execute_path != string.Empty) && (localPackage.appid != string.Empty))
                            {
                                if (localPackage.execute_path.StartsWith("%APPDATA%"))
                                {
                                    string path_env = Environment.ExpandEnvironmentVariables(localPackage.execute_path);
                                    if (File.Exists(path_env))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        Log(classname, "App launch path(" + path_env + ") doesn't exist!");
                                        app.Status = AppStatus.CHECKSUM_FAIL;
                                        break;
                                    }
                                }
                                else
                                {
                                    if (File.Exists(localPackage.execute_path))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        Log(classname, "App launch path(" + localPackage.execute_path + ") doesn't exist!");
                                        app.Status = AppStatus.CHECKSUM_FAIL;
                                        break;
                                    }
                                }
                            }
                            
                            // Reached only when no local package with an execute path and ID was
                            // found.
                            if (app.LaunchPath == null)
                                break;

                            if (app.LaunchPath.StartsWith("%APPDATA%"))
                            {
                                string path_env = Environment.ExpandEnvironmentVariables(app.LaunchPath);
                                if (File.Exists(path_env))
                                {
                                    break;
                                }
                                else
                                {
                                    Log(classname, "App launch path(" + path_env + ") doesn't exist!");
                                    app.Status = AppStatus.CHECKSUM_FAIL;
                                    break;
                                }
                            }
                            else
                            {
                                if (File.Exists(app.LaunchPath))
                                {
                                    break;
                                }
                                else
                                {
                                    Log(classname, "App launch path(" + app.LaunchPath + ") doesn't exist!");
                                    app.Status = AppStatus.CHECKSUM_FAIL;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The license buffer must equal the SHA-512 of the UTF-8 BIOS serial followed by the UTF-8
        /// key. For example, serial "S1" and key "k" hash the bytes of "S1k". A missing buffer or
        /// key fails at once.
        /// </summary>
        private bool UseLic()
        {
            bool ret = false;
        
            if ((_lic != null) && (_key != null))
            {
                SHA512Managed sha512Managed = new SHA512Managed();

                // Uses the BIOS serial directly, not the status-dependent serial from
                // GetComputerSerialNumber.
                string comserialnumber = GetComputerSerialNumberType1();

                byte[] s1 = Encoding.UTF8.GetBytes(comserialnumber);
                byte[] s8 = Encoding.UTF8.GetBytes(_key);

                // Serial bytes first, key bytes appended, with no separator.
                byte[] z = new byte[s1.Length + s8.Length];
                Array.Copy(s1, z, s1.Length);
                Array.Copy(s8, 0, z, s1.Length, s8.Length);

                // SequenceEqual compares length and every byte, so a buffer of any other length
                // fails.
                ret = _lic.SequenceEqual(sha512Managed.ComputeHash(z));

                // Both inputs are cleared after the comparison, so a second check without a new
                // Start returns false.
                _lic = null;
                _key = null;
            }
            return ret;
        }


        /// <summary>
        /// Writes the feed item's debug flag, product line, extra path, series, profile name and
        /// error message as one comma-separated line, ending with the caller's source line.
        /// </summary>
        private void Log(string module, GiftBox.Common.ProductFeedItem productFeedItem, [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            GiftBoxLog.Write(
                "[" + module + "], " +
                productFeedItem.debugmode + ", " +
                productFeedItem.productLine + ", " +
                productFeedItem.extraPath + ", " +
                productFeedItem.modelSeries + ", " +
                productFeedItem.profileName + ", " +
                productFeedItem.errorMsg + ": " + lineNumber.ToString());
        }

        /// <summary>
        /// With custom model mode on, the cached model name, product line and series take the debug
        /// values, and each empty one falls back to a fresh hardware query. With it off, all three
        /// are re-read from hardware, which also undoes earlier overrides.
        /// </summary>
        private void DebugArgmentsAction()
        {
            if (EnableCustomModelMode == true)
            {
                m_modelName = string.Copy(m_c_modelName);
                m_productLine = string.Copy(m_c_productLine);
                m_modelSeries = string.Copy(m_c_modelSeries);
                if (m_modelName == string.Empty)
                {
                    m_modelName = GetModelName();
                }
                if (m_productLine == string.Empty)
                {
                    m_productLine = GetProductLine();
                }
                if (m_modelSeries == string.Empty)
                {
                    m_modelSeries = GetModelSeries();
                }
            }
            else
            {
                m_modelName = GetModelName();
                m_productLine = GetProductLine();
                m_modelSeries = GetModelSeries();
            }

            // The language override survives only as a two-letter code present in
            // LanguageHelper.languageCodeList; anything else clears it.
            if (m_c_langCode.Length == 2)
            {
                if (Array.Exists(LanguageHelper.languageCodeList, element => element == m_c_langCode) == false)
                    m_c_langCode = string.Empty;
            }
            else
            {
                m_c_langCode = string.Empty;
            }
        }

        /// <summary>
        /// The debug override wins. Otherwise the IP-based helper is asked for the region's
        /// language, and its answer is returned as is, possibly empty.
        /// </summary>
        private async Task<string> GetLanguageCode(string region = "")
        {
            string lang_code = string.Empty;
            Log(classname, "GetLanguageCode() In by " + region);

            if (m_c_langCode != string.Empty)
            {
                lang_code = string.Copy(m_c_langCode);
            }
            else
            {
                lang_code = await SingletonBase<IP2LanguageHelper>.Instance.GetLanguage(region);
            }
            Log(classname, "GetLanguageCode()=" + lang_code + " Out");
            return lang_code;
        }

        /// <summary>
        /// Writes a whole text file, replacing any existing one, and logs instead of throwing on
        /// failure. It is used for the task list and the debug dumps.
        /// </summary>
        private void TryToWriteFile(string filepath, string content)
        {
            try
            {
                File.WriteAllText(filepath, content);
            }
            catch (Exception ex)
            {
                LogCritical(classname, ex.Message);
            }
            return;
        }

        /// <summary>
        /// Converts a hex string pairwise to bytes; for example, "0a1b" gives {0x0A, 0x1B}, and
        /// both upper- and lower-case digits parse. An odd length throws on the final single
        /// character, and a non-hex pair throws FormatException.
        /// </summary>
        private byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Returns the bytes of the first archive entry only, or null for an archive with no
        /// entries. An input that is not a zip archive throws.
        /// </summary>
        private static byte[] UnzipSingleEntry(byte[] zipped)
        {
            using (var memoryStream = new MemoryStream(zipped))
            {
                using (var archive = new System.IO.Compression.ZipArchive(memoryStream))
                {
                    foreach (var entry in archive.Entries)
                    {
                        using (var stream = entry.Open())
                        {
                            using (var binaryReader = new BinaryReader(stream))
                            {
                                // Reads the entry's uncompressed length in one call; the cast to
                                // int limits an entry to int.MaxValue bytes.
                                return binaryReader.ReadBytes((int)entry.Length);
                            }
                        }
                    }
                }
            }

            return null;
        }
        #endregion
    }    
}
