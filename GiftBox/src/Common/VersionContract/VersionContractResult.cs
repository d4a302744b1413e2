using System;


namespace GiftBox.Common.VersionContract
{
    /// <summary>
    /// 161 : Fail : Service exception
    /// Case 1. XML missing
    /// Case 2. XML data parse error
    /// Case 3. No available VC URI. UWP will use ServiceURIKeyword to parse VC URI one by one, it also has fail case
    /// </summary>
    public enum VersionContractResult
    {
        /// <summary>
        /// Not check yet
        /// </summary>
        UnKnown = 160,

        /// <summary>
        /// Service exception
        /// </summary>
        Fail = 161,

        /// <summary>
        /// Need update UWP side
        /// </summary>
        NeedUpdateUWP = 162,

        /// <summary>
        /// Need update Service side
        /// </summary>
        NeedUpdateService = 163,

        /// <summary>
        /// Success
        /// </summary>
        SupportRange = 164,

        /// <summary>
        /// 165: Constraint case(FW team need's KPI numbers)
        /// Rule: if Service verion less than UWP Vesion
        /// Case 1. for every case, service side has been hit over ConstraintThreshold, clear ConstraintThreshold count.
        /// Case 2. Version Contract Json info missing, Service side force to parse json info failed
        /// </summary>
        ConstraintCase = 165,

        /// <summary>
        /// 166: Emergency update case
        /// Case 1. Service is newer, but has same Major & Nminor release. We need to urgently release new version Service with Emergency update.
        /// Case 2. URI has been deprecated by FW team
        /// </summary>
        EmergencyUpdateCase = 166
    }
}
