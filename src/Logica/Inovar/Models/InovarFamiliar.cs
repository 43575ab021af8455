namespace IntegracoesDeDados.Logica.Inovar.Models
{
    /// <summary>
    /// Contact details for a parent or guardian.
    /// </summary>
    public class InovarFamiliar
    {
        /// <summary>
        /// Nome do Encarregado
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// NContribuinte do Encarregado
        /// </summary>
        public string NContribuinte { get; set; }


        /// <summary>
        /// Telefone do Encarregado. Pode ser um NULL ou um vazio
        /// </summary>
        public string Telefone { get; set; }

        /// <summary>
        /// Telemóvel do Encarregado. Pode ser um NULL ou um vazio
        /// </summary>
        public string Telemovel { get; set; }

        /// <summary>
        /// Morada da área de residência do Encarregado. Pode ser um NULL ou um vazio
        /// </summary>
        public string Morada { get; set; }

        /// <summary>
        /// Código Postal da área de residência do Encarregado. Pode ser um NULL ou um vazio
        /// Neste caso vai aparecer o formato 1234567
        /// </summary>
        public string CodigoPostal { get; set; }

        /// <summary>
        /// Locality that goes with the postal code; it is separate from Morada.
        /// </summary>
        public string CodigoPostalLocalidade { get; set; }

        /// <summary>
        /// Email do Encarregado. Pode ser um NULL ou um vazio
        /// </summary>
        public string Email { get; set; }
    }
}
