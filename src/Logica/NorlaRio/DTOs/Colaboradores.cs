/*
 * Deserializes a NewDataSet document, collecting each repeated Table element into the list of
 * colaborador records.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Logica.NorlaRio.DTOs
{
    [XmlRoot(ElementName = "NewDataSet")]
    public class Colaboradores
    {
        [XmlElement(ElementName = "Table")]
        public List<colaborador> Lista { get; set; }
    }
}
