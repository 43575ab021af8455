/*
 * Carries the printed number of the document that a line's document reverses.
 */
namespace IntegracoesDeDados.Models.SAFTAO
{
    public class References
    {
        public string Reference { get; set; }
        public References() { }
    }
}
