/*
 * Plain holder for a settlement discount, its amount and date, with no logic of its own.
 */
namespace IntegracoesDeDados.Models.SAFTAO
{
    public class Settlement
    {
        public string SettlementDiscount { get; set; }
        public decimal SettlementAmount { get; set; }
        public string SettlementDate { get; set; }
        public Settlement() { }
    }
}
