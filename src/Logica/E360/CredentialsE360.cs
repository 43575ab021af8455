/*
 * Plain data holder for an E360 user name, password, profile and URL.
 */
namespace IntegracoesDeDados.Logica.E360
{
    public class CredentialsE360
    {
        public string UserName { get; set;  }
        public string Password { get; set; }
        public string Perfil { get; set; }
        public string Url { get; set; }

    }
}
