namespace IntegracoesDeDados.Logica.Inovar.Models
{
    /// <summary>
    /// A class in a given school year, at a platform school.
    /// </summary>
    public class InovarTurma
    {
        /// <summary>
        /// ExternalID da turma.
        /// </summary>
        public string ExternalID { get; set; } //externalid no inovar

        /// <summary>
        /// Nome da turma 
        /// Ex.: Nome da turma 10ºA -> A
        /// </summary>
        public string Nome { get; set; }
        
        /// <summary>
        /// Ano da turma
        /// Ex.: Ano da turma 10ºA -> 10º
        /// </summary>
        public string Ano { get; set; }

        /// <summary>
        /// Regime da turma
        /// </summary>
        public string Regime { get; set; }

        /// <summary>
        /// Ano letivo em que o utilizador estava nessa turma
        /// </summary>
        public int AnoLetivo { get; set; }

        /// <summary>
        /// Ciclo de ensino da turma
        /// </summary>
        public string Ciclo { get; set; }


        /// <summary>
        /// Nome do diretor de turma da turma. pode ser null se a turma não tem diretor de turma nesse ano
        /// </summary>
        public string DiretorTurma { get; set; }


        /// <summary>
        /// ID do estabelecimento dessa turma
        /// </summary>
        public int Estabelecimento { get; set; }


        /// <summary>
        /// Nome completo da escola
        /// </summary>
        public string NomeEstabelecimento { get; set; }

        /// <summary>
        /// Abreviação da escola
        /// </summary>
        public string AbrevEstabelecimento { get; set; }

        /// <summary>
        /// Local school id resolved from Estabelecimento; null when the school is not mapped.
        /// </summary>
        public long? refEstabelecimentoSIGE { get; set; }

        /// <summary>
        /// Joins year and name with a space, for example "10º" and "A" give "10º A".
        /// </summary>
        public string GetNomeCompleto()
        {
            return this.Ano + " " + this.Nome;
        }

    }
}
