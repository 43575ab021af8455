/*
 * Maps one Table row to a flat record of name, role, identifiers, contact and address fields, read
 * by the upper-case element names shown.
 */
using System.Xml.Serialization;

namespace IntegracoesDeDados.Logica.NorlaRio.DTOs
{
    [XmlRoot(ElementName = "Table")]
    public class colaborador
    {
        [XmlElement(ElementName = "NOME")]
        public string Nome { get; set; }
        [XmlElement(ElementName = "CARGO")]
        public string Cargo { get; set; }
        [XmlElement(ElementName = "USERNAME")]
        public string UserName { get; set; }
        [XmlElement(ElementName = "EMAIL_INST")]
        public string Email { get; set; }
        /// <summary>
        /// IdIndividuo and CDFUNCIONARIO are ints, so a missing element leaves 0, and a stored 0
        /// can't be told apart from an absent value.
        /// </summary>
        [XmlElement(ElementName = "ID_INDIVIDUO")]
        public int IdIndividuo { get; set; }
        [XmlElement(ElementName = "CD_FUNCIONARIO")]
        public int CDFUNCIONARIO { get; set; }
        [XmlElement(ElementName = "NR_CONTRIBUINTE")]
        public string NContribuinte { get; set; }
        /// <summary>
        /// Where Docente reads FOTOGRAFIALINK, this property reads the element named FOTOGRAFIA.
        /// </summary>
        [XmlElement(ElementName = "FOTOGRAFIA")]
        public string LinkFotografia { get; set; }
        [XmlElement(ElementName = "DS_MORADA")]
        public string Morada { get; set; }
        [XmlElement(ElementName = "CD_POSTAL")]
        public string CodigoPostal { get; set; }
        [XmlElement(ElementName = "CD_SUBPOS")]
        public string CodigoPostalExtensao { get; set; }
        [XmlElement(ElementName = "DS_POSTAL")]
        public string CodigoPostalLocalidade { get; set; }
        [XmlElement(ElementName = "NR_TELEMOVEL")]
        public string Telemovel { get; set; }
    }
}
