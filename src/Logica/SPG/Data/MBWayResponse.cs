/*
 * Maps the reply to the MB WAY payment call: only the execution start and end times and a
 * returnStatus block with code, message and description are kept, and other JSON properties are
 * ignored under Newtonsoft.Json's default settings.
 */
using Newtonsoft.Json;
using System;

namespace IntegracoesDeDados.Logica.SPG.Data
{
    public class MBWAYResponse
    {
        [JsonProperty("execution")]
        public MBWAYResponseExecution Execution { get; set; }

        [JsonProperty("returnStatus")]
        public MBWAYResponseReturnStatus ReturnStatus { get; set; }
    }

    public class MBWAYResponseExecution
    {
        [JsonProperty("startTime")]
        public DateTime StartTime { get; set; }

        [JsonProperty("endTime")]
        public DateTime EndTime { get; set; }
    }

    public class MBWAYResponseReturnStatus
    {
        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }

        [JsonProperty("statusMsg")]
        public string StatusMsg { get; set; }

        [JsonProperty("statusDescription")]
        public string StatusDescription { get; set; }
    }
}
