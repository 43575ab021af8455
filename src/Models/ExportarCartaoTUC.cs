/*
 * Plain holder of a Nome, NIF and Serial string for one exported row.
 */
using SIGE.Business.Data;
using System.Web;

namespace IntegracoesDeDados.Models
{
    public class ExportarCartaoTUC
    {
        public string Nome { get; set; }
        public string NIF { get; set; }
        public string Serial { get; set; }        
    }
}
