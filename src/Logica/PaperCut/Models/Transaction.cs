/*
 * Charge request: the user data plus job details, an order ID and TopUpAmount, which is the value
 * SetTransaction charges.
 */
using System.Web;

namespace IntegracoesDeDados.Logica.PaperCut.Models
{
    public class Transaction : UserData
    {
        public JobDetails JobDetails { get; set; }
        public string OrderID { get; set; }
        public double TopUpAmount { get; set; }
    }
}
