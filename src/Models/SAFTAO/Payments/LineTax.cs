/*
 * Tax block of a payment line: five preformatted string fields with plain accessors. Neither
 * constructor fills any field, so each one stays null until it is assigned directly.
 */
using SIGE.Business.Data;
using IntegracoesDeDados.Logica.SAFT;

namespace IntegracoesDeDados.Models.SAFTAO.Payments
{
    public class LineTax
    {
        private string _TaxType;
        private string _TaxCountryRegion;
        private string _TaxCode;
        private string _TaxPercentage;
        private string _TaxAmount;

        public string TaxType
        {
            get
            {
                return _TaxType;
            }
            set
            {
                _TaxType = value;
            }
        }

        public string TaxCountryRegion
        {
            get
            {
                return _TaxCountryRegion;
            }
            set
            {
                _TaxCountryRegion = value;
            }
        }

        public string TaxCode
        {
            get
            {
                return _TaxCode;
            }
            set
            {
                _TaxCode = value;
            }
        }

        public string TaxPercentage
        {
            get
            {
                return _TaxPercentage;
            }
            set
            {
                _TaxPercentage = value;
            }
        }

        public string TaxAmount
        {
            get
            {
                return _TaxAmount;
            }
            set
            {
                _TaxAmount = value;
            }
        }

        public LineTax() { }

        /// <summary>
        /// Takes a source document but reads nothing from it, so all five fields stay null.
        /// PaymentLine sets its own tax block to null rather than calling this.
        /// </summary>
        public LineTax(DODocumento documentoOrigem)
        {
        }
    }
}
