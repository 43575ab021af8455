/*
 * Carries a single integer MisiCode value with no other state.
 */
namespace IntegracoesDeDados.Logica.SIGA
{
    public class MISI
    {
        public int MisiCode { get; set; }
    }
}
