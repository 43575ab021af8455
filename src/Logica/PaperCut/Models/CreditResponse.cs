/*
 * Credit reply from GetCredit: credit limit plus balance, with unlimited always false.
 */
using System.Web;

namespace IntegracoesDeDados.Logica.PaperCut.Models
{
    public class CreditResponse
    {
        public double availableCredit { get; set; }
        public bool unlimited { get; set; }
    }
}
