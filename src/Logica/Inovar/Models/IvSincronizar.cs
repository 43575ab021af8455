/*
 * Plain models for a sync run. IvSincronizar carries only an id, IvSincronizarInovar adds the
 * configuration that InovarSyncConfigHelper reads, and LvDetalhesSincronizacao holds one
 * timestamped message.
 */
using MicroIO.Core.Types;
using System;
using System.ComponentModel.DataAnnotations;

namespace IntegracoesDeDados.Logica.Inovar.Models
{
    public class IvSincronizar
    {
        public long ID { get; set; }
    }
    public class IvSincronizarInovar : IvSincronizar
    {
        public IvIntegracaoInovarSyncConfig Config { get; set; }
    }


    public class LvDetalhesSincronizacao
    {
        public long MensagemID { get; set; }
        public string Mensagem { get; set; }
        [Display(Name = "Data_e_hora")]
        public DateTime Data { get; set; }
    }
}
