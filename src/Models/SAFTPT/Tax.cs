/*
 * A tax entry with four text fields; all but the region start as empty strings.
 */
using IntegracoesDeDados.Logica.SAFT;
using IntegracoesDeDados.Models.SAFTPT.WorkingDocuments;
using NLog;
using SIGE.Business.Data;

namespace IntegracoesDeDados.Models.SAFTPT
{
    public class Tax
    {
        private string _TaxType;
        private string _TaxCountryRegion;
        private string _TaxCode;
        private string _TaxPercentage;

        public Tax()
        {
            Init();
        }

        /// <summary>
        /// _TaxCountryRegion is not set here because its getter ignores it.
        /// </summary>
        private void Init()
        {
            _TaxType = "";
            _TaxCode = "";
            _TaxPercentage = "";
        }

        public string TaxType
        {
            get { return _TaxType; }
            set { _TaxType = value; }
        }

        /// <summary>
        /// The getter always returns "PT". A value set here is stored but never read back, so the
        /// output shows PT whatever is assigned.
        /// </summary>
        public string TaxCountryRegion
        {
            get { return "PT"; }
            set { _TaxCountryRegion = value; }
        }

        public string TaxCode
        {
            get { return _TaxCode; }
            set { _TaxCode = value; }
        }

        /// <summary>
        /// Taxa de IVA, em formato percentagem (exemplo 23, 6, 13, etc...).
        /// </summary>
        public string TaxPercentage
        {
            get { return _TaxPercentage; }
            set { _TaxPercentage = value; }
        }

    }
}
