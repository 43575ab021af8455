namespace IntegracoesDeDados.Logica.Inovar.Models
{
    /// <summary>
    /// Modelo que estará a ser retornado pelo SIGE
    /// com uma lista de escalões
    /// </summary>
    public class InovarEscalao
    {
        /// <summary>
        /// ID do Escalão no SIGE
        /// </summary>
        public int IdEscalaoSIGE { get; set; }

        /// <summary>
        /// Nome do Escalão
        /// </summary>
        public string Nome { get; set; }
    }
}
