/*
 * Holds two enums and maps each value to the one-letter code written to the audit file; Header
 * uses the accounting-basis code. The mappings are switches, so a newly added enum member returns
 * an empty string until a case is added for it.
 */
using SIGE.Business.Enums;
using System.Web;

namespace IntegracoesDeDados.Models.SAFTAO
{
    public class SAFTEnums
    {
        public enum TaxAccountingBasis
        {
            Contabilidade,
            Facturação,
            Integrado
        }

        public enum ProductType
        {
            Produtos,
            Servicos,
            Outros
        }

        public static string GetEnumTaxAccountingBasis(TaxAccountingBasis tipo)
        {
            switch (tipo)
            {
                case TaxAccountingBasis.Contabilidade:
                    return "C";
                case TaxAccountingBasis.Facturação:
                    return "F";
                case TaxAccountingBasis.Integrado:
                    // Values outside the enum return an empty string.
                    return "I";
                default:
                    return "";
            }
        }

        /// <summary>
        /// An integer cast to ProductType that falls outside the three members reaches the default
        /// case and returns an empty string.
        /// </summary>
        public static string GetEnumProductType(ProductType tipo)
        {
            switch (tipo)
            {
                case ProductType.Produtos:
                    return "P";
                case ProductType.Servicos:
                    return "S";
                case ProductType.Outros:
                    return "O";
                default:
                    return "";
            }
        }

    }
}
