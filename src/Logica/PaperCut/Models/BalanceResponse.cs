/*
 * Balance reply from GetBalance, holding the decimal balance cast to double.
 */
using System.Web;

namespace IntegracoesDeDados.Logica.PaperCut.Models
{
    public class BalanceResponse
    {
        public double balance { get; set; }
    }
}
