/*
 * Settings form for the Medidata integration keyed by ID: an active flag, a username and two
 * passwords, a URL marked ReadOnly, codes for TipoReceita, UnidadeOrganica and two TipoPagamento
 * values, an optional DOEntidade reference picked from a drop-down, and a NotMapped list of
 * IvMedidataFamilia rows. Labels come from MioResources.Strings except for the username.
 */
using MicroIO.Core.DataObjects;
using SIGE.Business.Data;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using System.Security.Policy;

namespace IntegracoesDeDados.Logica.Medidata.Models
{
    public class MedidataFamiliaParams
    {
        [MicroIO.Core.DataObjects.Key("")]
        public long ID { get; set; }

        [Display(Name = "IntegracaoAtiva", ResourceType = typeof(MioResources.Strings))]
        public bool MedidataIntegracaoAtiva { get; set; }

        /// <summary>
        /// Without a ResourceType the Name "Username" is shown as literal text, not looked up as a
        /// resource key.
        /// </summary>
        [Display(Name = "Username")]
        public string MedidataUtilizador { get; set; }

        /// <summary>
        /// DataType.Password asks the form to render this as a password input instead of plain
        /// text.
        /// </summary>
        [Display(Name = "Password", ResourceType = typeof(MioResources.Strings))]
        [DataType(DataType.Password)]
        public string MedidataPassword { get; set; }

        [ReadOnly]
        [Display(Name = "URL", ResourceType = typeof(MioResources.Strings))]
        public string MedidataEndereco { get; set; }

        [Display(Name = "TipoReceita", ResourceType = typeof(MioResources.Strings))]
        public string MedidataTipoReceita { get; set; }

        [Display(Name = "UnidadeOrganica", ResourceType = typeof(MioResources.Strings))]
        public string MedidataUnidadeOrganica { get; set; }

        [Display(Name = "TipoPagamentoReceita", ResourceType = typeof(MioResources.Strings))]
        public string MedidataTipoPagamentoReceita { get; set; }

        [Display(Name = "TipoPagamentoEstorno", ResourceType = typeof(MioResources.Strings))]
        public string MedidataTipoPagamentoEstorno { get; set; }

        [Display(Name = "EntidadeRefeicoes", ResourceType = typeof(MioResources.Strings))]

        
        [MicroIO.Pages.MVC.CDropDownList(typeof(DOEntidade))]
        public long? MedidataEntidadeIntegrada { get; set; }

        /// <summary>
        /// A separate password from MedidataPassword, also rendered as a password input.
        /// </summary>
        [Display(Name = "PasswordAPI", ResourceType = typeof(MioResources.Strings))]
        [DataType(DataType.Password)]
        public string MedidataPasswordAPI { get; set; }

        /// <summary>
        /// NotMapped, unlike the settings above; it holds the IvMedidataFamilia rows with the
        /// settings.
        /// </summary>
        [NotMapped]
        public List<IvMedidataFamilia> MedidataFamilias { get; set; }
    }
}
