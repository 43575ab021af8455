/*
 * An entity record for GIAF, with separate country codes for the tax number and the address, and a
 * reply giving success as text, the GIAF code and an error message.
 */
namespace IntegracoesDeDados.Logica.GIAF.Models
{
    public class Entidade
    {
        public string codigoEntidadeGIAF { get; set; }
        public string nomeEntidade { get; set; }
        public string nifEntidade { get; set; }
        public string codPaisNIFEntidade { get; set; }
        public string moradaEntidade { get; set; }
        public string localidadeEntidade { get; set; }
        public string codPostalEntidade { get; set; }
        public string codPaisEntidade { get; set; }
    }

    public class EntidadeResult
    {
        public string sucesso { get; set; }
        public string codigoEntidadeGIAF { get; set; }
        public string mensagemErro { get; set; }
    }
}
