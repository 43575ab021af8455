/*
 * Holds one withholding-tax entry of a payment as three strings behind plain properties. The
 * amount is text rather than a number, so it must be formatted before it is assigned.
 */
using System.Xml.Serialization;

namespace IntegracoesDeDados.Models.SAFTAO.Payments
{
    public class PaymentWithholdingTax
    {

        private string _WithholdingTaxType;

        private string _WithholdingTaxDescription;

        private string _WithholdingTaxAmount;
		
		public string WithholdingTaxType
		{
			get {	return this._WithholdingTaxType;}
			set {	this._WithholdingTaxType = value;}
		}

		public string WithholdingTaxDescription
		{
			get {	return this._WithholdingTaxDescription;}
			set {	this._WithholdingTaxDescription = value;}
		}

		public string WithholdingTaxAmount
		{
			get {	return this._WithholdingTaxAmount;}
			set {	this._WithholdingTaxAmount = value;}
        }
    }

}
