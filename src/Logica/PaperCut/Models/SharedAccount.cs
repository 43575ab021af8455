/*
 * A named shared account whose child shared accounts form a tree; the base AccountType is always
 * fixed to SharedAccount.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace IntegracoesDeDados.Logica.PaperCut.Models
{
    public class SharedAccount : Account
    {
        public SharedAccount(string name, decimal balance, decimal credit, bool unlimited, List<SharedAccount> children, SIGE.Business.Data.DOUtilizador user) : base(balance, credit, unlimited, AccountType.SharedAccount, user)
        {
            Name = name;
            Children = children;
        }

        public string Name { get; set; }
        public List<SharedAccount> Children { get; set; }

        public bool HasChildren()
        {
            // Children must not be null, because Any() throws on a null list.
            return Children.Any();
        }
    }
}
