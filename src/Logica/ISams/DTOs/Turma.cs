/*
 * Describes a Turma by external ID, Nome, Ano, Regime, AnoLetivo, Ciclo and director, plus its
 * Estabelecimento number, name and abbreviation.
 */
using System.Web;

namespace IntegracoesDeDados.Logica.ISams.DTOs
{
    public class Turma
    {
        public string ExternalID { get; set; }
        public string Nome { get; set; }
        public int Ano { get; set; }
        public string Regime { get; set; }
        public int AnoLetivo { get; set; }
        public string Ciclo { get; set; }
        /// <summary>
        /// GravarTurma matches this text as the NIF of a Docentes user.
        /// </summary>
        public string DiretorTurma { get; set; }
        /// <summary>
        /// GravarTurma resolves this through GetByIDMisi and returns an error when nothing matches.
        /// </summary>
        public int Estabelecimento { get; set; }
        public string NomeEstabelecimento { get; set; }
        public string AbrevEstabelecimento { get; set; }
        public long? refEstabelecimentoSIGE { get; set; }
    }
}
