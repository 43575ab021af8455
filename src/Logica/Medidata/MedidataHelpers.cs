/*
 * Exports a period's selected documents to the Medidata education web service, first as a revenue
 * document and later as a receipt document, and stores a local copy of each piece the service
 * accepts. Each public method first calls Autenticar, which builds the shared client once per
 * instance and fetches a fresh credential that every later call in that run uses. Revenue goes out
 * as a header, then lines grouped by revenue classification, then a closing check of line count
 * and total. Receipts reread the stored revenue lines and send a header plus one line for each.
 * Every object is sent as a one-row DataSet built by reflection.
 */
using IntegracoesDeDados.MedidataEduca;
using MicroIO.Core.Types;
using Newtonsoft.Json;
using SIGE.Business.Apps;
using SIGE.Business.Attributes;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;

namespace IntegracoesDeDados.Logica.Medidata
{
    public class MedidataHelpers
    {
        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();


        #region Login e variaveis


        /// <summary>
        /// Created lazily by Autenticar and reused for every later service call of this instance;
        /// the other methods use it without a null check, so Autenticar must have succeeded first.
        /// </summary>
        private IntWsEduca MedidataClienteWS = null;
        /// <summary>
        /// Returns the session from GetCredencial only when its credencial is non-empty; any other
        /// outcome, including an exception from the client, is logged and yields null, which every
        /// public caller turns into a connection error.
        /// </summary>
        private sessao Autenticar()
        {
            try
            {
                //acertar o ssl da medidata
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; //obrigatório para tls1.2

                // The endpoint URL is read from configuration only when the client is built, so a
                // changed setting takes effect only on a new helper instance.
                if (MedidataClienteWS == null)
                {
                    MedidataClienteWS = new IntegracoesDeDados.MedidataEduca.IntWsEduca();
                    MedidataClienteWS.Url = App.Parametros.Integracao.MedidataEndereco;
                }
                var s = MedidataClienteWS.GetCredencial(App.Parametros.Integracao.MedidataUtilizador, App.Parametros.Integracao.MedidataPassword);

                if (s != null && !string.IsNullOrEmpty(s.credencial))
                {
                    return s;
                }
                else
                {
                    Log.Error("Status " + s.status.ToString());
                    Log.Error("Não foi possivel atenticar o utilizador no medidata");
                }
            }
            catch (Exception e)
            {
                Log.Error("ERRO ao autenticar: " + e.ToString());
            }
            return null;
        }
        #endregion Login e variaveis


