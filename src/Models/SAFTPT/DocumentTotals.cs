using System.Xml.Serialization;


namespace IntegracoesDeDados.Models.SAFTPT
{
    /// <summary>
    /// Summation of monetary totals.
    /// </summary>
    public class DocumentTotals
    {

        /// <summary>
        /// Totals are kept as strings, so the caller does the number formatting. New totals start
        /// at "0".
        /// </summary>
        private string _TaxPayable;
        private string _NetTotal;
        private string _GrossTotal;

        
        public DocumentTotals()
        {
            Init();
        }

        private void Init()
        {
            _TaxPayable = "0";
            _NetTotal = "0";
            _GrossTotal = "0";
        }

        /// <summary>
        /// Total tax charged/payable on the material items and services.
        /// </summary>
        public string TaxPayable
        {
            get
            {
                return _TaxPayable;
            }
            set
            {
                _TaxPayable = value;
            }
        }

        /// <summary>
        /// Total net amount for material items and services.
        /// </summary>
        public string NetTotal
        {
            get
            {
                return _NetTotal;
            }
            set
            {
                _NetTotal = value;
            }
        }

        /// <summary>
        /// Total amounts for material items and services including all taxes;
        /// </summary>
        public string GrossTotal
        {
            get
            {
                return _GrossTotal;
            }
            set
            {
                _GrossTotal = value;
            }
        }

        /// <summary>
        /// Total da retenção na fonte. Campo de preenchimento obrigatório se existir retenção na fonte.
        /// </summary>
        public Settlement Settlement
        {
            get;
            set;
        }

    }

}
