/*
 * Maps one Table row to a flat record of identity, contact, address and description fields, each
 * read by its exact, case-sensitive element name.
 */
using System.Xml.Serialization;
namespace IntegracoesDeDados.Logica.NorlaRio.DTOs
{
    [XmlRoot(ElementName = "Table")]
    public class Docente
    {
        [XmlElement(ElementName = "USERNAME")]
        public string UserName { get; set; }
        [XmlElement(ElementName = "NOMEDOCENTE")]
        public string Nome { get; set; }
        [XmlElement(ElementName = "EMAIL_INST")]
        public string Email { get; set; }
        [XmlElement(ElementName = "FOTOGRAFIALINK")]
        public string LinkFotografia { get; set; }
        [XmlElement(ElementName = "DESCRICAOPT")]
        public string DescricaoPT { get; set; }
        [XmlElement(ElementName = "DESCRICAOEN")]
        public string DescricaoEN { get; set; }
        /// <summary>
        /// Int fields like this one stay 0 when their element is absent from the row, while string
        /// fields stay null.
        /// </summary>
        [XmlElement(ElementName = "CD_FUNCIONARIO")]
        public int CDFUNCIONARIO { get; set; }
        /// <summary>
        /// Element names mix cases here (id_individuo, and ID_INDIVIDUO in colaborador);
        /// XmlSerializer matches them exactly, so a change of case leaves the value unset.
        /// </summary>
        [XmlElement(ElementName = "id_individuo")]
        public int IdIndividuo { get; set; }
        /// <summary>
        /// XmlSerializer reads a bool element only from the xs:boolean forms true, false, 1 or 0.
        /// </summary>
        [XmlElement(ElementName = "ACTIVOSN")]
        public bool Activo { get; set; }
        [XmlElement(ElementName = "NM_COMPLETO")]
        public string NomeCompleto { get; set; }
        /// <summary>
        /// Tipo is filled from the element named docente.
        /// </summary>
        [XmlElement(ElementName = "docente")]
        public string Tipo { get; set; }
        [XmlElement(ElementName = "NR_CONTRIBUINTE")]
        public string NContribuinte { get; set; }
        [XmlElement(ElementName = "ds_morada")]
        public string Morada { get; set; }
        /// <summary>
        /// The postal code is split between cd_postal and cd_subpos, with ds_postal holding the
        /// locality text; all three stay separate strings.
        /// </summary>
        [XmlElement(ElementName = "cd_postal")]
        public string CodigoPostal { get; set; }
        [XmlElement(ElementName = "cd_subpos")]
        public string CodigoPostalExtensao { get; set; }
        [XmlElement(ElementName = "ds_postal")]
        public string CodigoPostalLocalidade { get; set; }
        [XmlElement(ElementName = "cd_pais_morada")]
        public int CdPaisMorada { get; set; }
        [XmlElement(ElementName = "ds_naciona")]
        public string Nacionalidade { get; set; }
        [XmlElement(ElementName = "cd_freg_morada")]
        public int CdFregMorada { get; set; }
        [XmlElement(ElementName = "ds_nat_freg")]
        public string DsNatFreg { get; set; }
        [XmlElement(ElementName = "NR_TELEMOVEL")]
        public string Telemovel { get; set; }

    }
}
