/*
 * Two account kinds: a user account or a shared account.
 */
namespace IntegracoesDeDados.Logica.PaperCut.Models
{
    public enum AccountType
    {
        User,
        SharedAccount
    }
}
