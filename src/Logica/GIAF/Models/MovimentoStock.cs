/*
 * Request payload for reporting stock movements: a MovimentoStock names the company and holds
 * movement inputs, each with its header fields and Linha entries. Every property carries a
 * JsonProperty name, so the JSON keys stay camelCase whatever the C# names are.
 * MovimentoStockResult holds the reply, with a PDF as Base64 text and the GIAF status block.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IntegracoesDeDados.Logica.GIAF.Models
{
    // Classe para reportar movimentos de stock
    public class Linha
    {
        [JsonProperty(PropertyName = "linha")]
        public int linha { get; set; }

        [JsonProperty(PropertyName = "codArtigo")]
        public string CodArtigo { get; set; }

        [JsonProperty(PropertyName = "descrArtigo")]
        public string DescrArtigo { get; set; }

        [JsonProperty(PropertyName = "quantidade")]
        public decimal Quantidade { get; set; }

        [JsonProperty(PropertyName = "precoUnitario")]
        public decimal PrecoUnitario { get; set; }

        [JsonProperty(PropertyName = "unidadeMedida")]
        public string UnidadeMedida { get; set; }

        [JsonProperty(PropertyName = "numDocInt")]
        public string NumDocInt { get; set; }

        /// <summary>
        /// Nullable, so a line can leave the internal line number out; with Json.NET's default null
        /// handling it is still written, as null.
        /// </summary>
        [JsonProperty(PropertyName = "numLinInt")]
        public int? NumLinInt { get; set; }
    }

    public class MovimentosStockInput
    {
        [JsonProperty(PropertyName = "numDoc")]
        public string NumDoc { get; set; }

        [JsonProperty(PropertyName = "tipoDoc")]
        public string TipoDoc { get; set; }

        [JsonProperty(PropertyName = "dataMov")]
        public string DataMov { get; set; }

        [JsonProperty(PropertyName = "fornecedor")]
        public string Fornecedor { get; set; }

        [JsonProperty(PropertyName = "nomeFornecedor")]
        public string NomeFornecedor { get; set; }

        [JsonProperty(PropertyName = "codArmazem")]
        public string CodArmazem { get; set; }

        [JsonProperty(PropertyName = "numEnc")]
        public string NumEnc { get; set; }

        [JsonProperty(PropertyName = "tipoMov")]
        public string TipoMov { get; set; }

        [JsonProperty(PropertyName = "codMov")]
        public string CodMov { get; set; }

        [JsonProperty(PropertyName = "linhas")]
        public List<Linha> Linhas { get; set; }
    }

    /// <summary>
    /// Top-level object to serialize; renaming a C# property here leaves the JSON unchanged, but
    /// changing a PropertyName changes the key GIAF receives.
    /// </summary>
    public class MovimentoStock
    {
        [JsonProperty(PropertyName = "empresaId")]
        public string EmpresaId { get; set; }

        [JsonProperty(PropertyName = "movimentosStockInput")]
        public List<MovimentosStockInput> MovimentosStockInput { get; set; }
    }


    // OBJETOS PARA DEVOLVER O RESULTADO DA CHAMADA API
    public class MovimentoStockResult
    {
        /// <summary>
        /// No attributes here, so the reply is bound by Json.NET's case-insensitive name matching.
        /// </summary>
        public string pdfBase64 { get; set; }
        public ResultGIAF result { get; set; } 
    }
}
