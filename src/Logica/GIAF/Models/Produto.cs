/*
 * Product records returned by GIAF and the reply that pairs the product list with the ResultGIAF
 * status block.
 */
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.GIAF.Models
{
    public class Produto
    {
        public string ArtCod { get; set; }
        public string Descricao { get; set; }
        public string UnidadeMedida { get; set; }
        /// <summary>
        /// Price and VAT rate are nullable, so a product without them reads as null rather than
        /// zero.
        /// </summary>
        public decimal? PrecoVenda { get; set; }
        public string GrupoContabilistico { get; set; }
        public string Familia { get; set; }
        public int? TaxaIVA { get; set; }
        public string Grupo { get; set; }

        /// <summary>
        /// Lista de alergénicos
        /// </summary>
        public List<string> Alergenicos { get; set; }
    }

    public class ProdutoResult
    {
        public List<Produto> ProdutoList { get; set; }
        public ResultGIAF Result { get; set; }
    }
}
