/*
 * List view model mapping rows of tblEscaloes, keyed by EscalaoID, to a read-only name and an
 * editable E360ID.
 */
using MicroIO.Core.DataObjects;
using MicroIO.Pages.MVC;
using SIGE.Business.Data;

namespace IntegracoesDeDados.Logica.E360.Models
{
    [Table("tblEscaloes")]
    public class LvEscaloesE360 : ItemViewModel<DOEscaloes, LvEscaloesE360>
    {
        [Key("")]
        public long EscalaoID { get; set; }

        [ReadOnly]
        public string Nome { get; set; }

        public string E360ID { get; set; }
    }
}
