/*
 * Deserializes a NewDataSet document, collecting each repeated Table element into the list of
 * DiaFerias rows.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Logica.NorlaRio.DTOs
{
    [XmlRoot(ElementName = "NewDataSet")]
    public class Ferias
    {
        [XmlElement(ElementName = "Table")]
        public List<DiaFerias> Dias { get; set; }
    }
}
