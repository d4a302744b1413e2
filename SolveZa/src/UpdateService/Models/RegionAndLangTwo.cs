/*
 * Holds LangTwo, empty rather than null by default, and an IsCN flag.
 */
namespace SolveZa.UpdateService.Models
{
    public class RegionAndLangTwo
    {
        public string LangTwo { get; set; } = string.Empty;
        public bool IsCN { get; set; }
    }
}
