/*
 * Deserializes a NewDataSet document into a list of DiaPicagem rows, one per Table element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Logica.NorlaRio.DTOs
{
    [XmlRoot(ElementName = "NewDataSet")]
    public class Picagens
    {
        [XmlElement(ElementName = "Table")]
        public List<DiaPicagem> Dias { get; set; }
    }
}
