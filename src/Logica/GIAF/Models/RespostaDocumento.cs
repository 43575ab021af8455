/*
 * Reply to a document call: the GIAF document number, success as text, and error messages, each
 * optionally tied to a record id.
 */
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.GIAF.Models
{
    public class RespostaDocumento
    {
        public string numDocGIAF { get; set; }
        public List<MensagensErro> mensagensErro { get; set; }
        public string sucesso { get; set; }
    }

    public class MensagensErro
    {
        public int? id_reg { get; set; }
        public string texto { get; set; }
    }
}
