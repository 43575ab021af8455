/*
 * Five integer counters for meal processing outcomes, each starting at zero.
 */
namespace IntegracoesDeDados.Logica.SIGA.Models
{
    public class RefeicaoResult
    {
        public int Marcadas { get; set; }
        public int Anuladas { get; set; }
        public int Consumidas { get; set; }
        public int AnulacaoConsumo { get; set; }
        public int Erros { get; set; }
    }
}
