/*
 * Maps one Table row to typed fields, with the date held as a DateTime and exchanged with the
 * serializer through a string property.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Logica.NorlaRio.DTOs
{
    [XmlRoot(ElementName = "Table")]
    public class DiaFerias
    {
        [XmlElement(ElementName = "IDFERIASPERIODO")]
        public int IDFERIASPERIODO { get; set; }
        [XmlElement(ElementName = "USERNAME")]
        public string USERNAME { get; set; }
        [XmlElement(ElementName = "TIPOFERIAS")]
        public string TIPOFERIAS { get; set; }
        [XmlElement(ElementName = "APROVADOSN")]
        public bool APROVADOSN { get; set; }
        [XmlIgnore]
        public DateTime DATAFERIAS { get; set; }
        [XmlElement(ElementName = "DATAFERIAS")]
        public string XmlDate
        {
            get { return XmlConvert.ToString(DATAFERIAS, XmlDateTimeSerializationMode.RoundtripKind); }
            // Parsing through DateTimeOffset accepts an offset in the text but keeps only its
            // clock time, so DATAFERIAS gets Unspecified kind and is written back without the
            // offset.
            set { DATAFERIAS = DateTimeOffset.Parse(value).DateTime; }
        }
    }
}