        /// <summary>
        /// Fetches the payment types only to write them to the debug log; the returned Result
        /// carries nothing from the reply.
        /// </summary>
        public Result ConsultarTipoPagamento()
        {
            var s = Autenticar();
            if (s == null)
                return Result.Error("Erro ao ligar ao serviço da Medidata");

            Log.Debug("Medidata Consultar tipo pagamento - Login ok");
            var lret = MedidataClienteWS.TiposPagamento(s.credencial);

            Log.Debug("TiposPagamento > " + lret.GetXml());

            return Result.NewOk("");

        }
        /// <summary>
        /// Sends every qualifying document from the day after the last exported revenue document up
        /// to dataFimExportacao as one revenue document in three steps. Each step stores what the
        /// service accepted before the next step runs, so a failure later on leaves the earlier
        /// pieces both stored and sent.
        /// </summary>
        public Result DocumentoReceita(DateTime dataFimExportacao, string operadornome)
        {
            Log.Debug("Medidata documento de Receita");

            var s = Autenticar();
            if (s == null)
                return Result.Error("Erro ao ligar ao serviço da Medidata");

            Log.Debug("Medidata documento de Receita - Login ok");

            //CONSULTAR OS DocumentoS A TRANSFERIR
            var ultimaExportacao = DOMedidataCDR.GetLastSent();
            // With no previous export the window starts after a fixed early day, so all older
            // documents qualify.
            var dataInicioExportacao = ultimaExportacao?.Data ?? new DateTime(1800, 1, 1);

            // If the last export is dated the same day as the requested end, that day counts as
            // already done. Example: last export on day D and end D gives this error; end D+2
            // gives the window D+1 to D+2.
            if (dataInicioExportacao.Date == dataFimExportacao.Date)
                return Result.Error("Erro documento já exportado");

            // Moves to midnight of the next day so the last exported day is not sent again.
            dataInicioExportacao = dataInicioExportacao.AddDays(1).Date;

            try
            {
                var documentos = this.SelectForReceita(dataInicioExportacao, dataFimExportacao);
                // No documents is a success with nothing sent and nothing stored.
                if (documentos.Count == 0)
                    return Result.NewOk("OK");

                // Refund documents subtract their total and a missing total counts as zero; for
                // totals 100 and 30, with the 30 a refund, the sum is 70. A net of zero or less
                // stops the export before anything is sent.
                var valor = documentos.Sum(o => o.IsExtorno() ? -o.Total.GetValueOrDefault() : o.Total.GetValueOrDefault());
                if (valor <= 0)
                    return Result.Error("Valor é negativo");

                Log.Debug("Medidata documento receita");
                //Cabecao do documento CDR - Tab: medidataCDR
                var medidataCDR = this.CreateCabecalhoCDR(s, dataFimExportacao, operadornome);
                // && binds tighter than ||, so the header is rejected when it is null, when a
                // non-empty status parses below zero, or when its ID is still 0 after the insert.
                if (medidataCDR == null || !String.IsNullOrEmpty(medidataCDR.Rstatus) && int.Parse(medidataCDR.Rstatus) < 0 || medidataCDR.ID == 0)
                    return Result.Error("Erro a criar cabeçalho de receita");

                //Corpo do documento
                Log.Debug("Medidata documento receita linhas");
                // Null means the service rejected a line; an empty list means no classification
                // kept a positive total.
                var medidataCDRLinhas = CreateLinhasCDR(documentos, medidataCDR, s);
                if (medidataCDRLinhas == null || medidataCDRLinhas.Count == 0)
                    return Result.Error("Erro a criar linhas de receita");

                //rodape 
                Log.Debug("Medidata conferencia receita");
                // The closing check reports the number of accepted lines and their summed total to
                // the service.
                var medidataConferenciaReceita = this.CreateConferenciaReceita(medidataCDR, s, medidataCDRLinhas, dataFimExportacao);
                if (medidataConferenciaReceita == null || (!String.IsNullOrEmpty(medidataConferenciaReceita.Rstatus) && int.Parse(medidataConferenciaReceita.Rstatus) < 0 || medidataConferenciaReceita.ID == 0))
                {
                    Log.Error("Erro a criar conferencia de receita");
                    return Result.Error("Erro a criar conferencia de receita");
                }
                return Result.NewOk("OK");

            }
            catch (Exception e)
            {
                // Any exception in the three steps ends here; pieces already stored and sent are
                // not undone.
                Log.Error(e);
                return Result.Error("Errogeral na integração medidata: " + e.ToString());
            }
        }

        /// <summary>
        /// Returns the configured entity's documents with status 30 and one of the listed document
        /// types dated inside the window, or null when no entity is configured. The end bound is
        /// midnight after dataFim and exclusive, so documents at any time on the end day are
        /// included.
        /// </summary>
        private List<DODocumento> SelectForReceita(DateTime dataInicio, DateTime dataFim)
        {
            var ent = App.Parametros.Integracao.MedidataEntidadeIntegrada;
            if (ent is null)
            {
                Log.Error("Entidade para exportação para medidata não está configurada");
                return null;
            }

            return App.DB2.Query<DODocumento>()
                  .Where("Status = 30 AND Data >= @DataInicio and Data < @DataFim and refentidade = @EntidadeID and TipoDocumentoTipo in (2,3,7,8)")
                  .Parameters(new { EntidadeID = ent.ID, DataInicio = dataInicio, DataFim = dataFim.AddDays(1).Date }).ToList();
        }

