/*
 * Collects the working documents of the SAFT run and totals them. GerarFile walks
 * SAFT.WorkingDocuments, accepts documents with a third party or user as long as each series is
 * numbered without gaps, and wraps each one in a WorkDocument. It then counts the documents and
 * sums line credits and debits over documents whose status is not "A". The SAFT-taking constructor
 * must run first, because the parameterless one leaves the list and SAFT reference null.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using IntegracoesDeDados.Logica.SAFT;
using IntegracoesDeDados.Models.SAFTAO.WorkingDocuments;
using SIGE.Business.Data;

namespace IntegracoesDeDados.Models.SAFTAO.WorkingDocuments
{
    public class WorkingDocuments
    {
        public string NumberOfEntries { get; set; }
        public string TotalDebit { get; set; }
        public string TotalCredit { get; set; }
        private List<WorkDocument> _workDocuments;
        private SAFT Saft;

        /// <summary>
        /// Get-only; documents are added only through GerarFile.
        /// </summary>
        [XmlElement]
        public List<WorkDocument> WorkDocument
        {
            get
            {
                return _workDocuments;
            }
        }

        public WorkingDocuments(SAFT saft)
        {
            this.NumberOfEntries = "";
            this.TotalDebit = "";
            this.TotalCredit = "";
            this._workDocuments = new List<WorkDocument>();
            this.Saft = saft;
        }
        public WorkingDocuments() { }
        /// <summary>
        /// Counts and totals are written only after the loop finishes. An early return leaves them
        /// at the empty strings set by the constructor.
        /// </summary>
        public void GerarFile()
        {
            WorkDocument f;

           
            long serie = 0;
            int ultimoNum = 0;
            int num = 0;
            decimal creditamount=0;
            decimal debitamount=0;
            foreach (DODocumento current in this.Saft.WorkingDocuments)
            {
                // Documents with neither a third party nor a user are skipped and do not advance
                // the number check.
                if (current.Terceiro != null || current.Utilizador != null)
                {
                    // When the series changes, the expected number resets to one below the current
                    // document's number, so the first document of each series is accepted.
                    if (serie == 0 || serie != current.refTipoDocumentoSerie)
                    {
                        serie = current.refTipoDocumentoSerie.GetValueOrDefault();
                        ultimoNum = current.Num.GetValueOrDefault() - 1;
                    }
                    // A gap stops the whole run. In series 5 numbered 1, 2, 4, documents 1 and 2
                    // are added and the method returns at 4.
                    if (serie == current.refTipoDocumentoSerie &&
                        ultimoNum + 1 != current.Num)
                    {
                        return;
                    }
                    f = new WorkDocument(this.Saft, current);
                    _workDocuments.Add(f);
                    num++;
                    ultimoNum = current.Num.GetValueOrDefault();
                }
            }
            this.NumberOfEntries = num.ToString();

            for (int i = 0; i < _workDocuments.Count; i++)
            {
                // Cancelled documents, status "A", count toward NumberOfEntries but not toward the
                // credit and debit totals.
                if (_workDocuments[i].DocumentStatus.WorkStatus != "A")
                {
                    for (int j =  0; j < _workDocuments[i].Line.Count; j++)
                    {
                        creditamount+=_workDocuments[i].Line[j].ValorACredito;
                        debitamount+= _workDocuments[i].Line[j].ValorADebito;
                    }
                }
            }
            this.TotalCredit = SAFT.Format(creditamount, "0.00");
            this.TotalDebit = SAFT.Format(debitamount, "0.00");

        }
    }
}
