/*
 * Property bag for one row with an ID, Documento, NIF, two dates, two flags, IdentificacaoPedido
 * and NumeroVezes. Most properties carry a Display attribute whose label key is read from
 * CalteviaResources.Strings; ID and NIF have none.
 */
using SIGE.Business.Data;
using System;
using System.Web;

namespace IntegracoesDeDados.Models.ESPAP
{
    public class LvMovimentosESPAP
    {
        public long ID { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Documento", ResourceType = typeof(CalteviaResources.Strings))]
        public String Documento { get; set; }

        public String NIF { get; set; }

        /// <summary>
        /// DataDoc and DataEstado are nullable, so a missing date stays null instead of becoming
        /// DateTime.MinValue.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "DataDocumento", ResourceType = typeof(CalteviaResources.Strings))]
        public DateTime? DataDoc { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Estado", ResourceType = typeof(CalteviaResources.Strings))]
        public bool Estado { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Exportado", ResourceType = typeof(CalteviaResources.Strings))]
        public bool Exportado { get; set; }

        /// <summary>
        /// The resource key eSPap_GUID differs from the property name IdentificacaoPedido, so a
        /// label lookup goes by the key.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "eSPap_GUID", ResourceType = typeof(CalteviaResources.Strings))]
        public String IdentificacaoPedido { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "DataEstado", ResourceType = typeof(CalteviaResources.Strings))]
        public DateTime? DataEstado { get; set; }

        /// <summary>
        /// Nullable, so "no value" (null) is kept apart from a count of zero.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "N_vezes", ResourceType = typeof(CalteviaResources.Strings))]
        public int? NumeroVezes { get; set; }

    }
}
