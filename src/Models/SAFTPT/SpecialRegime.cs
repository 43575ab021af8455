/*
 * Three integer indicators for special billing regimes, each zero until set.
 */
namespace IntegracoesDeDados.Models.SAFTPT
{
    public class SpecialRegime
    {

        public int SelfBillingIndicator { get; set; }
        public int CashVATSchemeIndicator { get; set; }
        public int ThirdPartiesBillingIndicator { get; set; }
        public SpecialRegime()
        {

        }
    }
}
