/*
 * Holds the settlement amount for the payment totals as one preformatted string, without parsing
 * or checks.
 */
namespace IntegracoesDeDados.Models.SAFTAO.Payments
{
    public class DocumentTotalsSettlement
    {
        private string _SettlementAmount;

        public string SettlementAmount 
        { 
            get
            {
                return _SettlementAmount;
            }
            set
            {
                _SettlementAmount = value;
            }
        }
    }
}
