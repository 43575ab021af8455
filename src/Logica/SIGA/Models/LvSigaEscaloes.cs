/*
 * Grid row bound to tblEscaloes, pairing each escalão's ID and name with a SIGA identifier taken
 * from the IDSIGA enum. The base type is given the DOEscaloes data object and this class itself.
 */
using MicroIO.Core.DataObjects;
using MicroIO.Core.Enums;
using MicroIO.Core.Types;
using MicroIO.Pages.MVC;
using MioResources;
using SIGE.Business.Data;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace IntegracoesDeDados.Logica.SIGA.Models
{
    [Table("tblEscaloes")]
    public class LvSigaEscaloes : GridViewItemState<DOEscaloes, LvSigaEscaloes>
    {
        [MicroIO.Core.DataObjects.Key("")]
        public long ID { get; set; }

        [StringLength(50)]
        public string Nome { get; set; }

        /// <summary>
        /// The dropdown lists the IDSIGA enum values; the nullable type lets an escalão have none
        /// set.
        /// </summary>
        [Display(Name = "IdSiga", ResourceType = typeof(Strings))]
        [CDropDownList(typeof(IDSIGA))]
        public IDSIGA? SIGAID { get; set; }
    }
}
