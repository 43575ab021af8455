/*
 * Identifies the source document that a payment line settles. The parameterless constructor leaves
 * all three fields null so they can be filled one by one. The other constructor takes the number
 * and date from the source document and the description from the receipt line.
 */
using System.Collections.Generic;
using SIGE.Business.Data;
using IntegracoesDeDados.Logica.SAFT;

namespace IntegracoesDeDados.Models.SAFTAO.Payments
{
    public class LineSourceDocumentID
    {
        private string _OriginatingON;
        private string _InvoiceDate;
        private string _Description;

        public string OriginatingON
        {
            get
            {
                return _OriginatingON;
            }
            set
            {
                _OriginatingON = value;
            }
        }

        public string InvoiceDate
        {
            get
            {
                return _InvoiceDate;
            }
            set
            {
                _InvoiceDate = value;
            }
        }

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }

        public LineSourceDocumentID() { }
        public LineSourceDocumentID(DODocumentoLinha linhaRecibo, DODocumento documentoOrigem)
        {
            this._OriginatingON = documentoOrigem.InvoiceNoToPrint();
            // A source document with no date is formatted as DateTime's default value rather than
            // failing.
            this._InvoiceDate = SAFT.FormatDate(documentoOrigem.Data.GetValueOrDefault());
            // The description comes from the receipt line, not from the source document, so two
            // lines settling the same document can differ here.
            this._Description = linhaRecibo.Descricao;
        }
    }
}
