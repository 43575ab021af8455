/*
 * Row keyed by ID tying refFamilia to a Nome, a ClassificacaoReceita code and the two codes
 * TipoAnulacaoAnoAtual and TipoAnulacaoAnoAnterior; the labelled fields take their Display text
 * from MioResources.Strings. MedidataFamiliaParams carries a list of these rows.
 */
using IntegracoesDeDados.Logica.Medidata.Models;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using SIGE.Business.Data;
using System.ComponentModel.DataAnnotations;


namespace IntegracoesDeDados.Logica.Medidata.Models
{
    public class IvMedidataFamilia
    {
        [MicroIO.Core.DataObjects.Key("")]
        public long ID { get; set; }
        /// <summary>
        /// Carries no Display attribute, unlike the labelled fields below.
        /// </summary>
        public long refFamilia { get; set; }

        [Display(Name = "Familia", ResourceType = typeof(MioResources.Strings))]
        public string Nome { get; set; }

        [Display(Name = "ClassificacaoReceita", ResourceType = typeof(MioResources.Strings))]
        public string ClassificacaoReceita { get; set; }

        [Display(Name = "TipoAnulacaoAnoAtual", ResourceType = typeof(MioResources.Strings))]
        public string TipoAnulacaoAnoAtual { get; set; }

        [Display(Name = "TipoAnulacaoAnoAnterior", ResourceType = typeof(MioResources.Strings))]
        public string TipoAnulacaoAnoAnterior { get; set; }
    }
}
