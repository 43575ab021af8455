/*
 * One SIGA user's meals at one unit, listed as an array of Day entries.
 */
namespace IntegracoesDeDados.Logica.SIGA
{
    public class UserMeal
    {
        public int IdUserSIGA { get; set; }
        public int IdUnit { get; set; }
        public string Unit { get; set; }
        public Day[] Days { get; set; }
    }
}
