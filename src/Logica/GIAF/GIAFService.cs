/*
 * Keeps the local product catalogue, stock documents and financial documents in step with a remote
 * HTTP service that exchanges JSON. Every request goes through Send, which adds Basic credentials
 * taken from App.Parametros.Integracao and blocks until the response arrives. The import methods
 * turn the remote data into local rows: ImportarProdutos handles products, families and allergens,
 * and ImportarMovimentos with DocumentoMovimento turns stock movements into stock-entry documents.
 * The export methods pick local documents that have no tracking row yet, post them, and write the
 * tracking row only after the service accepts them, so anything that fails is picked up again on a
 * later run. DOGIAFMovimento tracks stock exports and DODocumentoTransferido tracks financial
 * exports.
 */
using SIGE.Business.Apps;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Transactions;
using Newtonsoft.Json;
using NLog;
using SIGE.Business.Data;
using MicroIO.Core.Types;
using SIGE.Business.Utils;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Utils;
using System.Net;
using IntegracoesDeDados.Logica.GIAF.Models;
using SIGE.Business.Enums;
using SIGE.Business.Logica.Documentos.Bases;
using SIGE.Business.Logica.SalesContext;

namespace IntegracoesDeDados.Logica.GIAF
{
    /// <summary>
    /// Holds no per-instance state, so separate instances share the static client and logger. The
    /// remote document ids are built from local keys with fixed prefixes, and the same prefixes are
    /// reused when later documents refer back to earlier ones.
    /// </summary>
    public class GIAFService
    {
        /// <summary>
        /// A single client is shared by all requests and instances. Send puts credentials on each
        /// message, not on the client's default headers, so nothing request-specific is stored on
        /// the client.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sends the message synchronously, blocking on the task results. On HTTP 200 it
        /// deserializes the body into T. Any other status becomes an error Result that carries the
        /// reason phrase and the body. Exceptions raised by the transport or by JSON parsing are
        /// not caught here and reach the caller.
        /// </summary>
        private static Result<T> Send<T>(HttpRequestMessage msg)
        {

            // The header value is the Base64 form of "user:password" in ASCII. For example, user
            // "a" with password "b" gives "a:b", which encodes to "YTpi", so the header reads
            // "Basic YTpi".
            var byteArray = Encoding.ASCII.GetBytes(App.Parametros.Integracao.GIAFUserName + ":" + App.Parametros.Integracao.GIAFPassword);
            msg.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(byteArray));

