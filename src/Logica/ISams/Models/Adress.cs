/*
 * Mirrors an address with lowercase JSON-style names; country and town are dynamic so any JSON
 * shape fits them.
 */
using System.Web;

namespace IntegracoesDeDados.Logica.ISams.Models
{
    public class Adress
    {
        public int id{ get; set; }
        public string address1{ get; set; }
        public string address2{ get; set; }
        public string address3{ get; set; }
        public dynamic country{ get; set; }
        public string county{ get; set; }
        public string postcode{ get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword serve as the property name private.
        /// </summary>
        public bool @private { get; set; }
        public dynamic town{ get; set; }
    }
}
