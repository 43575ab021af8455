/*
 * Groups the sales invoices and working documents of one export. GerarSource fills them in that
 * order, and each reads its own document list from the shared SAFT object.
 */
using IntegracoesDeDados.Logica.SAFT;
using IntegracoesDeDados.Models.SAFTPT.WorkingDocuments;

namespace IntegracoesDeDados.Models.SAFTPT
{
    public class SourceDocuments
    {
        private SAFT Saft;

        public SourceDocuments()
        {
            Init();
        }

        public SourceDocuments(SAFT saft)
        {
            Saft = saft;
            Init();
        }

        /// <summary>
        /// Both parts get the same Saft, which is null under the parameterless constructor.
        /// </summary>
        private void Init()
        {
            SalesInvoices = new SalesInvoices(Saft);
            WorkingDocuments = new WorkingDocuments.WorkingDocuments(Saft);
        }

        public SalesInvoices SalesInvoices { get; set; }
        public WorkingDocuments.WorkingDocuments WorkingDocuments { get; set; }
        
        public void GerarSource()
        {
            this.SalesInvoices.GerarFile();
            this.WorkingDocuments.GerarFile();
        }
    }
}
