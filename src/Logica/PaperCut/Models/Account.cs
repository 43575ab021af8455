/*
 * Holds one account's figures as built by PaperCutService.GetAccount: its balance, credit limit,
 * unlimited flag, whether it is a user or shared account, and the DOUtilizador it belongs to.
 */
using System.Web;

namespace IntegracoesDeDados.Logica.PaperCut.Models
{
    public class Account
    {
        public Account(decimal balance, decimal credit, bool unlimited, AccountType accountType, SIGE.Business.Data.DOUtilizador user)
        {
            Balance = balance;
            Credit = credit;
            Unlimited = unlimited;
            AccountType = accountType;
            User = user;
        }

        internal SIGE.Business.Data.DOUtilizador User { get; set; }
        public decimal Balance { get; set; }
        public decimal Credit { get; set; }
        public bool Unlimited { get; set; }
        public AccountType AccountType { get; private set; }
    }
}
