using SIGE.Business.Data;

namespace IntegracoesDeDados.Logica.Inovar.Models
{
    /// <summary>
    /// A subject as the platform sends it.
    /// </summary>
    public class InovarDisciplina
    {
        /// <summary>
        /// ExternalID da disciplina.
        /// </summary>
        public string ExternalID { get; set; }

        /// <summary>
        /// Nome da disciplina
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// Sigla da disciplina
        /// </summary>
        public string Sigla { get; set; }
    }
}
