/*
 * Describes the XML of a student photo lookup: a NewDataSet root whose Table rows deserialize into
 * AlunoFotografia entries. The import reads only the first row's FOTOGRAFIA text and decodes it as
 * Base64 image bytes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Logica.NorlaRio.DTOs
{
    [XmlRoot(ElementName = "NewDataSet")]
    public class AlunoFotografias
    {
        [XmlElement(ElementName = "Table")]
        public List<AlunoFotografia> Lista { get; set; }
    }

    [XmlRoot(ElementName = "Table")]
    public class AlunoFotografia
    {
        [XmlElement(ElementName = "FOTOGRAFIA")]
        public string Fotografia { get; set; }
        [XmlElement(ElementName = "ID_INDIVIDUO")]
        public int IdIndividuo { get; set; }
        [XmlElement(ElementName = "CD_ALUNO")]
        public int CodigoAluno { get; set; }
        [XmlElement(ElementName = "ESTADO")]
        public string Estado { get; set; }
        /// <summary>
        /// XmlSerializer reads this element as an xs:dateTime value, so text in any other format
        /// makes the whole photo response fail to deserialize.
        /// </summary>
        [XmlElement(ElementName = "DT_VALIDACAO")]
        public DateTime DataValidacao { get; set; }
    }
}
