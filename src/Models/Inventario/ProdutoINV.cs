/*
 * Describes one product row for a CSV inventory export, and a CsvHelper ClassMap fixes that
 * export's column names and order. ProdutoInventario supplies derived values: a unit that defaults
 * to "UN" and a one-letter category computed from Tipo. The map writes these derived properties,
 * not the raw _unidade field or Tipo.
 */
using CsvHelper.Configuration;
using SIGE.Business.Enums;
using System;
using System.Linq;
using System.Web;

namespace IntegracoesDeDados.Models.Inventario
{
    public class ProdutoInventario
    {
        public string Codigo { get; set; }
        public string CodigoProduto { get; set; }
        public string Descricao { get; set; }
        public double Stock { get; set; }

        public string _unidade;
        /// <summary>
        /// A null or empty _unidade reads back as "UN", so setting "" and then reading gives "UN",
        /// while "KG" is returned unchanged.
        /// </summary>
        public string Unidade { get { if (string.IsNullOrEmpty(_unidade)) return "UN"; else return _unidade; } set { _unidade = value; } }

        public ProdutoTipos Tipo { get; set; }
        public string TipoAsStr
        {
            get
            {
                // Only ProdutoSimples gives "M" and ArtigoStock gives "P"; any other Tipo falls
                // through to the empty string, leaving ProductCategory blank.
                switch (Tipo)
                {
                    case ProdutoTipos.ProdutoSimples: return "M";
                    case ProdutoTipos.ArtigoStock: return "P";
                }
                return "";
            }
        }

    }


    /// <summary>
    /// Class de Mapping itens do EXPORT de PRODUTO/INVENTÁRIO
    /// </summary>
    public class ProdutoInventarioClassMap : ClassMap<ProdutoInventario>
    {
        /// <summary>
        /// Index sets the column positions from 0 to 5, so ProductCategory is written first
        /// whatever order the properties are declared in.
        /// </summary>
        public ProdutoInventarioClassMap()
        {
            Map(m => m.TipoAsStr, true).Name("ProductCategory").Index(0);

            Map(m => m.Codigo, true).Name("ProductCode").Index(1);
            Map(m => m.Descricao, true).Name("ProductDescription").Index(2);
            Map(m => m.CodigoProduto, true).Name("ProductNumberCode").Index(3);
            Map(m => m.Stock, true).Name("ClosingStockQuantity").Index(4);
            Map(m => m.Unidade, true).Name("UnitOfMeasure").Index(5);

        }
    }
}
