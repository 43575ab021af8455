/*
 * Holds three integer indicators: self-billing, cash VAT scheme and third-party billing.
 */
namespace IntegracoesDeDados.Models.SAFTAO
{
    public class SpecialRegime
    {
        public int SelfBillingIndicator { get; set; }

        public int CashVATSchemeIndicator { get; set; }

        public int ThirdPartiesBillingIndicator { get; set; }

        public SpecialRegime() { }
    }
}
