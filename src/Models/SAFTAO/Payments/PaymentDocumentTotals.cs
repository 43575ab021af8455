/*
 * Computes a payment's totals from its document. The tax payable is the sum of the absolute VAT of
 * the lines that refer to an existing document. Gross and net are then derived from the document
 * total and its withheld amount, all formatted to two decimals. Settlement and Currency are not
 * filled by either constructor.
 */
using System;
using System.Collections.Generic;
using SIGE.Business.Data;
using IntegracoesDeDados.Logica.SAFT;

namespace IntegracoesDeDados.Models.SAFTAO.Payments
{
    public class PaymentDocumentTotals
    {
        private string _TaxPayable;
        private string _NetTotal;
        private string _GrossTotal;
        private DocumentTotalsSettlement _Settlement;
        private DocumentTotalsCurrency _Currency;



        public string TaxPayable
        {
            get
            {
                return _TaxPayable;
            }
            set
            {
                _TaxPayable = value;
            }
        }

        public string NetTotal
        {
            get
            {
                return _NetTotal;
            }
            set
            {
                _NetTotal = value;
            }
        }

        public string GrossTotal
        {
            get
            {
                return _GrossTotal;
            }
            set
            {
                _GrossTotal = value;
            }
        }

        public DocumentTotalsSettlement Settlement
        {
            get
            {
                return _Settlement;
            }
            set
            {
                _Settlement = value;
            }
        }

        public DocumentTotalsCurrency Currency
        {
            get
            {
                return _Currency;
            }
            set
            {
                _Currency = value;
            }
        }

        public PaymentDocumentTotals() { }
        public PaymentDocumentTotals(DODocumento documento) 
        {
            decimal totalIva=0;
            
            // A line counts only when RecRefDocumento resolves to a document through
            // DODocumento.GetByID. Absolute values are added, so line VAT of -80 and 60 gives 140.
            foreach (var item in documento.DocumentoLinhaDocumentos)
            {
                DODocumento docorigi= DODocumento.GetByID(item.RecRefDocumento.GetValueOrDefault());
                if (docorigi != null )
                {
                        totalIva += Math.Abs(item.Totais.TotalIva);
                }
                
            }

            // Gross is the total plus the absolute withheld amount, and net is gross less the tax.
            // For example, 935.00 plus 65.00 gives 1000.00 gross, and with 140.00 of tax 860.00
            // net.
            this._NetTotal = SAFT.Format(documento.Total.GetValueOrDefault() + Math.Abs(documento.GetTotalValorRetido()) - totalIva, "0.00");
            this._GrossTotal = SAFT.Format(documento.Total.GetValueOrDefault() + Math.Abs(documento.GetTotalValorRetido()), "0.00");

            // Formatted from the same sum that is subtracted from gross above, so net plus tax
            // payable equals gross before rounding.
            this.TaxPayable = SAFT.Format(totalIva, "0.00");
        }

    }
}
