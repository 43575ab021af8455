/*
 * Wraps one product serial number for XML output.
 */
namespace IntegracoesDeDados.Models.SAFTAO.WorkingDocuments
{
    public class ProductSerialNumber
    {
        public string SerialNumber { get; set; }
        public ProductSerialNumber() { }
    }
}
