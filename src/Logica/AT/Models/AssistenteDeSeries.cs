/*
 * Holds one row of the series wizard: an establishment, an entity and a document type with the
 * series names found for them. NovaSerie and NomeNovaSerie are marked NotMapped, so any mapping
 * that honours that attribute skips them.
 */
using System.ComponentModel.DataAnnotations.Schema;
using MicroIO.Core.DataObjects;

namespace IntegracoesDeDados.Logica.AT.Models
{
    public class AssistenteDeSeries
    {
        public long ID { get; set; }

        public long? refTipoDocumento { get; set; }

        public long refEstabelecimento { get; set; }

        public long refEntidade { get; set; }

        public string Estabelecimento { get; set; }

        public string Entidade { get; set; }

        public string TipoDocumento { get; set; }

        public string NomeSerieBase { get; set; }

        public string NomeSerie { get; set; }

        public string Serie { get; set; }

        [NotMapped]
        public string NovaSerie { get; set; }

        [NotMapped]
        public string NomeNovaSerie { get; set; }
    }
}
