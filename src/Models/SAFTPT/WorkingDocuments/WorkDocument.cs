/*
 * Builds one working-document entry from a DODocumento. Identifiers, status, hash values, dates
 * and customer come from the document, and each non-null document line becomes a numbered Line.
 * The totals are formatted with two decimals. The document's TipoDocumentoSerie must be set, since
 * it is read without a null check.
 */
using System.Xml.Schema;
using System;
using System.Collections.Generic;
using IntegracoesDeDados.Logica.SAFT;
using SIGE.Business.Data;
using System.Linq;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Models.SAFTPT.WorkingDocuments
{
    public class WorkDocument
    {
        public WorkDocument()
        {
        }

        public WorkDocument(SAFT saft, DODocumento doc)
        {
            this.DocumentNumber = doc.InvoiceNoToPrint();
            // ATCUD is "0" when the series has no validation code; otherwise it is the code, a
            // dash and the document number, e.g. code XYZ with Num 7 gives "XYZ-7".
            this.ATCUD = String.IsNullOrEmpty(doc.TipoDocumentoSerie.CodigoValidacao) ? "0" : String.Format("{0}-{1}", doc.TipoDocumentoSerie.CodigoValidacao, doc.Num);
            // The status is always N here; SourceID falls back to "0" when there is no operator or
            // user.
            this.DocumentStatus = new DocumentStatus() { WorkStatus = "N", WorkStatusDate = SAFT.FormatDateTime(doc.DataCriacao.GetValueOrDefault()), SourceID = doc.Operador != null && doc.Operador.Utilizador != null ? doc.Operador.Utilizador.ID.ToString() : "0", SourceBilling = "P" };

            this.Hash = doc.Hash;
            this.HashControl = doc.HashControl;
            // Period is the month of the document date, 1 to 12; a null date gives month 1 from
            // DateTime's default.
            this.Period = doc.Data.GetValueOrDefault().Month;
            this.WorkDate = SAFT.FormatDate(doc.Data.GetValueOrDefault());
            this.WorkType = doc.GetTipoSAFT();
            this.SourceID = doc.Operador != null && doc.Operador.Utilizador != null ? doc.Operador.Utilizador.ID.ToString() : "0";
            this.SystemEntryDate = SAFT.FormatDateTime(doc.DataCriacao.GetValueOrDefault());
            this.CustomerID = saft.Instance.GetConsumerID(doc.NIF, doc.refUtilizador, doc.refTerceiro, doc.Nome, doc.GetMoradaOnly(), doc.GetLocalidadeOnly(), doc.GetCodigoPostalOnly(), doc.GetCodigoPostalExtencaoOnly());

            int LineNumber = 1;

            // Null lines are dropped before numbering, so numbers stay consecutive: lines a, null,
            // b are numbered 1 and 2.
            this.Line = doc.DocumentoLinhaDocumentos.ToList().FindAll(p => p != null)
                .ConvertAll(p => new Line(saft, p, LineNumber++));
            this.DocumentTotals = new DocumentTotals();
            this.DocumentTotals.GrossTotal = SAFT.Format(doc.GetTotalComIva(), "0.00");
            // Net total is the total without tax; a retained amount does not reduce it.
            this.DocumentTotals.NetTotal = SAFT.Format(doc.GetTotalSemIva(), "0.00");
            this.DocumentTotals.TaxPayable = SAFT.Format(doc.GetTotalDeIva(), "0.00");

        }

        public String DocumentNumber { get; set; }

        public String ATCUD { get; set; }

        public DocumentStatus DocumentStatus { get; set; }
        
        public String Hash { get; set; }

        public String HashControl { get; set; }

        public int Period { get; set; }

        public String WorkDate { get; set; }
        public String WorkType { get; set; }
        public String SourceID { get; set; }
        /// <summary>
        /// The constructor does not fill EACCode or TransactionID.
        /// </summary>
        public String EACCode { get; set; }
        public String SystemEntryDate { get; set; }
        public String TransactionID { get; set; }

        public String CustomerID { get; set; }

        [XmlElement]
        public List<Line> Line { get; set; }
        
        public DocumentTotals DocumentTotals { get; set; }


    }
}
