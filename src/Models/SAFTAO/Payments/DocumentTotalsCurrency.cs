namespace IntegracoesDeDados.Models.SAFTAO.Payments
{
    /// <summary>
    /// Currency block of the payment totals. All three fields are preformatted strings, and this
    /// block is never set.
    /// </summary>
    public class DocumentTotalsCurrency
    {
        private string _CurrencyCode;
        private string _CurrencyAmount;
        private string _ExchangeRate;

        public string CurrencyCode
        {
            get
            {
                return _CurrencyCode;
            }
            set
            {
                _CurrencyCode = value;
            }
        }

        public string CurrencyAmount
        {
            get
            {
                return _CurrencyAmount;
            }
            set
            {
                _CurrencyAmount = value;
            }
        }

        public string ExchangeRate
        {
            get
            {
                return _ExchangeRate;
            }
            set
            {
                _ExchangeRate = value;
            }
        }
    }
}
