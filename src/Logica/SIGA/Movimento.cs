/*
 * Describes one movement sent to SIGA: a header with user, school, type, document and value, plus
 * its product lines. Each MovimentoLinha carries one product's quantity, price and tax data, and
 * the constructor makes sure a new movement starts with an empty line list.
 */
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.SIGA
{
    public class Movimento
    {
        /// <summary>
        /// Nullable, so a movement can be built without a project ID.
        /// </summary>
        public int? IdProjectSIGA { get; set; }
        public int IdUserSIGA { get; set; }
        public int SchoolMISI { get; set; }
        public int MovementType { get; set; }
        public int MovementPickType { get; set; }
        public long DocumentId { get; set; }
        public decimal DocumentValue { get; set; }
        /// <summary>
        /// Held as text, so its date format is whatever the code filling it writes.
        /// </summary>
        public string TransactionDay { get; set; }
        /// <summary>
        /// Nullable because only some movements refer to a document being cancelled.
        /// </summary>
        public long? CancelDocumentId { get; set; }
        public List<MovimentoLinha> Products { get; set; }

        /// <summary>
        /// Creating the list here lets callers add lines straight away without a null check, though
        /// the setter can still replace it.
        /// </summary>
        public Movimento()
        {
            Products = new List<MovimentoLinha>();
        }
    }

    public class MovimentoLinha
    {
        public int IdUnit { get; set; }
        public string ProductCode { get; set; }
        public decimal ProductValue { get; set; }
        public string ProductDescription { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal TaxValue { get; set; }
        public int TaxCode { get; set; }
        public decimal TaxPercentage { get; set; }
        /// <summary>
        /// Both exemption fields default to empty text, so an unset exemption reads as "" rather
        /// than null.
        /// </summary>
        public string TaxExemptionReason { get; set; } = "";
        public string TaxExemptionCode { get; set; } = "";
    }
}
