/*
 * Shapes of the documents exchanged with GIAF: a Documento carries its Detalhe lines, and a
 * DocumentoTesouraria carries LinhaTesouraria entries, each pointing to another document by type,
 * number, date, value and id and holding its own Detalhe2 lines. Dates are kept as strings and
 * amounts as decimal.
 */
using System.Collections.Generic;


namespace IntegracoesDeDados.Logica.GIAF.Models
{
    public class Documento
    {
        public string codigoEntidadeGIAF { get; set; }
        public string tipoDocumento { get; set; }
        public string numDocumento { get; set; }
        public string dataDocumento { get; set; }
        public decimal valorDocumento { get; set; }
        public decimal valorIVA { get; set; }
        public string id { get; set; }
        public string estado { get; set; }
        public  List<Detalhe> detalhe { get; set; }
    }

    public class Detalhe
    {
        public string idFatura { get; set; }
        public string idRecibo { get; set; }
        public string artigo { get; set; }
        public decimal valorLinha { get; set; }
        public decimal valorIVA { get; set; }
        public string outro { get; set; }
    }

    /// <summary>
    /// Without serializer attributes, these property names, detalhe1 included, are the exact keys
    /// any name-based serializer writes.
    /// </summary>
    public class DocumentoTesouraria
    {
        public string codigoEntidadeGIAF { get; set; }
        public string tipoDocumento { get; set; }
        public string numDocumento { get; set; }
        public string dataDocumento { get; set; }
        public decimal valorDocumento { get; set; }
        public string modalidadePagamento { get; set; }
        public string id { get; set; }
        public string estado { get; set; }
        public string adiantamento { get; set; }
        public List<LinhaTesouraria> detalhe1 { get; set; }
    }

    public class LinhaTesouraria
    {
        public string tipoDocumentoaReg { get; set; }
        /// <summary>
        /// Unlike numDocumento in the header classes, the referenced document number here is an
        /// int, so a non-numeric value cannot be held.
        /// </summary>
        public int numDocumentoaReg { get; set; }
        public string dataDocumentoaReg { get; set; }
        public decimal valorDocumentoaReg { get; set; }
        public string idAReg { get; set; }
        public List<Detalhe2> detalhe2 { get; set; }
    }
    public class Detalhe2
    {
        public string artigo { get; set; }
        public decimal valorCobrado { get; set; }
        public string outro { get; set; }
    }
}
