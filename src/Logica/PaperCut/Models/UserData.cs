/*
 * Request body naming the user; sharedAccount is only checked for null.
 */
using System.Web;

namespace IntegracoesDeDados.Logica.PaperCut.Models
{
    public class UserData
    {
        public object sharedAccount { get; set; }
        public User user { get; set; }
    }
}
