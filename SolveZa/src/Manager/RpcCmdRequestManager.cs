using System;
using System.Collections.Generic;
using BRIVERIA_RPCClientRTDll;
using Newtonsoft.Json;
using SolveZa.UpdateService.Models;

namespace SolveZa.Manager
{
    /// <summary>
    /// Sends RPC commands to the system control service and reads their answers.
    /// </summary>
    public class RpcCmdRequestManager
    {
        const string className = nameof(RpcCmdRequestManager);
        static Lazy<RpcCmdRequestManager> lazyInstance = new Lazy<RpcCmdRequestManager>();
        public static RpcCmdRequestManager Instance => lazyInstance.Value;

        readonly ALU_RPCClientRT rpcClient = new ALU_RPCClientRT();

        public bool IsCdnEnable()
        {
            return Request(RpcCmd.CHECK_IF_CDN_ENABLE) == "1";
        }

        public bool CheckSupportLiveUpdate()
        {
            return Request(RpcCmd.CHECK_IF_LIVEUPDATE_SUPPORT) == "1";
        }

        /// <summary>
        /// The OS build number, "-1" when the service does not support the query, or null.
        /// </summary>
        public string GetOSBuild()
        {
            return Request(RpcCmd.GET_KEY_BUILD);
        }

        public void SendDriverRequestURIToService(string requestURI)
        {
            Request(RpcCmd.SET_DRIVER_REQUEST_URI, requestURI);
        }

        /// <summary>
        /// The extra fields of the items that the last GetUpgradableItems found; empty on failure.
        /// </summary>
        public List<UpdateItemNewPara> GetUpdateItemNewPara()
        {
            try
            {
                string output = Request(RpcCmd.GET_UPDATE_ITEM_NEWPARA);
                if (!string.IsNullOrEmpty(output))
                {
                    return JsonConvert.DeserializeObject<List<UpdateItemNewPara>>(output);
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLine(className, ex.Message, ex.StackTrace);
            }
            return new List<UpdateItemNewPara>();
        }

        string Request(RpcCmd cmd, string input = "")
        {
            uint result = rpcClient.SendCmdRequest(cmd, input, out string output);
            LogManager.WriteLine(className, string.Format("[{0}]: [{1}][{2}]", cmd, result, output));
            return result == (uint)RPCReturnCode.RPC_S_SUCCESS ? output : null;
        }
    }
}
