/*
 * Describes one row of the tax table, with IVA and PT set by both constructors. The DOIva
 * constructor fills code, description and rate from a business record. GetTipoIva is shared with
 * document lines to turn an IvaTipoCodigo into its text code.
 */
using IntegracoesDeDados.Logica.SAFT;
using IntegracoesDeDados.Models.SAFTPT.WorkingDocuments;
using NLog;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Models.SAFTPT
{   
    public class TaxTableEntry
    {
        /// <summary>
        /// Motivo is kept out of both JSON (ScriptIgnore) and XML output.
        /// </summary>
        [ScriptIgnore]
        [XmlIgnore]
        public string Motivo{ get; set; }
        
        public string TaxType{ get; set; }
        
        public string TaxCountryRegion{ get; set; }
        
        public string TaxCode{ get; set; }
        
        public string Description{ get; set; }
        
        public string TaxExpirationDate{ get; set; }
        
        public decimal TaxPercentage{ get; set; }
        
        public string TaxAmount{ get; set; }

        public TaxTableEntry()
        {
            this.TaxType = "IVA";
            this.TaxCountryRegion = "PT";
        }

        public TaxTableEntry(DOIva iva)
        {
            this.TaxType = "IVA";
            this.TaxCountryRegion = "PT";
            // A null TipoCodigo falls back to the enum's default value before mapping.
            this.TaxCode = GetTipoIva(iva.TipoCodigo.GetValueOrDefault());
            this.Description = iva.Nome;
            // Taxa is a fraction scaled to a percentage, e.g. 0.23 becomes 23. Taxa must have a
            // value, or .Value throws.
            this.TaxPercentage = ((decimal)iva.Taxa.Value*100);
        }

        /// <summary>
        /// Returns RED, INT, NOR, ISE or OUT for the five named kinds and an empty string for any
        /// other value.
        /// </summary>
        public static string GetTipoIva(IvaTipoCodigo ivaTipoCodigo)
        {
            switch (ivaTipoCodigo)
            {
                case IvaTipoCodigo.Reduzida: return "RED";
                case IvaTipoCodigo.Intermedia: return "INT";
                case IvaTipoCodigo.Normal: return "NOR";
                case IvaTipoCodigo.Isenta: return "ISE";
                case IvaTipoCodigo.Outros: return "OUT";
                default: return "";
            }
        }
    }
}
