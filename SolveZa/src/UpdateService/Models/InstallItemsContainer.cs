using System.Collections.Generic;

namespace SolveZa.UpdateService.Models
{
    /// <summary>
    /// StartInstall's body: the IDs of the scan list's items to install.
    /// </summary>
    public class InstallItemsContainer
    {
        public List<InstallItem> InstallItems { get; set; }
    }

    public class InstallItem
    {
        public string ID { get; set; }
    }
}
