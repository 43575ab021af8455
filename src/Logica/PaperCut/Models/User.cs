/*
 * Identifies the PaperCut user in a request; GetUser reads only username.
 */
using System.Web;

namespace IntegracoesDeDados.Logica.PaperCut.Models
{
    public class User
    {
        public string secondaryCardNumber { get; set; }
        public string primaryCardNumber { get; set; }
        public string email { get; set; }
        public string username { get; set; }
    }
}
