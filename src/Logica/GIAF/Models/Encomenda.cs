using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.GIAF.Models
{
    /// <summary>
    /// Supplier order as returned by ObterEncomendasFornec; dates travel as strings and are not
    /// parsed here.
    /// </summary>
    public class Encomenda
    {
        public string NumEncomenda { get; set; }
        public string DataEncomenda { get; set; }
        public string Fornecedor { get; set; }
        public string NomeFornecedor { get; set; }
        public string CodArmazem { get; set; }
        public List<EncomendaLinha> Linhas { get; set; }
    }

    public class EncomendaLinha
    {
        public int Linha { get; set; }
        public string CodArtigo { get; set; }
        public string DescrLinha { get; set; }
        public decimal Quantidade { get; set; }
        /// <summary>
        /// Nullable so an order line without a price or delivered quantity deserializes without
        /// failing.
        /// </summary>
        public decimal? PrecoUnitario { get; set; }
        public string UnidadeMedida { get; set; }
        public decimal? QuantidadeEntregue { get; set; }
    }

    /// <summary>
    /// Objeto resultante da chamada à função da API ObterEncomendasFornec
    /// </summary>
    public class EncomendaResult
    {
        /// <summary>
        /// Lista das encomendas
        /// </summary>
        public List<Encomenda> EncomendaList { get; set; }
        /// <summary>
        /// Objeto de controlo do GIAF
        /// </summary>
        public ResultGIAF Result { get; set; }
    }
}
