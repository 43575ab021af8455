/*
 * Describes one VAT rate for the master-file tax table, fixed to type IVA and region AO. The DOIva
 * constructor derives the code, name and percentage from a stored rate. Line also uses the static
 * GetTipoIva, so line tax codes match the table.
 */
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using IntegracoesDeDados.Logica.SAFT;
using SIGE.Business.Enums;
using SIGE.Business.Data;

namespace IntegracoesDeDados.Models.SAFTAO
{
    public class TaxTableEntry
    {
        public TaxTableEntry()
        {
            this.TaxType = "IVA";
            this.TaxCountryRegion = "AO";
        }

        public TaxTableEntry(DOIva iva)
        {
            this.TaxType = "IVA";
            this.TaxCountryRegion = "AO";
            TaxCode = GetTipoIva(iva.TipoCodigo ?? 0);
            Description = iva.Nome;
            // Unlike in Line, the percentage stays a decimal: Taxa 0.14 gives 14, and 0.145 gives
            // 14.5.
            TaxPercentage = ((decimal)iva.Taxa.Value) * 100;
        }

        /// <summary>
        /// Ignored by both XmlSerializer and JavaScriptSerializer, so it never appears in either
        /// output.
        /// </summary>
        [ScriptIgnore]
        [XmlIgnore]
        public string Motivo { get; set; }

        public string TaxType { get; set; }

        public string TaxCountryRegion { get; set; }

        public string TaxCode { get; set; }

        public string Description { get; set; }

        public string TaxExpirationDate { get; set; }

        public decimal TaxPercentage { get; set; }

        public string TaxAmount { get; set; }

        public static string GetTipoIva(IvaTipoCodigo ivaTipoCodigo)
        {
            switch (ivaTipoCodigo)
            {
                // Normal gives NOR and Isento gives ISE; every other value gives OUT.
                case IvaTipoCodigo.Normal: return "NOR";
                case IvaTipoCodigo.Isento: return "ISE";
                case IvaTipoCodigo.InclusaoIva:
                case IvaTipoCodigo.ExclusaoIva:
                default: return "OUT";
            }
        }
    }
}
