/*
 * Status block of a working document, with every value held as a string. XmlType uses the full
 * class name so XmlSerializer can tell it apart from other DocumentStatus classes, and XmlRoot
 * keeps the element name short.
 */
using System.Xml.Schema;
using System;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Models.SAFTPT.WorkingDocuments
{
    [XmlType("IntegracoesDeDados.Models.SAFTPT.WorkingDocuments.DocumentStatus")]
    [XmlRoot("DocumentStatus")]
    public class DocumentStatus
    {
        public DocumentStatus()
        {
        }

        public String WorkStatus { get; set; }
        public String WorkStatusDate { get; set; }
        public String Reason { get; set; }
        public String SourceID { get; set; }
        public String SourceBilling { get; set; }
    }
}
