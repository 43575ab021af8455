/*
 * Collects the sales documents held by a SAFT object into Invoice entries and sums their line
 * values. GerarFile walks Saft.SalesInvoices and keeps documents that reference a third party or a
 * user and whose type passes CheckTipo. It then counts them into NumberOfEntries and adds the
 * credit and debit values of every line of each invoice whose status is not "A". Progress goes to
 * Saft at stage 50 while collecting and at stage 60 while summing.
 */
using IntegracoesDeDados.Logica.SAFT;
using SIGE.Business.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SIGE.Business.Enums;

namespace IntegracoesDeDados.Models.SAFTPT
{
    public class SalesInvoices
    {
        /// <summary>
        /// Shared with each Invoice built here; it is null under the parameterless constructor, and
        /// GerarFile needs it set.
        /// </summary>
        private SAFT Saft;
        private string _NumberOfEntries;
        private decimal _TotalDebit;
        private decimal _TotalCredit;
        private List<Invoice> _Invoices; 

        public SalesInvoices()
        {
            Init();
        }

        public SalesInvoices(SAFT saft)
        {
            Saft = saft;
            Init();
        }

        private void Init()
        {
            _NumberOfEntries = "";
            _TotalDebit = 0;
            _TotalCredit = 0;
            _Invoices = new List<Invoice>();
        }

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

        /// <summary>
        /// [XmlElement] makes XmlSerializer write each invoice as a repeated Invoice element with
        /// no wrapping list element.
        /// </summary>
        [XmlElement]
        public List<Invoice> Invoice 
        { 
            get { return _Invoices; }
            set { _Invoices = value; }
        }

        /// <summary>
        /// Appends to _Invoices without clearing it, so a second call on the same instance adds
        /// every document again and counts it twice in the totals.
        /// </summary>
        public void GerarFile()
        {
            Logger log = NLog.LogManager.GetCurrentClassLogger();

            decimal totalDebit = 0;
            decimal totalCredit = 0;
            Saft.ReportProgress(50, "A gerar \"SalesInvoices\"");

            DateTime time = DateTime.Now;
            int total = Saft.SalesInvoices.Count;
            int progress = 0;

            foreach (DODocumento doc in Saft.SalesInvoices)
            {
                progress++;
                // Called once per document so Saft can act on a cancellation between documents.
                Saft.EnsureCancelation();
                if ((doc.refTerceiro != null || doc.refUtilizador != null) && CheckTipo(doc))
                {
                    Invoice invoice = new Invoice(Saft, doc);
                    _Invoices.Add(invoice);
                }
                // Limits progress messages to one per 200 ms; e.g. 1000 documents processed in 1 s
                // give about five updates, each showing the count so far.
                if ((DateTime.Now - time).TotalMilliseconds > 200)
                {
                    Saft.ReportProgress(50, "A gerar \"SalesInvoices\" " + progress + "/" + total);
                    time = DateTime.Now;
                }
            }

            Saft.ReportProgress(60, "A calcular totais");
            _NumberOfEntries = _Invoices.Count.ToString();
            time = DateTime.Now;
            progress = 0;

            foreach (Invoice i in _Invoices)
            {
                progress++;
                // Invoices with status "A" still count in NumberOfEntries but add nothing to the
                // totals.
                if (i.DocumentStatus.InvoiceStatus != "A")
                {
                    foreach (Line l in i.Line)
                    {
                        totalCredit += l.valorACredito;
                        totalDebit += l.valorADebito;
                    }
                }
                if ((DateTime.Now - time).TotalMilliseconds > 200)
                {
                    Saft.ReportProgress(60, "A calcular totais " + progress + "/" + _Invoices.Count);
                    time = DateTime.Now;
                }
            }
            
            _TotalCredit = totalCredit;
            _TotalDebit = totalDebit;
        }

        /// <summary>
        /// Accepts only the listed TiposDocumento values, cast from integers; any other type,
        /// including a value not defined in the enum, is rejected.
        /// </summary>
        private bool CheckTipo(DODocumento d)
        {
            switch (d.TipoDocumentoTipo)
            {
                case (TiposDocumento)(-5):
                case (TiposDocumento)(-1):
                case (TiposDocumento)1:
                case (TiposDocumento)2:
                case (TiposDocumento)3:
                case (TiposDocumento)5:
                case (TiposDocumento)7:
                case (TiposDocumento)8:
                case (TiposDocumento)23:
                    return true;
            }
            return false;
        }

    }
}
