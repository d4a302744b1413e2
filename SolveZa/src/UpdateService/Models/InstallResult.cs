/*
 * Progress report for an install run: progress for each item plus the overall percent, the current
 * item's name, and flags for failed items, pending reboots and the final report.
 */
using System.Collections.Generic;

namespace SolveZa.UpdateService.Models
{
    public class InstallResult
    {
        public List<InstallProgress> AllDriversProgress { get; set; } = new List<InstallProgress>();
        public int OverallPercentage { get; set; }
        public string CurrentItemName { get; set; }
        public bool ExistFailItem { get; set; }
        public bool ExistRebootItem { get; set; }
        public bool FinalResponse { get; set; }
    }

    public class InstallProgress
    {
        public string Name { get; set; }
        public string ID { get; set; }
        public int PercentageCompleted { get; set; }
        public string Status { get; set; }
    }
}
