/*
 * Turns one document line into a serialisable line entry. The constructor resolves the product
 * through SAFT and derives credit and debit values from the document type and the sign of the
 * price. It then formats the amounts and fills the tax block and exemption reason when a product
 * was found. It also adds an order reference when the line points to another document.
 * XmlSerializer skips the internal ValorACredito and ValorADebito, but WorkingDocuments adds them
 * up for its totals.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using IntegracoesDeDados.Logica.SAFT;
using SIGE.Business.Data;
using SIGE.Business.Enums;

namespace IntegracoesDeDados.Models.SAFTPT.WorkingDocuments
{
    [XmlType("IntegracoesDeDados.Models.SAFTPT.WorkingDocuments.Line")]
    [XmlRoot("Line")]
    public class Line
    {
        internal decimal ValorACredito { get; set; }
        internal decimal ValorADebito { get; set; }

        public Line()
        {
        }

        public Line(SAFT saft, DODocumentoLinha dl, int lineNumber)
        {
            this.Tax = new Tax();
            this.LineNumber = lineNumber;
            this.Description = dl.Descricao;
            // A null product leaves ProductCode, ProductDescription and the Tax fields unset.
            Produto produto = saft.GetSaftProduct(dl);
            if (produto != null)
            {
                this.ProductCode = produto.Codigo;
                this.ProductDescription = produto.Descricao;
            }
            // UnitPrice is always positive; the sign of SAFTPrecoSemIva only decides which side
            // gets the amount below.
            this.UnitPrice = Math.Abs(dl.SAFTPrecoSemIva);
            this.TaxPointDate = SAFT.FormatDate(dl.Documento.Data.GetValueOrDefault());
            this.Quantity = SAFT.Format(dl.Quant.GetValueOrDefault(),2);
            // A negative price swaps the sides. For a type-38 document with TotalSemIva of -10,
            // the credit value becomes 0 and the debit value 10.
            if (dl.SAFTPrecoSemIva < 0)
            {
                this.ValorACredito = Math.Abs(SAFT.Round(GetValorDebito(dl), 2));
                this.ValorADebito = Math.Abs(SAFT.Round(GetValorCredito(dl), 2));
            }
            else
            {
                this.ValorADebito = Math.Abs(SAFT.Round(GetValorDebito(dl), 2));
                this.ValorACredito = Math.Abs(SAFT.Round(GetValorCredito(dl), 2));
            }

            // A zero side stays null, which XmlSerializer omits, so usually only one of
            // DebitAmount and CreditAmount appears.
            if(ValorADebito != 0) this.DebitAmount = SAFT.FormatWhitoutRound(this.ValorADebito);
            if (ValorACredito != 0) this.CreditAmount = SAFT.FormatWhitoutRound(this.ValorACredito);
            // Regra: Se ambos os campos estão a zero, então representar a zero o valor de crédito.
            if (ValorADebito == 0 && ValorACredito ==0) this.CreditAmount = SAFT.FormatWhitoutRound(0);
            this.SettlementAmount = SAFT.Format(dl.Totais.TotalDesconto,"0.00");
            this.UnitOfMeasure = "Unidades";

            if (produto != null)
            {
                this.Tax.TaxCode = TaxTableEntry.GetTipoIva(dl.IvaTipoCodigo.GetValueOrDefault());
                this.Tax.TaxCountryRegion = "PT";
                // The rate is scaled and truncated to a whole number, e.g. 0.23 gives "23" and
                // 0.065 gives "6".
                this.Tax.TaxPercentage = ((int)(dl.IvaTaxa * 100).Value).ToString();
                if (dl.IvaTaxa == 0)
                {
                    this.TaxExemptionReason = dl.MotivoIva;
                    this.TaxExemptionCode = dl.MotivoCodigoIva;

                    // When the line carries no reason text, the first IVA with the same zero rate
                    // and reason code supplies it. If none matches, the reason stays as read from
                    // the line.
                    if (String.IsNullOrEmpty(TaxExemptionReason))
                    {
                        DOIva iva = saft.Ivas.Find(o => o.Taxa == dl.IvaTaxa && o.MotivoCodigo == dl.MotivoCodigoIva);
                        if (iva != null) this.TaxExemptionReason = iva.Motivo;
                    }
                }
                else
                    this.TaxExemptionReason = null;
                this.Tax.TaxType = "IVA";
            }

            if (dl.RecRefDocumento != null)
            {
                // The referenced document is loaded by ID; if it is not found, OrderReferences
                // stays null and is left out of the output.
                DODocumento doc = DODocumento.GetByID(dl.RecRefDocumento.GetValueOrDefault());
                if (doc != null)
                {
                    this.OrderReferences = new List<OrderReference>();
                    this.OrderReferences.Add(new OrderReference() { OrderDate = SAFT.FormatDate(doc.Data.GetValueOrDefault()), OriginatingON = doc.InvoiceNo });
                }
            }
        }


        public int LineNumber { get; set; }

        [XmlElement]
        public List<OrderReference> OrderReferences { get; set; }

        public String ProductCode { get; set; }

        public String ProductDescription { get; set; }

        public String Quantity { get; set; }

        public String UnitOfMeasure { get; set; }

        public decimal UnitPrice { get; set; }

        public String TaxPointDate { get; set; }

        public List<WDReference> References { get; set; }

        public String Description { get; set; }

        public List<ProductSerialNumber> ProductSerialNumber { get; set; }

        public String DebitAmount { get; set; }

        public String CreditAmount { get; set; }

        public Tax Tax { get; set; }

        public String TaxExemptionReason { get; set; }

        public String TaxExemptionCode { get; set; }

        public String SettlementAmount { get; set; }
        
        /// <summary>
        /// Always returns 0, so a line's debit value only comes from a negative price swapping in
        /// the credit amount.
        /// </summary>
        private decimal GetValorDebito(DODocumentoLinha dl)
        {
            return 0;
        }

        /// <summary>
        /// Only document type 38 yields a value, its TotalSemIva (0 when null); every other type
        /// gives 0, which leaves both sides at zero.
        /// </summary>
        private decimal GetValorCredito(DODocumentoLinha dl)
        {
            switch (dl.Documento.TipoDocumentoTipo.GetValueOrDefault())
            {
                case (TiposDocumento)38:
                    return dl.TotalSemIva.GetValueOrDefault();
            }
            return 0;
        }
    }
}
