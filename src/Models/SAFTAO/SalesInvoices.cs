/*
 * Collects the sales documents of the SAF-T export and computes their count and their debit and
 * credit totals. GerarFile walks the SAFT object's SalesInvoices and builds an Invoice for each
 * accepted document. It then sums the internal amounts of every Line of each invoice whose status
 * is not "A".
 */
using IntegracoesDeDados.Logica.SAFT;
using NLog;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Models.SAFTAO
{
    public class SalesInvoices
    {
        private SAFT Saft;

        public SalesInvoices() { Init(); }

        public SalesInvoices(SAFT saft) { Saft = saft; Init(); }

        private void Init()
        {
            _NumberOfEntries = "";
            _TotalDebit = 0;
            _TotalCredit = 0;
            _Invoice = new List<Invoice>();
        }

        private string _NumberOfEntries; private decimal _TotalDebit; private decimal _TotalCredit; private List<Invoice> _Invoice;

        public string NumberOfEntries
        {
            get { return _NumberOfEntries; }
            set { _NumberOfEntries = value; }
        }

        public decimal TotalDebit
        {
            get { return _TotalDebit; }
            set { _TotalDebit = value; }
        }

        public decimal TotalCredit
        {
            get { return _TotalCredit; }
            set { _TotalCredit = value; }
        }

        [XmlElement()]
        public List<Invoice> Invoice
        {
            get { return _Invoice; }
            set { _Invoice = value; }
        }

        /// <summary>
        /// Appends to the existing list, so a second call adds duplicates. A document is kept only
        /// when it has a third party or a user and its type passes CheckTipo. NumberOfEntries
        /// counts every kept invoice, but the totals skip status "A". Example: invoices crediting
        /// 100 and 50 plus an "A" one crediting 30 give NumberOfEntries "3" and TotalCredit 150.
        /// </summary>
        public void GerarFile()
        {
            Logger Log = LogManager.GetCurrentClassLogger();
            int invoicesGerado = 0;
            // These locals shadow the TotalCredit and TotalDebit properties; the fields are
            // written only after the loop.
            decimal TotalCredit = 0;
            decimal TotalDebit = 0;

            Saft.ReportProgress(50, "A gerar \"SalesInvoices\"");
            var count = Saft.SalesInvoices.Count;
            for (int d = 0; d < count; d++)
            {
                Saft.EnsureCancelation();
                DODocumento doc = Saft.SalesInvoices.ElementAt(d);
                if ((doc.Terceiro != null || doc.Utilizador != null) && CheckTipo(doc))
                {
                    var inv = new Invoice(Saft, doc);
                    _Invoice.Add(inv);
                    invoicesGerado++;
                }
                Saft.ReportProgress(50, "A gerar \"SalesInvoices\" " + d + "/" + count);
            }

            Saft.ReportProgress(60, "A calcular totais");

            _NumberOfEntries = invoicesGerado.ToString();

            for (int a = 0; a < _Invoice.Count; a++)
            {
                if (_Invoice[a].DocumentStatus.InvoiceStatus != "A")
                {
                    for (int b = 0; b < _Invoice[a].Line.Count; b++)
                    {
                        TotalCredit += _Invoice[a].Line[b].valorACredito;
                        TotalDebit += _Invoice[a].Line[b].valorADebito;
                    }
                }
                Saft.ReportProgress(60, "A calcular totais " + a + "/" + _Invoice.Count);
            }

            _TotalCredit = TotalCredit;

            _TotalDebit = TotalDebit;
        }

        /// <summary>
        /// Accepts only the nine listed types; any other document is left out of SalesInvoices.
        /// </summary>
        private bool CheckTipo(DODocumento d)
        {
            switch (d.TipoDocumentoTipo ?? 0)
            {
                case TiposDocumento.FaturaDevExc:
                case TiposDocumento.FaturaRecibo:
                case TiposDocumento.NotaDebito:
                case TiposDocumento.NotaCredito:
                case TiposDocumento.Devolucao:
                case TiposDocumento.FaturaConsignacao:
                case TiposDocumento.GuiaTransporte:
                case TiposDocumento.Encomenda:
                case TiposDocumento.Cotacao:
                    return true;
                default:
                    break;
            }
            return false;
        }
    }
}
