/*
 * Division record whose fields are all nullable, so absent JSON values stay null.
 */
using System;
using System.Web;

namespace IntegracoesDeDados.Logica.ISams.Models
{
    public class Division
    {
        public int? id { get; set; }
        public string code { get; set; }
        public DateTime? lastUpdated{ get; set; }
        public string name { get; set; }
        public int? order { get; set; }
    }
}
