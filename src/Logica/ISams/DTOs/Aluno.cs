/*
 * Carries one Aluno's personal data, a postal address split into code, extension and locality, two
 * optional Parent records, Turma and Horario lists and an Estabelecimento number as settable
 * properties. GravarUtilizador copies most of the scalar fields onto a DOUtilizador, and
 * GravarFiliacao reads Pai and Mae.
 */
using System;
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.ISams.DTOs
{
    public class Aluno
    {
        public string ExternalID { get; set; }
        public string Nome { get; set; }
        public string NomeCompleto { get; set; }
        /// <summary>
        /// Processo is the second lookup key in GravarUtilizador, tried only when ExternalID finds
        /// no user.
        /// </summary>
        public long Processo { get; set; }
        /// <summary>
        /// GravarUtilizador maps only the exact value "F" to female; anything else, null included,
        /// becomes male.
        /// </summary>
        public string Sexo { get; set; }
        public DateTime DataNascimento { get; set; }
        public string NContribuinte { get; set; }
        public string Morada { get; set; }
        public string Localidade { get; set; }
        public string CodigoPostal { get; set; }
        public string CodigoPostalExtensao { get; set; }
        public string CodigoPostalLocalidade { get; set; }
        public string Nacionalidade { get; set; }
        public string Naturalidade { get; set; }
        public string Telemovel { get; set; }
        public string Email { get; set; }
        public List<Turma> Turmas { get; set; }
        /// <summary>
        /// Pai and Mae may be null; the filiation is stored when at least one is set.
        /// </summary>
        public Parent Pai { get; set; }
        public Parent Mae { get; set; }
        public List<Horario> Horarios { get; set; }
        public int Estabelecimento { get; set; }

    }
}
