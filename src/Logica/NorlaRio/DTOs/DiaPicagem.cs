/*
 * Maps one Table row to a date plus four nullable times E1, S1, E2 and S2. Each DateTime is marked
 * XmlIgnore and paired with a string property that the serializer reads and writes instead. Every
 * setter parses through DateTimeOffset and keeps the clock time, and every getter formats it back
 * with XmlConvert.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
namespace IntegracoesDeDados.Logica.NorlaRio.DTOs
{
    [XmlRoot(ElementName ="Table")]
    public class DiaPicagem
    {
        [XmlElement(ElementName = "id")]
        public int Id { get; set; }
        [XmlElement(ElementName ="NOME")]
        public string NOME { get; set; }
        [XmlElement(ElementName = "UTILIZADOR")]
        public string UTILIZADOR { get; set; }
        [XmlElement(ElementName = "ACTIVO")]
        public bool ACTIVO { get; set; }
        /// <summary>
        /// XmlDate below carries this value, so the text is parsed by DateTimeOffset rather than by
        /// the serializer's own date handling.
        /// </summary>
        [XmlIgnore]
        public DateTime DATA { get; set; }
        [XmlElement(ElementName = "DATA")]
        public string XmlDate
        {
            get { return XmlConvert.ToString(DATA, XmlDateTimeSerializationMode.RoundtripKind); }
            set { DATA = DateTimeOffset.Parse(value).DateTime; }
        }
        /// <summary>
        /// XmlSerializer calls the string setter only when the element is present, so a time
        /// missing from the row leaves the nullable value at null.
        /// </summary>
        [XmlIgnore]
        public DateTime? E1 { get; set; }
        [XmlElement(ElementName = "E1")]
        public string XmlE1
        {
            get { return XmlConvert.ToString(E1.Value, XmlDateTimeSerializationMode.RoundtripKind); }
            // This uses the same conversion as XmlDate: any offset in the text is dropped, and the
            // clock time is kept with Unspecified kind.
            set { E1 = DateTimeOffset.Parse(value).DateTime; }
        }
        [XmlIgnore]
        public DateTime? S1 { get; set; }
        [XmlElement(ElementName = "S1")]
        public string XmlS1
        {
            get { return XmlConvert.ToString(S1.Value, XmlDateTimeSerializationMode.RoundtripKind); }
            set { S1 = DateTimeOffset.Parse(value).DateTime; }
        }
        [XmlIgnore]
        public DateTime? E2 { get; set; }
        [XmlElement(ElementName = "E2")]
        public string XmlE2
        {
            get { return XmlConvert.ToString(E2.Value, XmlDateTimeSerializationMode.RoundtripKind); }
            set { E2 = DateTimeOffset.Parse(value).DateTime; }
        }
        [XmlIgnore]
        public DateTime? S2 { get; set; }
        [XmlElement(ElementName = "S2")]
        public string XmlS2
        {
            get { return XmlConvert.ToString(S2.Value, XmlDateTimeSerializationMode.RoundtripKind); }
            set { S2 = DateTimeOffset.Parse(value).DateTime; }
        }
    }
}
