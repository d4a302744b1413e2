namespace SolveZa.UpdateService.Models
{
    /// <summary>
    /// One upgradable item as the system control service lists it; ID is given by the scan.
    /// </summary>
    public class LUItem
    {
        public string ID { get; set; }
        public string Type { get; set; }
        public string Severity { get; set; }
        public int Index { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public string Size { get; set; }
        public string DesPath { get; set; }
        public string ReleaseTime { get; set; }
        public string Title { get; set; }
        public bool IsSpecial { get; set; }
        public bool IsSpecial2 { get; set; }
    }
}
