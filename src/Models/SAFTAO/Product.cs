/*
 * Maps a stored product to the SAF-T product record and checks it before export. The Produto
 * constructor copies the fields, classifies the product type and registers two validation rules.
 * IsValid runs those rules against the instance, and MasterFiles stops the export when they fail.
 */
using System.Xml.Serialization;
using IntegracoesDeDados.Logica.SAFT;
using MicroIO.Core.Types;
using SIGE.Business.Enums;
using MicroIO.Core.Validation;

namespace IntegracoesDeDados.Models.SAFTAO
{
    public class Product
    {
        private ValidationList<Product> _Validations;
        private string _ProductType; 
        private string _ProductCode;
        private string _ProductGroup;
        private string _ProductDescription;
        private string _ProductNumberCode;

        public Product()
        {
        }

        /// <summary>
        /// Validations are created only here. An instance from the parameterless constructor has a
        /// null Validations, so IsValid needs one built from a Produto.
        /// </summary>
        public Product(Produto produto)
        {
            _Validations = new ValidationList<Product>();
            // The rules read the properties when IsValid runs, so later changes to ProductGroup or
            // ProductDescription are what get checked. A description of exactly 200 characters
            // passes.
            _Validations.Add((Product p) => { if (string.IsNullOrEmpty(p.ProductGroup)) return Result.Error("O produto " + p.ProductDescription + " tem de ter uma familia"); else return Result.NewOk(""); });
            _Validations.Add((Product p) => { if (string.IsNullOrEmpty(p.ProductDescription) || p.ProductDescription.Length > 200) return Result.Error(" A descrição do produto " + p.ProductDescription + " não pode ser vazio e tem de ter menos de 200 caracteres."); else return Result.NewOk(""); });
            _ProductType = GetTipoProduto(produto.Tipo);
            _ProductCode = produto.Codigo;
            _ProductGroup = produto.FamiliaNome;
            _ProductDescription = produto.Descricao;
            // Example: an empty EAN with Codigo "P01" gives ProductNumberCode "P01".
            _ProductNumberCode = string.IsNullOrEmpty(produto.EAN) ? produto.Codigo : produto.EAN;
        }

        /// <summary>
        /// Artigo maps to the goods type. Certification, training, insurance, service and vehicle
        /// map to services. Fuel and any other value map to the other type.
        /// </summary>
        private string GetTipoProduto(ProdutoTipos produtoTipos)
        {
            switch (produtoTipos)
            {
                case ProdutoTipos.Artigo: return SAFTEnums.GetEnumProductType(SAFTEnums.ProductType.Produtos); 
                case ProdutoTipos.Certificacao : return SAFTEnums.GetEnumProductType(SAFTEnums.ProductType.Servicos); 
                case ProdutoTipos.Formacao: return SAFTEnums.GetEnumProductType(SAFTEnums.ProductType.Servicos); 
                case ProdutoTipos.Seguro : return SAFTEnums.GetEnumProductType(SAFTEnums.ProductType.Servicos);
                case ProdutoTipos.Servico: return SAFTEnums.GetEnumProductType(SAFTEnums.ProductType.Servicos);
                case ProdutoTipos.Viatura: return SAFTEnums.GetEnumProductType(SAFTEnums.ProductType.Servicos);
                case ProdutoTipos.Combustivel: return SAFTEnums.GetEnumProductType(SAFTEnums.ProductType.Outros);
                default:
                    break;
            }
            return SAFTEnums.GetEnumProductType(SAFTEnums.ProductType.Outros);
        }

        public Result IsValid()
        {
            return Validations.IsValid(this);
        }

        public ValidationList<Product> Validations
        {
            get { return _Validations; }
        }

        public string ProductType
        {
            get { return _ProductType; }
            set { _ProductType = value; }
        }

        public string ProductCode
        {
            get { return _ProductCode; }
            set { _ProductCode = value; }
        }

        public string ProductGroup
        {
            get { return _ProductGroup; }
            set { _ProductGroup = value; }
        }

        public string ProductDescription
        {
            get { return _ProductDescription; }
            set { _ProductDescription = value; }
        }

        public string ProductNumberCode
        {
            get { return _ProductNumberCode; }
            set { _ProductNumberCode = value; }
        }
        
    }
}
