/*
 * Line-level tax block with every field as text; the Line constructor fills it only when the line
 * resolves to a product.
 */
using System;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Models.SAFTPT.WorkingDocuments
{
    [XmlType("IntegracoesDeDados.Models.SAFTPT.WorkingDocuments.Tax")]
    [XmlRoot("Tax")]
    public class Tax
    {
        public Tax()
        {
        }

        public String TaxType { get; set; }

        public String TaxCountryRegion { get; set; }

        public String TaxCode { get; set; }

        public String TaxPercentage { get; set; }
    }
}
