/*
 * Plain holder for a currency code, a foreign amount and an exchange rate.
 */
namespace IntegracoesDeDados.Models.SAFTAO.WorkingDocuments
{
    public class Currency
    {
        public string CurrencyCode { get; set; }

        public decimal CurrencyAmount { get; set; }

        public decimal ExchangeRate { get; set; }

        public Currency() { }
    }
}
