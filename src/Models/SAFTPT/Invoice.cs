/*
 * Builds the SAF-T (PT) invoice record for one sales document. The document constructor copies
 * header data from a DODocumento and gets the customer ID and activity code through the shared
 * SAFT object. It then turns each non-financial row into a numbered Line and computes formatted
 * totals from all rows. Line does the per-row work: it splits the net amount into debit or credit
 * by document type and price sign, fills tax and exemption data, and links to a reversed document
 * when one is referenced. Several helper properties are hidden from serialization and write
 * through to DocumentTotals or DocumentStatus, so those objects must exist before they are set.
 */
using IntegracoesDeDados.Logica.SAFT;
using MicroIO.Core.DataObjects;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IntegracoesDeDados.Models.SAFTPT
{
    public class Invoice
    {
        /// <summary>
        /// Raw decimals kept only by the TotalComIva, TotalSemIva and TotalIva setters; the
        /// document constructor fills DocumentTotals directly and leaves these at zero.
        /// </summary>
        private decimal _TotalComIva;
        private decimal _TotalSemIva;
        private decimal _TotalIva;

        private string _InvoiceNo;
        private DocumentStatus _DocumentStatus;
        private string _Period;
        private string _InvoiceDate;
        private string _InvoiceType;
        private string _SystemEntryDate;
        private string _TransactionID;
        private string _CustomerID;
        private List<Line> _Line;
        private DocumentTotals _DocumentTotals;
        private long _Operador = 0;
        /// <summary>
        /// These "0" defaults stand for an invoice built without a document; the document
        /// constructor replaces them from the document.
        /// </summary>
        private string _ATCUD = "0";
        private string _Hash = "0";
        private string _HashControl = "0";

        /// <summary>
        /// Only blanks the string fields, so Line, DocumentTotals, DocumentStatus and
        /// SpecialRegimes stay null; only the document constructor creates them.
        /// </summary>
        public Invoice()
        {
            Init();
        }
        /// <summary>
        /// Expects d.TipoDocumentoSerie to be loaded; a missing Data or DataCriacao becomes
        /// DateTime's default through GetValueOrDefault.
        /// </summary>
        public Invoice(SAFT saft, DODocumento d)
        {
            SpecialRegimes = new SpecialRegime();
            _Line = new List<Line>();
            _InvoiceNo = d.InvoiceNoToPrint();
            // With validation code "AAJ35K" and document number 15 the ATCUD is "AAJ35K-15"; no
            // validation code gives "0".
            _ATCUD = String.IsNullOrEmpty(d.TipoDocumentoSerie.CodigoValidacao) ? "0" : d.TipoDocumentoSerie.CodigoValidacao + "-" + d.Num.ToString();
            _DocumentTotals = new DocumentTotals();
            // Month number without padding, so a March document gives "3".
            _Period = d.Data.GetValueOrDefault().Month.ToString();
            _InvoiceDate = SAFT.FormatDate(d.Data.GetValueOrDefault());
            // Assigned straight to the field, bypassing the InvoiceType setter that maps numeric
            // codes.
            _InvoiceType = d.GetTipoSAFT();
            _SystemEntryDate = SAFT.FormatDateTime(d.DataCriacao.GetValueOrDefault());
            // The customer key comes from the SAFT instance, looked up by tax number, user and
            // third-party references, name and the split address fields.
            _CustomerID = saft.Instance.GetConsumerID(d.NIF, d.refUtilizador, d.refTerceiro, d.Nome, d.GetMoradaOnly(), d.GetLocalidadeOnly(), d.GetCodigoPostalOnly(), d.GetCodigoPostalExtencaoOnly());
            // An empty hash exports "0" in both hash fields; a stored hash of exactly "0" keeps
            // "0" but labels the control field as not certified.
            _Hash = String.IsNullOrEmpty(d.Hash) ? "0":d.Hash;
            _HashControl = String.IsNullOrEmpty(d.Hash) ? "0" : d.HashControl;
            if(d.Hash == "0"){
                _HashControl = "Não certificado";
            }

            _DocumentStatus = new DocumentStatus(d);
            
            Line linha;
            int l = 1;
            // Operator 7 gives SourceID "O7"; a null operator gives "O0".
            SourceID = new StringBuilder().Append("O").Append(d.refOperador.GetValueOrDefault()).ToString();
            // A CAE on the document wins; otherwise the lookup runs only when the SAFT holds CAE
            // entries, and EACCode stays null when nothing matches.
            if (!String.IsNullOrEmpty(d.CAE))
                EACCode = d.CAE;
            else {
                if (saft.CAES.Count > 0)
                {
                    string cae = GetCAE(saft, GetEstablecimento(d), GetCiclo(d));                    
                    if (!String.IsNullOrEmpty(cae))
                        EACCode = cae;
                }
            }

            // Snapshot of the rows, used both to build lines and, unfiltered, for the totals
            // below.
            List<DODocumentoLinha> linhas = d.DocumentoLinhaDocumentos.ToList();
            for(int i = 0; i < linhas.Count; i++)
            {
                DODocumentoLinha tl = linhas[i];
                // Financial and financial-footer rows are not exported as lines, and line numbers
                // stay consecutive from 1 over the rows that pass.
                if (tl.Tipo != DocumentoLinhaTipos.LinhaFinanceira
                    && tl.Tipo != DocumentoLinhaTipos.LinhaFooterFinanceiro)
                {
                    // Line's constructor reads the parent document through dl.Documento (date,
                    // type, reversed document), so the back-reference is set first.
                    tl.Documento = d;
                    linha = new Line(saft, tl, l++);

                    _Line.Add(linha);
                }
                
            }

                // Totals sum every row, financial ones included, and each part is rounded to two
                // places before summing: Total1SemIva 10.004 and Total2SemIva 5.006 add as 10.00 +
                // 5.01 = 15.01.
                decimal valorSemIVA = linhas.Sum(p => Math.Round(p.Totais.Total1SemIva,2) + Math.Round(p.Totais.Total2SemIva,2));
                decimal valorIVA = linhas.Sum(p => Math.Round(p.Totais.Total1Iva,2) + Math.Round(p.Totais.Total2Iva,2));
                // GrossTotal is built from the same two rounded sums that feed NetTotal and
                // TaxPayable.
                _DocumentTotals.GrossTotal = SAFT.Format(valorSemIVA + valorIVA, "0.00");
                _DocumentTotals.NetTotal = SAFT.Format(valorSemIVA, "0.00");
                _DocumentTotals.TaxPayable = SAFT.Format(valorIVA, "0.00");
                
            // Settlement carries the document's financial discount, dated with the invoice date.
            _DocumentTotals.Settlement = new Settlement();
            _DocumentTotals.Settlement.SettlementAmount = d.GetTotalDescontoFinaceiro();
            _DocumentTotals.Settlement.SettlementDate = SAFT.FormatDate(d.Data.GetValueOrDefault());
        }

       

        /// <summary>
        /// Takes the cycle from the user's class. Failing that, it uses the class of a third
        /// party's single dependant, which requires exactly one dependant. Otherwise it returns 0,
        /// which GetCAE matches against entries with no cycle.
        /// </summary>
        private long GetCiclo(DODocumento d)
        {
            if (d.refUtilizador > 0 && d.Utilizador != null && d.Utilizador.GetTurma() != null)
                return d.Utilizador.GetTurma().refCiclo.GetValueOrDefault();
            else if (d.refTerceiro > 0 && d.Terceiro != null && d.Terceiro.TerceiroDependenteTerceiros.Count == 1
                && d.Terceiro.TerceiroDependenteTerceiros[0] != null && d.Terceiro.TerceiroDependenteTerceiros[0].Utilizador.GetTurma() != null)
                return d.Terceiro.TerceiroDependenteTerceiros[0].Utilizador.GetTurma().refCiclo.GetValueOrDefault();
            else
                return 0;
        }

        /// <summary>
        /// Establishment of the document's point of sale, or 0 when the document has none.
        /// </summary>
        private long GetEstablecimento(DODocumento d)
        {
            if (d.Posto != null)
                return d.Posto.refEstablecimento.GetValueOrDefault();
            else
                return 0;
        }

        /// <summary>
        /// Falls back in four steps, each taking the first match in CAES order: establishment with
        /// cycle, establishment 0 with the cycle, the establishment with cycle 0, then both 0.
        /// Example: for establishment 5 and cycle 2 with no (5,2) entry but a (0,2) entry, the
        /// (0,2) CAE is returned. When every step fails the result is "". With establishment 0, the
        /// first two steps search the same entries.
        /// </summary>
        private string GetCAE(SAFT saft, long establecimentoid, long cicloid)
        {
            List<DOCicloEstablecimento> res = saft.CAES.FindAll(p => p.refEstablecimento == establecimentoid && p.refTurmaCiclo == cicloid);
            if (res.Count > 0)
                return res[0].CAE;
            else {
                //Se não existir nenhum ciclo para o estabelecimento
                 res = saft.CAES.FindAll(p => p.refEstablecimento == 0 && p.refTurmaCiclo == cicloid);
                if (res.Count > 0)
                    return res[0].CAE;
                else {
                    //Se não existir nenhum estabelecimento com o ciclo do documento
                    //Procura so o estabelecimento
                     res = saft.CAES.FindAll(p => p.refEstablecimento == establecimentoid && p.refTurmaCiclo == 0);
                    if (res.Count > 0)
                        return res[0].CAE;
                    else {
                        //Não existe nenhum ciclo nem estabelecimento
                        res = saft.CAES.FindAll(p => p.refEstablecimento == 0 && p.refTurmaCiclo == 0);
                        if (res.Count > 0)
                            return res[0].CAE;
                        else
                            return "";
                    }
                }
            }
        }

        /// <summary>
        /// Sets the string fields to empty; the list and nested objects are not created here.
        /// </summary>
        private void Init()
        {
            _InvoiceNo = "";
            _Period = "";
            _InvoiceDate = "";
            _InvoiceType = "";
            _SystemEntryDate = "";
            _TransactionID = "";
            _CustomerID = "";
        }

        /// <summary>
        /// Settlement date, hidden from JSON and XML output. Reading tolerates missing totals, but
        /// setting needs DocumentTotals and its Settlement to exist.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public string Data
        {
            get {
                if (_DocumentTotals != null && _DocumentTotals.Settlement != null)
                    return _DocumentTotals.Settlement.SettlementDate;
                else 
                    return "";
            }
            set { _DocumentTotals.Settlement.SettlementDate = value; }
        }

        /// <summary>
        /// Status date on DocumentStatus; the getter returns "" without one, while the setter needs
        /// DocumentStatus to exist.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public string DataStatus { 
            get {
                if (_DocumentStatus != null)
                    return _DocumentStatus.InvoiceStatusDate;
                else
                    return "";
            } 
            set {
                _DocumentStatus.InvoiceStatusDate = value; 
            } 
        }

        /// <summary>
        /// Status code on DocumentStatus, with the same empty-string read and the same requirement
        /// on write.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public string TipoStatus
        {
            get
            {
                if (_DocumentStatus != null)
                    return _DocumentStatus.InvoiceStatus;
                else
                    return "";
            }
            set
            {
                _DocumentStatus.InvoiceStatus = value;
            }
        }



        /// <summary>
        /// Setting it rewrites SourceID on both the invoice and DocumentStatus as "O" plus the
        /// value, so 12 gives "O12"; DocumentStatus must already exist.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public long Operador
        {
            get { return _Operador; }
            set { _Operador = value; SourceID = "O" + value.ToString(); _DocumentStatus.SourceID = "O" + value.ToString();}
        }

        /// <summary>
        /// Each of these three setters keeps the raw decimal and overwrites the matching
        /// DocumentTotals string, formatted to two decimals. This replaces what the constructor
        /// computed, and DocumentTotals must exist.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public decimal TotalComIva
        {
            get { return _TotalComIva; }
            set { _TotalComIva = value; _DocumentTotals.GrossTotal = SAFT.Format(_TotalComIva, "0.00"); }
        }


        [System.Web.Script.Serialization.ScriptIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public decimal TotalSemIva
        {
            get { return _TotalSemIva; }
            set { _TotalSemIva = value; _DocumentTotals.NetTotal = SAFT.Format(_TotalSemIva, "0.00"); }
        }


        [System.Web.Script.Serialization.ScriptIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public decimal TotalIva
        {
            get { return _TotalIva; }
            set { _TotalIva = value; _DocumentTotals.TaxPayable = SAFT.Format(_TotalIva, "0.00"); }
        }

        /// <summary>
        /// FT 2014/1
        /// </summary>
        public string InvoiceNo
        {
            get { return _InvoiceNo; }
            set { _InvoiceNo = value; }

        }

        public string ATCUD
        {
            get { return _ATCUD; }
            set { _ATCUD = value;}

        }

        public DocumentStatus DocumentStatus
        {
            get { return _DocumentStatus; }
            set { _DocumentStatus = value; }
        }

        /// <summary>
        /// Texto de controlo da autenticidade do documento
        /// </summary>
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

        /// <summary>
        /// Este elemento é uma lista itemizada dos períodos de Faturação em que se subdividem os períodos de Faturação anuais.
        /// </summary>
        public string Period { get { return _Period; } set { _Period = value; } }

        /// <summary>
        /// Data em que foi emitido o documento.
        /// </summary>
        public string InvoiceDate { get { return _InvoiceDate; } set { _InvoiceDate = value; } }


        public string InvoiceType
        {
            get { return _InvoiceType; }
            // Expects the numeric TiposDocumento value as text; for example, the number of
            // TiposDocumento.Fatura yields "FT". Both credit-note values map to "NC" and unlisted
            // types give "". Non-numeric text parses as 0 and is mapped as that enum value.
            set
            {
                int invoiceType = 0;
                int.TryParse(value, out invoiceType);
                switch ((TiposDocumento)invoiceType)
                {
                    case TiposDocumento.RegularizacaodeValor:
                        _InvoiceType = "TD";
                        break;
                    case TiposDocumento.Fatura:
                        _InvoiceType = "FT";
                        break;
                    case TiposDocumento.FaturaSimplificada:
                        _InvoiceType = "FS";
                        break;
                    case TiposDocumento.VendaaDinheiroVD:
                        _InvoiceType = "VD";
                        break;
                    case TiposDocumento.NotadeCredito:
                    case TiposDocumento.NotadeCredito2:
                        _InvoiceType = "NC";
                        break;
                    case TiposDocumento.NotadeDebito:
                        _InvoiceType = "ND";
                        break;
                    case TiposDocumento.TalaodeVenda:
                        _InvoiceType = "TV";
                        break;
                    
                    default:
                        _InvoiceType = "";
                        break;
                }
            }
        }

        public SpecialRegime SpecialRegimes { get; set; }
        /// <summary>
        /// Tem de ser referente ao operador do documenoto | record
        /// </summary>
	    public string SourceID { get; set; }
        /// <summary>
        /// ATIVIDADE ECONÓMICA. Atividade principal da empresa que estiver a informar, a revelar nos sistemas 
        /// informáticos como relevante para o documento em questão. Valores limitados aos admitidos pelo Sistema de Tributação.
        /// </summary>
        public string EACCode { get; set; }
        /// <summary>
        /// Data e hora aproximada em que o documento foi registado no sistema (no formato AAAA-
        /// MM-DDTHH:MM:SS).
        /// Nota: Em caso de intervalo temporal muito amplo entre a emissão e o registo do documento é obrigatório
        /// preencher este elemento. Por exemplo: vendas a dinheiro registadas dois dias depois de emitidas.
        /// </summary>
        public string SystemEntryDate { get { return _SystemEntryDate; } set { _SystemEntryDate = value; } }
        
        /// <summary>
        /// N.….40	Identificador único da transação. Sequencial, crescente por diário e por ano (no 
        /// formato: valor numérico + espaço + valor numérico + “/” + ano civil) no que se refere a diários. 
        /// Por exemplo: “FT A/33” – sendo o penúltimo bloco o que a empresa tem e o último o ano em causa.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        [System.Xml.Serialization.XmlIgnore]
        public string TransactionID { get { return _TransactionID; } set { _TransactionID = value; } }
        /// <summary>
        /// X..30	Este elemento refere-se à chave primária da tabela Customer.
        /// </summary>
        public string CustomerID { get { return _CustomerID; } set { _CustomerID = value; } }

        /// <summary>
        /// XmlElement writes each line as a repeated Line element directly under the invoice,
        /// without a wrapping list element.
        /// </summary>
        [System.Xml.Serialization.XmlElement]
        public List<Line> Line { get { return _Line; } set { _Line = value; } }

        public DocumentTotals DocumentTotals { get { return _DocumentTotals; } set { _DocumentTotals = value; } }

    }
    public class Line
    {
        /// <summary>
        /// Rounded, unsigned amounts behind DebitAmount and CreditAmount, kept unformatted and
        /// visible inside the assembly.
        /// </summary>
        internal decimal valorADebito;
        internal decimal valorACredito;

        private string _LineNumber;
        private string _ProductCode;
        private string _ProductDescription;
        private string _Quantity;
        private string _UnitOfMeasure;
        private decimal _UnitPrice;
        private string _TaxPointDate;
        private string _Description;
        private string _DebitAmount;
        private string _CreditAmount;

        private Tax _Tax;
        private string _TaxExemptionReason;
        private string _TaxExemptionCode;
        private string _SettlementAmount;



        /// <summary>
        /// Blanks the fields but leaves DebitAmount, CreditAmount, the exemption fields and
        /// References null.
        /// </summary>
        public Line()
        {
            Init();
        }
        /// <summary>
        /// linha is the consecutive number Invoice assigns; dl.Documento must already point at the
        /// parent document.
        /// </summary>
        public Line(SAFT saft, DODocumentoLinha dl, int linha)
        {
            
            _Tax = new Tax();
            _LineNumber = linha.ToString();

            // When SAFT finds no product, code and description stay null and the tax block below
            // is left unfilled.
            IntegracoesDeDados.Logica.SAFT.Produto produto = saft.GetSaftProduct(dl);
            if(produto != null){
                _ProductCode = produto.Codigo;
                _ProductDescription = produto.Descricao;
            }
            
            // A null quantity is formatted as 0.
            _Quantity = SAFT.Format(dl.Quant.GetValueOrDefault(), 2);
            // The unit price is exported unsigned; its sign instead drives the debit/credit swap
            // below.
            _UnitPrice = Math.Abs(dl.SAFTPrecoSemIva);
            _TaxPointDate = SAFT.FormatDate(dl.Documento.Data.GetValueOrDefault());

            _Description = dl.Descricao;


            // GetValorDebito gives an amount only for credit notes and value regularisations, and
            // GetValorCredito only for invoice-type documents; a negative unit price swaps the two
            // sides. Example: an invoice row with TotalSemIva 10 gets credit 10 with a positive
            // price and debit 10 with a negative one. A credit-note row with 5 gets debit 5.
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
            // Only non-zero sides are written, leaving the other null. When both are zero, as for
            // a type neither helper lists, CreditAmount is written as zero so the row still
            // carries an amount.
            if (valorADebito != 0)
                _DebitAmount = SAFT.FormatWhitoutRound(valorADebito);
            if (valorACredito != 0)
                 _CreditAmount = SAFT.FormatWhitoutRound(valorACredito);
                 if (valorADebito==0 && valorACredito==0)
                     _CreditAmount = SAFT.FormatWhitoutRound(0);
            _UnitOfMeasure = "Unidades";
            
            if (produto != null)
            {
                _Tax.TaxCode = TaxTableEntry.GetTipoIva(dl.IvaTipoCodigo.GetValueOrDefault());
                _Tax.TaxCountryRegion = "PT";
                // The rate is scaled by 100 and any fraction is dropped, so a rate of 0.23 gives
                // "23".
                _Tax.TaxPercentage = ((int)(dl.IvaTaxa * 100).Value).ToString();
                // Exemption data applies only to zero-rate rows. The row's own reason and code are
                // used, and a missing reason is taken from the first SAFT rate with the same rate
                // and exemption code.
                if (dl.IvaTaxa == 0)
                {
                    _TaxExemptionReason = dl.MotivoIva;
                    _TaxExemptionCode = dl.MotivoCodigoIva;
                    if (String.IsNullOrEmpty(_TaxExemptionReason))
                    {
                        DOIva iva = saft.Ivas.Find(o => o.Taxa == dl.IvaTaxa && o.MotivoCodigo == dl.MotivoCodigoIva);
                        if (iva != null)
                        {
                            _TaxExemptionReason = iva.Motivo;
                        }
                    }
                }
                else
                {
                    _TaxExemptionReason = null;
                }
                _Tax.TaxType = "IVA";
            }

            // Row discount formatted as money; null becomes 0.00.
            _SettlementAmount = SAFT.Format(dl.TotalDesconto.GetValueOrDefault(), "0.00");
            // When the document reverses another, that document is loaded from App.DB2 and its
            // printed number becomes this row's reference. Every row of the document therefore
            // carries the same reference, and nothing is set if the lookup returns null.
            if (dl.Documento.refDocumentoExtorno.GetValueOrDefault() > 0)
            {
                DODocumento di = App.DB2.FindByKey<DODocumento>(dl.Documento.refDocumentoExtorno.Value, true);
                if (di != null)
                {
                    References rf = new References();
                    rf.Reference = di.InvoiceNoToPrint();
                    this.References = rf;
                }
            }
        }

        private void Init()
        {
            _LineNumber = "";
            _ProductCode = "";
            _ProductDescription = "";
            _Quantity = "";
            _UnitOfMeasure = "";
            _UnitPrice = 0;
            _TaxPointDate = "";
            _Description = "";
            _Tax = new Tax();
            _SettlementAmount = "";
        }

        public string LineNumber { get { return _LineNumber; } set { _LineNumber = value; } }
        public string ProductCode { get { return _ProductCode; } set { _ProductCode = value; } }
        public string ProductDescription { get { return _ProductDescription; } set { _ProductDescription = value; } }
        public string Quantity { get { return _Quantity; } set { _Quantity = value; } }
        public string UnitOfMeasure { get { return _UnitOfMeasure; } set { _UnitOfMeasure = value; } }
        public decimal UnitPrice { get { return _UnitPrice; } set { _UnitPrice = value; } }//Cost per item
        public string TaxPointDate { get { return _TaxPointDate; } set { _TaxPointDate = value; } }//Item date

        public References References { get; set; }
        public string Description { get { return _Description; } set { _Description = value; } }
        public string DebitAmount { get { return _DebitAmount; } set { _DebitAmount = value; } }//Record amount debited
        public string CreditAmount { get { return _CreditAmount; } set { _CreditAmount = value; } }//Record amount credited

        public Tax Tax { get { return _Tax; } set { _Tax = value; } }
        public string TaxExemptionReason { get { return _TaxExemptionReason; } set { _TaxExemptionReason = value; } }
        public string TaxExemptionCode { get { return _TaxExemptionCode; } set { _TaxExemptionCode = value; } }
        public string SettlementAmount { get { return _SettlementAmount; } set { _SettlementAmount = value; } }

        /// <summary>
        /// Net amount for credit notes and value regularisations, 0 for every other type.
        /// </summary>
        private decimal GetValorDebito(DODocumentoLinha dl)
        {
            switch (dl.Documento.TipoDocumentoTipo.GetValueOrDefault())
            {
                case TiposDocumento.NotadeCredito:
                case TiposDocumento.NotadeCredito2:
                case TiposDocumento.RegularizacaodeValor:
                    return dl.TotalSemIva.GetValueOrDefault();
            }
            return 0;
        }

        /// <summary>
        /// Net amount for sales-invoice types and debit notes; 0 for credit notes and any unlisted
        /// type.
        /// </summary>
        private decimal GetValorCredito(DODocumentoLinha dl)
        {
            switch (dl.Documento.TipoDocumentoTipo.GetValueOrDefault())
            {
                case TiposDocumento.FaturaReciboDocumentoPOS:
                case TiposDocumento.Fatura:
                case TiposDocumento.FaturaSimplificada:
                case TiposDocumento.TalaodeVenda:
                case TiposDocumento.NotadeDebito:
                case TiposDocumento.VendaaDinheiroVD:
                    return dl.TotalSemIva.GetValueOrDefault();
                case TiposDocumento.NotadeCredito:
                case TiposDocumento.NotadeCredito2:
                    return 0;
            }
            return 0;
        }
    }
}