        /// <summary>
        /// Builds the revenue header from fixed values and configuration, sends it, and on
        /// acceptance copies the service's status, transaction id, date, year, number and type into
        /// it before inserting it. The year, number and type returned here identify the document
        /// that the lines and the closing check attach to.
        /// </summary>
        private DOMedidataCDR CreateCabecalhoCDR(sessao s, DateTime data, String operadornome)
        {
            Log.Debug("CreateCabecalhoCDR");

            var FamiliaCDR = new DOMedidataCDR();
            FamiliaCDR.Login = operadornome;
            FamiliaCDR.Data = data;
            FamiliaCDR.Nif = "999999990";
            FamiliaCDR.TipoReg = "4";
            FamiliaCDR.DataOperacao = DateTime.Now;
            FamiliaCDR.TipoRec = App.Parametros.Integracao.MedidataTipoReceita;
            FamiliaCDR.UnidOrg = App.Parametros.Integracao.MedidataUnidadeOrganica;
            FamiliaCDR.Observac = "REFEIÇÕES ESCOLARES";
            FamiliaCDR.Credencial = s.credencial;

            var medidataCdrData = GetAsDataSet(FamiliaCDR);

            var ret = this.MedidataClienteWS.CriaCabDocReceita(s.credencial, medidataCdrData);
            
            // An empty reply and a rejection both yield null; the header is then neither stored
            // nor returned.
            if (ret == null || ret.Tables.Count == 0 || ret.Tables[0].Rows.Count == 0)
                return null;

            // The service signals rejection by naming its first table ERROS, with the message in
            // the first column of the first row. ToUpper makes the comparison ignore case.
            if (ret.Tables[0].TableName.ToUpper() == "ERROS")
            {
                Log.Error("ERRO Cabecalho CDR: " + ret.Tables[0].Rows[0].Field<string>(0) +" | " + FamiliaCDR.ToString());
                return null;
            }
            Log.Debug(JsonConvert.SerializeObject(ret.Tables));

            FamiliaCDR.Rstatus = ret.Tables[0].Rows[0].Field<string>("status");
            FamiliaCDR.RIdtrans = ret.Tables[0].Rows[0].Field<string>("idtrans");
            FamiliaCDR.Rdata = ret.Tables[0].Rows[0].Field<string>("data");
            FamiliaCDR.RAno = ret.Tables[0].Rows[0].Field<string>("Ano");
            // int.Parse throws on a non-numeric value, which reaches the caller's catch before the
            // insert below.
            FamiliaCDR.RNumero = int.Parse(ret.Tables[0].Rows[0].Field<string>("Numero"));
            FamiliaCDR.RTipo = ret.Tables[0].Rows[0].Field<string>("Tipo");

            App.DB2.Insert(FamiliaCDR);

            Log.Debug("CreateCabecalhoCDR :" + FamiliaCDR.TipoRec +" | " +  FamiliaCDR.UnidOrg +" | " +  FamiliaCDR.Data.ToString() + " | " + FamiliaCDR.Observac);
            return FamiliaCDR;
        }
        /// <summary>
        /// Groups the document lines of type Linha by the revenue classification of their product's
        /// family, one CDR line per classification, then sends each group and stores it with links
        /// back to the document lines it summed.
        /// </summary>
        private List<DOMedidataCDRLinha> CreateLinhasCDR(List<DODocumento> documentos, DOMedidataCDR m, sessao s)
        {
            var lretlinhas = new List<DOMedidataCDRLinha>();
            // All families are loaded once and searched in memory for each document line.
            var familias = App.DB2.Query<DOMedidataFamilia>().ToList();

            foreach (DODocumento doc in documentos)
            {
                foreach (DODocumentoLinha docl in doc.DocumentoLinhaDocumentos)
                {
                    if (docl.Tipo != DocumentoLinhaTipos.Linha)
                        continue;

                    var produto = docl.Produto;

                    var fam = familias.Find(o => o.refFamilia == produto.refFamilia);
                    
                    var classe = fam.ClassificacaoReceita;
                    // The first line of a classification creates its group, numbered by creation
                    // order; later lines of the same classification add into that group.
                    var linea = lretlinhas.Find(o => o.ClassRec == classe);
                    if (linea == null)
                    {
                        linea = new DOMedidataCDRLinha()
                        {
                            refMedidataCDR = m.ID,
                            Ano = m.RAno,
                            Numero = m.RNumero,
                            Tipo = m.RTipo,
                            Linha = (lretlinhas.Count + 1).ToString(),
                            ClassRec = classe,
                            Observac = ""
                        };
                        lretlinhas.Add(linea);
                        linea.DocumentoLinhas = new List<DODocumentoLinha>();
                    }

                    // Soma gets the document's refund flag alongside the line's totals without
                    // VAT, VAT and with VAT; the line is kept for linking whatever its sign.
                    linea.Soma(doc.IsExtorno(), docl.Totais.TotalSemIva, docl.Totais.TotalIva, docl.Totais.TotalComIva);
                    linea.DocumentoLinhas.Add(docl);
                }
            }

            //remover linas de valores zero
            lretlinhas.RemoveAll(p => p.ValorTotAsDecimal <= 0);

            System.Data.DataSet lretld = null;

            for (int i = 0; i < lretlinhas.Count; i++)
            {
                var md = GetAsDataSet(lretlinhas[i]);

                // Lines are sent one at a time in order; a rejection stops the loop and returns
                // null, leaving the lines already accepted both sent and saved.
                lretld = this.MedidataClienteWS.CriaLinhaDocReceita(s.credencial, md);
                if (lretld == null || lretld.Tables.Count == 0 || lretld.Tables[0].Rows.Count == 0)
                    return null;

                if (lretld.Tables[0].TableName.ToUpper() == "ERROS")
                {
                    Log.Error("ERRO linhas CDR: " + i.ToString() + "|" + lretld.Tables[0].Rows[0].Field<string>(0));
                    return null;
                }

                //inserir o DOMedidataCDRLinha BD
                App.DB2.Save(lretlinhas[i]);
            }

            // Reaching here with lretld set means at least one line was sent and every sent line
            // was accepted; the links use the IDs set by the Save calls above.
            if (lretld != null)
            {
                foreach (var l in lretlinhas)
                {
                    foreach (var ldoc in l.DocumentoLinhas)
                    {
                        App.DB2.Insert(new DOMedidataCDRLinhaDocumentoLinha()
                        {
                            refMedidataCDRLinha = l.ID,
                            refDocumentoLinha = ldoc.ID
                        });
                    }
                }
            }
            return lretlinhas;
        }
        /// <summary>
        /// Sends the closing check for the revenue document with the header reply's year and
        /// number, the count of accepted lines and the sum of their totals, and stores it with the
        /// service's reply fields once accepted.
        /// </summary>
        private DOMedidataDRC CreateConferenciaReceita(DOMedidataCDR m, sessao s, List<DOMedidataCDRLinha> linhas, DateTime data)
        {
            var FamiliaDRC = new DOMedidataDRC();

            FamiliaDRC.Ano = m.RAno;
            FamiliaDRC.Numero = m.RNumero;
            FamiliaDRC.Tipo = "4";
            FamiliaDRC.Data = data;
            FamiliaDRC.NumLin = linhas.Count.ToString();
            // The sum becomes text in the current culture's number format.
            FamiliaDRC.ValorTot = linhas.Sum(o => o.ValorTotAsDecimal).ToString();


            var medidataDrc = GetAsDataSet(FamiliaDRC);
            var ret = this.MedidataClienteWS.ConferirDocReceita(s.credencial, medidataDrc);

            if (ret == null || ret.Tables.Count == 0 || ret.Tables[0].Rows.Count == 0)
                return null;

            if (ret.Tables[0].TableName.ToUpper() == "ERROS")
            {
                Log.Error("ERRO conferencia de receita: " + ret.Tables[0].Rows[0].Field<string>(0));
                return null;
            }
            FamiliaDRC.RIdtrans = ret.Tables[0].Rows[0].Field<string>("idtrans");
            FamiliaDRC.Rstatus = ret.Tables[0].Rows[0].Field<string>("status");
            FamiliaDRC.Rdata = ret.Tables[0].Rows[0].Field<string>("data");

            App.DB2.Insert(FamiliaDRC);

            return FamiliaDRC;
        }

