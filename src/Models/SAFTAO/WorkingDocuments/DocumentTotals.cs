/*
 * Totals block of a working document, with amounts as text plus a Currency. The full-path XmlType
 * name keeps its XML type name distinct from other types named DocumentTotals.
 */
using System.Xml.Serialization;

namespace IntegracoesDeDados.Models.SAFTAO.WorkingDocuments
{
    [XmlRoot("DocumentTotals")]
    [XmlType("IntegracoesDeDados.Models.SAFTAO.WorkingDocuments.DocumentTotals")]
    public class DocumentTotals
    {
        public string TaxPayable { get; set; }

        public string NetTotal { get; set; }

        public string GrossTotal { get; set; }

        public Currency Currency { get; set; }

        public DocumentTotals() { }
    }
}
