/*
 * A document reference paired with its reason, both as plain strings.
 */
namespace IntegracoesDeDados.Models.SAFTPT.WorkingDocuments
{
    public class WDReference
    {
        public WDReference()
        {
        }

        public string Reference { get; set; }

        public string Reason { get; set; }
    }
}
