/*
 * Carries the server's JSON reply: a result code, the message shown to the user, and an error
 * message.
 */
using System.Runtime.Serialization;

namespace PdcCharNoGetter
{
    public class PdfoJsonResult
    {
        [DataMember(Name = "resultCode")]
        public string resultCode { get; set; }
        [DataMember(Name = "resultMsg")]
        public string resultMsg { get; set; }
        [DataMember(Name = "errMsg")]
        public string errMsg { get; set; }
    }
}
