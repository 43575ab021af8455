/*
 * Builds one sales document for the audit file from a DODocumento. The constructor copies the
 * document's number, dates and type, gets a customer ID through the SAFT instance, turns each
 * product line into a Line and sums all lines into DocumentTotals. Properties marked XmlIgnore and
 * ScriptIgnore are working fields left out of the serialized output. Several of them write through
 * to DocumentStatus or DocumentTotals, so those objects must exist first. The parameterless
 * constructor only blanks the strings and leaves DocumentStatus, DocumentTotals, Line and
 * SpecialRegimes null.
 */
using IntegracoesDeDados.Logica.SAFT;
using IntegracoesDeDados.Models.SAFTAO;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IntegracoesDeDados.Models.SAFTAO
{
    public class Invoice
    {
        #region properties
        /// <summary>
        /// Decimal values behind TotalComIva, TotalSemIva and TotalIva. The document constructor
        /// writes the formatted totals directly, so these stay 0 unless their setters are used.
        /// </summary>
        decimal _TotalComIva;
        decimal _TotalSemIva;
        decimal _TotalIva;
        
        string _InvoiceNo;
        DocumentStatus _DocumentStatus;
        string _Period;
        string _InvoiceDate;
        string _InvoiceType;
        string _SystemEntryDate;
        string _TransactionID;
        string _CustomerID;
        List<Line> _Line;
        DocumentTotals _DocumentTotals;
        long _Operador = 0;

        /// <summary>
        /// "0" marks a document without a hash; the constructor maps a null or empty hash to it.
        /// </summary>
        string _Hash = "0", _HashControl = "0";
        #endregion
        public Invoice()
        {
            Init();
        }

        public Invoice(IntegracoesDeDados.Logica.SAFT.SAFT saft, DODocumento d)
        {
            SpecialRegimes = new SpecialRegime();
            _Line = new List<Line>();
            _InvoiceNo = d.InvoiceNoToPrint();
            _DocumentTotals = new DocumentTotals();


            // Period is the month number without padding, so March gives "3"; a null date becomes
            // DateTime.MinValue and gives "1".
            _Period = d.Data.GetValueOrDefault().Month.ToString();
            _InvoiceDate = IntegracoesDeDados.Logica.SAFT.SAFT.FormatDate( d.Data.GetValueOrDefault());
            // The code is taken as GetTipoSAFT returns it and written to the field, so the
            // InvoiceType setter's number-to-code mapping is not applied.
            _InvoiceType = d.GetTipoSAFT();
            _SystemEntryDate = IntegracoesDeDados.Logica.SAFT.SAFT.FormatDateTime( d.DataCriacao.GetValueOrDefault());
            _CustomerID = saft.Instance.GetConsumerID(d.NIF, d.refUtilizador, d.refTerceiro, d.Nome,
                                                            d.GetMoradaOnly(), d.GetLocalidadeOnly(),
                                                            d.GetCodigoPostalOnly(), d.GetCodigoPostalExtencaoOnly());
            // With an empty hash both fields become "0"; otherwise HashControl is copied as
            // stored. Whenever the hash ends up as "0", the control is then replaced by "Não
            // certificado".
            _Hash = string.IsNullOrEmpty(d.Hash) ? "0" : d.Hash;
            _HashControl = string.IsNullOrEmpty(d.Hash) ? "0" : d.HashControl;

            if (_Hash == "0")
            {
                _HashControl = "Não certificado";
            }

            // DocumentStatus reads the same document and sets its own SourceID. Below, SourceID
            // uses GetValueOrDefault, so a null operator gives "O0" here but "O" in the status.
            _DocumentStatus = new DocumentStatus(d);
            Line l;

            int count = 1;
            SourceID = "O" + d.refOperador.GetValueOrDefault().ToString();
            var lines = d.DocumentoLinhaDocumentos.ToList();

            for (int i = 0; i < lines.Count; i++)
            {
                var p = lines[i];
                
                // Postage and other-tax lines are left out of the Line list. They still count in
                // the totals below, which sum every line.
                if (p.Tipo != DocumentoLinhaTipos.Portes &&
                    p.Tipo != DocumentoLinhaTipos.OutroImposto)
                {
                    // The parent link is set before Line is built, so that Line can
                    // read data from the document.
                    p.Documento = d;
                    l = new Line(saft, p, count++);
                    _Line.Add(l);
                }
            }


            // Each line's two net parts and two tax parts are rounded to 2 decimals before
            // summing, so gross is exactly net plus tax. For example, net parts 10.004 and 5.006
            // give 10.00 + 5.01 = 15.01.
            var t_totalsemiva = d.DocumentoLinhaDocumentos.Sum(p => Math.Round(p.Totais.Total1SemIva, 2)+ Math.Round(p.Totais.Total2SemIva,2));
            var t_totaliva = d.DocumentoLinhaDocumentos.Sum(p => Math.Round(p.Totais.Total1Iva,2)+ Math.Round(p.Totais.Total2Iva,2));

            _DocumentTotals.GrossTotal = IntegracoesDeDados.Logica.SAFT.SAFT.Format(t_totalsemiva + t_totaliva, "0.00");
            _DocumentTotals.NetTotal = IntegracoesDeDados.Logica.SAFT.SAFT.Format(t_totalsemiva, "0.00");
            _DocumentTotals.TaxPayable = IntegracoesDeDados.Logica.SAFT.SAFT.Format(t_totaliva, "0.00");

            // The settlement amount is whatever GetTotalDescontoFinaceiro returns, dated on the
            // document date; the Data property reads and writes this same date.
            _DocumentTotals.Settlement = new Settlement();
            _DocumentTotals.Settlement.SettlementAmount = d.GetTotalDescontoFinaceiro();
            _DocumentTotals.Settlement.SettlementDate = IntegracoesDeDados.Logica.SAFT.SAFT.FormatDate(d.Data.GetValueOrDefault());

        }
        
        void Init()
        {
            _InvoiceNo = "";
            _Period="";
            _InvoiceDate = "";
            _InvoiceType = "";
            _SystemEntryDate = "";
            _TransactionID = "";
            _CustomerID = "";
            
        }

        [System.Xml.Serialization.XmlIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public long DocumentoID
        {
            get;set;
        }
        [System.Xml.Serialization.XmlIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public long refDocumentoExtorno
        {
            get; set;
        }

        [System.Xml.Serialization.XmlIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public int Tipo
        {
            get; set;
        }

        /// <summary>
        /// Reads fall back to an empty string, but writes need DocumentTotals and its Settlement to
        /// be set; DataStatus and TipoStatus need DocumentStatus in the same way.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public string Data
        {
            get { if (_DocumentTotals != null && _DocumentTotals.Settlement != null) return _DocumentTotals.Settlement.SettlementDate; else return ""; }
            set { _DocumentTotals.Settlement.SettlementDate = value; }
        }


        [System.Xml.Serialization.XmlIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public string DataStatus
        {
            get { if (_DocumentStatus != null) return _DocumentStatus.InvoiceStatusDate; else return ""; }
            set { _DocumentStatus.InvoiceStatusDate = value; }
        }

        [System.Xml.Serialization.XmlIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public string TipoStatus
        {
            get { if (_DocumentStatus != null) return _DocumentStatus.InvoiceStatus; else return ""; }
            set { _DocumentStatus.InvoiceStatus = value; }
        }

        /// <summary>
        /// Keeps the operator number, the invoice SourceID and the status SourceID in step: setting
        /// 7 makes both SourceIDs "O7". DocumentStatus must exist before this setter runs.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public long Operador
        {
            get { return _Operador; }
            set 
            { 
                _Operador = value;
                SourceID = "O" + value.ToString();
                _DocumentStatus.SourceID = "O" + value.ToString();
            }
        }
        /// <summary>
        /// Each total setter stores the decimal and rewrites the matching DocumentTotals string
        /// with the "0.00" pattern, so DocumentTotals must exist first.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public decimal TotalComIva
        {
            get { return _TotalComIva; }
            set { _TotalComIva = value; _DocumentTotals.GrossTotal = IntegracoesDeDados.Logica.SAFT.SAFT.Format(_TotalComIva, "0.00"); }
        }
        [System.Xml.Serialization.XmlIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public decimal TotalSemIva
        {
            get { return _TotalSemIva; }
            set { _TotalSemIva = value; _DocumentTotals.NetTotal = IntegracoesDeDados.Logica.SAFT.SAFT.Format(_TotalSemIva, "0.00"); }
        }
        [System.Xml.Serialization.XmlIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public decimal TotalIva
        {
            get { return _TotalIva; }
            set { _TotalIva = value; _DocumentTotals.TaxPayable = IntegracoesDeDados.Logica.SAFT.SAFT.Format(_TotalIva, "0.00"); }
        }

        public string InvoiceNo
        {
            get { return _InvoiceNo; }
            set { _InvoiceNo = value; }
        }

        public DocumentStatus DocumentStatus
        {
            get { return _DocumentStatus; }
            set { _DocumentStatus = value; }
        }

        public string Hash
        {
            get { return _Hash; }
            set { _Hash = value; }
        }

        public string HashControl
        {
            get { return _HashControl; }
            set { _HashControl = value; }
        }


        public string Period
        {
            get { return _Period; }
            set { _Period = value; }
        }

        public string InvoiceDate
        {
            get { return _InvoiceDate; }
            set { _InvoiceDate = value; }
        }

        #region MyRegion
        /// <summary>
        /// The setter maps a numeric TiposDocumento value to a code, so reading it back gives the
        /// code, not the number that was set. Text that is not a number parses to 0 and is mapped
        /// like the value 0, and unlisted types give an empty string. NotaDevolucao and NotaCredito
        /// both become "NC".
        /// </summary>
        public string InvoiceType
        {
            get { return _InvoiceType; }
            set 
            {
                int n = 0;
                int.TryParse(value, out n);
                
                switch ((TiposDocumento)n)
                {
                    case TiposDocumento.NotaDebito:
                        _InvoiceType = "TD";
                        break;
                    case TiposDocumento.NotaDevolucao:
                        _InvoiceType = "NC";
                        break;
                    case TiposDocumento.VendaADinheiro:
                        _InvoiceType = "VD";
                        break;
                    case TiposDocumento.FaturaRecibo:
                        _InvoiceType = "FT";
                        break;
                    case TiposDocumento.FaturaSimplificada:
                        _InvoiceType = "FS";
                        break;
                    case TiposDocumento.RCRecibo:
                        _InvoiceType = "TV";
                        break;
                    case TiposDocumento.NotaCredito:
                        _InvoiceType = "NC";
                        break;
                    case TiposDocumento.NotaDebitoAR:
                        _InvoiceType = "ND";
                        break;
                    default:
                        _InvoiceType = "";
                        break;
                }
            }
        }


        #endregion

        public SpecialRegime SpecialRegimes { get; set; }

        public string SourceID { get; set; }

        public string SystemEntryDate
        {
            get { return _SystemEntryDate; }
            set { _SystemEntryDate = value; }
        }


        [System.Xml.Serialization.XmlIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public string TransactionID
        {
            get { return _TransactionID; }
            set { _TransactionID = value; }
        }

        public string CustomerID
        {
            get { return _CustomerID; }
            set { _CustomerID = value; }
        }

        /// <summary>
        /// XmlElement writes each Line as a repeated element directly under the invoice, with no
        /// wrapping list element.
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public List<Line> Line
        {
            get { return _Line; }
            set { _Line = value; }
        }

        public DocumentTotals DocumentTotals
        {
            get { return _DocumentTotals; }
            set { _DocumentTotals = value; }
        }
    }
}
