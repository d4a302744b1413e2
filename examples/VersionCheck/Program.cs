/*
 * Command-line example that builds a VersionContract from five arguments and checks a version
 * against it. It prints the result, then the network connection state, first synchronously and
 * then asynchronously.
 */
using System;
using GiftBox.Common.VersionContract;
using GiftBox.Core;

namespace VersionCheck
{
    /// <summary>
    /// Checks a version against a contract given on the command line, then prints the network
    /// state.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Any argument count other than five prints usage and exits with code 2; a completed
            // run returns 0.
            if (args.Length != 5)
            {
                Console.WriteLine("usage: VersionCheck.exe <UwpCheckDesktop|DesktopCheckUwp|None> <target> <minimum> <constraint> <version>");
                return 2;
            }

            // Enum.Parse is case-sensitive here and throws on an unknown contract type name.
            var contractType = (AppVersionContractType)Enum.Parse(typeof(AppVersionContractType), args[0]);
            using (var contract = new VersionContract(contractType))
            {
                contract.TargetVersion = args[1];
                contract.MinVersion = args[2];
                contract.ConstraintVersion = args[3];

                var result = contract.CheckVersionContractResult(args[4]);
                // The result can be null and is then printed as (none); Item2 is checked on its
                // own before use.
                Console.WriteLine("Result: {0}", result?.Item1.ToString() ?? "(none)");
                var info = result?.Item2;
                if (info != null)
                {
                    Console.WriteLine("Info: target {0}, minimum {1}, result {2}", info.targetVersion, info.minVersion, info.result);
                }
            }

            Console.WriteLine("Connected: {0}", NetworkUtils.IsConnected);
            // .Result blocks until the asynchronous check finishes.
            Console.WriteLine("Connected (async): {0}", NetworkUtils.IsConnectedAsync.Result);
            return 0;
        }
    }
}
