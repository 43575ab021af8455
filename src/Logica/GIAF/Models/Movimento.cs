/*
 * Read models for stock movements returned by GIAF searches: each Movimento has its header fields
 * and MovimentoLinha lines, and MovimentoResult pairs the list with the ResultGIAF status block.
 */
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.GIAF.Models
{
    public class MovimentoLinha
    {
        public int Linha { get; set; }
        public string CodArtigo { get; set; }
        public string DescrArtigo { get; set; }
        public decimal Quantidade { get; set; }
        public decimal PrecoUnitario { get; set; }
        public string UnidadeMedida { get; set; }
        public string NumDocInt { get; set; }
        /// <summary>
        /// Non-nullable here, so a JSON null fails deserialization by default; the Linha class used
        /// for reporting movements declares the same field as int?.
        /// </summary>
        public int NumLinInt { get; set; }
    }

    public class Movimento
    {
        public string NumDoc { get; set; }
        public string TipoDoc { get; set; }
        public string DataMov { get; set; }
        public string Fornecedor { get; set; }
        public string NomeFornecedor { get; set; }
        public string CodArmazem { get; set; }
        public string NumEnc { get; set; }
        public string TipoMov { get; set; }
        public string CodMov { get; set; }
        public List<MovimentoLinha> Linhas { get; set; }
    }

    /// <summary>
    /// Objeto devolvido da API GIAF quando se chama uma das funções para pesquisar movimentos de stock
    /// </summary>
    public class MovimentoResult
    {
        public List<Movimento> MovimentosList { get; set; }
        public ResultGIAF Result { get; set; }
    }
}
