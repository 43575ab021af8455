/*
 * Row keyed by ID holding a Data timestamp, a Login, an Ano and a Numero, with Valor and Estado
 * marked NotMapped unlike the rest; labels come from MioResources.Strings.
 */
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using SIGE.Business.Data;
using System;
using System.ComponentModel.DataAnnotations;


namespace IntegracoesDeDados.Logica.Medidata.Models
{
    public class IvMedidataFamiliaCDR
    {
        [MicroIO.Core.DataObjects.Key("")]
        public long ID { get; set; }
        public DateTime Data { get; set; }

        [Display(Name = "Operador", ResourceType = typeof(MioResources.Strings))]
        public string Login { get; set; }

        [Display(Name = "Ano", ResourceType = typeof(MioResources.Strings))]
        public string Ano { get; set; }

        [Display(Name = "Numero", ResourceType = typeof(MioResources.Strings))]
        public int Numero { get; set; }

        [NotMapped]
        [Display(Name = "Valor", ResourceType = typeof(MioResources.Strings))]
        public decimal Valor { get; set; }


        [NotMapped]
        [Display(Name = "Estado", ResourceType = typeof(MioResources.Strings))]
        public int Estado { get; set; }
    }
}
