// Stand-in for the host's data objects that the Medidata integration reads and writes: the sale
// documents with their lines, products and families, the entity, the family <-> revenue-class
// mapping and the records of what was sent to Medidata. [Medidata] marks the properties that are
// sent to the service (the host's MedidataAttribute).
using System;
using System.Collections.Generic;
using System.Globalization;
using MicroIO.Core.DataObjects;
using SIGE.Business.Apps;
using SIGE.Business.Attributes;
using SIGE.Business.Enums;

namespace SIGE.Business.Data
{
    public partial class DODocumento
    {
        public int Status { get; set; }
        public long? refEntidade { get; set; }
        public int TipoDocumentoTipo { get; set; }

        /// <summary>A credit note (document kind 7) takes back what was sold.</summary>
        public bool IsExtorno() => TipoDocumentoTipo == 7;

        public IEnumerable<DODocumentoLinha> DocumentoLinhaDocumentos =>
            App.DB2.Query<DODocumentoLinha>().Where("tblDocumentoLinha.refDocumento = @refDocumento").Parameters(new { refDocumento = ID }).ToList();
    }

    public partial class DODocumentoLinha
    {
        public DocumentoLinhaTipos Tipo { get; set; }
        public decimal TaxaIva { get; set; }

        public DOProduto Produto => App.DB2.FindByKey<DOProduto>(refProduto);

        /// <summary>The line's total (VAT included) split at the line's VAT rate.</summary>
        public DocumentoLinhaTotais Totais
        {
            get
            {
                var semIva = Math.Round(Total * 100 / (100 + TaxaIva), 2);
                return new DocumentoLinhaTotais { TotalSemIva = semIva, TotalIva = Total - semIva, TotalComIva = Total };
            }
        }
    }

    public class DocumentoLinhaTotais
    {
        public decimal TotalSemIva { get; set; }
        public decimal TotalIva { get; set; }
        public decimal TotalComIva { get; set; }
    }

    public partial class DOProduto
    {
        public long? refFamilia { get; set; }
    }

    public class DOFamilia
    {
        public long ID { get; set; }
        public string Nome { get; set; }
    }

    public class DOMedidataFamilia
    {
        public long ID { get; set; }
        public long refFamilia { get; set; }
        public string ClassificacaoReceita { get; set; }
        public string TipoAnulacaoAnoAtual { get; set; }
        public string TipoAnulacaoAnoAnterior { get; set; }
    }

    /// <summary>Header of a revenue document sent to Medidata; the R* fields are the service's answer.</summary>
    public class DOMedidataCDR
    {
        public long ID { get; set; }
        [Medidata] public string Login { get; set; }
        [Medidata] public DateTime Data { get; set; }
        [Medidata] public string Nif { get; set; }
        [Medidata] public string TipoReg { get; set; }
        [Medidata] public DateTime DataOperacao { get; set; }
        [Medidata] public string TipoRec { get; set; }
        [Medidata] public string UnidOrg { get; set; }
        [Medidata] public string Observac { get; set; }
        [Medidata] public string Credencial { get; set; }
        public string Rstatus { get; set; }
        public string RIdtrans { get; set; }
        public string Rdata { get; set; }
        public string RAno { get; set; }
        public int RNumero { get; set; }
        public string RTipo { get; set; }

        /// <summary>The header sent last (latest date), or null.</summary>
        public static DOMedidataCDR GetLastSent() =>
            App.DB2.Query<DOMedidataCDR>().OrderByDescending("tblMedidataCDR.Data").FirstOrDefault();
    }

    /// <summary>Line of a revenue document: the sums of one revenue class, held as text with a decimal comma.</summary>
    public class DOMedidataCDRLinha
    {
        private static readonly NumberFormatInfo Comma = new NumberFormatInfo { NumberDecimalSeparator = "," };

        public long ID { get; set; }
        public long refMedidataCDR { get; set; }
        [Medidata] public string Ano { get; set; }
        [Medidata] public int Numero { get; set; }
        [Medidata] public string Tipo { get; set; }
        [Medidata] public string Linha { get; set; }
        [Medidata] public string ClassRec { get; set; }
        [Medidata] public string Observac { get; set; }
        [Medidata] public string ValorLin { get; set; }
        [Medidata] public string ValorIva { get; set; }
        [Medidata] public string ValorTot { get; set; }

        public List<DODocumentoLinha> DocumentoLinhas { get; set; }

        public decimal ValorTotAsDecimal => Parse(ValorTot);

        /// <summary>Adds a document line's amounts; a credit note's are taken off.</summary>
        public void Soma(bool isExtorno, decimal semIva, decimal iva, decimal comIva)
        {
            var sinal = isExtorno ? -1 : 1;
            ValorLin = (Parse(ValorLin) + sinal * semIva).ToString("0.00", Comma);
            ValorIva = (Parse(ValorIva) + sinal * iva).ToString("0.00", Comma);
            ValorTot = (Parse(ValorTot) + sinal * comIva).ToString("0.00", Comma);
        }

        private static decimal Parse(string valor) => string.IsNullOrEmpty(valor) ? 0 : decimal.Parse(valor, Comma);
    }

    public class DOMedidataCDRLinhaDocumentoLinha
    {
        public long ID { get; set; }
        public long refMedidataCDRLinha { get; set; }
        public long refDocumentoLinha { get; set; }
    }

    /// <summary>The check of a revenue document (line count and total).</summary>
    public class DOMedidataDRC
    {
        public long ID { get; set; }
        [Medidata] public string Ano { get; set; }
        [Medidata] public int Numero { get; set; }
        [Medidata] public string Tipo { get; set; }
        [Medidata] public DateTime Data { get; set; }
        [Medidata] public string NumLin { get; set; }
        [Medidata] public string ValorTot { get; set; }
        public string RIdtrans { get; set; }
        public string Rstatus { get; set; }
        public string Rdata { get; set; }
    }

    /// <summary>Header of a receipt sent to Medidata.</summary>
    public class DOMedidataCRR
    {
        public long ID { get; set; }
        [Medidata] public string Login { get; set; }
        [Medidata] public DateTime Data { get; set; }
        [Medidata] public DateTime DataOperacao { get; set; }
        [Medidata] public string TipoPag { get; set; }
        [Medidata] public string Observac { get; set; }
        [Medidata] public string Credencial { get; set; }
        public string RIdtrans { get; set; }
        public string Rstatus { get; set; }
        public string Rdata { get; set; }
        public string RAnoRec { get; set; }
        public int RNumeroRec { get; set; }
        public string RTipo { get; set; }

        /// <summary>The receipt sent last (latest date), or null.</summary>
        public static DOMedidataCRR GetLastSent() =>
            App.DB2.Query<DOMedidataCRR>().OrderByDescending("tblMedidataCRR.Data").FirstOrDefault();
    }

    /// <summary>Line of a receipt: pays one revenue line.</summary>
    public class DOMedidataCRRLinha
    {
        public long ID { get; set; }
        [Medidata] public string AnoRec { get; set; }
        [Medidata] public int NumeroRec { get; set; }
        [Medidata] public string LinhaRec { get; set; }
        [Medidata] public string Ano { get; set; }
        [Medidata] public int Numero { get; set; }
        [Medidata] public string Tipo { get; set; }
        [Medidata] public string Linha { get; set; }
        [Medidata] public string ValorTot { get; set; }
        [Medidata] public string NDocs { get; set; }
        [Medidata] public string Observac { get; set; }
        public long refMedidataCRR { get; set; }
        public long refMedidataCDRLinha { get; set; }
    }
}
