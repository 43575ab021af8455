/*
 * Describes the XML root of the teacher and researcher listing, whose Table rows become Docente
 * entries.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Logica.NorlaRio.DTOs
{
    [XmlRoot(ElementName = "NewDataSet")]
    public class Docentes
    {
        [XmlElement(ElementName = "Table")]
        public List<Docente> Lista { get; set; }
    }
}
