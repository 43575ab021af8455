/*
 * Builds the master-file part of the SAF-T export from the customers, products and VAT rates held
 * by the SAFT object. GerarMasterFile wraps each source record, validates it and adds it to the
 * serialized lists. It stops at the first invalid record and reports it through the static OnError
 * callback. It needs an instance made with the SAFT constructor, since the parameterless one
 * leaves Saft null.
 */
using IntegracoesDeDados.Logica.SAFT;
using MicroIO.Core.Types;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using NLog;
using System;
using SIGE.Business.Data;

namespace IntegracoesDeDados.Models.SAFTAO
{
    public class MasterFiles
    {
        /// <summary>
        /// Static, so one handler receives errors from every instance; RaiseError does nothing when
        /// no handler is set.
        /// </summary>
        public static Action<string> OnError;
        private SAFT Saft;
        private List<Customer> _Customer;
        private List<Product> _Product;
        private List<TaxTableEntry> _TaxTable;

        public void RaiseError(string erro) { if (OnError != null) OnError(erro); }

        private Logger Log = LogManager.GetCurrentClassLogger();

        public MasterFiles() { Init(); }
        public MasterFiles(SAFT saft) { Saft = saft; Init(); }

        private void Init()
        {
            this._Customer = new List<Customer>();
            this._Product = new List<Product>();
            this._TaxTable = new List<TaxTableEntry>();
        }

        [XmlElement()]
        public List<Customer> Customer { get { return _Customer; } set { _Customer = value; } }

        [XmlElement()]
        public List<Product> Product { get { return _Product; } set { _Product = value; } }

        public List<TaxTableEntry> TaxTable { get { return _TaxTable; } set { _TaxTable = value; } }

        /// <summary>
        /// Returns false on the first invalid customer or product and leaves the lists partly
        /// filled. Customers are validated before TrimSize runs, so validation sees the untrimmed
        /// values. Product errors go only to OnError, not to the log. On success, the tax table is
        /// replaced by one entry per VAT rate.
        /// </summary>
        public bool GerarMasterFile()
        {
            Log.Debug("Processamento SAFT -> Gerar, a validar clientes");

            Saft.ReportProgress(80, "A validar clientes");

            foreach (var c in Saft.Consumidores)
            {
                var cliente = new Customer(c);
                var validCliente = cliente.IsValid();

                cliente.TrimSize();

                if (!validCliente.Ok)
                {
                    var msg = "";

                    if (c.Utilizador)
                        msg = "Erro no utilizador " + c.Nome + ":" + validCliente.Message;
                    else
                        msg = "Erro no terceiro " + c.Nome + ":" + validCliente.Message;

                    RaiseError(msg);
                    Log.Error("Processamento SAFT -> Gerar, " + msg);
                    return false;
                }

                _Customer.Add(cliente);
            }
            Saft.ReportProgress(82, "A validar produtos");
            Log.Debug("Processamento SAFT -> Gerar, a validar produtos");
            foreach (var prod in Saft.Produtos)
            {
                var product = new Product(prod);
                var validProd = product.IsValid();
                if (!validProd.Ok)
                {
                    RaiseError("Erro no produto " + product.ProductDescription + ":" + validProd.Message);
                    return false;
                }
                _Product.Add(product);

            }
            Saft.ReportProgress(85, "Produtos Validados");
            _TaxTable = Saft.Ivas.Select(o => new TaxTableEntry(o)).ToList();
            return true;
        }
    }
}
