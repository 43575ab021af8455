/*
 * Builds one payment (receipt) record from a business document. The constructor adds a
 * PaymentMethod for each payment entry of the document and a PaymentLine for each line that
 * settles another document. It takes at most one withholding-tax block from the withholding lines
 * and builds PaymentDocumentStatus and PaymentDocumentTotals from the same document. The payment
 * type starts as "RC" and becomes "RG" when any settled document is itself a receipt.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SIGE.Business.Data;
using IntegracoesDeDados.Logica.SAFT;

namespace IntegracoesDeDados.Models.SAFTAO.Payments
{
    public class Payment
    {
        private string _PaymentRefNo;
        private string _Period;
        private string _TransactioID;
        private string _TransactionDate;
        private string _Description;
        private string _SystemID;
        private PaymentDocumentStatus _DocumentStatus;
        private List<PaymentMethod> _PaymentMethodList;
        private string _SourceID;
        private string _SystemEntryDate;
        private string _CustomerID;
        private List<PaymentLine> _LineList;
        private PaymentDocumentTotals _DocumentTotals;
        /// <summary>
        /// Default for every payment; the document constructor switches it to "RG" and never back.
        /// </summary>
        private string _PaymentType = "RC";
        private PaymentWithholdingTax _WithholdingTax;
        public string PaymentRefNo
        {
            get
            {
                return _PaymentRefNo;
            }
            set
            {
                _PaymentRefNo = value;
            }
        }

        public string Period
        {
            get
            {
                return _Period;
            }
            set
            {
                _Period = value;
            }
        }

        public string TransactioID
        {
            get
            {
                return _TransactioID;
            }
            set
            {
                _TransactioID = value;
            }
        }

        public string TransactionDate
        {
            get
            {
                return _TransactionDate;
            }
            set
            {
                _TransactionDate = value;
            }
        }

        public string PaymentType
        {
            get
            {
                return _PaymentType;
            }
            set
            {
                _PaymentType = value;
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

        public string SystemID
        {
            get
            {
                return _SystemID;
            }
            set
            {
                _SystemID = value;
            }
        }

        public PaymentDocumentStatus DocumentStatus
        {
            get
            {
                return _DocumentStatus;
            }
            set
            {
                _DocumentStatus = value;
            }
        }
        /// <summary>
        /// Serialized as repeated PaymentMethod elements directly under the payment, with no
        /// wrapping list element.
        /// </summary>
        [XmlElement]
        public List<PaymentMethod> PaymentMethod 
        {
            get
            {
                return _PaymentMethodList;
            }
            set
            {
                _PaymentMethodList = value;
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

        public string SystemEntryDate
        {
            get
            {
                return _SystemEntryDate;
            }
            set
            {
                _SystemEntryDate = value;
            }
        }

        public string CustomerID
        {
            get
            {
                return _CustomerID;
            }
            set
            {
                _CustomerID = value;
            }
        }
        /// <summary>
        /// Serialized as repeated Line elements directly under the payment, with no wrapping list
        /// element.
        /// </summary>
        [XmlElement]
        public List<PaymentLine> Line
        {
            get
            {
                return _LineList;
            }
            set
            {
                _LineList = value;
            }
        }

        public PaymentDocumentTotals DocumentTotals
        {
            get
            {
                return _DocumentTotals;
            }
            set
            {
                _DocumentTotals = value;
            }
        }

        public PaymentWithholdingTax WithholdingTax
        {
            get
            {
                return _WithholdingTax;
            }
            set
            {
                _WithholdingTax = value;
            }
        }

        public Payment() { }

        /// <summary>
        /// Period, TransactioID and SystemID are not set here and stay null unless assigned later.
        /// </summary>
        public Payment(SAFT saft, DODocumento documento) 
        {
            // Both lists exist before the loops below add to them, so a document with no payments
            // or lines still yields empty lists rather than null.
            _PaymentMethodList = new List<PaymentMethod>();
            _LineList = new List<PaymentLine>();
            this._PaymentRefNo = documento.InvoiceNoToPrint();
            // The transaction date is the document date without time; a missing date is formatted
            // as DateTime's default.
            this._TransactionDate = SAFT.FormatDate(documento.Data.GetValueOrDefault());
            this._DocumentStatus = new PaymentDocumentStatus(documento);
            this.Description = documento.Descricao;
             // Set by the first withholding line taken, so any later withholding lines are
             // skipped.
             bool retencao=false;
            // Counts only lines that become PaymentLine. For lines typed DOCUMENTO, RETENCAO,
            // DOCUMENTO, the two payment lines are numbered 1 and 2.
            int line = 1;
            foreach (var item in documento.DocumentoPagamentosDocumentos)
            {
                PaymentMethod newPayment = new PaymentMethod(item);
                this._PaymentMethodList.Add(newPayment);
            } 
            
            // Same "O" plus operator reference as PaymentDocumentStatus.SourceID, so both IDs name
            // the same operator.
            this._SourceID ="O" + documento.refOperador.ToString();
            // Unlike the transaction date, the entry date comes from the creation date and keeps
            // the time.
            this._SystemEntryDate = SAFT.FormatDateTime(documento.DataCriacao.GetValueOrDefault());
            // The customer ID is resolved through the SAFT instance from the document's tax
            // number, user, third party, name and address parts.
            this._CustomerID = saft.Instance.GetConsumerID(documento.NIF, documento.refUtilizador, documento.refTerceiro, documento.Nome, documento.GetMoradaOnly(), documento.GetLocalidadeOnly(), documento.GetCodigoPostalOnly(), documento.GetCodigoPostalExtencaoOnly());
            this._DocumentTotals = new PaymentDocumentTotals(documento);



            foreach (var item in documento.DocumentoLinhaDocumentos)
            {
                // Only lines that point to another document become payment lines; other line types
                // add nothing to the line list.
                if (item.Tipo == SIGE.Business.Enums.DocumentoLinhaTipos.DOCUMENTO)
                {
                    DODocumento doc = DODocumento.GetByID(item.RecRefDocumento.GetValueOrDefault());
                    // One settled document of either receipt type is enough to mark the whole
                    // payment "RG", whatever the other lines settle.
                    if( doc != null && ( doc.TipoDocumentoTipo == SIGE.Business.Enums.TiposDocumento.RECEBIMENTOELABORADO 
                                    || doc.TipoDocumentoTipo == SIGE.Business.Enums.TiposDocumento.RECEBIMENTORAPIDO))
                        PaymentType = "RG";
                    PaymentLine ln = new PaymentLine(item, line);
                    line++;
                    this._LineList.Add(ln);
                }
                else if (item.Tipo == SIGE.Business.Enums.DocumentoLinhaTipos.RETENCAO  && item.RetencaoFonte!=null && !retencao)
                {
                    DODocumento doc = DODocumento.GetByID(item.RecRefDocumento.GetValueOrDefault());
                    
                    if (this.WithholdingTax == null)
                        this.WithholdingTax = new PaymentWithholdingTax();
                    retencao = true;
                    PaymentWithholdingTax withtax = new PaymentWithholdingTax();
                    // The amount is the absolute unit price, so a line priced -65 gives "65.00".
                    withtax.WithholdingTaxAmount = SAFT.Format(Math.Abs(item.PrecoUnitario.GetValueOrDefault()), "0.00");
                    withtax.WithholdingTaxDescription = item.RetencaoFonte.Nome;
                    // The type is the name of the TipoDeRetencao member equal to the source's
                    // Tipo. Enum.GetName returns null when no member matches.
                    withtax.WithholdingTaxType =  Enum.GetName(typeof(SIGE.Business.Enums.TipoDeRetencao),item.RetencaoFonte.Tipo);
                    this.WithholdingTax = withtax; 
                }
            }
            // The totals read the document's lines themselves; they do not sum the PaymentLine
            // objects built above.
            this._DocumentTotals = new PaymentDocumentTotals(documento); 
        }

  
    }

    
}
