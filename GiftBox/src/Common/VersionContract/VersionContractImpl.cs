/*
 * Version check that takes a version string and returns a result paired with contract info.
 */
using System;

namespace GiftBox.Common.VersionContract
{
    interface VersionContractImpl
    {
        Tuple<VersionContractResult, VersionContractInfo> CheckVersionContractResult(string needConfirmedVersion);
    }
}