            // The using block disposes the response only after the body has been read in either
            // branch.
            using (var response = Client.SendAsync(msg).Result)
            {
                // Only exactly 200 counts as success. A 201 or 204 response goes to the error
                // branch even though it is a success status.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var contents = response.Content.ReadAsStringAsync().Result;

                    T obj = JsonConvert.DeserializeObject<T>(contents);

                    Log.Debug($"[{msg.RequestUri}] Received response: {contents}");



                    return Result.NewOk(obj);
                }
                else
                {
                    var messageError = response.Content.ReadAsStringAsync().Result;
                    Log.Debug($"[{msg.RequestUri}] [{response.ReasonPhrase}] Received error: {messageError}");
                    // The error text has the form "reason -> body", for example "Bad Request ->
                    // {body}". The export methods pass this text on to the task log.
                    return Result.Error<T>(response.ReasonPhrase + " -> " + messageError);
                }
            }
        }

        /// <summary>
        /// Fetches the whole remote product list and creates each product that is missing locally,
        /// together with any new family. It reactivates known products that were inactive and
        /// rewrites their allergens. It then deactivates every active local product whose code is
        /// absent from the list. It returns an error only when the call fails or the payload
        /// reports failure. Problems with single products are written to taskExecution, and the
        /// loop carries on with the next product.
        /// </summary>
        public Result ImportarProdutos(DOScheduleTaskExecutions taskExecution)
        {
            Log.Debug("GIAF: ImportarProdutos - iniciar");

            // Unlike the other endpoints, this one uses a fixed company id in the query string
            // instead of GIAFEmpresaLogistica.
            var url = App.Parametros.Integracao.GIAFUrl + $"logistica/search/getProdutos?empresaId=PK_RALVAVIA";

            var httpMsg = new HttpRequestMessage(HttpMethod.Get, url);

            var resultado = Send<ProdutoResult>(httpMsg);
            if (!resultado.Ok)
            {
                Log.Debug("Erro ao cominicar com API");
                return Result.Error("erro ao cominicar com API");
            }

            var produtosResult = resultado.Value;
            // A call can succeed at HTTP level while the payload's own Result.Cod reports a
            // failure. Only "OK" lets processing go on.
            if (produtosResult.Result.Cod != "OK")
            {
                Log.Debug($"Erro ao obter lista de produtos: {produtosResult.Result.Cod} - {produtosResult.Result.DescricaoErro}");
                return Result.Error(produtosResult.Result.DescricaoErro);
            }

            var familias = DOFamilia.GetFamilias().ToList();
            var perfisFinanceiros = DOProdutoPlanoProfile.GetProdutoPlanoProfile().ToList();
            var ivaList = App.DB2.Query<DOIva>().ToList();

            Log.Debug($"Quantidade de produtos a processar {produtosResult.ProdutoList.Count}");
            taskExecution.NewLog($"Quantidade de produtos a processar {produtosResult.ProdutoList.Count}", "", ScheduleLogTipo.Info);

            foreach (var p in produtosResult.ProdutoList)
            {

                // A product without a family is neither created nor given allergens. Its code
                // still appears in the remote list, though, so the removal pass at the end does
                // not deactivate an existing local product with that code.
                if (string.IsNullOrEmpty(p.Familia))
                {
                    Log.Debug($"Produto sem familia definida : {p.ArtCod}");
                    taskExecution.NewLog("Produto sem familia definida : " + p.ArtCod, "", ScheduleLogTipo.Error);
                    continue;
                }

                // Existing products are matched by code. Their description, price and VAT are not
                // refreshed here; only their active flag and allergens change.
                var prodGiaf = DOProduto.GetByCodigo(p.ArtCod);
                if (prodGiaf == null)
                {
                    var familia = familias.Find(o => o.Codigo == p.Familia);
                    if (familia == null)
                    {
                        familia = new DOFamilia()
                        {
                            Codigo = p.Familia,
                            Nome = p.Familia
                        };
                        App.DB2.Save(familia);
                        familias.Add(familia);
                    }

                    // The financial profile is matched by name against GrupoContabilistico. If it
                    // is unknown, the product is skipped, but a family created just above for it
                    // stays saved.
                    var familiaFinanceira = perfisFinanceiros.Find(o => o.Nome == p.GrupoContabilistico);
                    if (familiaFinanceira == null)
                    {
                        Log.Debug($"Produto {p.ArtCod} > perfil financeiro não conhecido: {p.GrupoContabilistico}");
                        taskExecution.NewLog($"Produto {p.ArtCod} > perfil financeiro não conhecido: {p.GrupoContabilistico}", "", ScheduleLogTipo.Error);
                        continue;
                    }

                    DOIva iva = null;
                    // The incoming rate is divided by 100 before it is compared with the stored
                    // Taxa.
                    if (p.TaxaIVA != null)
                        iva = ivaList.Find(o => o.Taxa == p.TaxaIVA.Value / 100);

                    // When there is no incoming rate, or it matches nothing, the first VAT row in
                    // query order is used.
                    if (iva == null)
                        iva = ivaList.FirstOrDefault();

                    // New products start active with VAT included. PrecoBase falls back to 0 when
                    // PrecoVenda is missing, and ExternalID repeats the remote code.
                    prodGiaf = new DOProduto()
                    {
                        Codigo = p.ArtCod,
                        Descricao = p.Descricao,
                        Unidade = p.UnidadeMedida,
                        DescricaoCompleta = p.Descricao,
                        refFamilia = familia.ID,
                        refProdutoPlanoProfile = familiaFinanceira.ID,
                        refIva = iva.ID,
                        IvaIncluido = true,
                        PrecoBase = p.PrecoVenda ?? 0,
                        Activo = true,
                        ExternalID = p.ArtCod,
                        Cor = -1
                    };
                    // The Value returned by Save is used below as the new product's key for the
                    // import record.
                    var result = App.DB2.Save(prodGiaf);
                    if (!result.Ok)
                    {
                        Log.Warn($"Produto {p.ArtCod} > Erro: {result.Message}");
                        taskExecution.NewLog($"Produto {p.ArtCod} > Erro: {result.Message}", "", ScheduleLogTipo.Warning);
                        continue;
                    }


                    // registar produtos importados para confirmar/editar depois
                    var prodImp = new DOProdutoImportado()
                    {
                        refProduto = result.Value,
                        Data = DateTime.Now,
                        Confirmado = false
                    };
                    App.DB2.Save(prodImp);

                    taskExecution.NewLog($"Produto {p.ArtCod} foi adicionado", "", ScheduleLogTipo.Info);
                }
                else if (prodGiaf.Activo != true)
                {
                    // A product removed by an earlier run is active again once the service lists it.
                    App.DB2.UpdateProperties<DOProduto>(new { Activo = true }, prodGiaf.ID);
                }

                // alergénicos
                if (p.Alergenicos != null && p.Alergenicos.Count > 0)
                {

                    // Only the first allergen row found for the product is used and updated.
                    var alergenicos = App.DB2.FindByReference<DOProdutoAlergenicos>("refProduto", prodGiaf.ID).FirstOrDefault();

                    if (alergenicos == null)
                    {
                        alergenicos = new DOProdutoAlergenicos()
                        {
                            refProduto = prodGiaf.ID
                        };
                    }
                    else
                    {
                        // All fourteen categories on an existing row are reset to Nao before the
                        // incoming ones are set. A category that was dropped upstream is cleared
                        // this way. A new row keeps its default values instead.
                        alergenicos.Cat1 = AlergenicoTipos.Nao;
                        alergenicos.Cat2 = AlergenicoTipos.Nao;
                        alergenicos.Cat3 = AlergenicoTipos.Nao;
                        alergenicos.Cat4 = AlergenicoTipos.Nao;
                        alergenicos.Cat5 = AlergenicoTipos.Nao;
                        alergenicos.Cat6 = AlergenicoTipos.Nao;
                        alergenicos.Cat7 = AlergenicoTipos.Nao;
                        alergenicos.Cat8 = AlergenicoTipos.Nao;
                        alergenicos.Cat9 = AlergenicoTipos.Nao;
                        alergenicos.Cat10 = AlergenicoTipos.Nao;
                        alergenicos.Cat11 = AlergenicoTipos.Nao;
                        alergenicos.Cat12 = AlergenicoTipos.Nao;
                        alergenicos.Cat13 = AlergenicoTipos.Nao;
                        alergenicos.Cat14 = AlergenicoTipos.Nao;
                    }



                    foreach (var item in p.Alergenicos)
                    {
                        // The category is the text before the first dash. For example, "7-x" sets
                        // Cat7, and an entry with no dash such as "7" also works. Numbers outside
                        // 1 to 14 match no case and are ignored.
                        var aux = item.Split('-');
                        switch (aux[0])
                        {
                            case "1": alergenicos.Cat1 = AlergenicoTipos.Sim; break;
                            case "2": alergenicos.Cat2 = AlergenicoTipos.Sim; break;
                            case "3": alergenicos.Cat3 = AlergenicoTipos.Sim; break;
                            case "4": alergenicos.Cat4 = AlergenicoTipos.Sim; break;
                            case "5": alergenicos.Cat5 = AlergenicoTipos.Sim; break;
                            case "6": alergenicos.Cat6 = AlergenicoTipos.Sim; break;
                            case "7": alergenicos.Cat7 = AlergenicoTipos.Sim; break;
                            case "8": alergenicos.Cat8 = AlergenicoTipos.Sim; break;
                            case "9": alergenicos.Cat9 = AlergenicoTipos.Sim; break;
                            case "10": alergenicos.Cat10 = AlergenicoTipos.Sim; break;
                            case "11": alergenicos.Cat11 = AlergenicoTipos.Sim; break;
                            case "12": alergenicos.Cat12 = AlergenicoTipos.Sim; break;
                            case "13": alergenicos.Cat13 = AlergenicoTipos.Sim; break;
                            case "14": alergenicos.Cat14 = AlergenicoTipos.Sim; break;

                        }

                    }
                    // The row is saved once, after every incoming entry has been applied.
                    App.DB2.Save(alergenicos);

                }
                }


            // apagar produtos que não estão na lista
            var prodOnSIGE = App.DB2.Query<DOProduto>().Where("Activo = 1").ToList();

            foreach (var produto in prodOnSIGE)
            {
                // The list is scanned once for each local product. A product is kept when any
                // incoming ArtCod equals its Codigo, even if that incoming product was skipped
                // above.
                if (produtosResult.ProdutoList.Exists(o => o.ArtCod == produto.Codigo))
                {
                    // Do nothing
                }
                else
                {
                    App.DB2.UpdateProperties<DOProduto>(new { Activo = false }, produto.ID);
                    taskExecution.NewLog($"Produto {produto.Codigo} foi removido", "", ScheduleLogTipo.Info);
                }
            }

            return Result.NewOk("");
        }

        /// <summary>
        /// Asks for the stock movements of one warehouse between two instants, each formatted as
        /// yyyy-MM-ddTHH:mm:ss. Each movement becomes a local stock-entry document through
        /// DocumentoMovimento. A failed movement is logged and skipped, and the method returns Ok
        /// even if every movement fails.
        /// </summary>
        public Result ImportarMovimentos(string codigoArmazem, DateTime apartirData, DateTime fim, DOScheduleTaskExecutions taskExecution)
        {
            var url = App.Parametros.Integracao.GIAFUrl + $"logistica/search/getMovimentosStock?empresaId={App.Parametros.Integracao.GIAFEmpresaLogistica}&codArmazem={codigoArmazem}&dataIni={ apartirData.ToString("s") }&dataFim={fim.ToString("s")}";

            var httpMsg = new HttpRequestMessage(HttpMethod.Get, url);

            var resultado = Send<MovimentoResult>(httpMsg);

            if (!resultado.Ok)
            {
                Log.Debug("Erro ao cominicar com API");
                return Result.Error<List<Encomenda>>("erro ao cominicar com API");
            }

            var result = resultado.Value;

            if (result.Result.Cod != "OK")
            {
                Log.Debug($"Erro ao obter lista de encomendas: {result.Result.Cod} - {result.Result.DescricaoErro}");
                return Result.Error<List<Encomenda>>(result.Result.DescricaoErro);
            }

            // The warehouse is resolved from each movement's own CodArmazem against ExternalID,
            // not from the code that was requested. A movement for an unknown warehouse is logged
            // and skipped.
            var armazensList = DOArmazem.GetArmazensAtivos().ToList();

            taskExecution.NewLog("", $"Importação Stock: {result.MovimentosList.Count}", ScheduleLogTipo.Info);

            foreach (var mov in result.MovimentosList)
            {
                // criar sigedoc de stock e atualizar stock

                var armazem = armazensList.Find(o => o.ExternalID == mov.CodArmazem);
                if (armazem == null)
                {
                    taskExecution.NewLog($"Armazém não encontrado: {mov.CodArmazem}", "Importação Stock: " + mov.NumDoc, ScheduleLogTipo.Error);
                    continue;
                }

                // The supplier may not be found. DocumentoMovimento then stores the document with
                // no third party, through fornecedor?.ID.
                var fornecedor = DOTerceiro.GetFornecedorByCodigo(mov.Fornecedor);

                var r = DocumentoMovimento(mov.NumDoc, fornecedor, mov.Linhas, armazem);
                if (!r.Ok)
                {
                    taskExecution.NewLog(r.Message, "Importação Stock: " + mov.NumDoc, ScheduleLogTipo.Error);
                    continue;
                }
            }

            return Result.NewOk("");

        }

        /// <summary>
        /// Builds a stock-entry document in the series configured for GIAFEntradaEncomenda, in the
        /// given warehouse and at the database's current time. It adds one normal line per incoming
        /// line and sums the lines' TotalComIva into the document total. The document and its
        /// DOGIAFMovimento record are saved inside one transaction scope, and the record is
        /// returned.
        /// </summary>
        public static Result<DOGIAFMovimento> DocumentoMovimento(string numDocumento, DOTerceiro fornecedor, List<MovimentoLinha> linhas, DOArmazem armazem, string numEncomenda = null )
        {

            DOTipoDocumentoSerie serieStock = DOTipoDocumentoSeriePostoAplicacao.GetSerie(TiposConfiguracaoSerie.GIAFEntradaEncomenda, utilizador: null, revalidarPostoSerieAplicacao: false);
            var doc = DocumentFactory.Current.NewEntradaDeProdutos(serieStock, App.DB2.Now, armazem.ID);

            decimal total = 0;


            // Lines
            foreach (var l in linhas)
            {

                var produto = DOProduto.GetByCodigo(l.CodArtigo);

                // Quantity is passed as a double, and the description comes from the incoming
                // line.
                var linha = doc.AddLinhaNormal(produto, (double)l.Quantidade, l.PrecoUnitario, 0, 0, l.DescrArtigo);
                // The line order is copied only for lines tied to an order. ExportarDocumento
                // later sends Ordem back as NumLinInt when it exports that movement.
                if (!string.IsNullOrEmpty(numEncomenda))
                    linha.Ordem = l.NumLinInt;
                // For example, lines totalling 10 and 5.5 with VAT give a document total of 15.5.
                total += linha.Totais.TotalComIva;
            }

            doc.DbDocumento.refTerceiro = fornecedor?.ID;
            doc.Obs = "Documento: " + numDocumento;
            doc.DbDocumento.Total = total;

            DOGIAFMovimento entry = null;

            // If the document fails to save, the method returns without calling Complete, so the
            // scope ends uncompleted and no movement record is written.
            using (var tran = App.DB2.GetTransationScope())
            {
                var resultDoc = doc.Save();
                if (!resultDoc.Ok)
                    return Result.Error<DOGIAFMovimento>(resultDoc.Message);

                // For an order, Sincronizado and DataSincronizacao are not set, unlike in the
                // other branch. ExportarDocumentos retries records whose Sincronizado is 0 and
                // sends NumeroEncomenda with them.
                if (!string.IsNullOrEmpty(numEncomenda))
                {
                    entry = new DOGIAFMovimento()
                    {
                        NumeroEncomenda = numEncomenda,
                        refDocumento = doc.DbDocumento.DocumentoID,
                        Tipo = ""
                    };
                }
                else
                {
                    // Movements that came from the service are marked as synchronised at once.
                    // Because a movement record now exists for the document, the left join in
                    // ExportarDocumentos also skips it.
                    entry = new DOGIAFMovimento
                    {
                        NumeroDocumento = numDocumento,
                        refDocumento = doc.DbDocumento.DocumentoID,
                        Tipo = "",
                        Sincronizado = true,
                        DataSincronizacao = DateTime.Now
                    };
                }
                var resultMov = App.DB2.Save(entry);

                // Complete is reached only after both saves. The result of the movement save is
                // not checked before it.
                tran.Complete();

            }

            return Result.NewOk(entry);
        }

        /// <summary>
        /// Runs in two passes. The first pass posts every document with status 30 and one of the
        /// listed types that has no movement record. The second pass re-posts documents whose
        /// movement record has Sincronizado 0. A document that succeeds in the first pass gets a
        /// synchronised record, so the second pass does not send it again.
        /// </summary>
        public Result ExportarDocumentos(DOScheduleTaskExecutions taskExecution)
        {
            var documentos = App.DB2.Query<DODocumento>()
                .LeftJoin<DOGIAFMovimento>("tblGIAFMovimento.refDocumento = tblDocumento.DocumentoID", "", outer: true)
                .Where("tblGIAFMovimento.ID is null and tblDocumento.Status = 30 and tblDocumento.TipoDocumentoTipo in (2,3,7,8,26,27)")
                .ToList();

            // Results from this pass are not checked or logged. A failed document still has no
            // movement record, so the join selects it again on the next run.
            foreach (var doc in documentos)
                ExportarDocumento(doc, null);

            // Tentar enviar movimentos que ficaram por sincronizar
            var semEnvio = App.DB2.Query<DOGIAFMovimento>()
                .Where("Sincronizado = 0")
                .ToList();

            foreach (var item in semEnvio)
            {
                // A record with no document reference is looked up with id 0.
                var documento = DODocumento.GetByID(item.refDocumento.GetValueOrDefault());
                var exportResult = ExportarDocumento(documento, item.ID);
                if (!exportResult.Ok)
                {
                    taskExecution.NewLog(exportResult.Message, "Envio Stock: " + documento.InvoiceNo, ScheduleLogTipo.Error);

                }
            }

            return Result.NewOk("");
        }

        /// <summary>
        /// Builds one stock movement from a local document and posts it. When movimentoID is null,
        /// a new synchronised record is inserted on success. When it is set, the existing record
        /// provides the order number and line order and is marked as synchronised instead.
        /// </summary>
        public Result ExportarDocumento(DODocumento documento, long? movimentoID)
        {
            List<Linha> linhas = new List<Linha>();

            var doc = App.DB2.FindByKey<DOGIAFMovimento>(movimentoID);

            // This is "E" or "S" for the mapped types and empty for every other type.
            var tipo = TipoMovimento(documento.TipoDocumentoTipo.GetValueOrDefault());

            var numLinha = 1;

            // Lines are ordered by ID so that numbering stays stable. Lines without a product are
            // skipped and do not use a number. For example, line IDs 5 (text), 7 and 9 are sent as
            // linha 1 and 2.
            foreach (var linha in documento.DocumentoLinhaDocumentos.OrderBy(p => p.ID).ToList())
            {
                if (linha.refProduto == null) continue;

                var l = new Linha()
                {
                    linha = numLinha,
                    CodArtigo = linha.Produto.Codigo,
                    DescrArtigo = linha.Descricao,
                    Quantidade = (decimal)linha.Quant.Value,
                    PrecoUnitario = linha.PrecoUnitario.GetValueOrDefault(),
                    UnidadeMedida = linha.Produto.Unidade,
                    NumDocInt = doc != null ? doc.NumeroEncomenda : "",
                    NumLinInt = doc != null ? linha.Ordem : null
                };
                numLinha++;
                linhas.Add(l);
            }

            var armazem = DOArmazem.GetByID(documento.refArmazem.GetValueOrDefault());

            // The remote document number is "UNI0" followed by the local ID, for example ID 123
            // becomes "UNI0123".
            var movimentoStock = new MovimentosStockInput()
            {
                NumDoc = "UNI0" + documento.ID.ToString(),
                TipoDoc = TipoDocumento(documento.TipoDocumentoTipo.GetValueOrDefault(), documento.TipoDocumentoSerie.Sigla),
                DataMov = documento.Data.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm:ss"),
                CodArmazem = armazem?.ExternalID ?? "",
                Fornecedor = "",
                NomeFornecedor = "",
                NumEnc = doc != null ? doc.NumeroEncomenda : "",
                TipoMov = tipo,
                CodMov = "CS",
                Linhas = linhas,
            };

            // This uses the same fixed company id as ImportarProdutos.
            var m = new MovimentoStock()
            {
                EmpresaId = "PK_RALVAVIA",
                MovimentosStockInput = new List<MovimentosStockInput>() { movimentoStock }
            };

            Log.Debug("movimentoStock: " + JsonConvert.SerializeObject(m));
            var url = App.Parametros.Integracao.GIAFUrl + "logistica/save/registoMovimentosStocks";
            var httpMsg = new HttpRequestMessage(HttpMethod.Post, url);
            var json = JsonConvert.SerializeObject(m);
            httpMsg.Content = new StringContent(json, Encoding.UTF8, "application/json");


            var resultado = Send<MovimentoStockResult>(httpMsg);

            // A transport or HTTP failure is returned as it is, and nothing is recorded locally.
            if (!resultado.Ok)
                return resultado;

            // check call result
            if (resultado.Value.result.Cod != "OK")
            {
                return Result.Error(resultado.Value.result.DescricaoErro);
            }

            if (doc != null) // SE MOVIMENTO JÁ EXISTIA
            {
                doc.Sincronizado = true;
                doc.DataSincronizacao = DateTime.Now;
                App.DB2.Save(doc);
            }
            else // SE MOVIMENTO NÃO EXISTIA, CRIAR UM NOVO
            {
                // The new record carries the document date and the document code that was sent,
                // and EmEnvio is false. Its existence keeps ExportarDocumentos from selecting the
                // document again.
                App.DB2.Save(new DOGIAFMovimento()
                {
                    refDocumento = documento.DocumentoID,
                    Sincronizado = true,
                    Data = documento.Data,
                    Tipo = movimentoStock.TipoDoc,
                    DataSincronizacao = DateTime.Now,
                    EmEnvio = false
                });
            }

            return Result.NewOk("");
        }

        /// <summary>
        /// Maps a local document type to the movement direction code sent with a stock export. It
        /// returns "E" for the first group and "S" for the second. Every other type, including
        /// RecepcaoFornecedor, gives an empty string.
        /// </summary>
        private string TipoMovimento(TiposDocumento tipoDocumento)
        {
            switch (tipoDocumento)
            {
                case TiposDocumento.NotaCredito:
                case TiposDocumento.FaturaRecibo:
                case TiposDocumento.DevolucaoCosignacaoAutorizada:
                case TiposDocumento.ConsignacaoClienteAceite:
                case TiposDocumento.DevolucaoRegularizacao:
                case TiposDocumento.AnulacaoGuiaServico:
                    {
                        return "E";
                    }

                case TiposDocumento.FaturaADinheiro:
                case TiposDocumento.FaturaSimplificada:
                case TiposDocumento.NotaDebito:
                case TiposDocumento.DocumentoReserva:
                case TiposDocumento.OrcamentoAceite:
                case TiposDocumento.DevolucaoConsignacao:
                case TiposDocumento.ReservaDocumento:
                case TiposDocumento.GuiaServico:
                    {
                        return "S";
                    }

            }

            return "";
        }

        /// <summary>
        /// Maps a local document type to the remote document code. The vendaDinheiro flag changes
        /// only three cases: FaturaADinheiro gives "FA" or "FR", FaturaSimplificada gives "FS" or
        /// "FR", and NotaCredito gives "NC" or "NCFR". DocumentoOutrosFormatos depends on the
        /// series sigla: "CR" gives "FADN" and any other sigla gives "FAD".
        /// </summary>
        private string TipoDocumento(TiposDocumento tipoDocumento, string serie, bool vendaDinheiro = false)
        {
            switch (tipoDocumento)
            {
                case TiposDocumento.FaturaADinheiro:
                    {
                        return vendaDinheiro ? "FA" : "FR";
                    }
                case TiposDocumento.FaturaSimplificada:
                    {
                        return vendaDinheiro ? "FS" : "FR";
                    }
                case TiposDocumento.NotaCredito:
                    {
                        return vendaDinheiro ? "NC" : "NCFR";
                    }
                case TiposDocumento.NotaDebito:
                    {
                        return "ND";
                    }
                case TiposDocumento.FaturaRecibo:
                    {
                        return "NE";
                    }
                case TiposDocumento.DocumentoReserva:
                    {
                        return "SS";
                    }
                case TiposDocumento.OrcamentoAceite:
                    {
                        return "AC";
                    }
                case TiposDocumento.ConsignacaoClienteAceite:
                    {
                        return "AAC";
                    }
                case TiposDocumento.DevolucaoConsignacao:
                    {
                        return "DI";
                    }
                case TiposDocumento.DevolucaoCosignacaoAutorizada:
                    {
                        return "ADI";
                    }
                case TiposDocumento.DevolucaoRegularizacao:
                    {
                        return "RE";
                    }
                case TiposDocumento.ReservaDocumento:
                    {
                        return "RS";
                    }
                case TiposDocumento.GuiaServico:
                    {
                        return "CM";
                    }
                case TiposDocumento.RecepcaoFornecedor:
                    {
                        return "RC";
                    }
                case TiposDocumento.RequisicaoRecebida:
                    {
                        return "RR";
                    }
                case TiposDocumento.DocumentoOutrosFormatos:
                    {
                        return serie == "CR" ? "FADN" : "FAD";
                    }


            case TiposDocumento.TalaoConsulta:
            case TiposDocumento.SeguroSaude:
            case TiposDocumento.FaturaAberta:
            case TiposDocumento.ConsignacaoCliente:
            case TiposDocumento.ConsignacaoClienteADinheiro:
            case TiposDocumento.ReceituarioDeHigieneESaude:
            case TiposDocumento.ReservaDeHigieneESaude:
            case TiposDocumento.TalaoConsultaCliente:
                    {
                        return "";
                    }
            case TiposDocumento.AnulacaoGuiaServico:
                {
                    return "ACM";
                }
            case TiposDocumento.AnulacaoDocumentoOutrosFormatos:
                {
                    return "DVAD";
                }
        }


            return "";
        }


        /// <summary>
        /// Returns the open orders that the service lists for one warehouse, each with its lines,
        /// or an error when the call or the payload fails.
        /// </summary>
        public Result<List<Encomenda>> ObterEncomendas(string codigoArmazem)
        {
            var url = App.Parametros.Integracao.GIAFUrl + $"logistica/search/getEncomendas?empresaId={App.Parametros.Integracao.GIAFEmpresaLogistica}&codArmazem={codigoArmazem}";

            var httpMsg = new HttpRequestMessage(HttpMethod.Get, url);

            var resultado = Send<EncomendaResult>(httpMsg);
            if (!resultado.Ok)
            {
                Log.Debug("Erro ao cominicar com API");
                return Result.Error<List<Encomenda>>("erro ao cominicar com API");
            }

            var result = resultado.Value;

            if (result.Result.Cod != "OK")
            {
                Log.Debug($"Erro ao obter lista de encomendas: {result.Result.Cod} - {result.Result.DescricaoErro}");
                return Result.Error<List<Encomenda>>(result.Result.DescricaoErro);
            }


            return Result.NewOk(result.EncomendaList);
        }

        /// <summary>
        /// Fetches the full order list on every call and keeps the first order whose number
        /// matches. Only that order's lines are returned.
        /// </summary>
        public Result<List<EncomendaLinha>> ObterEncomendaDetalhe(string codigoArmazem, string numEncomenda)
        {

            var r = ObterEncomendas(codigoArmazem);
            if (!r.Ok)
                return Result.Error<List<EncomendaLinha>>(r.Message);

            // Order numbers must match exactly. If no order matches, the method returns an error
            // instead of an empty list.
            var encomenda = r.Value.Find(o => o.NumEncomenda == numEncomenda);
            if (encomenda == null)
                return Result.Error<List<EncomendaLinha>>("Encomenda não encontrada");

            return Result.NewOk(encomenda.Linhas);
        }

        /// <summary>
        /// Sends every document with status 30 and one of the listed types that has no
        /// DODocumentoTransferido row, in DocumentoID order. The switch below sends settlement
        /// types through SendDocumentoTesouraria and billing types through SendDocumentoFaturacao,
        /// and each of those records the transfer on success. A selected type that matches neither
        /// case is not sent or recorded, so it is selected again on later runs.
        /// </summary>
        public Result ExportarFinanceiro(DOScheduleTaskExecutions taskExecution)
        {
            var docs = App.DB2
                .Query<DODocumento>()
                .LeftJoin<DODocumentoTransferido>("tblDocumentoTransferido.refDocumento = tblDocumento.DocumentoID", "", outer: true)
                .Where("tblDocumentoTransferido.ID is null AND tblDocumento.Status = 30 AND tblDocumento.TipoDocumentoTipo in (2,3,7,6,9,-9)")
                .OrderBy("tblDocumento.DocumentoID")
                .ToList();

            taskExecution.NewLog("", $"Documento para exportar: {docs.Count}", ScheduleLogTipo.Info);

            foreach (var doc in docs)
            {

                // verificar se cliente é consumidor final ou não tem numero de conta corrente
                var codEntidade = "";
                // A document with a positive third-party reference is sent with a fixed entity
                // code. Otherwise the entity comes from the document's user.
                if (doc.refTerceiro.GetValueOrDefault() > 0)
                {
                    codEntidade = "999999990";
                }
                else
                {
                    // novo cliente -> criar no GIAF primeiro
                    var user = doc.Utilizador;
                    // A user is registered remotely only while it has no Codigo. Saving the
                    // returned code on the user lets the user's later documents reuse it without
                    // another registration.
                    if (string.IsNullOrEmpty(user.Codigo))
                    {
                        // When the user's NIF equals the fixed code used above, "E" plus the
                        // process number is sent instead, for example Processo 42 gives "E42".
                        var nif = user.NContribuinte == "999999990" ? $"E{user.Processo}" : user.NContribuinte;
                        var ent = new Entidade()
                        {
                            codigoEntidadeGIAF = "",
                            nomeEntidade = user.NomeCompleto.SafeLeft(50),
                            nifEntidade = nif,
                            codPaisNIFEntidade = "PT",
                            moradaEntidade = user.Morada.SafeLeft(60),
                            codPostalEntidade = $"{user.CodigoPostal}-{user.CodigoPostalExtencao}",
                            localidadeEntidade = user.CodigoPostalDesignacao,
                            codPaisEntidade = "PT"
                        };
                        // If registration fails, the document is skipped without a transfer row,
                        // so it is tried again on the next run.
                        var r = RegistarEntidade(ent);
                        if (!r.Ok)
                        {
                            taskExecution.NewLog(r.Message, "Criar entidade para envio documento: " + doc.InvoiceNo, ScheduleLogTipo.Error);
                            continue;
                        }

                        user.Codigo = r.Value;
                        App.DB2.Save(user);
                    }

                    codEntidade = user.Codigo;
                }

                switch (doc.TipoDocumentoTipo)
                {
                    case TiposDocumento.RecepcaoFornecedor:
                    case TiposDocumento.DocumentoOutrosFormatos:
                    case TiposDocumento.AnulacaoDocumentoOutrosFormatos:
                    case TiposDocumento.RequisicaoRecebida:
                        {
                            var r2 = SendDocumentoTesouraria(doc, codEntidade);
                            if (!r2.Ok)
                                taskExecution.NewLog(r2.Message, "Envio documento: " + doc.InvoiceNo, ScheduleLogTipo.Error);
                            break;
                        }
                    case TiposDocumento.FaturaADinheiro:
                    case TiposDocumento.FaturaSimplificada:
                    case TiposDocumento.NotaCredito:
                        {
                            var r1 = SendDocumentoFaturacao(doc, codEntidade);
                            if (!r1.Ok)
                                taskExecution.NewLog(r1.Message, "Envio documento: " + doc.InvoiceNo, ScheduleLogTipo.Error);
                            break;
                        }
                }
            }

            return Result.NewOk("");
        }

        /// <summary>
        /// Posts the entity to the entity service under the financial company id. A sucesso of "0"
        /// or "2" is accepted, and both return codigoEntidadeGIAF. Any other value returns
        /// mensagemErro, and an HTTP failure returns Send's message.
        /// </summary>
        private Result<string> RegistarEntidade(Entidade entidadeGIAF)
        {
            // criar entidade
            var url = App.Parametros.Integracao.GIAFUrl + $"GIAFEntidadeService?standard=true&empresaId={App.Parametros.Integracao.GIAFEmpresaFinanceira}";

            var httpMsg = new HttpRequestMessage(HttpMethod.Post, url);
            var json = JsonConvert.SerializeObject(entidadeGIAF);
            Log.Debug($"{httpMsg.RequestUri} > {json}");
            httpMsg.Content = new StringContent(json, Encoding.UTF8, "application/json");

            var resultado = Send<EntidadeResult>(httpMsg);
            if (resultado.Ok && resultado.Value.sucesso == "0")
                return Result.NewOk(resultado.Value.codigoEntidadeGIAF);

            else if (resultado.Ok && resultado.Value.sucesso == "2")
                return Result.NewOk(resultado.Value.codigoEntidadeGIAF);

            else
                return Result.Error<string>(resultado.Ok ? resultado.Value.mensagemErro : resultado.Message);
        }

        /// <summary>
        /// Sends a billing document with one detail per normal line, plus a receipt-style
        /// settlement when advances were applied, and then records the transfer. If the settlement
        /// send fails, no transfer row is written, so the next run sends the billing document again
        /// as well.
        /// </summary>
        private Result SendDocumentoFaturacao(DODocumento documento, string codigoEntidadeGIAF)
        {
            var detalheLista = new List<Detalhe>();

            decimal valorIVA = 0;

            foreach (var linhaDoc in documento.DocumentoLinhaDocumentos.ToList())
            {
                if (linhaDoc.Tipo != DocumentoLinhaTipos.Normal) continue; // saltar linhas de totalizadores

                // The VAT of the document is the sum of the normal lines' TotalIva. Total lines
                // are left out so they are not counted twice.
                valorIVA += linhaDoc.TotalIva.GetValueOrDefault();

                var detalhe = new Detalhe()
                {
                    artigo = linhaDoc.Produto.Codigo, // "SERV00004",
                    valorLinha = (linhaDoc.TotalSemIva.GetValueOrDefault() + linhaDoc.TotalIva.GetValueOrDefault()), //"118.45",
                    valorIVA = linhaDoc.TotalIva.GetValueOrDefault() //"5.64"                            
                };
                // A credit note points at the invoice it reverses through "UNI0" and that
                // invoice's id.
                if (documento.TipoDocumentoTipo == TiposDocumento.NotaCredito)
                {
                    var docOriginal = DODocumento.GetByID((long)documento.refDocumentoExtorno);
                    detalhe.idFatura = "UNI0" + documento.refDocumentoExtorno.ToString();
                    // The receipt id depends on the original document. If the original is not an
                    // invoice-receipt, the id is "UNIX" and the original id, which is the id given
                    // below to the settlement sent with that original's advances. Otherwise the id
                    // is "UNI0" and the first receipt linked to the original.
                    if (!docOriginal.IsFacturaRecibo.GetValueOrDefault())
                    {
                        detalhe.idRecibo = "UNIX" + documento.refDocumentoExtorno.ToString();
                    }
                    else
                    {
                        var recibo = DODocumentoRecibo.GetRecibos(documento.refDocumentoExtorno.Value).FirstOrDefault();
                        detalhe.idRecibo = "UNI0" + recibo.refRecibo.ToString(); 
                    }

                }

                detalheLista.Add(detalhe);                
            }

            // isFatura is true when the document has a third party or is an invoice-receipt. It is
            // passed as vendaDinheiro, so for example a FaturaSimplificada is sent as "FS" in that
            // case and as "FR" otherwise.
            var isFatura = false;

            if (documento.refTerceiro != null)
            {
                isFatura = true;
            }
            else if (documento.IsFacturaRecibo ?? false)
            {
                isFatura = true;
            }


            var doc = new Documento()
            {
                codigoEntidadeGIAF = codigoEntidadeGIAF,
                id = "UNI0" + documento.DocumentoID.ToString(),
                tipoDocumento = TipoDocumento(documento.TipoDocumentoTipo.GetValueOrDefault(), documento.TipoDocumentoSerie.Sigla, isFatura),
                dataDocumento = documento.Data.GetValueOrDefault().ToString("dd-MM-yyyy"),
                numDocumento = documento.Num.ToString(),
                valorDocumento = documento.Total.GetValueOrDefault(),
                valorIVA = valorIVA,
                estado = "",
                detalhe = detalheLista
            };

            var r = SendDocumento("GIAFDocumentoService", doc);
            if (!r.Ok)
                return Result.Error(r.Message);


            // Advances are found by the document's ID. The settlement is sent only when at least
            // one advance exists.
            var adiantamentos = App.DB2.FindByReference<DODocumentoAdiantamento>("refDocumento", documento.ID).ToList();
            if (adiantamentos.Count > 0)
            {

                List<LinhaTesouraria> detalhe2 = new List<LinhaTesouraria>();

                // The first settlement line is the document itself at its full total. The advance
                // lines that follow carry the amounts applied from each advance.
                detalhe2.Add(new LinhaTesouraria
                {
                    tipoDocumentoaReg = TipoDocumento(documento.TipoDocumentoTipo.GetValueOrDefault(), documento.TipoDocumentoSerie.Sigla),
                    numDocumentoaReg = documento.Num.GetValueOrDefault(),
                    dataDocumentoaReg = documento.Data.GetValueOrDefault().ToString("dd-MM-yyyy"),
                    valorDocumentoaReg = documento.Total.GetValueOrDefault(),
                    idAReg = "UNI0" + documento.DocumentoID.ToString()
                });

                foreach (var a in adiantamentos)
                {
                    var adiantamento = DODocumento.GetByID(a.refAdiantamento);

                    detalhe2.Add(new LinhaTesouraria
                    {
                        tipoDocumentoaReg = TipoDocumento(adiantamento.TipoDocumentoTipo.GetValueOrDefault(), documento.TipoDocumentoSerie.Sigla),
                        numDocumentoaReg = adiantamento.Num.GetValueOrDefault(),
                        dataDocumentoaReg = adiantamento.Data.GetValueOrDefault().ToString("dd-MM-yyyy"),
                        valorDocumentoaReg = a.Valor,
                        idAReg = "UNI0" + adiantamento.DocumentoID.ToString()
                    });
                }

                // The "UNIX" prefix keeps this settlement's id apart from the billing document's
                // "UNI0" id, even though both are built from the same DocumentoID. The total is
                // sent as 0 and the payment mode is fixed.
                var docTesouraria = new DocumentoTesouraria
                {
                    codigoEntidadeGIAF = codigoEntidadeGIAF,
                    id = "UNIX" + documento.DocumentoID.ToString(),
                    tipoDocumento = "RECFR",
                    dataDocumento = documento.Data.GetValueOrDefault().ToString("dd-MM-yyyy"),
                    numDocumento = documento.Num.ToString(),
                    valorDocumento = 0, 
                    modalidadePagamento = "RENUM",
                    estado = "",
                    adiantamento = "N", 
                    detalhe1 = detalhe2
                };

                r = SendDocumento("GIAFDocumentoTesourariaService", docTesouraria);
                if (!r.Ok)
                    return Result.Error(r.Message);
            }

            var item = new DODocumentoTransferido
            {
                refDocumento = documento.ID,
                UltimaDataEnvioTemporaria = DateTime.Now,
                UltimaDataEnvioConfirmada = DateTime.Now
            };

            App.DB2.Save(item);

            return Result.NewOk("");
        }

        /// <summary>
        /// Sends a settlement document with one line per line that references an origin document.
        /// Types are mapped with vendaDinheiro true, and the transfer is recorded only after the
        /// service accepts the document.
        /// </summary>
        private Result SendDocumentoTesouraria(DODocumento documento, string codigoEntidadeGIAF)
        {
            var detalheLista = new List<LinhaTesouraria>();

            foreach (var linhaDoc in documento.DocumentoLinhaDocumentos.ToList())
            {

                // Only lines that point to an origin document are settled. Each one expands into
                // that origin's product lines with their tax-inclusive amounts.
                if (linhaDoc.RecRefDocumento == null) continue; // saltar linhas de totalizadores 

                // The origin document is loaded once for each referencing line. If two lines point
                // at the same origin, it appears twice in the settlement.
                var docOrigem = DODocumento.GetByID(linhaDoc.RecRefDocumento.Value);

                var detalhe2 = new List<Detalhe2>();
                foreach (var linhaDoc2 in docOrigem.DocumentoLinhaDocumentos.ToList())
                {
                    // Lines with no product, such as text or total lines, are not settled.
                    if (linhaDoc2.refProduto == null) continue;

                    detalhe2.Add(new Detalhe2()
                    {
                        artigo = linhaDoc2.Produto.Codigo, //"SERV00004",
                        valorCobrado = (linhaDoc2.TotalSemIva.GetValueOrDefault() + linhaDoc2.TotalIva.GetValueOrDefault()) //"118.45"                            
                    });
                }

                // The settled document is identified by "UNI0" and its DocumentoID, the same id
                // used when it was sent as a billing document. Its type code, however, is mapped
                // with the settling document's series sigla.
                detalheLista.Add(new LinhaTesouraria()
                {
                    tipoDocumentoaReg = TipoDocumento(docOrigem.TipoDocumentoTipo.GetValueOrDefault(), documento.TipoDocumentoSerie.Sigla, true),
                    numDocumentoaReg = docOrigem.Num.GetValueOrDefault(),
                    dataDocumentoaReg = docOrigem.Data.GetValueOrDefault().ToString("dd-MM-yyyy"),
                    valorDocumentoaReg = docOrigem.Total.GetValueOrDefault(),
                    idAReg = "UNI0" + docOrigem.DocumentoID.ToString(),

                    detalhe2 = detalhe2
                });

            }


            // The advance flag is "S" for the two other-format types and the two advance types,
            // and "N" for every other type.
            var adiantamento = "N";
            if (documento.TipoDocumentoTipo == TiposDocumento.DocumentoOutrosFormatos || documento.TipoDocumentoTipo == TiposDocumento.AnulacaoDocumentoOutrosFormatos || documento.TipoDocumentoTipo == TiposDocumento.Adiantamento || documento.TipoDocumentoTipo == TiposDocumento.AnulacaoAdiantamento)
                adiantamento = "S";

            // The payment mode is the code of the first payment's mode. It falls back to "RENUM"
            // when there is no payment or the code is empty.
            var modalidadePagamento = "RENUM";
            var pag = documento.DocumentoPagamentosDocumentos.FirstOrDefault();
            var m = pag?.ModoPagamento.Codigo;
            if (!string.IsNullOrEmpty(m))
                modalidadePagamento = m;


            var doc = new DocumentoTesouraria()
            {
                codigoEntidadeGIAF = codigoEntidadeGIAF,
                id = "UNI0" + documento.DocumentoID.ToString(),
                tipoDocumento = TipoDocumento(documento.TipoDocumentoTipo.GetValueOrDefault(), documento.TipoDocumentoSerie.Sigla, true),
                dataDocumento = documento.Data.GetValueOrDefault().ToString("dd-MM-yyyy"),
                numDocumento = documento.Num.ToString(),
                valorDocumento = documento.Total.GetValueOrDefault(),
                modalidadePagamento = modalidadePagamento,
                estado = "",
                adiantamento = adiantamento,
                detalhe1 = detalheLista
            };

            var r = SendDocumento("GIAFDocumentoTesourariaService", doc);
            if (!r.Ok) return r;

            // The transfer row is written only after a successful send. Its presence keeps
            // ExportarFinanceiro's query from selecting the document again.
            var item = new DODocumentoTransferido
            {
                refDocumento = documento.ID,
                UltimaDataEnvioTemporaria = DateTime.Now,
                UltimaDataEnvioConfirmada = DateTime.Now
            };

            App.DB2.Save(item);

            return Result.NewOk("");
        }


        /// <summary>
        /// Posts any payload as JSON to the named service under the financial company id. Success
        /// requires both HTTP success and a sucesso of exactly "0"; unlike RegistarEntidade, "2" is
        /// treated as an error here.
        /// </summary>
        private Result<RespostaDocumento> SendDocumento<T>(string metodo, T doc)
        {
            var url = App.Parametros.Integracao.GIAFUrl + metodo + "?empresaId=" + App.Parametros.Integracao.GIAFEmpresaFinanceira;

            var httpMsg = new HttpRequestMessage(HttpMethod.Post, url);


            var json = JsonConvert.SerializeObject(doc);
            Log.Debug($"{httpMsg.RequestUri} > {json}");
            httpMsg.Content = new StringContent(json, Encoding.UTF8, "application/json");

            var resultado = Send<RespostaDocumento>(httpMsg);
            if (!resultado.Ok || resultado.Value.sucesso != "0")
            {
                var msg = "";
                if (!resultado.Ok)
                    msg = resultado.Message;
                else
                    msg = String.Join("|", resultado.Value.mensagensErro);

                return Result.Error<RespostaDocumento>(msg);
            }

            return resultado;
        }
    }
}
