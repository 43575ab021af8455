using System;
using System.ComponentModel.DataAnnotations;

namespace IntegracoesDeDados.Logica.Medidata.Models
{
    /// <summary>
    /// Row of a revenue line with its family data; the amounts are held as the text stored with the
    /// line (decimal comma), not as numbers.
    /// </summary>
    public class IvMedidataFamiliaCDRLinha
    {
        [MicroIO.Core.DataObjects.Key("")]
        public long ID { get; set; }

        public long refMedidataCDA { get; set; }
        public DateTime Data { get; set; }

        public string Linha { get; set; }
        [Display(Name = "Classificacao", ResourceType = typeof(MioResources.Strings))]
        public string ClassRec { get; set; }
        [Display(Name = "Valor", ResourceType = typeof(MioResources.Strings))]
        public string ValorLin { get; set; }
        [Display(Name = "IVA", ResourceType = typeof(MioResources.Strings))]
        public string ValorIva { get; set; }
        [Display(Name = "Total", ResourceType = typeof(MioResources.Strings))]
        public string ValorTot { get; set; }
    }
}
