/*
 * Tests for the network-state helper and the version-contract check. Each contract test goes
 * through Check, which builds a contract from a target, a minimum and a constraint version and
 * returns the result together with its info record. The tests pin which result each version gets.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using GiftBox.Common.VersionContract;
using GiftBox.Core;
using Xunit;

namespace BackEnd.Tests
{
    public class GiftBoxTests
    {
        /// <summary>
        /// Builds the contract with the three versions as properties, checks one version and
        /// disposes the contract before returning; the returned tuple is kept after disposal.
        /// </summary>
        static Tuple<VersionContractResult, VersionContractInfo> Check(AppVersionContractType type, string target, string min, string constraint, string version, bool ignoreBuildNumber = false)
        {
            using (var contract = new VersionContract(type, ignoreBuildNumber) { TargetVersion = target, MinVersion = min, ConstraintVersion = constraint })
            {
                return contract.CheckVersionContractResult(version);
            }
        }

        [Fact]
        public void NetworkStateFollowsTheMachinesInterfaces()
        {
            // The expected state is worked out here the same way: any interface that is up and is
            // not loopback. Both the property and the task result must agree with it, so the test
            // passes on machines with or without a network.
            bool expected = NetworkInterface.GetAllNetworkInterfaces()
                .Any(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

            Assert.Equal(expected, NetworkUtils.IsConnected);
            // Result blocks until the asynchronous check completes.
            Assert.Equal(expected, NetworkUtils.IsConnectedAsync.Result);
        }

        [Fact]
        public void VersionContractCheckReportsResultAndInfo()
        {
            // With the version equal to both the minimum and the target, the check reports
            // SupportRange. The info record repeats the target, the minimum and the same result.
            var result = Check(AppVersionContractType.UwpCheckDesktop, "1.2.3.4", "1.2.3.4", "9.9.9.9", "1.2.3.4");

            Assert.Equal(VersionContractResult.SupportRange, result.Item1);
            Assert.Equal("1.2.3.4", result.Item2.targetVersion);
            Assert.Equal("1.2.3.4", result.Item2.minVersion);
            Assert.Equal(VersionContractResult.SupportRange, result.Item2.result);
        }

        [Fact]
        public void DesktopContractSupportsMinimumToTargetAndAsksForServiceUpdateBelow()
        {
            Assert.Equal(VersionContractResult.SupportRange, Check(AppVersionContractType.UwpCheckDesktop, "1.2.3.6", "1.2.3.4", "9.9.9.9", "1.2.3.5").Item1);
            Assert.Equal(VersionContractResult.NeedUpdateService, Check(AppVersionContractType.UwpCheckDesktop, "1.2.3.6", "1.2.3.4", "9.9.9.9", "1.2.3.3").Item1);
        }

        [Fact]
        public void UwpContractRules()
        {
            // For DesktopCheckUwp, a version below the minimum asks for an update on the other
            // side (NeedUpdateUWP) rather than a service update.
            Assert.Equal(VersionContractResult.NeedUpdateUWP, Check(AppVersionContractType.DesktopCheckUwp, "3.0.0", "2.0.0", "9.9.9", "1.0.0").Item1);
            Assert.Equal(VersionContractResult.SupportRange, Check(AppVersionContractType.DesktopCheckUwp, "3.0.0", "2.0.0", "9.9.9", "2.5.0").Item1);
            // A target at or below the version overrides the minimum check.
            Assert.Equal(VersionContractResult.SupportRange, Check(AppVersionContractType.DesktopCheckUwp, "1.0.0", "2.0.0", "9.9.9", "1.0.0").Item1);
        }

        [Fact]
        public void ConstraintMatchSkipsTheRangeCheck()
        {
            var result = Check(AppVersionContractType.UwpCheckDesktop, "1.2.3.5", "1.2.3.5", "1.0.0.0", "1.0.0.0");

            Assert.Equal(VersionContractResult.ConstraintCase, result.Item1);
            Assert.Null(result.Item2);
        }

        [Fact]
        public void IgnoringBuildNumberComparesTheTrimmedVersions()
        {
            Assert.Equal(VersionContractResult.SupportRange, Check(AppVersionContractType.UwpCheckDesktop, "1.2.3.41", "1.2.3.41", "9.9.9.9", "1.2.3.52", true).Item1);
            Assert.Equal(VersionContractResult.NeedUpdateService, Check(AppVersionContractType.UwpCheckDesktop, "1.2.3.41", "1.2.3.41", "9.9.9.9", "1.2.3.47").Item1);
        }

        [Fact]
        public void NullVersionFails()
        {
            // A null version gives Fail and no info record, not an exception.
            var result = Check(AppVersionContractType.UwpCheckDesktop, "1.0.0.0", "1.0.0.0", "9.9.9.9", null);

            Assert.Equal(VersionContractResult.Fail, result.Item1);
            Assert.Null(result.Item2);
        }

        [Fact]
        public void ContractOfTypeNoneGivesNoResult()
        {
            // A contract of type None returns null for the whole tuple, not a result value.
            Assert.Null(Check(AppVersionContractType.None, "1.0.0", "1.0.0", "9.9.9", "1.0.0"));
        }
    }
}
