/*
 * A settlement entry: SettlementAmount is a decimal, while the discount and date are kept as
 * preformatted strings.
 */
using System;

namespace IntegracoesDeDados.Models.SAFTPT
{
    public class Settlement
    {
        public String SettlementDiscount { get; set; }
        public decimal SettlementAmount { get; set; }
        public String SettlementDate { get; set; }
        public Settlement()
        {
            
        }
    }
}
