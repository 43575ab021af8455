/*
 * Grid row bound to tblEstablecimento that pairs an establishment's ID and name with an optional
 * integer MISI code. The base type receives DOEstablecimento and this class.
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
    [Table("tblEstablecimento")]
    public class LvSigaEstabelecimentos : GridViewItemState<DOEstablecimento, LvSigaEstabelecimentos>
    {
        [MicroIO.Core.DataObjects.Key("")]
        public long ID { get; set; }

        [StringLength(100)]
        public string Nome { get; set; }

        /// <summary>
        /// Nullable, so an establishment can be saved without a MISI code.
        /// </summary>
        [Display(Name = "IdMisi", ResourceType = typeof(Strings))]
        public int? IDMISI { get; set; }
    }
}
