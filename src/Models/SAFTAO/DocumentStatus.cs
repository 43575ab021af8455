/*
 * Derives a document's status block from a DODocumento. A cancelled document gets "A" dated at
 * cancellation, and any other gets "N" dated at creation. SourceBilling is "I" only when the
 * stored hash is exactly "0". Reason is never set here, so it stays null.
 */
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System.Collections.Generic;
using System.Web;

namespace IntegracoesDeDados.Models.SAFTAO
{
    [System.Xml.Serialization.XmlRoot("DocumentStatus")]
    public class DocumentStatus
    {
        public string InvoiceStatus { get; set; }
        public string InvoiceStatusDate { get; set; }
        public string Reason { get; set; }
        public string SourceID { get; set; }
        public string SourceBilling { get; set; }

        public DocumentStatus()
        { }

        public DocumentStatus(DODocumento doc)
        {
            if (doc.Anulado.GetValueOrDefault())
            {
                InvoiceStatus = "A";
                InvoiceStatusDate = IntegracoesDeDados.Logica.SAFT.SAFT.FormatDateTime(doc.DataAnulacao.GetValueOrDefault());
            }
            else
            {
                InvoiceStatus = "N";
                InvoiceStatusDate = IntegracoesDeDados.Logica.SAFT.SAFT.FormatDateTime(doc.DataCriacao.GetValueOrDefault());
            }

            // refOperador is nullable, so a null operator gives just "O".
            SourceID = "O" + doc.refOperador.ToString();
            // A null or empty Hash is not equal to "0", so it gives "P".
            if(doc.Hash == "0")
            {
                SourceBilling = "I";
            }
            else
            {
                SourceBilling = "P";
            }
        }
    }
}
