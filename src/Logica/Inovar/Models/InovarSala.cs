namespace IntegracoesDeDados.Logica.Inovar.Models
{
    /// <summary>
    /// A room as the platform sends it.
    /// </summary>
    public class InovarSala
    {
        /// <summary>
        /// ExternalID da sala.
        /// </summary>
        public string ExternalID { get; set; }

        /// <summary>
        /// Nome 
        /// </summary>
        public string Nome { get; set; }
    }
}
