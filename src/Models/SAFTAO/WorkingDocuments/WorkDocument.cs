/*
 * Builds one working document from a business document. The constructor sets number, status,
 * hashes, dates and customer from the document. It converts each non-null document line into a
 * Line numbered from 1, then formats gross, net and tax totals to two decimals from the document's
 * own totals. EACCode and TransactionID are not set here.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml.Serialization;
using IntegracoesDeDados.Logica.SAFT;
using SIGE.Business.Data;

namespace IntegracoesDeDados.Models.SAFTAO.WorkingDocuments
{
    public class WorkDocument
    {



        public WorkDocument() { }
        public WorkDocument(SAFT saft, DODocumento doc)
        {

            this.DocumentNumber = doc.InvoiceNoToPrint();
            // The status is always "N", dated at creation. The source is the operator's user ID,
            // or "0" when there is no operator or user.
            this.DocumentStatus = new DocumentStatus()
            {
                WorkStatus = "N",
                WorkStatusDate = SAFT.FormatDateTime(doc.DataCriacao.GetValueOrDefault()),
                SourceID = doc.Operador != null && doc.Operador.Utilizador != null ? doc.Operador.Utilizador.ID.ToString() : "0",
                SourceBilling = "P"
            };
            this.Hash = doc.Hash;
            this.HashControl = doc.HashControl;
            // Period is the month number 1 to 12; a document without a date gives 1, from
            // DateTime's default.
            this.Period = doc.Data.GetValueOrDefault().Month;
            this.WorkDate = SAFT.FormatDate(doc.Data.GetValueOrDefault());
            this.WorkType = "DC";
            this.SourceID = doc.Operador != null && doc.Operador.Utilizador != null ? doc.Operador.Utilizador.ID.ToString() : "0";
            this.SystemEntryDate = SAFT.FormatDateTime(doc.DataCriacao.GetValueOrDefault());
            this.CustomerID = saft.Instance.GetConsumerID(doc.NIF, doc.refUtilizador, doc.refTerceiro, doc.Nome, doc.GetMoradaOnly(), doc.GetLocalidadeOnly(), doc.GetCodigoPostalOnly(), doc.GetCodigoPostalExtencaoOnly());
            int LineNumber = 1;
            // Null lines are removed before conversion, and the counter advances once per
            // converted line, so numbers run 1, 2, 3 without gaps.
            this.Line = doc.DocumentoLinhaDocumentos.ToList().FindAll(p => p != null).ConvertAll<Line>(p => new Line(saft,p, LineNumber++));
            this.DocumentTotals = new DocumentTotals();
            
            this.DocumentTotals.GrossTotal = SAFT.Format(doc.GetTotalComIva(), "0.00");
            // The net total is the total without VAT; a withheld amount does not reduce it. For
            // example, 1000.00 without VAT and 65.00 withheld gives 1000.00.
            this.DocumentTotals.NetTotal = SAFT.Format(doc.GetTotalSemIva(), "0.00");
            this.DocumentTotals.TaxPayable = SAFT.Format(doc.GetTotalDeIva(), "0.00");
        }






        public string DocumentNumber { get; set; }
        public DocumentStatus DocumentStatus { get; set; }
        public string Hash { get; set; }
        public string HashControl { get; set; }
        public int Period { get; set; }
        public string WorkDate { get; set; }
        public string WorkType { get; set; }
        public string SourceID { get; set; }
        public string EACCode { get; set; }
        public string SystemEntryDate { get; set; }
        public string TransactionID { get; set; }
        public string CustomerID { get; set; }
        [XmlElement]
        public List<Line> Line { get; set; }
        public DocumentTotals DocumentTotals { get; set; }

    }

}
