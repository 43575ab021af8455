/*
 * Builds the Payments section of a SAFT export from the documents of a SAFT object. GerarFile
 * keeps only PagamentoClienteInterno documents that have a Terceiro or Utilizador. It requires
 * their numbers to run without gaps within each series and wraps each one in a Payment. It then
 * sums the credit and debit lines of payments whose status is not "A" into formatted totals.
 * GerarFile needs the constructor that takes a SAFT, and progress handlers attach through a static
 * event shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using IntegracoesDeDados.Logica.SAFT;
using SIGE.Business.Data;
using SIGE.Business.Enums;

namespace IntegracoesDeDados.Models.SAFTAO.Payments
{
    public class Payments
    {
        /// <summary>
        /// Static, so handlers added through OnNewLine are shared by every Payments instance and
        /// stay attached until removed.
        /// </summary>
        private static _OnNewLine _onNewLine;

        private static void RaiseNewLine(int line, int total, String details)
        {
            if (_onNewLine != null) _onNewLine(line, total, details);
        }


        public static event _OnNewLine OnNewLine
        {
            add { _onNewLine += value; }
            remove { _onNewLine -= value; }
        }


        private IntegracoesDeDados.Logica.SAFT.SAFT Saft; 

		private string _NumberOfEntries;
		private string _TotalDebit;
		private string _TotalCredit;
        private List<Payment> _Payments;

		public Payments(IntegracoesDeDados.Logica.SAFT.SAFT saft)
		{
			this._NumberOfEntries = "0";
            this._TotalDebit = "";
            this._TotalCredit = "";
            this._Payments = new List<Payment>();
            this.Saft = saft;
        }
		
		/// <summary>
		/// Leaves Saft and the payment list null, so calling GerarFile on an instance built this
		/// way fails on the first dereference.
		/// </summary>
		public Payments() 
		{
		}

		public string NumberOfEntries
		{
			get {	return this._NumberOfEntries;}
			set {this._NumberOfEntries	= value; }
		}

		public string TotalDebit
		{
			get { return this._TotalDebit; }
			set { this._TotalDebit	= value; }
		}

		public string TotalCredit
		{
			get { return this._TotalCredit; }
			set { this._TotalCredit	= value; }
		}

		[XmlElement("Payment")]
		public List<Payment> Payment
		{
			get	{return this._Payments;}
			set
			{
                if ( this._Payments != value )
				    this._Payments = value;
			}
        }

        public bool GerarFile()
        {
            Payment payment;
            long refTipoDocumentoSerie = 0;
            int numero = 0;
            int numeroReal = 0;

            Decimal somaCrit = 0; Decimal somaDeb = 0; //Totais de crit e deb

            foreach (DODocumento docCobranca in this.Saft.Payments)
            {
                if (docCobranca.TipoDocumentoTipo != TiposDocumento.PagamentoClienteInterno) 
                    continue;


                if (docCobranca.Terceiro != null || docCobranca.Utilizador != null)
                {
                    // The first document, or a change of series, resets numero to Num minus 1 so
                    // that the check below passes for it; for example, Num 5 sets numero to 4.
                    // Only neighbouring documents are compared, so returning to an earlier series
                    // starts its numbering afresh.
                    if (refTipoDocumentoSerie == 0 || refTipoDocumentoSerie != docCobranca.refTipoDocumentoSerie)
                    {
                        refTipoDocumentoSerie = docCobranca.refTipoDocumentoSerie.GetValueOrDefault();
                        numero = docCobranca.Num.GetValueOrDefault() - 1;
                    }

                    // Within a series each Num must be the previous one plus 1. For example,
                    // numbers 4, 5 and 7 return false at 7, and the payments already added stay in
                    // the list with the totals left unset.
                    if (refTipoDocumentoSerie == docCobranca.refTipoDocumentoSerie &&
                        numero + 1 != docCobranca.Num)
                    { return false; }

                    payment = new Payment(Saft, docCobranca);
                    _Payments.Add(payment);

                    numeroReal++;
                    numero = docCobranca.Num.GetValueOrDefault();
                }
                // Recomputed on every pass, so the last value is the count of payments added; with
                // none added it keeps the "0" set in the constructor.
                NumberOfEntries = numeroReal.ToString();
            }

            // Payments with status "A" are left out of both totals; none of their lines are
            // summed.
            for (int i = 0; i < _Payments.Count; i++)
            {
                if (_Payments[i].DocumentStatus.PaymentStatus != "A")
                {
                    for (int j = 0; j < _Payments[i].Line.Count; j++)
                    {
                        somaCrit += _Payments[i].Line[j].Credit;
                        somaDeb += _Payments[i].Line[j].Debit;
                    }
                }
            }

            // Totals are stored as strings built by SAFT.Format with the "0.00" pattern; with no
            // qualifying lines both sums stay zero.
            TotalCredit = SAFT.Format(somaCrit, "0.00");
            TotalDebit = SAFT.Format(somaDeb, "0.00");


            return true;

        }

        /// <summary>
        /// Progress callback signature taking the current line, the total and a details string.
        /// </summary>
        public delegate void _OnNewLine(int line, int total, string details);

    }

}
