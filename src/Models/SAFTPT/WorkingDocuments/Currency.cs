/*
 * Currency block for document totals: the code, the amount in that currency and the exchange rate,
 * all unset by default.
 */
using System;

namespace IntegracoesDeDados.Models.SAFTPT.WorkingDocuments
{
    public class Currency
    {
        public Currency()
        {
        }

        public String CurrencyCode { get; set; }

        public Decimal CurrencyAmount { get; set; }

        public Decimal ExchangeRate { get; set; }
    }
}
