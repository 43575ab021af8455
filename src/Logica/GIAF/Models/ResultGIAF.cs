namespace IntegracoesDeDados.Logica.GIAF.Models
{
    /// <summary>
    /// Control object returned with every search. Cod is a string, so compare it with "1", not 1.
    /// </summary>
    public class ResultGIAF
    {
        /// <summary>
        /// Código de resultado do serviço. 
        /// 0: não foram retornados resultados 
        /// 1: foram retornados resultados 
        /// 2: foram retornados resultados e foi atingida a quantidade máxima de registos pedida 
        /// -1: ocorreu um erro  
        /// </summary>
        public string Cod { get; set; }
        /// <summary>
        /// Uma breve descrição do erro do serviço.
        /// </summary>
        public string DescricaoErro { get; set; }
    }
}