        /// <summary>
        /// Sends a receipt covering the revenue lines whose revenue header is dated from the day
        /// after the last receipt through dataExportacao, one receipt line per revenue line, after
        /// checking that all of them are positive.
        /// </summary>
        public Result DocumentoRecebimento(DateTime dataExportacao, string operadornome)
        {
            Log.Debug("Medidata documento de recebimento");
            var s = Autenticar();
            if (s == null)
                return Result.Error("Erro ao ligar ao serviço da Medidata");

            var ultimaExportacao = DOMedidataCRR.GetLastSent();
            var dataInicioComercializacao = ultimaExportacao?.Data ?? new DateTime(1800, 1, 1);

            dataInicioComercializacao = dataInicioComercializacao.AddDays(1).Date;

            // The window applies to the revenue header's date, with the end bound at midnight
            // after dataExportacao so that whole day is included.
            var origemCr = App.DB2.Query<DOMedidataCDRLinha>()
                        .InnerJoin<DOMedidataCDR>("tblMedidataCDRLinha.refMedidataCDR = tblMedidataCDR.ID")
                        .Where("tblMedidataCDR.Data >= @Inicio and tblMedidataCDR.Data < @Fim")
                        .Parameters(new { Inicio = dataInicioComercializacao, Fim = dataExportacao.AddDays(1).Date })
                        .ToList();

            var linhasCR = new List<Models.MedidataRecebimento>();
            foreach (var lcr in origemCr)
            {
                // ValorTot is stored as text with a comma decimal separator, so it is parsed with
                // an invariant culture changed only in that separator; "12,50" becomes 12.50.
                CultureInfo numericCulture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
                numericCulture.NumberFormat.NumberDecimalSeparator = ",";
                var d = Convert.ToDecimal(lcr.ValorTot, numericCulture);

                Models.MedidataRecebimento l = new Models.MedidataRecebimento()
                {
                    Ano = lcr.Ano,
                    Numero = lcr.Numero,
                    Linha = lcr.Linha,
                    ValorTot = d,
                    refMedidataCDRLinha = lcr.ID
                };
                linhasCR.Add(l);
            }
            // Validation covers every line before anything is sent, so one non-positive line
            // blocks the whole receipt.
            foreach (var l in linhasCR)
            {
                if (l.ValorTot <= 0)
                {
                    Log.Error("Linha com valor invalido: " + JsonConvert.SerializeObject(l));
                    return Result.Error("Linha com valor invalido");
                }
            }
            // No lines is an error here, whereas the revenue export treats no documents as a
            // success.
            if (linhasCR.Count == 0)
            {
                return Result.Error("Sem linha de receita a processar");
            }
            //cabecao CRR
            var medidataCRR = this.CreateCabecalhoRecebimento(s, dataExportacao, operadornome, dataExportacao.Date);
            // Same rejection test as for the revenue header: null, a negative status, or no ID
            // after the insert.
            if (medidataCRR == null || !String.IsNullOrEmpty(medidataCRR.Rstatus) && int.Parse(medidataCRR.Rstatus) < 0 || medidataCRR.ID == 0)
            {
                return Result.Error("Erro a criar cabeçalho de recebimento");
            }

            // crr/linhas
            var medidataCRRLinha = CreateLinhasRecebimento(s, medidataCRR, linhasCR);
            // Null covers both a rejected line and any exception inside the line step; lines
            // accepted before it stay sent and stored.
            if (medidataCRRLinha == null)
            {
                return Result.Error("Erro a criar linhas de recebimento");
            }
            return Result.NewOk("fim");
        }
        /// <summary>
        /// Builds and sends the receipt header; an empty configured payment type returns null
        /// before any call. On acceptance the service's reply fields are copied in and the header
        /// is inserted.
        /// </summary>
        private DOMedidataCRR CreateCabecalhoRecebimento(sessao s, DateTime data, String operadornome, DateTime dataorigem)
        {
            var FamiliaCRR = new DOMedidataCRR();

            FamiliaCRR.Login = operadornome;
            FamiliaCRR.Data = data;
            FamiliaCRR.DataOperacao = DateTime.Now;
            FamiliaCRR.TipoPag = App.Parametros.Integracao.MedidataTipoPagamentoReceita;
            FamiliaCRR.Observac = "RECEBIMENTO DE REFEIÇÕES ESCOLARES";
            if (FamiliaCRR.TipoPag.Length == 0)
                return null;

            FamiliaCRR.Credencial = s.credencial;

            var medidataCrr = GetAsDataSet(FamiliaCRR);

            var ret = this.MedidataClienteWS.CriaCabDocRecebimento(s.credencial, medidataCrr);
            if (ret == null || ret.Tables.Count == 0 || ret.Tables[0].Rows.Count == 0)
                return null;


            if (ret.Tables[0].TableName.ToUpper() == "ERROS")
            {
                Log.Error("ERRO Cabecalho Recebimento: " + ret.Tables[0].Rows[0].Field<string>(0) +" | " + FamiliaCRR.ToString());
                return null;
            }
            FamiliaCRR.RIdtrans = ret.Tables[0].Rows[0].Field<string>("idtrans");
            FamiliaCRR.Rstatus = ret.Tables[0].Rows[0].Field<string>("status");
            FamiliaCRR.Rdata = ret.Tables[0].Rows[0].Field<string>("data");
            // AnoRec and NumeroRec identify the receipt, and every receipt line carries them.
            FamiliaCRR.RAnoRec = ret.Tables[0].Rows[0].Field<string>("AnoRec");
            FamiliaCRR.RNumeroRec = int.Parse(ret.Tables[0].Rows[0].Field<string>("NumeroRec"));
            FamiliaCRR.RTipo = "";

            App.DB2.Insert(FamiliaCRR);

            return FamiliaCRR;
        }
        /// <summary>
        /// Builds one receipt line per checked revenue line, numbered 1, 2, 3 in input order, each
        /// pointing back to its revenue line by year, number, line and ID, then sends and inserts
        /// them one at a time.
        /// </summary>
        private List<DOMedidataCRRLinha> CreateLinhasRecebimento(sessao s, DOMedidataCRR mr, List<Models.MedidataRecebimento> linhas)
        {
            try
            {
                var lret = new List<DOMedidataCRRLinha>();

                foreach (var l in linhas)
                {
                    Log.Debug(" linas : " + l.Ano + " | " + l.Linha + " | " + l.Numero.ToString() + " | " + l.ValorTot.ToString() + " | " + mr.RAnoRec + " | " + mr.RNumeroRec.ToString());
                    // ValorTot goes back to text in the current culture's format, and Tipo carries
                    // the same fixed value that the revenue closing check sends.
                    lret.Add(new DOMedidataCRRLinha()
                    {
                        AnoRec = mr.RAnoRec,
                        NumeroRec = mr.RNumeroRec,
                        LinhaRec = (lret.Count + 1).ToString(),
                        Ano = l.Ano,
                        Numero = l.Numero,
                        Tipo = "4",
                        Linha = l.Linha,
                        ValorTot = l.ValorTot.ToString(),
                        NDocs = "1",
                        Observac = "",
                        refMedidataCRR = mr.ID,
                        refMedidataCDRLinha = l.refMedidataCDRLinha
                    });
                }

                System.Data.DataSet lretld = null;

                for (int i = 0; i < lret.Count; i++)
                {
                    var md = GetAsDataSet(lret[i]);

                    // A rejection stops the loop and returns null; lines inserted before it stay.
                    lretld = this.MedidataClienteWS.CriaLinhaDocRecebimento(s.credencial, md);
                    if (lretld == null || lretld.Tables.Count == 0 || lretld.Tables[0].Rows.Count == 0)
                        return null;

                    if (lretld.Tables[0].TableName.ToUpper() == "ERROS")
                    {
                        Log.Error("ERRO linas recebimento: " + lretld.Tables[0].Rows[0].Field<string>(0) );
                        return null;
                    }

                    //inserir o DOMedidataCRRLinha BD
                    App.DB2.Insert(lret[i]);
                }
                return lret;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and end in the same null result as a rejection.
                Log.Error(ex);
            }
            return null;
        }

