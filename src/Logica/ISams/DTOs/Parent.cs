/*
 * Holds one parent's name, tax number, phones, address and email; GravarFiliacao copies every
 * field except Email into the Mae or Pai columns.
 */
using System.Web;

namespace IntegracoesDeDados.Logica.ISams.DTOs
{
    public class Parent
    {
        public string Nome { get; set; }
        public string NContribuinte { get; set; }
        public string Telefone { get; set; }
        public string Telemovel { get; set; }
        public string Morada { get; set; }
        public string CodigoPostal { get; set; }
        public string CodigoPostalLocalidade { get; set; }
        public string Email { get; set; }
    }
}
