/*
 * One line of a payment, built from a document line that settles another document. The sign of the
 * line's total with VAT decides whether the absolute total without VAT goes to the credit side or
 * the debit side. That amount is stored both as a formatted string for output and as a decimal in
 * Credit or Debit. The tax and exemption fields are left null.
 */
using System;
using System.Collections.Generic;
using SIGE.Business.Data;
using IntegracoesDeDados.Logica.SAFT;

namespace IntegracoesDeDados.Models.SAFTAO.Payments
{
    public class PaymentLine
    {
        private string _LineNumber;
        private LineSourceDocumentID _SourceDocumentID;
        private string _SettlementAmount;
        /// <summary>
        /// Starts null so that only the side chosen by the constructor is present in the output.
        /// </summary>
        private string _DebitAmount = null;
        private string _CreditAmount = null;
        private LineTax _Tax;
        private string _TaxExemptionReason;
        private string _TaxExemptionCode;

        public string LineNumber
        {
            get
            {
                return _LineNumber;
            }
            set
            {
                _LineNumber = value;
            }
        }

        public LineSourceDocumentID SourceDocumentID
        {
            get
            {
                return _SourceDocumentID;
            }
            set
            {
                _SourceDocumentID = value;
            }
        }

        public string SettlementAmount
        {
            get
            {
                return _SettlementAmount;
            }
            set 
            {
                _SettlementAmount = value;
            }
        }

        public string DebitAmount
        {
            get
            {
                return _DebitAmount;
            }
            set
            {
                _DebitAmount = value;
            }
        }

        public string CreditAmount
        {
            get
            {
                return _CreditAmount;
            }
            set
            {
                _CreditAmount = value;
            }
        }

        public LineTax Tax
        {
            get
            {
                return _Tax;
            }
            set
            {
                _Tax = value;
            }
        }

        public string TaxExemptionReason
        {
            get
            {
                return _TaxExemptionReason;
            }
            set
            {
                _TaxExemptionReason = value;
            }
        }

        public string TaxExemptionCode
        {
            get
            {
                return _TaxExemptionCode;
            }
            set
            {
                _TaxExemptionCode = value;
            }
        }

        public PaymentLine() { }
        /// <summary>
        /// Numeric copies of the amounts. Being internal, they are not written by XmlSerializer,
        /// which handles only public members.
        /// </summary>
        internal decimal Credit { get; set; }
        internal decimal Debit { get; set; }

        /// <summary>
        /// line is the caller's running count and becomes LineNumber as text.
        /// </summary>
        public PaymentLine(DODocumentoLinha linha, int line)
        {
            DODocumento doc = DODocumento.GetByID(linha.RecRefDocumento.GetValueOrDefault());
            this._LineNumber = line.ToString();
            // A line whose referenced document is not found gets no SourceDocumentID.
            if (doc != null)
                this._SourceDocumentID = new LineSourceDocumentID(linha, doc);
            // Zero or positive goes to credit. A line with TotalComIva -114 and TotalSemIva -100
            // gives DebitAmount "100.00" and Debit 100, while one with 114 and 100 gives
            // CreditAmount "100.00" and Credit 100.
            if(linha.Totais.TotalComIva >= 0)
            {
                this._CreditAmount = SAFT.Format(Math.Abs(linha.Totais.TotalSemIva), "0.00");
                Credit = Math.Abs(linha.Totais.TotalSemIva);
            }
            else
            {
                this._DebitAmount = SAFT.Format(Math.Abs(linha.Totais.TotalSemIva), "0.00");
                Debit = Math.Abs(linha.Totais.TotalSemIva);
            }
                
            // Cleared so that no tax block or exemption elements are produced for payment lines.
            this._Tax = null;
            this._TaxExemptionCode = null;
            this._TaxExemptionReason = null; 
        }

        
    }
}
