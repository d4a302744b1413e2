using System.Net;
using Newtonsoft.Json.Linq;

namespace SolveZa.Interface
{
    /// <summary>
    /// One command of a service, reached as the third path segment.
    /// </summary>
    public interface ISupportCommand
    {
        string ValidMethod { get; }

        bool RequiresToken { get; }

        void RunCommand(HttpListenerRequest request, out JObject resultJObject);
    }
}
