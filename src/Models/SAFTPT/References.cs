/*
 * Holds the printed number of a document that an invoice line refers to.
 */
namespace IntegracoesDeDados.Models.SAFTPT
{
    public class References
    {
        public string Reference { get; set; }
    }
}
