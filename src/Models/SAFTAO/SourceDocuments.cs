/*
 * Groups the three source-document sections of the SAF-T export and generates them in one call.
 * Init passes the same SAFT object to each section, so all three need this class to be built
 * through the SAFT constructor. GerarSource then fills payments, working documents and sales
 * invoices in that order.
 */
using IntegracoesDeDados.Logica.SAFT;
using System.Xml.Serialization;
using NLog;
using System.Transactions;
using IntegracoesDeDados.Models.SAFTAO.WorkingDocuments;
using IntegracoesDeDados.Models.SAFTAO.Payments;

namespace IntegracoesDeDados.Models.SAFTAO
{
    public class SourceDocuments
    {
        private SAFT Saft;

        public SourceDocuments() { Init(); }

        public SourceDocuments(SAFT saft) { Saft = saft; Init(); }

        private void Init()
        {
            // In the SAFT constructor, Init runs after Saft is assigned, so the sections receive
            // it; the parameterless constructor passes them null.
            _SalesInvoices = new SalesInvoices(Saft);
            _Payments = new Payments.Payments(Saft);
            _WorkingDocuments = new WorkingDocuments.WorkingDocuments(Saft);
        }

        private SalesInvoices _SalesInvoices;
        public SalesInvoices SalesInvoices { get { return _SalesInvoices; } set { _SalesInvoices = value; } }

        private WorkingDocuments.WorkingDocuments _WorkingDocuments;
        public WorkingDocuments.WorkingDocuments WorkingDocuments { get { return _WorkingDocuments; } set { _WorkingDocuments = value; } }

        private Payments.Payments _Payments;
        public Payments.Payments Payments { get { return _Payments; } set { _Payments = value; } }

        public void GerarSource()
        {
            _Payments.GerarFile();
            _WorkingDocuments.GerarFile();
            _SalesInvoices.GerarFile();
        }
    }
}
