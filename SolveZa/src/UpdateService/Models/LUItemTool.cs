using static SolveZa.UpdateService.Models.UpdateItemNewPara;

namespace SolveZa.UpdateService.Models
{
    /// <summary>
    /// Turns the service's item codes into the strings shown to the web pages.
    /// </summary>
    public static class LUItemTool
    {
        static readonly string[] types = { "Driver", "BIOS" };
        static readonly string[] severities = { "Optional", "Recommended", "Critical" };

        public static string GetTypeString(byte type)
        {
            return type < types.Length ? types[type] : "Unknown";
        }

        public static string GetSeverityString(byte severity)
        {
            return severity < severities.Length ? severities[severity] : severities[0];
        }

        /// <summary>
        /// Only Live_Update items carry the service's severity; any other item is Optional.
        /// </summary>
        public static string GetGlobalSeverityString(int? packageSource, string severity)
        {
            return packageSource == (int)ItemSourceType.Live_Update && !string.IsNullOrEmpty(severity) ? severity : severities[0];
        }

        /// <summary>
        /// Bytes as MB with two decimals, for example 5242880 gives "5.00 MB".
        /// </summary>
        public static string GetSizeString(uint size)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00} MB", size / 1048576.0);
        }

        /// <summary>
        /// "1.2" gives "V1.2"; an empty version, or one that already starts with V, is kept.
        /// </summary>
        public static string GetVersionStringWithV(string version)
        {
            if (string.IsNullOrEmpty(version) || version.StartsWith("V") || version.StartsWith("v"))
                return version;
            return "V" + version;
        }
    }
}
