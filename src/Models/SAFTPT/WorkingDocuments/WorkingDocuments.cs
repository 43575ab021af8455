/*
 * Collects working documents from the SAFT object into WorkDocument entries and sums their line
 * values into text totals. GerarFile keeps documents that have a third party or a user and checks
 * that numbers follow on within a run of the same series. It then adds each line's credit and
 * debit values.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using IntegracoesDeDados.Logica.SAFT;
using SIGE.Business.Data;

namespace IntegracoesDeDados.Models.SAFTPT.WorkingDocuments
{
    public class WorkingDocuments
    {
        private SAFT Saft;

        private List<WorkDocument> _workDocuments;

        /// <summary>
        /// Counts and totals start at "0", which is what they keep if GerarFile stops early.
        /// </summary>
        public WorkingDocuments(SAFT saft)
        {
            this.NumberOfEntries = "0";
            this.TotalDebit = "0";
            this.TotalCredit = "0";
            this._workDocuments = new List<WorkDocument>();
            Saft = saft;
        }

        /// <summary>
        /// XmlSerializer needs a parameterless constructor; this one leaves the list and Saft null.
        /// </summary>
        public WorkingDocuments()
        {
        }

        public string NumberOfEntries { get; set; }

        public string TotalDebit { get; set; }

        public string TotalCredit { get; set; }

        [XmlElement]
        public List<WorkDocument> WorkDocument
        {
            get { return _workDocuments; }
        }


        public void GerarFile()
        {
            long seqDoc = 0;
            int numDoc = 0, qtdDocumentos = 0;
            decimal totalDebit = 0;
            decimal totalCredit = 0;

            foreach (DODocumento doc in Saft.WorkingDocuments)
            {
                if ((doc.Terceiro != null || doc.Utilizador != null))
                {
                    // A new run starts on the first document or on a series change and expects the
                    // next Num. E.g. series 1 Num 1, series 2 Num 10, series 1 Num 5 passes, since
                    // only consecutive documents of one series are compared.
                    if (seqDoc == 0 || seqDoc != doc.refTipoDocumentoSerie)
                    {
                        seqDoc = doc.refTipoDocumentoSerie.GetValueOrDefault();
                        numDoc = doc.Num.GetValueOrDefault() - 1;
                    }

                    // A gap such as Num 1, 2, 4 in one series ends GerarFile at 4, keeping two
                    // documents, with NumberOfEntries "2" and both totals "0".
                    if (seqDoc == doc.refTipoDocumentoSerie && (numDoc + 1) != doc.Num)
                    {
                        return;
                    }
                    
                    WorkDocument d = new WorkDocument(Saft, doc);
                    _workDocuments.Add(d);
                    qtdDocumentos++;
                    numDoc = doc.Num.GetValueOrDefault();
                }
                this.NumberOfEntries = qtdDocumentos.ToString();
            }

            for (int i = 0; i < _workDocuments.Count; i++)
            {
                if (_workDocuments[i].DocumentStatus.WorkStatus != "A")
                {
                    for (int j = 0; j < _workDocuments[i].Line.Count; j++)
                    {
                        totalCredit = totalCredit + _workDocuments[i].Line[j].ValorACredito;
                        totalDebit = totalDebit + _workDocuments[i].Line[j].ValorADebito;
                    }
                }
            }
            
            this.TotalCredit = SAFT.Format(totalCredit,"0.00");
            this.TotalDebit = SAFT.Format(totalDebit, "0.00");
        }
    }
}
