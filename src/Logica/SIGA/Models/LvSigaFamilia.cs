/*
 * Grid row bound to tblFamilia holding a family's ID, code and name, both strings capped at 150
 * characters. The base type receives DOFamilia and this class.
 */
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using MicroIO.Pages.MVC;
using MioResources;
using SIGE.Business.Data;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace IntegracoesDeDados.Logica.SIGA.Models
{
    [Table("tblFamilia")]
    public class LvSigaFamilia : GridViewItemState<DOFamilia, LvSigaFamilia>
    {
        [MicroIO.Core.DataObjects.Key("")]
        public long ID { get; set; }

        [StringLength(150)]
        [Display(Name = "Codigo", ResourceType = typeof(Strings))]
        public string Codigo { get; set; }

        [StringLength(150)]
        public string Nome { get; set; }
    }
}
