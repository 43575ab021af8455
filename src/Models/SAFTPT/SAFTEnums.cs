/*
 * Two enums with static lookups that turn each value into the one-letter code written to the
 * export.
 */
namespace IntegracoesDeDados.Models.SAFTPT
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

        /// <summary>
        /// Maps Contabilidade, Facturação and Integrado to C, F and I; any other value, such as an
        /// integer cast to the enum, yields an empty string.
        /// </summary>
        public static string GetEnumTaxAccountingBasis(SAFTEnums.TaxAccountingBasis tipo)
        {
            switch (tipo)
            {
                case TaxAccountingBasis.Contabilidade:
                    return "C";
                case TaxAccountingBasis.Facturação:
                    return "F";
                case TaxAccountingBasis.Integrado:
                    return "I";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Same pattern for products: Produtos, Servicos and Outros become P, S and O, and anything
        /// else becomes an empty string.
        /// </summary>
        public static string GetEnumProductType(SAFTEnums.ProductType tipo)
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
