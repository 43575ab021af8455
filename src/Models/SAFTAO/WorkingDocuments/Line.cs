/*
 * Turns one document line into a working-document line for the SAF-T output. The constructor
 * copies description, product, price, quantity and date, and splits the amount into debit and
 * credit through GetValorDebito and GetValorCredito. It fills the tax block and exemption reason
 * when a product is found and adds an order reference when the line points to another document.
 * The internal decimal amounts are kept so that WorkingDocuments can total them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using IntegracoesDeDados.Logica.SAFT;
using SIGE.Business.Data;

namespace IntegracoesDeDados.Models.SAFTAO.WorkingDocuments
{
    [XmlType("IntegracoesDeDados.Models.SAFTAO.WorkingDocuments.Line")]
    [XmlRoot("Line")]
    public class Line
    {

       
        public int LineNumber { get; set; }
        [XmlElement]
        public List<OrderReference> OrderReferences { get; set; }
        public string ProductCode { get; set; }
        public string ProductDescription { get; set; }
        public string Quantity { get; set; }
        public string UnitOfMeasure { get; set; }
        public decimal UnitPrice { get; set; }
        public string TaxPointDate { get; set; }
        public List<WDReference> References { get; set; }
        public string Description { get; set; }

        public string DebitAmount { get; set; }
        public string CreditAmount { get; set; }
        /// <summary>
        /// Internal, so not written by XmlSerializer; WorkingDocuments.GerarFile sums these numbers
        /// for its totals.
        /// </summary>
        internal decimal ValorACredito { get; set; }
        internal decimal ValorADebito { get; set; }
        public Tax Tax { get; set; }
        public string TaxExemptionReason { get; set; }
        public string TaxExemptionCode { get; set; }
        public string SettlementAmount { get; set; }
        public Line() { }
        public Line(SAFT saft, DODocumentoLinha dl, int lineNumber)
        {
            // Created before the product check, so a line without a product still has an empty tax
            // block.
            this.Tax = new Tax();
            this.LineNumber = lineNumber;
            this.Description = dl.Descricao;
            var product = saft.GetSaftProduct(dl);
            if (product != null)
            {
                this.ProductCode = product.Codigo;
                this.ProductDescription = product.Descricao;
            }
            // The price is stored as an absolute value; its sign is used only to choose the debit
            // and credit branch below.
            this.UnitPrice = Math.Abs(dl.SAFTPrecoSemIva);
            this.TaxPointDate = SAFT.FormatDate(dl.Documento.Data.GetValueOrDefault());
            this.Quantity = SAFT.Format(dl.Quant.GetValueOrDefault(), 2);
           
            // A negative price swaps the two sides. GetValorDebito always returns 0, so only
            // FACTURAVENDA lines get a non-zero amount: TotalSemIva 100 with a positive price
            // gives a credit of 100.00, and -100 with a negative price gives a debit of 100.00.
            if (dl.SAFTPrecoSemIva < 0)
            {
                ValorACredito =Math.Abs( SAFT.Round(GetValorDebito(dl),2));
                ValorADebito = Math.Abs(SAFT.Round(GetValorCredito(dl), 2));
            }
            else
            {
                ValorADebito = Math.Abs(SAFT.Round(GetValorDebito(dl), 2));
                ValorACredito = Math.Abs(SAFT.Round(GetValorCredito(dl),2));
            }
             
           
            // Zero amounts are left out, but when both are zero a zero credit is written, so every
            // line carries at least one amount.
            if (this.ValorADebito != 0)
                this.DebitAmount = SAFT.FormatWhitoutRound( this.ValorADebito);
            if (this.ValorACredito != 0)
                this.CreditAmount = SAFT.FormatWhitoutRound(this.ValorACredito);
            if (this.ValorADebito == 0 && this.ValorACredito == 0)
                this.CreditAmount = SAFT.FormatWhitoutRound(0);
            // The settlement amount is the line's discount total, formatted to two decimals.
            this.SettlementAmount =  SAFT.Format(dl.Totais.TotalDesconto, "0.00");
            this.UnitOfMeasure = "Unidades";
            if (product != null)
            {
                this.Tax.TaxCode =TaxTableEntry.GetTipoIva(dl.IvaTipoCodigo.GetValueOrDefault());
                this.Tax.TaxCountryRegion = "AO";
                // The rate is multiplied by 100 and truncated to an integer, so 0.14 gives "14"
                // and 0.145 also gives "14".
                this.Tax.TaxPercentage = ((int)(dl.IvaTaxa * 100)).ToString();

                // Only zero-rate lines keep an exemption reason. It comes from the line first, and
                // from the SAFT VAT list matched on rate and exemption code when the line has
                // none.
                if (dl.IvaTaxa == 0)//se iva ==0 then
                {
                    TaxExemptionReason = dl.MotivoIva;
                    TaxExemptionCode = dl.MotivoCodigoIva;

                    if (string.IsNullOrEmpty(TaxExemptionReason))
                    {
                        var c = saft.Ivas.Find((DOIva o) => o.Taxa == dl.IvaTaxa && o.MotivoCodigo == dl.MotivoCodigoIva);
                        if (c != null)
                            this.TaxExemptionReason = c.Motivo;
                    }
                }
                else
                    this.TaxExemptionReason = null;

                this.Tax.TaxType = "IVA";
            }
            // The order reference uses the referenced document's InvoiceNo, not InvoiceNoToPrint
            // as in the document number.
            if (dl.RecRefDocumento.HasValue)
            {
                var doc = DODocumento.GetByID((long)dl.RecRefDocumento);
                if (doc != null)
                {
                    this.OrderReferences = new List<OrderReference>();
                    this.OrderReferences.Add(new OrderReference()
                    {
                        OrderDate = SAFT.FormatDate(doc.Data.GetValueOrDefault()),
                        OriginatingON = doc.InvoiceNo
                    });
                }
            }
        }

        /// <summary>
        /// Every branch returns 0, so this never contributes a debit amount.
        /// </summary>
        private decimal GetValorDebito(DODocumentoLinha dl)
        {
            var documentCode = dl.Documento.TipoDocumentoTipo.GetValueOrDefault();
            switch (documentCode)
            {
                case SIGE.Business.Enums.TiposDocumento.BALCAO:
                case SIGE.Business.Enums.TiposDocumento.VENDAAODINHEIRO:
                case SIGE.Business.Enums.TiposDocumento.DEVOLUCAO:
                    return 0;
                case SIGE.Business.Enums.TiposDocumento.FACTURAVENDA:
                    return 0;
                case SIGE.Business.Enums.TiposDocumento.NOTADEBITO:
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Only invoice lines (FACTURAVENDA) return their total without VAT, with a missing total
        /// read as 0. Every other type returns 0.
        /// </summary>
        private decimal GetValorCredito(DODocumentoLinha dl)
        {
            var documentCode = dl.Documento.TipoDocumentoTipo.GetValueOrDefault();
            switch (documentCode)
            {
                case SIGE.Business.Enums.TiposDocumento.BALCAO:
                    return 0;
                case SIGE.Business.Enums.TiposDocumento.VENDAAODINHEIRO:
                    return 0;
                case SIGE.Business.Enums.TiposDocumento.FACTURAVENDA:
                    return dl.TotalSemIva.GetValueOrDefault();
                default:
                    return 0;
            }
        }
    }
    public class WDReference
    {
        public string Reference { get; set; }
        public string Reason { get; set; }
    }
}
