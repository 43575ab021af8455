/*
 * Builds one SAF-T (Angola) document line from a stored document line, for XML serialization. The
 * constructor looks the product up through the SAFT object and turns the line's net total into a
 * debit or a credit amount, chosen by document type and the sign of the unit price. It then fills
 * the tax block and exemption data, and links a reversed document through References and, for
 * credit notes, OrderReferences. The unformatted amounts stay in two internal fields that
 * SalesInvoices sums into its totals.
 */
using IntegracoesDeDados.Logica.SAFT;
using SIGE.Business.Data;
using System.Collections.Generic;
using SIGE.Business.Enums;
using System;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Models.SAFTAO
{
    public class Line
    {
        private string _LineNumber; private string _ProductCode; private string _ProductDescription; private string _Quantity; private string _UnitOfMeasure; private decimal _UnitPrice; private string _TaxPointDate; private string _Description;
        private string _DebitAmount; private string _CreditAmount; private Tax _Tax; private string _TaxExemptionReason; private string _TaxExemptionCode; private string _SettlementAmount;

        /// <summary>
        /// Rounded, non-negative amounts of this line; as internal fields XmlSerializer does not
        /// write them, and SalesInvoices adds them to TotalDebit and TotalCredit.
        /// </summary>
        internal decimal valorADebito;
        internal decimal valorACredito;

        public Line() { Init(); }

        private void Init()
        {
            _LineNumber = "";
            _ProductCode = ""; _ProductDescription = ""; _Quantity = ""; _UnitOfMeasure = ""; _UnitPrice = 0;
            _TaxPointDate = ""; _Description = ""; _Tax = new Tax(); _SettlementAmount = "";
        }

        /// <summary>
        /// This constructor does not call Init, so when no product is found ProductCode and
        /// ProductDescription stay null and the tax block keeps the empty values from Tax's
        /// constructor.
        /// </summary>
        public Line(SAFT saft, DODocumentoLinha dl, int linha)
        {
            _Tax = new Tax();
            _LineNumber = linha.ToString();

            var prod = saft.GetSaftProduct(dl);
            if (prod != null)
            {
                _ProductCode = prod.Codigo;
                _ProductDescription = prod.Descricao;
            }
            // Quantity falls back to 0 when the line has none; UnitPrice is stored as an absolute
            // value, and the sign is handled by the debit/credit choice below.
            _Quantity = SAFT.Format(dl.Quant ?? 0, 2);
            this._UnitPrice = Math.Abs(dl.SAFTPrecoSemIva);
            _TaxPointDate = SAFT.FormatDate(dl.Documento.Data.GetValueOrDefault());
            _Description = dl.Descricao;

            // A negative net unit price swaps the sides. Example: a FaturaRecibo line with
            // TotalSemIva -50 and a negative price gets -50 from GetValorCredito, so valorADebito
            // is 50 and valorACredito 0. The same type with TotalSemIva 100 and a positive price
            // gives valorACredito 100.
            if (dl.SAFTPrecoSemIva < 0)
            {
                valorACredito = Math.Abs(SAFT.Round(GetValorDebito(dl), 2));
                valorADebito = Math.Abs(SAFT.Round(GetValorCredito(dl), 2));
            }
            else
            {
                valorADebito = Math.Abs(SAFT.Round(GetValorDebito(dl), 2));
                valorACredito = Math.Abs(SAFT.Round(GetValorCredito(dl), 2));
            }

            // Only non-zero sides are formatted, so the other amount string stays null and is left
            // out of the XML.
            if (valorADebito != 0)
                _DebitAmount = SAFT.FormatWhitoutRound(valorADebito);
            if (valorACredito != 0)
                _CreditAmount = SAFT.FormatWhitoutRound(valorACredito);

            // When both sides are zero, the line still gets a zero CreditAmount so it carries one
            // amount.
            if (valorADebito == 0 && valorACredito == 0)
                _CreditAmount = SAFT.FormatWhitoutRound(0);

            _UnitOfMeasure = "Unidades";

            if (prod != null)
            {
                // The code comes from TaxTableEntry.GetTipoIva, the same mapping the tax table
                // uses.
                _Tax.TaxCode = TaxTableEntry.GetTipoIva(dl.IvaTipoCodigo.GetValueOrDefault());
                _Tax.TaxCountryRegion = "AO";
                // The rate times 100 is truncated to an int: IvaTaxa 0.14 gives "14", and 0.145
                // also gives "14". IvaTaxa must have a value here.
                _Tax.TaxPercentage = ((int)(dl.IvaTaxa * 100).Value).ToString();
                // A zero rate is treated as exempt. An empty reason is looked up in saft.Ivas by
                // the same rate and exemption code. Non-zero rates clear the reason.
                if (dl.IvaTaxa == 0)
                {
                    _TaxExemptionReason = dl.MotivoIva;
                    _TaxExemptionCode = dl.MotivoCodigoIva;

                    if (String.IsNullOrEmpty(_TaxExemptionReason))
                    {
                        DOIva iva = saft.Ivas.Find(o => o.Taxa == dl.IvaTaxa && o.MotivoCodigo == dl.MotivoCodigoIva);
                        if (iva != null)
                            _TaxExemptionReason = iva.Motivo;
                    }
                }
                else
                    _TaxExemptionReason = null;

                _Tax.TaxType = "IVA";
            }

            _SettlementAmount = SAFT.Format(dl.Totais.TotalDesconto, "0.00");

            // When the reversed document is set but not found, no references are added.
            if (dl.Documento.refDocumentoExtorno > 0)
            {
                var doc = DODocumento.GetByID(dl.Documento.refDocumentoExtorno.Value);
                if (doc != null)
                {
                    References = new References();
                    References.Reference = doc.InvoiceNoToPrint();
                }
                // A credit note whose reversed document is found also gets an order reference.
                if (doc != null && (dl.Documento.TipoDocumentoTipo ?? 0) == TiposDocumento.NotaCredito)
                {
                    OrderReferences = new List<OrderReference>();
                    // OrderDate takes the current document's date, not the reversed document's.
                    OrderReferences.Add(new OrderReference()
                    {
                        OriginatingON = doc.SiglaNum(),
                        OrderDate = SAFT.FormatDate(dl.Documento.Data.GetValueOrDefault()),
                    });
                }
            }
        }

        /// <summary>
        /// [XmlElement] writes each order reference as a repeated element directly inside the line,
        /// with no wrapping list element.
        /// </summary>
        [XmlElement()]
        public List<OrderReference> OrderReferences { get; set; }

        public string LineNumber
        {
            get { return _LineNumber; }
            set { _LineNumber = value; }
        }

        public string ProductCode
        {
            get { return _ProductCode; }
            set { _ProductCode = value; }
        }

        public string ProductDescription
        {
            get { return _ProductDescription; }
            set { _ProductDescription = value; }
        }

        public string Quantity
        {
            get { return _Quantity; }
            set { _Quantity = value; }
        }

        public string UnitOfMeasure
        {
            get { return _UnitOfMeasure; }
            set { _UnitOfMeasure = value; }
        }

        public decimal UnitPrice
        {
            get { return _UnitPrice; }
            set { _UnitPrice = value; }
        }

        public string TaxPointDate
        {
            get { return _TaxPointDate; }
            set { _TaxPointDate = value; }
        }

        public References References { get; set; }

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        public string DebitAmount
        {
            get { return _DebitAmount; }
            set { _DebitAmount = value; }
        }

        public string CreditAmount
        {
            get { return _CreditAmount; }
            set { _CreditAmount = value; }
        }

        public Tax Tax
        {
            get { return _Tax; }
            set { _Tax = value; }
        }

        public string TaxExemptionReason
        {
            set { _TaxExemptionReason = value; }
            get { return _TaxExemptionReason; }
        }

        public string TaxExemptionCode
        {
            set { _TaxExemptionCode = value; }
            get { return _TaxExemptionCode; }
        }

        public string SettlementAmount
        {
            get { return _SettlementAmount; }
            set { _SettlementAmount = value; }
        }

        /// <summary>
        /// Returns the net total for return and credit-note types and 0 for all other types. A null
        /// type is read as 0.
        /// </summary>
        private decimal GetValorDebito(DODocumentoLinha dl)
        {
            switch (dl.Documento.TipoDocumentoTipo ?? 0)
            {
                case TiposDocumento.FaturaDevExc:
                case TiposDocumento.Devolucao:
                case TiposDocumento.NotaCredito:
                    return dl.TotalSemIva ?? 0;
                case TiposDocumento.FaturaRecibo:
                case TiposDocumento.NotaDebito:
                case TiposDocumento.Encomenda:
                case TiposDocumento.GuiaTransporte:
                    break;
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Mirror of GetValorDebito for sales, quotation, order and transport types. No type
        /// returns a value from both methods, so a line has at most one non-zero side.
        /// </summary>
        private decimal GetValorCredito(DODocumentoLinha dl)
        {
            switch (dl.Documento.TipoDocumentoTipo ?? 0)
            {
                case TiposDocumento.Cotacao:
                case TiposDocumento.FaturaConsignacao:
                case TiposDocumento.FaturaRecibo:
                case TiposDocumento.NotaDebito:
                case TiposDocumento.GuiaTransporte:
                case TiposDocumento.Encomenda:
                    return dl.TotalSemIva ?? 0;
                case TiposDocumento.Devolucao:
                case TiposDocumento.NotaCredito:
                    break;
                default:
                    break;
            }
            return 0;
        }
    }
}
