/*
 * Document totals kept as preformatted strings; the WorkDocument constructor writes them with two
 * decimals. XmlType uses the full class name to avoid type-name clashes in XmlSerializer.
 */
using System.Xml.Serialization;

namespace IntegracoesDeDados.Models.SAFTPT.WorkingDocuments
{
    [XmlType("IntegracoesDeDados.Models.SAFTPT.WorkingDocuments.DocumentTotals")]
    [XmlRoot("DocumentTotals")]
    public class DocumentTotals
    {
        public DocumentTotals()
        {
        }
        
        public string TaxPayable { get; set; }
        public string NetTotal { get; set; }
        public string GrossTotal { get; set; }
        public Currency Currency { get; set; }
    }
}
