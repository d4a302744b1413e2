/*
 * A minimal EventSource, named by the caller, that writes a message as an event and substitutes
 * empty text for null.
 */
using System.Diagnostics.Tracing;

namespace GiftBox.Core
{
    class ETWLog : EventSource
    {
        public ETWLog(string name):base(name) { }
        public void WriteLog(string msg){ this.Write(msg??""); }
    }
}
