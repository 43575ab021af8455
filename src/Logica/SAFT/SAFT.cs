/*
 * Checks the database, loads a period's documents and builds a SAF-T export for an entity and date
 * range, and also imports products from a parsed audit file. The constructor picks a
 * region-specific ISAFT implementation and hands it this object. GerarFile runs the consistency
 * checks first and stops at the first failure, then LoadData fills the VAT, document and payment
 * lists before Instance.Gerar builds the file. GetSaftProduct grows the product list, which
 * LoadData resets to empty for each generation. Static helpers format dates and numbers with a dot
 * decimal separator and no digit grouping.
 */
using IntegracoesDeDados.Logica.SAFT.ATCudi;
using IntegracoesDeDados.Models.SAFTPT;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Utils;
using MicroIO.Core.Types;
using NLog;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace IntegracoesDeDados.Logica.SAFT
{
    public class SAFT
    {
        Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Optional callbacks taking a percentage and a message; when unset, ReportProgress and
        /// ReportError do nothing.
        /// </summary>
        public Action<int, string> OnReportProgress;
        public Action<int, string> OnReportError;
        /// <summary>
        /// Set to the Portuguese or Angolan implementation from the licence region; it stays null
        /// for any other region.
        /// </summary>
        public ISAFT Instance;

        /// <summary>
        /// Shared by every instance and built on first use by NumberFormater.
        /// </summary>
        private static NumberFormatInfo numberFormater;

        /// <summary>
        /// Null until LoadData runs, so GetSaftProduct, which searches and adds to it, needs
        /// LoadData first.
        /// </summary>
        private List<Produto> _Produtos;
        private List<DODocumento> _salesInvoices;
        private List<DODocumento> _workingDocuments;
        private List<DODocumento> _payments;
        private List<DOIva> _Ivas;
        private List<DOCicloEstablecimento> _CAES;

        private CancellationToken? cancellationToken = default(CancellationToken?);
        /// <summary>
        /// Counter for invented product codes; LoadData does not reset it, so a second generation
        /// on the same instance continues the numbering.
        /// </summary>
        long FakeCode = 0;

        public SAFT(CancellationToken? ct)
        {
            if (DOLicenca.GetRegiao() == RegiaoEnum.RegiaoPortugal)
            {
                Instance = new SAFTPT(this);

            }
            else if (DOLicenca.GetRegiao() == RegiaoEnum.RegiaoAngola)
            {
                Instance = new SAFTAO(this);
            }
            cancellationToken = ct;
        }


        /// <summary>
        /// Does nothing without a token; when cancellation was requested it throws
        /// OperationCanceledException, which ends the generation.
        /// </summary>
        public void EnsureCancelation()
        {
            if (!cancellationToken.HasValue) return;
            if (cancellationToken.Value.IsCancellationRequested)
            {
                cancellationToken.Value.ThrowIfCancellationRequested();
            }
        }
        public void ReportProgress(int percet, string message)
        {
            if (OnReportProgress != null)
                OnReportProgress(percet, message);
        }

        public void ReportError(int percet, string message)
        {
            if (OnReportError != null)
                OnReportError(percet, message);
        }

        /// <summary>
        /// Four decimal digits apply to the "N" and "C" formats; the plain ToString used by Format
        /// shows the digits the rounded value carries.
        /// </summary>
        public static NumberFormatInfo NumberFormater
        {
            get
            {
                if (numberFormater != null)
                    return numberFormater;
                
                numberFormater = new NumberFormatInfo();
                numberFormater.NumberDecimalDigits = 4;
                numberFormater.CurrencyDecimalDigits = 4;
                numberFormater.CurrencySymbol = "";
                numberFormater.NumberDecimalSeparator = ".";
                numberFormater.NumberGroupSeparator = "";
                return numberFormater;
            }
        }


        public List<Cliente> Consumidores { get { return Instance.Clientes; } }
        public List<Produto> Produtos { get { return _Produtos; } }
        public List<DODocumento> SalesInvoices { get { return _salesInvoices; } }
        public List<DODocumento> WorkingDocuments { get { return _workingDocuments; } }
        public List<DODocumento> Payments { get { return _payments; } }
        public List<DOIva> Ivas { get { return _Ivas; } }
        /// <summary>
        /// Loaded once on first read and cached; only rows whose CAE is exactly 5 characters long
        /// by SQL LEN are kept.
        /// </summary>
        public List<DOCicloEstablecimento> CAES
        {
            get
            {
                if (_CAES != null)
                    return _CAES;

                _CAES = App.DB2.Query<DOCicloEstablecimento>().Where("LEN(CAE) = 5").ToList();
                return _CAES;
            }
        }

        /// <summary>
        /// Returns the export product for a document line, reusing an entry already in Produtos or
        /// adding a new one.
        /// </summary>
        public Produto GetSaftProduct(DODocumentoLinha dl)
        {

            //se produto for zero podemos ser conta única
            if (dl.refProduto.GetValueOrDefault() == 0 && dl.Tipo == DocumentoLinhaTipos.ContaUnica)
            {
                // For a single-account line with no product reference, the configured accounting
                // product is attached, while the line keeps its own description and takes the sum
                // of both unit prices, e.g. 10 and 2.5 give 12.5.
                var desc = dl.Descricao;
                var preco = dl.PrecoUnitario.GetValueOrDefault() + dl.PrecoUnitario2.GetValueOrDefault();
                dl.Produto = App.Parametros.Contabilidade.ProdutoLinhaValor;
                dl.Descricao = desc;
                dl.PrecoUnitario = preco;
            }
            
            //Procurar no resumo
            var pp = Produtos.Find(p => p.Descricao == dl.DescricaoProduto.Trim() && p.Codigo == dl.Referencia);
            // A match needs the same trimmed description and the exact reference as code; entries
            // are stored with trimmed descriptions so this comparison can succeed.
            if (pp != null) return pp;

            //se o produto está anulado. Obter o produto atual e usar, se o mesmo suportar o produto anulado
            if (dl.Produto == null)
            {
                // Reached when the line has no product, so the export stops instead of inventing a
                // product without family, EAN or type.
                throw new Exception(MioResources.Strings.Existem_linhas_de_documentos_com_produtos_apagados + ". " + MioResources.Strings.Contate_o_suporte_tecnico + ".");

            }
            pp = new Produto();

            // When the line's code and description still match the product, its ID and code are
            // kept; otherwise the line's product no longer reflects what was sold and an invented
            // code is used.
            if (dl.Produto.Codigo == dl.Referencia && dl.Produto.Descricao.Trim() == dl.DescricaoProduto.Trim())
            {
                pp.ID = dl.Produto.ID;
                pp.Codigo = dl.Produto.Codigo;
            }
            else
            {
                // Appends "FC_" and the counter, so the first invented code ends in FC_0 and the
                // next in FC_1.
                pp.Codigo += ("FC_" + FakeCode.ToString());
                FakeCode++;
            }
            pp.Descricao = dl.DescricaoProduto.Trim();
            if (dl.Produto.Familia != null)
            {
                pp.FamiliaID = dl.Produto.Familia.ID;
                pp.FamiliaNome = dl.Produto.Familia.Nome;
            }
            pp.EAN = dl.Produto.EAN;
            pp.Tipo = dl.Produto.Tipo.GetValueOrDefault();
            Produtos.Add(pp);
            return pp;
        }

        internal static string FormatDateTime(DateTime dateTime)
        {
            // Gives date and time without offset or fraction, e.g. 2:05:09 PM becomes 14:05:09
            // after the date and a literal T.
            return dateTime.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        public static string FormatDate(DateTime date)
        {
            return date.ToString("yyyy-MM-dd");
        }


        /// <summary>
        /// Math.Round on decimal rounds to even at a midpoint, so 2.345 gives "2.34" and 2.355
        /// gives "2.36".
        /// </summary>
        public static string Format(decimal value,int decimalDigits = 2)
        {
            return Math.Round(value, decimalDigits).ToString(NumberFormater);
        }

        /// <summary>
        /// The "N" format uses the 4 digits and empty group separator of NumberFormater, so
        /// 1234.56789 gives "1234.5679".
        /// </summary>
        public static string FormatWhitoutRound(decimal value)
        {
          return value.ToString("N",NumberFormater);
        }

        public static string Format(double value, int decimalDigits = 2)
        {
            return Math.Round(value, decimalDigits).ToString(NumberFormater);
        }

        public static string Format(decimal value, string format)
        {
            return value.ToString(format, NumberFormater);

        }

        /// <summary>
        /// Rounds to even at a midpoint, like Format.
        /// </summary>
        public static decimal Round(decimal value, int decimalDigits = 2)
        {
            return Math.Round(value, decimalDigits);
        }

        /// <summary>
        /// Null, empty or whitespace-only input gives "Desconhecido"; otherwise every character
        /// with code 0 to 31, such as tab or newline, is removed, so "Ana\tSilva\n" gives
        /// "AnaSilva".
        /// </summary>
        public static string ValueOrDesconecido(string value)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(value.Trim()))
                return "Desconhecido";
       
            //erro ao descarregar clientes das vendas a dinheiro
            for (int i = value.Length - 1; i >= 0; i--)
            {
                // The loop runs from the end so that removing a character does not shift the
                // positions still to be checked.
                if (value[i] <= (char)31)
                    value = value.Remove(i, 1);
            }

            return value;
        }

        /// <summary>
        /// A failed check returns an error result with an empty message; the reason goes out
        /// through OnReportError instead.
        /// </summary>
        public MicroIO.Core.Types.Result<Ficheiro> GerarFile(long entidadeID,DateTime inicio, DateTime Fim)
        {
            ReportProgress(0, MioResources.Strings.IniciarGeracaoDoFicheiro);

            if (!ExecuteVerificacoes(inicio, Fim)) return Result.Error<Ficheiro>("");
            Log.Debug("Processamento SAFT -> LoadData Inicio");
            LoadData(entidadeID, inicio, Fim);
            Log.Debug("Processamento SAFT -> LoadData Fim");

            Log.Debug("Processamento SAFT -> Gerar Inicio");
            // Simplificado must be set before this call, as it is read only here.
            var ret = Instance.Gerar(entidadeID, inicio, Fim,Simplificado);
            Log.Debug("Processamento SAFT -> Gerar Fim");
            return ret;
        }

        /// <summary>
        /// Runs the checks in order and returns false at the first one that fails, after reporting
        /// it at 100 percent.
        /// </summary>
        private bool ExecuteVerificacoes(DateTime inicio, DateTime Fim)
        {
            #region Verificar se há produtos duplicados
            // Looks at all products, not just those sold in the period; the message lists the
            // codes comma-separated, e.g. "Códigos duplicados: A1, B2".
            var rs = App.DB2.Query<DOProduto>().GroupBy("codigo").Having("count(*)>1").Columns("Codigo").ToList();
            if (rs.Count > 0)
            {
                string gram = "";
                if (rs.Count == 1)
                    gram = "Existe " + rs.Count.ToString() + " código";
                else
                    gram = "Existem " + rs.Count + " códigos";

                string ids = "Códigos duplicados: ";
                for (int i = 0; i < rs.Count; i++)
                {
                    if (i == 0) { ids += rs[i].Codigo; continue; }
                    ids += ", " + rs[i].Codigo;
                }

                ReportError(100, gram + " de produtos duplicados. Altere os códigos e exporte de novo. " + ids);
                return false;
            }

            // LEN in SQL ignores trailing spaces, so a one-letter name followed by spaces still
            // counts as too short.
            var rs1 = App.DB2.Query<DOProduto>().Where("LEN(Descricao) < 2").Count();
            if (rs1 > 0)
            {
                string gram = "";
                if (rs1 == 1)
                    gram = "Existe " + rs1.ToString() + " produto";
                else
                    gram = "Existem " + rs1 + " produtos";

                ReportError(100, gram + " com menos de 2 caracteres no nome.\nCorrija-os e volte a tentar.");
                return false;

            }
            #endregion

            #region Verificar os numeros dos documentos
            // Fills the #Saft temporary table with documents of status 30 or 50 dated from the
            // start day up to before the day after the end, so the whole end day is included
            // whatever its time; ConsumidorFinal and FaturaRecibo types are taken with both signs.
            var ids2 = App.DB2.Query<DODocumento>().Where("Status in (30, 50) AND " + DbFunctions.DataTimeMaiorOuIgual("Data", inicio.Date) + " AND " + DbFunctions.DataTimeMenor("Data", Fim.Date.AddDays(1)))
                                                   .InParams("TipoDocumentoTipo", (int)TipoDocumentoTipo.ConsumidorFinal, -(int)TipoDocumentoTipo.ConsumidorFinal, (int)TipoDocumentoTipo.Fatura, (int)TipoDocumentoTipo.FaturaRecibo, -(int)TipoDocumentoTipo.FaturaRecibo, (int)TipoDocumentoTipo.NotaCredito, (int)TipoDocumentoTipo.NotaDebito, (int)TipoDocumentoTipo.Recibo)
                                                   .Columns("DocumentoID", "Num", "refTipoDocumentoSerie")
                                                   .IntoTempTable("Saft");

            // Finds a number in a series whose successor is absent, from the series' minimum up to
            // but excluding its maximum, so it marks the start of a gap. Example: numbers 1, 2, 4
            // in one series give 2, and 1, 3 give 1; the error reports the number after it as
            // missing. Gaps before the first or after the last number in the period are not
            // detected, and number zero is ignored.
            var docs = App.DB2.Query<DODocumento>("select #Saft.Num as Value1,#Saft.refTipoDocumentoSerie as Value2 from #Saft\r\n                inner join(\r\n                    select max(num) as ma, min(num) mi, refTipoDocumentoSerie\r\n                    from #Saft\r\n                    group by refTipoDocumentoSerie\r\n                ) as T\r\n                on T.refTipoDocumentoSerie = #Saft.refTipoDocumentoSerie\r\n                left join #Saft as s on #Saft.Num = s.Num - 1 and #Saft.refTipoDocumentoSerie = s.refTipoDocumentoSerie\r\n                where s.DocumentoID is null and #Saft.refTipoDocumentoSerie is not null \r\n                      and #Saft.Num <> 0 and #Saft.Num >= T.mi and #Saft.Num < T.ma", "")
                         .PreQuery(ids2)
                         .FirstOrDefault<CTuple<int, long>>();
            if (docs != null)
            {
                var serie = App.DB2.FindByKey<DOTipoDocumentoSerie>(docs.Value2, true);
                ReportError(100, "Existem erros na sincronização dos documentos. Por favor contactar a equipa de suporte. Primeiro documento em falta da série:" + serie.Nome + " Número:" + (docs.Value1 + 1));
                return false;
            }
            #endregion

            #region Verificar se existem documentos duplicados no mesmo número e série
            // Uses the same filter as the gap check and stops at the first series and number that
            // occur more than once, and the message names that number.
            var docs1 = App.DB2.Query<DODocumento>()
                .Columns("Num as Value1", "refTipoDocumentoSerie as Value2")
                .Where("Status in (30, 50) and " + DbFunctions.DataTimeMaiorOuIgual("Data", inicio.Date) + " and " + DbFunctions.DataTimeMenor("Data", Fim.Date.AddDays(1)))
                .InParams("TipoDocumentoTipo", (int)TipoDocumentoTipo.ConsumidorFinal, -(int)TipoDocumentoTipo.ConsumidorFinal, (int)TipoDocumentoTipo.Fatura, (int)TipoDocumentoTipo.FaturaRecibo, -(int)TipoDocumentoTipo.FaturaRecibo, (int)TipoDocumentoTipo.NotaCredito, (int)TipoDocumentoTipo.NotaDebito, (int)TipoDocumentoTipo.Recibo)
                .GroupBy("refTipoDocumentoSerie", "Num")
                .Having("count(*)>1")
                .FirstOrDefault<CTuple<int, long>>();
            if (docs1 != null)
            {
                var serie = App.DB2.FindByKey<DOTipoDocumentoSerie>(docs1.Value2, true);
                ReportError(100, "Existem erros nos documentos. Por favor contactar a equipa de suporte. Primeiro documento com erro da série:" + serie.Nome + " Número:" + docs1.Value1);
                return false;
            }
            #endregion

            // On multi-entity installations, any synchronisation row whose head-office and entity
            // document counts differ, or whose last sync date is before the end date, blocks the
            // export.
            if (App.CheckIfMulti())
            {
                var existsPendentes = App.DB2.Query<DOEstadoSincronizacao>().Where("(DocumentosSede != DocumentosEntidade OR cast(UltimaSincronizacao as date) < @DataFimSAFT)").Parameters(new { DataFimSAFT = Fim.Date }).Any();



                if (existsPendentes)
                {
                    ReportError(100, "Existem erros na sincronização dos documentos. Por favor contactar a equipa de suporte.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the lists in the order Instance expects them for Gerar; cancellation is checked
        /// only at the start, and progress goes 3, 15, 25, 45.
        /// </summary>
        private void LoadData(long entidadeID, DateTime startDate, DateTime enddate)
        {

            EnsureCancelation();
            Log.Debug("Processamento SAFT -> A carregar Ivas");
            ReportProgress(3, "A carregar Ivas");
            _Ivas = App.DB2.Query<DOIva>().ToList();

            Log.Debug("Processamento SAFT -> A carregar Produtos");
            ReportProgress(15, "A carregar Produtos");
            // Starts empty so that GetSaftProduct builds the product list only from products used
            // by exported lines.
            _Produtos = new List<Produto>();

            Log.Debug("Processamento SAFT -> A carregar Documentos");
            ReportProgress(25, "A carregar Documentos");
            _salesInvoices = Instance.SelectSalesInvoices(entidadeID, startDate, enddate);
            _workingDocuments = Instance.SelectWorkingDocuments(entidadeID, startDate, enddate);
            _payments = Instance.SelectPayments(entidadeID,startDate, enddate);

            ReportProgress(45, "Documentos carregados");
        }

        /// <summary>
        /// Creates products from the audit file's master data and returns only the failures, so an
        /// empty list means every product was saved or skipped.
        /// </summary>
        public static List<MicroIO.Core.Types.Result> ImportProdutos(AuditFile af)
        {
            List<MicroIO.Core.Types.Result> operations = new List<MicroIO.Core.Types.Result>();
            if (af == null || af.MasterFiles == null)
            {
                operations.Add(MicroIO.Core.Types.Result.Error("Ficheiro inválido"));
                return operations;
            }

            var Familias = App.DB2.Query<DOFamilia>().ToList();
            foreach (var item in af.MasterFiles.Product)
            {
                var existPro = DOProduto.GetByCodigo(item.ProductCode);
                // A product is skipped when its code exists, or, on the next line, when a product
                // with the same description exists.
                if (existPro != null) continue;

                if (App.DB2.Query<DOProduto>().Where("Descricao=@Nome").Parameters(new { Nome = item.ProductDescription }).Count() > 0) continue;
                var novo = new DOProduto() { Codigo = item.ProductCode };
                // Families are matched by exact name; a missing one is saved and added to the
                // cached list so later products in the file reuse it.
                var familia = Familias.Find(s => s.Nome == item.ProductGroup);
                if (familia == null)
                {
                    familia = new DOFamilia() { Nome = item.ProductGroup };
                    if (!App.DB2.Save(familia).Ok)
                    {
                        operations.Add(Result.Error("Não foi possivel gravar familia: " + item.ProductGroup));
                        // When the family cannot be saved, its product is not created either.
                        continue;
                    }
                    novo.refFamilia = familia.ID;
                    Familias.Add(familia);
                }
                else novo.refFamilia = familia.ID;

                novo.Descricao = item.ProductDescription;
                novo.Tipo = GetBySaftTipoProduto(item.ProductType);

                if (!App.DB2.Save(novo).Ok) operations.Add(Result.Error("Erro a gravar produto: " + item.ProductDescription));
            }
            return operations;
        }

        /// <summary>
        /// Maps the SAF-T ProductType code; any code other than P, S or O gives DESCONHECIDO.
        /// </summary>
        private static ProdutoTipos GetBySaftTipoProduto(string Tipo)
        {
            switch (Tipo)
            {
                case "P":
                    return ProdutoTipos.ProdutoSimples;
                case "S":
                    return ProdutoTipos.Servico;
                case "O":
                    return ProdutoTipos.Portes;
                default:
                    return ProdutoTipos.DESCONHECIDO;
            }
        }

        public bool Simplificado { get; set; }

        /// <summary>
        /// Reads the four-part version of SIGEPortal.dll in the bin folder by loading it for
        /// reflection only, on each read, and throws when the file is missing.
        /// </summary>
        public static string ProductVersion {
            get {
                string assemblyPath = Path.Combine(IOUtils.GetAppDirectory(@"bin"), "SIGEPortal.dll");
                if (!File.Exists(assemblyPath))
                    throw new System.Exception("SIGEPortal.dll não encontrado");
                return System.Reflection.Assembly.ReflectionOnlyLoadFrom(assemblyPath).GetName().Version.ToString(4);
            }
        }
    }
}
