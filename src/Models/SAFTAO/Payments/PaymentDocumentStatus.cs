/*
 * Status block of a payment. Status "N" and source payment "P" come from field initializers, so
 * objects from either constructor carry them. The document constructor adds a status date from the
 * document date and a source ID of "O" followed by the operator reference. Nothing here sets
 * Reason, so it stays null unless assigned.
 */
using System.Collections.Generic;
using SIGE.Business.Data;
using IntegracoesDeDados.Logica.SAFT;

namespace IntegracoesDeDados.Models.SAFTAO.Payments
{
    public class PaymentDocumentStatus
    {
        private string _PaymentStatus="N";
        private string _PaymentStatusDate;
        private string _Reason;
        private string _SourceID;
        private string _SourcePayment="P";
        public string PaymentStatus
        {
            get
            {
                return _PaymentStatus;
            }
            set
            {
                _PaymentStatus = value;
            }
        }

        public string PaymentStatusDate
        {
            get
            {
                return _PaymentStatusDate;
            }
            set
            {
                _PaymentStatusDate = value;
            }
        }

        public string Reason
        {
            get
            {
                return _Reason;
            }
            set
            {
                _Reason = value;
            }
        }

        public string SourceID
        {
            get
            {
                return _SourceID;
            }
            set
            {
                _SourceID = value;
            }
        }

        public string SourcePayment
        {
            get
            {
                return _SourcePayment;
            }
            set
            {
                _SourcePayment = value;
            }
        }

        public PaymentDocumentStatus() { }

        public PaymentDocumentStatus(DODocumento documento) 
        {
            // Uses the document date, not its creation date, and formats it with time; a missing
            // date becomes DateTime's default.
            this._PaymentStatusDate = SAFT.FormatDateTime(documento.Data.GetValueOrDefault());
            this._SourceID = "O"+documento.refOperador.ToString();
        }

    }
}
