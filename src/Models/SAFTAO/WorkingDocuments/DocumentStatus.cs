/*
 * Status block of a working document. Its XmlType name is the full class path, so XmlSerializer
 * can tell it apart from the other status type on Invoice, which carries InvoiceStatus.
 */
using System.Xml.Serialization;

namespace IntegracoesDeDados.Models.SAFTAO.WorkingDocuments
{
    [XmlRoot("DocumentStatus")]
    [XmlType("IntegracoesDeDados.Models.SAFTAO.WorkingDocuments.DocumentStatus")]
    public class DocumentStatus
    {
        public string WorkStatus { get; set; }

        public string WorkStatusDate { get; set; }

        public string Reason { get; set; }

        public string SourceID { get; set; }

        public string SourceBilling { get; set; }

        public DocumentStatus() { }
    }
}
