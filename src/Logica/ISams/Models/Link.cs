/*
 * Holds one href string; Links groups several of these.
 */
using System.Web;

namespace IntegracoesDeDados.Logica.ISams.Models
{
    public class Link
    {
        public string href{ get; set; }
    }
}
