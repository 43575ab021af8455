/*
 * One payment entry of a receipt: its mechanism code, amount and date. The constructor maps the
 * entry's payment mode to a short code through GetPaymentMechanism. It formats the amount to two
 * decimals and the payment date without time.
 */
using System.Collections.Generic;
using SIGE.Business.Data;
using IntegracoesDeDados.Logica.SAFT;

namespace IntegracoesDeDados.Models.SAFTAO.Payments
{
    public class PaymentMethod
    {
        private string _PaymentMechanism;
        private string _PaymentAmount;
        private string _PaymentDate;

        public string PaymentMechanism
        {
            get
            {
                return _PaymentMechanism;
            }
            set
            {
                _PaymentMechanism = value;
            }
        }

        public string PaymentAmount
        {
            get 
            {
                return _PaymentAmount;
            }
            set 
            {
                _PaymentAmount = value;
            }
        }

        public string PaymentDate
        {
            get
            {
                return _PaymentDate;
            }
            set
            {
                _PaymentDate = value;
            }
        }

        public PaymentMethod() { }
        public PaymentMethod(DODocumentoPagamentos pagamento) 
        {
            this._PaymentMechanism = GetPaymentMechanism(pagamento);
            // The amount is formatted as stored, without the absolute value used for the line and
            // withholding amounts.
            this._PaymentAmount = SAFT.Format(pagamento.Total, "0.00");
            // A payment with no date gets DateTime's default value rather than failing.
            this._PaymentDate = SAFT.FormatDate(pagamento.DataPagamento.GetValueOrDefault());
        }


        /// <summary>
        /// Maps the payment mode to its code. Several modes share "TB", and any unlisted mode
        /// gives "OU".
        /// </summary>
        private string GetPaymentMechanism(DODocumentoPagamentos pagamento)
        {
            // Reads ModoPagamento.Tipo directly, so the payment must have a mode attached.
            switch (pagamento.ModoPagamento.Tipo)
            {
                case SIGE.Business.Enums.ModoPagamentoTipos.MCDINHEIRO:
                    return "NU"; // Numerário
                case SIGE.Business.Enums.ModoPagamentoTipos.MCCHEQUE:
                    return "CH"; // Cheque
                case SIGE.Business.Enums.ModoPagamentoTipos.MBTRANSFERENCIA:
                    return "TB"; // Transferência bancária
                case SIGE.Business.Enums.ModoPagamentoTipos.MBDIRECTA:
                    return "TB"; // Transferência bancária
                case SIGE.Business.Enums.ModoPagamentoTipos.MBMULTIBANCO:
                    return "MB";
                case SIGE.Business.Enums.ModoPagamentoTipos.MBVISA:
                    return "CC"; // Credit card
                case SIGE.Business.Enums.ModoPagamentoTipos.MBINTERNET:
                    // Internet payments are reported as bank transfers, like the two transfer
                    // modes above.
                    return "TB";
                default:
                    return "OU"; // Other payment instruments
            }
        }
        
    }
}
