/*
 * Describes the XML of the general student listing: a NewDataSet root whose Table rows become
 * Aluno entries. ImportarAlunos copies each row into a UtilizadorNova and then into a user, card
 * and group record.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Logica.NorlaRio.DTOs
{
    [XmlRoot(ElementName = "NewDataSet")]
    public class Alunos
    {
        [XmlElement(ElementName = "Table")]
        public List<Aluno> Lista { get; set; }
    }

    [XmlRoot(ElementName = "Table")]
    public class Aluno
    {
        [XmlElement(ElementName = "ID_INDIVIDUO")]
        public int IdIndividuo { get; set; }

        /// <summary>
        /// ImportarAlunos uses this value as the student's card number, unlike staff and teachers,
        /// whose card number is IdIndividuo.
        /// </summary>
        [XmlElement(ElementName = "CD_ALUNO")]
        public int CDAluno { get; set; }

        [XmlElement(ElementName = "NM_COMPLETO")]
        public string NomeCompleto { get; set; }

        [XmlElement(ElementName = "EMAIL_INST")]
        public string Email { get; set; }

        [XmlElement(ElementName = "USERNAME")]
        public string UserName { get; set; }

        [XmlElement(ElementName = "NR_CONTRIBUINTE")]
        public string NContribuinte { get; set; }

        /// <summary>
        /// This is a string here, but GravarUtilizador parses it with long.Parse into Processo, so
        /// any non-numeric value stops the student import.
        /// </summary>
        [XmlElement(ElementName = "NM_ALU_INT")]
        public string NumeroAluno { get; set; }

        [XmlElement(ElementName = "DS_MORADA")]
        public string Morada { get; set; }

        [XmlElement(ElementName = "CD_POSTAL")]
        public string CodigoPostal { get; set; }

        [XmlElement(ElementName = "CD_SUBPOS")]
        public string CodigoPostalExtensao { get; set; }

        [XmlElement(ElementName = "DS_POSTAL")]
        public string CodigoPostalLocalidade { get; set; }

        /// <summary>
        /// Like the other int fields, an element whose text is not a valid integer makes
        /// deserialization of the whole listing throw.
        /// </summary>
        [XmlElement(ElementName = "CD_NACIONA")]
        public int CDNacionalidade { get; set; }

        [XmlElement(ElementName = "DS_NACIONA")]
        public string Nacionalidade { get; set; }

        [XmlElement(ElementName = "CD_CURSO")]
        public int CDCurso { get; set; }

        [XmlElement(ElementName = "NM_CURSO_PT")]
        public string NomeCursoPT { get; set; }

        [XmlElement(ElementName = "NM_CURSO_EN")]
        public string NomeCursoEN { get; set; }

        [XmlElement(ElementName = "ESTADO")]
        public string Estado { get; set; }

        /// <summary>
        /// ImportarAlunos fetches a photo only when this is exactly "S".
        /// </summary>
        [XmlElement(ElementName = "FOTOSN")]
        public string TemFotografia { get; set; }

        /// <summary>
        /// Kept as raw text and copied as-is into the card's NorlaRioValidade, with no date
        /// parsing.
        /// </summary>
        [XmlElement(ElementName = "VALIDADE")]
        public string Validade { get; set; }

        [XmlElement(ElementName = "NR_TELEMOVEL")]
        public string Telemovel { get; set; }
    }
}
