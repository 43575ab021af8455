/*
 * Groups the self, next, first, last and customFields entries of a response, each an optional Link
 * holding an href.
 */
using System.Web;

namespace IntegracoesDeDados.Logica.ISams.Models
{
    public class Links
    {
        public Link self { get; set; }
        public Link next { get; set; }
        public Link first { get; set; }
        public Link last { get; set; }
        public Link customFields { get; set; }
    }
}
