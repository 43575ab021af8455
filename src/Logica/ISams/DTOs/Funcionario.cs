/*
 * Holds one Funcionario's personal data, a postal address split into code, extension and locality,
 * contact fields and an Estabelecimento number as settable properties, with Professor as a flag on
 * the same type.
 */
using System;

namespace IntegracoesDeDados.Logica.ISams.DTOs
{
    public class Funcionario
    {
        public string ExternalID { get; set; }
        public string Nome { get; set; }
        public string NomeCompleto { get; set; }
        public string Sexo { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so a date that is never assigned stays DateTime.MinValue.
        /// </summary>
        public DateTime DataNascimento { get; set; }
        public string NContribuinte { get; set; }
        public string Morada { get; set; }
        public string Localidade { get; set; }
        public string CodigoPostal { get; set; }
        public string CodigoPostalExtensao { get; set; }
        public string CodigoPostalLocalidade { get; set; }
        public bool Professor { get; set; }
        public string Nacionalidade { get; set; }
        public string Naturalidade { get; set; }
        public string Telemovel { get; set; }
        public string Email { get; set; }
        public int Estabelecimento { get; set; }
    }
}
