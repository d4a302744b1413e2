namespace SolveZa.UpdateService.Models
{
    /// <summary>
    /// The service's extra fields for one item, matched to LUItem by title.
    /// </summary>
    public class UpdateItemNewPara
    {
        public enum ItemSourceType
        {
            Unknown = 0,
            Live_Update = 1
        }

        public enum Tid
        {
            Driver = 0,
            BIOS = 1
        }

        public string item_title { get; set; }
        public int item_PackageSource { get; set; }
        public int item_Tid { get; set; }
        public string item_CurrentVersion { get; set; }
        public string item_PackageCategory { get; set; }
        public bool item_acpower { get; set; }
        public bool item_UIShowNeedReboot { get; set; }
    }
}
