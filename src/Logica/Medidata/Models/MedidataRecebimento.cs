/*
 * Groups an Ano, Numero, Linha, total value and refMedidataCDRLinha with a list of DODocumento;
 * the constructor creates the empty list so Documentos is not null on a freshly built instance.
 */
using SIGE.Business.Data;
using System.Collections.Generic;


namespace IntegracoesDeDados.Logica.Medidata.Models
{
    public class MedidataRecebimento
    {
        public MedidataRecebimento()
        {
            Documentos = new List<DODocumento>(); 
        }
        public string Ano { get; set; }
        public int Numero { get; set; }
        public string Linha { get; set; }
        public decimal ValorTot { get; set; }
        public long refMedidataCDRLinha { get; set; }

        public List<DODocumento> Documentos { get; set; }

    }
}
