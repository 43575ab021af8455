/*
 * Tax block of a working-document line; Line fills all four strings only when the line's product
 * is found.
 */
using System.Web;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Models.SAFTAO.WorkingDocuments
{
    [XmlType("IntegracoesDeDados.Models.SAFTAO.WorkingDocuments.Tax")]
    [XmlRoot("Tax")]
    public class Tax
    {
        public string TaxType { get; set; }
        public string TaxCountryRegion { get; set; }
        public string TaxCode { get; set; }
        public string TaxPercentage { get; set; }

    }
}
