/*
 * Automatic-sync settings: an on/off flag and a start time, both labelled from
 * MioResources.Strings, with the start edited as a time; plus the last automatic run, marked
 * NotMapped, and a key.
 */
using SIGE.Business.Data;
using System;
using System.ComponentModel.DataAnnotations;

namespace IntegracoesDeDados.Logica.Inovar.Models
{
    public class IntegracaoSincronizacao
    {
        [Display(Name = "SincronizacaoAutomatica", ResourceType = typeof(MioResources.Strings))]
        public bool Sincronizar { get; set; }

        [Display(Name = "HoraInicio", ResourceType = typeof(MioResources.Strings))]
        [DataType(DataType.Time)]
        public DateTime? Inicio { get; set; }

        [NotMapped]
        public DateTime? UltimaSyncAutomatica { get; set; }

        public string Chave { get; set; }
    }
}
