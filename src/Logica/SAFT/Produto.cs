/*
 * Plain data holder for one product: its ID and OriginalID, code, description, ProdutoTipos type,
 * family ID and name, and EAN.
 */
using SIGE.Business.Enums;
using System.Web;

namespace IntegracoesDeDados.Logica.SAFT
{
    public class Produto
    {
        public long ID { get; set; }
        public long OriginalID { get; set; }
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public ProdutoTipos Tipo { get; set; }
        public long FamiliaID { get; set; }
        public string FamiliaNome { get; set; }
        public string EAN { get; set; }
    }
}
