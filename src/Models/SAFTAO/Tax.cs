/*
 * Holds the tax block written on each invoice line: type, country region, code and percentage, all
 * as text. The country region getter always returns "AO", whatever value was set.
 */
using System.Xml.Serialization;

namespace IntegracoesDeDados.Models.SAFTAO
{
    public class Tax
    {
        private string _TaxType; private string _TaxCountryRegion; private string _TaxCode; private string _TaxPercentage;

        public Tax() { Init(); }

        /// <summary>
        /// Type, code and percentage start as empty strings, which Line keeps when it finds no
        /// product.
        /// </summary>
        private void Init()
        {
            _TaxType = "";
            _TaxCode = ""; _TaxPercentage = "";
        }

        public string TaxType
        {
            get { return _TaxType; }
            set { _TaxType = value; }
        }

        public string TaxCountryRegion
        {
            get { return "AO"; }
            set { _TaxCountryRegion = value; }
        }

        public string TaxCode
        {
            get { return _TaxCode; }
            set { _TaxCode = value; }
        }

        public string TaxPercentage
        {
            get { return _TaxPercentage; }
            set { _TaxPercentage = value; }
        }
    }
}
