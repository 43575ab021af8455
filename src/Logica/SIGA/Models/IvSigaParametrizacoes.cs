/*
 * Settings model for the SIGA integration, whose labels come from the Strings resources through
 * Display attributes. Scalar options sit beside three grid lists of families, establishments and
 * escalões, and the Edubox service address and credentials.
 */
using MicroIO.Core.DataObjects;
using MicroIO.Core.Enums;
using MicroIO.Core.Types;
using MicroIO.Pages.MVC;
using MioResources;
using SIGE.Business.Data;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace IntegracoesDeDados.Logica.SIGA.Models
{
    public class IvSigaParametrizacoes
    {
        public long ID { get; set; }

        [Display(Name = "IntegracaoSIGAActiva", ResourceType = typeof(Strings))]
        public bool IntegracaoSIGAAtiva { get; set; }

        /// <summary>
        /// The dropdown is filled by DOProduto's GetByTipoRefeicoes method; the nullable type lets
        /// the setting hold no product at all.
        /// </summary>
        [Display(Name = "ProdutoBaseDeRefeicao", ResourceType = typeof(Strings))]
        [CDropDownList(typeof(DOProduto), MethodName = "GetByTipoRefeicoes")]
        public long? ProdutoRefeicaoBase { get; set; }

        [Display(Name = "ImportarMarcacoesParaPequenoAlmoco", ResourceType = typeof(Strings))]
        public bool ImportarMarcacoesPequenoAlmoco { get; set; }

        [Display(Name = "ImportarMarcacoesParaLanche", ResourceType = typeof(Strings))]
        public bool ImportarMarcacoesLanche { get; set; }

        [Display(Name = "PermitirVendaProdutosComRecursoContaSiga", ResourceType = typeof(Strings))]
        public bool PermitirVendaProdutosComRecursoContaSiga { get; set; }

        [Display(Name = "TextoUsarComoTituloNosDocumentos", ResourceType = typeof(Strings))]
        public string TituloDocumentos { get; set; }

        /// <summary>
        /// Kept as a flag separate from PostosAutorizados, so both values are stored and read
        /// independently.
        /// </summary>
        [Display(Name = "TodosOsPostos", ResourceType = typeof(Strings))]
        public bool TodosOsPostos { get; set; }

        /// <summary>
        /// The multi-select is built over DOPosto and binds to a list of nullable IDs, so entries
        /// are nullable.
        /// </summary>
        [Display(Name = "PostosAutorizados", ResourceType = typeof(Strings))]
        [CMultiSelect(typeof(DOPosto))]
        public List<long?> PostosAutorizados { get; set; }
        /// <summary>
        /// Each list holds grid row types that map through their Table attribute to tblFamilia,
        /// tblEstablecimento and tblEscaloes.
        /// </summary>
        public List<LvSigaFamilia> Familias { get; set; }
        public List<LvSigaEstabelecimentos> Estabelecimentos { get; set; }
        public List<LvSigaEscaloes> Escaloes { get; set; }

        /// <summary>
        /// The URL and the two credential strings below are held as plain strings with no length or
        /// format attribute.
        /// </summary>
        [Display(Name = "UrlServicoEdubox", ResourceType = typeof(Strings))]
        public string UrlServicoEdubox { get; set; }

        [Display(Name = "ClientKeyEdubox", ResourceType = typeof(Strings))]
        public string ClientKey { get; set; }

        [Display(Name = "ClientSecretEdubox", ResourceType = typeof(Strings))]
        public string ClientSecret { get; set; }
    }
}