        #region Utilitarios

        /// <summary>
        /// Turns one object into a one-table, one-row DataSet, the form every service call here
        /// takes, and logs the DataSet's XML for each object sent.
        /// </summary>
        private static System.Data.DataSet GetAsDataSet<T>(T m)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();

            // Columns and row come from the same filtered property walk, so the n-th listed
            // property maps to column n.
            List<DataColumn> colunas = GetColumns(m);
            dt.Columns.AddRange(colunas.ToArray());

            DataRow row = GetRow(dt, m, colunas);
            dt.Rows.Add(row);

            ds.Tables.Add(dt);
            Log.Debug(m.GetType().Name + " - " + ds.GetXml());
            return ds;
        }
        /// <summary>
        /// Creates one column for each property of m whose name MedidataAttribute lists for T, in
        /// reflection order.
        /// </summary>
        private static List<DataColumn> GetColumns<T>(T m)
        {
            string[] properties = MedidataAttribute.GetProperties<T>();
            List<DataColumn> retorno = new List<DataColumn>();

            PropertyInfo[] p = m.GetType().GetProperties();
            foreach (PropertyInfo prop in p)
            {
                try
                {
                    if (properties.Contains(prop.Name))
                    {
                        Object o = prop.GetValue(m, null);
                        // The runtime value's type takes precedence; for a null value a
                        // Nullable<T> property falls back to its underlying type, so a null int?
                        // still gets an int column.
                        Type tipo = o?.GetType() ?? Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;

                        // DateTime gets a text column because GetRow writes it as a formatted
                        // string; any other unmatched type, such as decimal, gets a DataColumn's
                        // default string type.
                        DataColumn dc;

                        // The column type follows the runtime value, or the property's type where
                        // the value is null, so every listed property gets its column.
                        if (tipo.Equals(typeof(string)))
                            dc = new DataColumn(prop.Name, typeof(string));
                        else if (tipo.Equals(typeof(DateTime)))
                            dc = new DataColumn(prop.Name, typeof(string));
                        else if (tipo.Equals(typeof(int)))
                            dc = new DataColumn(prop.Name, typeof(int));
                        else if (tipo.Equals(typeof(long)))
                            dc = new DataColumn(prop.Name, typeof(long));
                        else if (tipo.Equals(typeof(bool)))
                            dc = new DataColumn(prop.Name, typeof(bool));
                        else
                            dc = new DataColumn(prop.Name);

                        retorno.Add(dc);
                    }
                }
                catch(Exception e)
                {
                    // A property that throws is logged and gets no column.
                    Log.Error(m.GetType().Name +" - " + prop.Name);
                    Log.Error(e);
                }
            }   

            return retorno;
        }
        /// <summary>
        /// Fills one row for the listed properties in the same order GetColumns used, with n
        /// counting only the listed ones.
        /// </summary>
        private static DataRow GetRow<T>(DataTable t, T m, List<DataColumn> colunas)
        {
            string[] properties = MedidataAttribute.GetProperties<T>();
            var dr = t.NewRow();

            PropertyInfo[] p = m.GetType().GetProperties();

            var n = 0;

            for (var i = 0; i < p.Length; i++)
            {
                if (properties.Contains(p[i].Name))
                {
                    Object o = p[i].GetValue(m, null);

                    // Null becomes DBNull; a value of a type not matched below, such as decimal,
                    // is left unset and keeps the column default.
                    if (o == null)
                        dr[colunas[n]] = DBNull.Value;
                    else if (o.GetType().Equals(typeof(string)))
                        dr.SetField(colunas[n], (string)p[i].GetValue(m, null));
                    else if (o.GetType().Equals(typeof(DateTime)))
                    {
                        DateTime d = (DateTime)o;
                        // Written as year/month/day with literal slashes, so the culture's date
                        // separator has no effect; month 3 and day 5 come out as 03 and 05.
                        dr.SetField(colunas[n], d.ToString("yyyy") + "/" + d.ToString("MM") + "/" + d.ToString("dd"));
                    }
                    else if (o.GetType().Equals(typeof(int)))
                        dr.SetField(colunas[n], (int)o);
                    else if (o.GetType().Equals(typeof(long)))
                        dr.SetField(colunas[n], (long)o);
                    else if (o.GetType().Equals(typeof(bool)))
                        dr.SetField(colunas[n], (bool)o);

                    // n advances for every listed property, whether or not a value was written,
                    // which keeps it aligned with the column list.
                    n++;
                }
            }

            return dr;
        }
        #endregion Utilitarios
    }
}
