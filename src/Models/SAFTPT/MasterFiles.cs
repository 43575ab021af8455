/*
 * Assembles the SAF-T master data from a SAFT object. GerarMasterFile converts each consumer into
 * a validated Customer, each product into a validated Product unless the export is simplified, and
 * each VAT rate into a tax table entry. Validation failures are reported through SAFT.ReportError
 * and the debug log, and generation stops with false. Product carries its own rules, which IsValid
 * checks before the product is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IntegracoesDeDados.Logica.SAFT;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using NLog;
using MicroIO.Core.Types;

namespace IntegracoesDeDados.Models.SAFTPT
{
    public class MasterFiles
    {
        /// <summary>
        /// Static, so one handler is shared by every MasterFiles; RaiseError calls it only when one
        /// is attached.
        /// </summary>
        public static Action<string> OnError;
        private SAFT Saft;
        private List<Customer> _Customer;
        private List<Product> _Product;
        private List<TaxTableEntry> _TaxTable;
        public void RaiseError(string erro) { if (OnError != null) OnError(erro); }
        Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Leaves Saft null, so GerarMasterFile needs the constructor that takes a SAFT.
        /// </summary>
        public MasterFiles()
        {
            Init();
        }
        public MasterFiles(SAFT saft)
        {
            Saft = saft;
            Init();
        }

        private void Init()
        {
            _Customer = new List<Customer>();
            _Product = new List<Product>();
            _TaxTable = new List<TaxTableEntry>();
        }

        /// <summary>
        /// XmlElement writes the items as repeated elements without a wrapping list element;
        /// TaxTable has no such attribute and keeps its wrapper.
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public List<Customer> Customer { get { return _Customer; } set { _Customer = value; } }
        [System.Xml.Serialization.XmlElement]
        public List<Product> Product { get { return _Product; } set { _Product = value; } }
        public List<TaxTableEntry> TaxTable { get { return _TaxTable; } set { _TaxTable = value; } }

        /// <summary>
        /// Returns false at the first invalid customer or product, after reporting it at progress
        /// 100; items added before that stay in the lists. On success, progress moves through 80,
        /// 82 and 85.
        /// </summary>
        public bool GerarMasterFile(bool Simplificado)
        {
            Log.Debug("Processamento SAFT -> Gerar, a validar clientes");

            Saft.ReportProgress(80, "A validar clientes");
            foreach (IntegracoesDeDados.Logica.SAFT.Cliente clientetable in Saft.Consumidores)
            {
                Customer c = new Customer(clientetable);
                Result result = c.IsValid();
                // Trimming runs after validation, so the checks see the untrimmed values.
                c.TrimSize();
                
                if (!result.Ok)
                {
                    // The message calls the record a user or a third party according to the
                    // consumer's Utilizador flag.
                    if (clientetable.Utilizador)
                    {
                        Saft.ReportError(100, "Erro no utilizador " + clientetable.Nome + ":" + result.Message);
                        Log.Debug("Erro no utilizador " + clientetable.Nome + ":" + result.Message);
                    }
                    else
                    {
                        Saft.ReportError(100, "Erro no terceiro " + clientetable.Nome + ":" + result.Message);
                        Log.Debug("Erro no terceiro " + clientetable.Nome + ":" + result.Message);
                    }
                    return false;
                }

                _Customer.Add(c);
            }

            Saft.ReportProgress(82, "A validar produtos");
            Log.Debug("Processamento SAFT -> Gerar, a validar produtos");
            // Simplified exports leave Product null, so XmlSerializer writes no Product elements.
            if (!Simplificado)
            {
                foreach (IntegracoesDeDados.Logica.SAFT.Produto produtotable in Saft.Produtos)
                {
                    Product p = new Product(produtotable);
                    Result result = p.IsValid();
                    if (!result.Ok)
                    {
                        Saft.ReportError(100, "Erro no produto " + p.ProductDescription + ":" + result.Message);
                        Log.Debug("Erro no produto " + p.ProductDescription + ":" + result.Message);
                        return false;
                    }
                    _Product.Add(p);
                }
                Saft.ReportProgress(85, "Produtos Validados");
            }
            else
                _Product = null;

            // The tax table is built from every SAFT rate in both modes, replacing the list Init
            // created.
            _TaxTable = Saft.Ivas.Select(o => new TaxTableEntry(o)).ToList();
            return true;
        }
    }
    public class Product
    {
        private MicroIO.Core.Validation.ValidationList<Product> _Validations;

        private string _ProductType;
        private string _ProductCode;
        private string _ProductGroup;
        private string _ProductDescription;
        private string _ProductNumberCode;


        public Product() { }
        /// <summary>
        /// Rules are registered before the fields are filled, but they run only when IsValid is
        /// called.
        /// </summary>
        public Product(IntegracoesDeDados.Logica.SAFT.Produto produto)
        {
            _Validations = new MicroIO.Core.Validation.ValidationList<Product>();

            _Validations.Add(p =>
            {
                if (string.IsNullOrEmpty(p.ProductGroup))
                    return Result.Error("O produto " + p.ProductDescription + " tem de ter uma familia");
                else
                    return Result.NewOk();
            });
            // Descriptions of up to 200 characters pass; an empty one or one of 201 fails.
            _Validations.Add(p =>
            {
                if (string.IsNullOrEmpty(p.ProductDescription) || p.ProductDescription.Length > 200)
                    return Result.Error(" A descrição do produto " + p.ProductDescription + " não pode ser vazio e tem de ter menos de 200 caracteres.");
                else
                    return Result.NewOk();
            });

            _ProductType = GetTipoProduto(produto.Tipo);

            _ProductCode = produto.Codigo;
            _ProductGroup = produto.FamiliaNome;
            _ProductDescription = produto.Descricao;
            // Uses the barcode when present, otherwise the product code.
            _ProductNumberCode = string.IsNullOrEmpty(produto.EAN)? produto.Codigo : produto.EAN;
        }

        /// <summary>
        /// Plain products map to Produtos, meal, extra and service types to Servicos, and anything
        /// else to Outros.
        /// </summary>
        private string GetTipoProduto(ProdutoTipos produtoTipos)
        {
            switch (produtoTipos)
            {
                case ProdutoTipos.Produto:
                    return SAFTEnums.GetEnumProductType(SAFTEnums.ProductType.Produtos);
                case ProdutoTipos.Refeicao:
                case ProdutoTipos.MensalidadeRefeição:
                case ProdutoTipos.ForaRefeição:
                case ProdutoTipos.Extra:
                case ProdutoTipos.Servico:
                    return SAFTEnums.GetEnumProductType(SAFTEnums.ProductType.Servicos);
                default:
                    break;
            }

            return SAFTEnums.GetEnumProductType(SAFTEnums.ProductType.Outros);
        }

        /// <summary>
        /// Checks the registered rules against this product; the parameterless constructor creates
        /// no rule list, so this needs the constructor that takes a product.
        /// </summary>
        public Result IsValid() 
        {
            return Validations.IsValid(this);
        }
        public MicroIO.Core.Validation.ValidationList<Product> Validations { get { return _Validations; } }
        
        public string ProductType { get { return _ProductType; } set { _ProductType = value; } }
        public string ProductCode { get { return _ProductCode; } set { _ProductCode = value; } }
        public string ProductGroup { get { return _ProductGroup; } set { _ProductGroup = value; } }
        public string ProductDescription { get { return _ProductDescription; } set { _ProductDescription = value; } }
        public string ProductNumberCode { get { return _ProductNumberCode; } set { _ProductNumberCode = value; } }
    }
}
