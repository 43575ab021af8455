/*
 * Print job details carried inside a Transaction request. JsonProperty maps the hyphenated JSON
 * names onto these properties, and every value stays a string, including the counts and flags.
 */
using Newtonsoft.Json;
using System.Web;

namespace IntegracoesDeDados.Logica.PaperCut.Models
{
    public class JobDetails
    {
        [JsonProperty("server-name")]
        public string ServerName { get; set; }
        [JsonProperty("pages")]
        public string Pages { get; set; }
        [JsonProperty("paper-size")]
        public string PageSize { get; set; }
        [JsonProperty("color-pages")]
        public string ColorPages { get; set; }
        [JsonProperty("duplex")]
        public string Duplex { get; set; }
        [JsonProperty("usage-type")]
        public string UsageType { get; set; }
        [JsonProperty("already-completed")]
        public string Completed { get; set; }
    }
}
