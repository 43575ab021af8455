/*
 * Lists, checks and creates document series through the App.DB2 query builder, scoped to the
 * current operator's entity when one is set. GetBaseQuery is the shared base: it joins each series
 * to its document type, its optional AT record and its highest issued document number, and
 * GetSeriesAT and GetSeriesComunicacao add columns and filters to it. GetSeriesNaoComunicadas and
 * the assistant queries build their own queries instead. The two creation methods copy template
 * series into new ones inside one transaction scope, together with the series' posto/aplicação
 * links. CriaSeriesATCUD chains the assistant queries, the creation, the closing of old series and
 * the linking of FaturaRecibo series to Fatura series in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IntegracoesDeDados.Logica.AT.Models;
using MicroIO.Core;
using MicroIO.Core.CommonServices;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Extensions;
using MicroIO.Core.Types;
using SIGE.Business;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;

namespace IntegracoesDeDados.Logica.AT
{
    public class ATSeriesService
    {
        /// <summary>
        /// Document types whose series GetBaseQuery returns; every query built on it is limited to
        /// these types.
        /// </summary>
        public static List<TiposDocumento> TiposDocumentoSeriesAT = new List<TiposDocumento>()
        {
            TiposDocumento.FaturaRecibo,
            TiposDocumento.Fatura,
            TiposDocumento.NotaCredito,
            TiposDocumento.NotaDebito,
            TiposDocumento.GuiaTransporte
        };

        private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// True when at least one active series without a validation code, of the four invoice-like
        /// types (transport guides excluded), is in force on the fixed reference date.
        /// </summary>
        public static bool HaveSeriesPorComunicar()
        {
            var tiposDocumento = new List<TiposDocumento>() {TiposDocumento.FaturaRecibo, TiposDocumento.Fatura, TiposDocumento.NotaCredito, TiposDocumento.NotaDebito};
            var series = GetSeriesNaoComunicadas(new DateTime(2023, 1, 5), tiposDocumento);
           
            return series.Count > 0;
        }

        /// <summary>
        /// The subquery gives one row per series with its highest document number, so joining it
        /// cannot multiply series rows. A series with no documents gets no subquery row, so
        /// Numerador comes out null from the left join rather than 0.
        /// </summary>
        public static MicroIO.Core.DataObjects.BaseQuery<DOTipoDocumentoSerie> GetBaseQuery()
        {
            var queryDocumento = App.DB2.Query<DODocumento>()
                .Columns("refTipoDocumentoSerie", "IsNull(MAX(Num), 0) as Numerador")
                .GroupBy("refTipoDocumentoSerie");


            var query = App.DB2.Query<DOTipoDocumentoSerie>()
                .InnerJoin<DOTipoDocumento>($"{DOTipoDocumentoSerie.__Table}.refTipoDocumento = {DOTipoDocumento.__Table}.TipoDocumentoID")
                .LeftJoin<DOTipoDocumentoSerieAT>($"tblTipoDocumentoSerieAT.refTipoDocumentoSerie = {DOTipoDocumentoSerie.__Table}.TipoDocumentoSerieID")
                .LeftJoin<DODocumento>(queryDocumento, "Documento", $"Documento.refTipoDocumentoSerie = {DOTipoDocumentoSerie.__Table}.TipoDocumentoSerieID")
                .Distinct();
            
            // Without an operator entity the query covers series of all entities.
            if (App.Operador != null && App.Operador.EntidadeID.HasValue)
                query.Where($"{DOTipoDocumentoSerie.__Table}.refEntidade = @EntidadeID").Parameters(new { EntidadeID = App.Operador.EntidadeID });

            query.In("tblTipoDocumento.Tipo", TiposDocumentoSeriesAT);

            return query;
        }

        /// <summary>
        /// The returned query is not executed; the caller runs or pages it. Each filter is applied
        /// only when its argument has a value, so all nulls return every AT-type series in scope.
        /// </summary>
        public static MicroIO.Core.DataObjects.BaseQuery<DOTipoDocumentoSerie> GetSeriesAT(
            EstadoSeriesAT? estado, 
            DateTime? dataInicio, 
            DateTime? dataFim)
        {
            var query = GetBaseQuery().Columns(
                "TipoDocumentoSerieID as ID",
                "tblTipoDocumentoSerieAT.ID as IDTipoDocumentoSerieAT",
                "tblTipoDocumento.Nome as TipoDocumento",
                $"{DOTipoDocumentoSerie.__Table}.Sigla as Serie",
                $"{DOTipoDocumentoSerie.__Table}.Nome as Descricao",
                $"{DOTipoDocumentoSerie.__Table}.DataInicio as DataInicial",
                $"case when {DOTipoDocumentoSerie.__Table}.FimActivo = 0 then null else {DOTipoDocumentoSerie.__Table}.DataFim end as DataFinal",
                "Documento.Numerador",
                $"{DOTipoDocumentoSerie.__Table}.Activa",
                $"{DOTipoDocumentoSerie.__Table}.CodigoValidacao as CodigoFiscal",
                $"tblTipoDocumentoSerieAT.UltimoErro"
                );

            // State A also takes series that have no AT record yet but already carry a validation
            // code longer than one character.
            if (estado.HasValue)
                if (estado == EstadoSeriesAT.A)
                    query.Where("(tblTipoDocumentoSerieAT.Estado = 'A' OR (tblTipoDocumentoSerieAT.ID is null AND len(tblTipoDocumentoSerie.CodigoValidacao) > 1 ))").Parameters(new { Estado = estado.ToString() });
                else
                    query.Where("tblTipoDocumentoSerieAT.Estado=@Estado").Parameters(new { Estado = estado.ToString() });
                        
            // Together with the next filter this keeps series whose validity overlaps the range:
            // with range 10 to 20, a series from 15 with no end passes, and one from 1 ending 5
            // fails because 5 is before 10.
            if (dataFim.HasValue)
                query.Where(DbFunctions.DataMenorOuIgual("DataInicio", dataFim.Value));

            if (dataInicio.HasValue)
                query.Where("(FimActivo = 0 OR " + DbFunctions.DataMaiorOuIgual("DataFim", dataInicio.Value) + ")");
            
            
            return query;
        }

        

        /// <summary>
        /// Builds the payload for series to be communicated, and only for the given ids that have
        /// no issued documents and no validation code. A null list returns an empty list rather
        /// than querying.
        /// </summary>
        public static List<SerieComunicacao> GetSeriesComunicacao(List<long> ids, DateTime dataInicioPrevUtiliz)
        {
            if (ids == null)
                return new List<SerieComunicacao>();
            
            var series = GetBaseQuery()
                .In("TipoDocumentoSerieID",ids )
                .Where("IsNull(Numerador,0) <= 0 AND IsNull(CodigoValidacao,'') = ''")
                .Columns("TipoDocumentoSerieID as refTipoDocumentoSerie", "tblTipoDocumentoSerie.Sigla as Serie", "tblTipoDocumento.Tipo as TipoDoc")
                .Convert<SerieComunicacao>()
                .ToList();

            // Each row gets the same fixed values apart from the class and AT type derived from
            // its document type and the shared start-of-use date.
            foreach (var serie in series)
            {
                var tipo = TipoClasseDocumento.Get(serie.TipoDoc);
                serie.TipoSerie = "N";
                serie.NumInicialSeq = "1";
                serie.DataInicioPrevUtiliz = dataInicioPrevUtiliz;
                serie.ClasseDoc = tipo.Classe;
                serie.TipoDocAT = tipo.Tipo;
                serie.NumCertSWFatur = SistemaConfigs.SoftwareCertificateNumber;
                serie.MeioProcessamento = "PI";
            }

            return series;
        }

        /// <summary>
        /// Returns active series with no validation code that are in force on the given date,
        /// meaning started on or before it and open-ended or ending on or after it. The inner join
        /// to the establishment table drops series with no matching establishment.
        /// </summary>
        public static List<DOTipoDocumentoSerie> GetSeriesNaoComunicadas(DateTime data, List<TiposDocumento> tipos)
        {
            var query = App.DB2.Query<DOTipoDocumentoSerie>()
                .InnerJoin<DOEstablecimento>("tblEstablecimento.ID = tblTipoDocumentoSerie.refEstablecimento")
                .InnerJoin<DOTipoDocumento>($"{DOTipoDocumentoSerie.__Table}.refTipoDocumento = {DOTipoDocumento.__Table}.TipoDocumentoID")
                .In("tblTipoDocumento.Tipo", tipos)
                .Where("IsNull(CodigoValidacao,'') = '' " + $"AND {DOTipoDocumentoSerie.__Table}.Activa = 1 " +
                                                          "AND (FimActivo = 0 OR " +
                                                          DbFunctions.DataMaiorOuIgual("DataFim", data) + ")" +
                                                          " AND " +
                                                          DbFunctions.DataMenorOuIgual("DataInicio", data));

            if (App.Operador != null && App.Operador.EntidadeID.HasValue)
                query.Where($"{DOTipoDocumentoSerie.__Table}.refEntidade = @EntidadeID")
                    .Parameters(new { EntidadeID = App.Operador.EntidadeID });
     
            return query.ToList();
        }
        
        /// <summary>
        /// Same as GetAssistenteSeriesSemFiltroTipos but limited to the given document types.
        /// </summary>
        public static List<AssistenteDeSeries> GetAssistenteSeries(DateTime? data, List<TiposDocumento> tipos)
        {
            var query = DOTipoDocumentoSerie.GetAssistenteSeriesQuery(data);

            query.In("tblTipoDocumento.Tipo", tipos);
            
            return query.Convert<AssistenteDeSeries>().ToList();
        }
        
        public static List<AssistenteDeSeries> GetAssistenteSeriesSemFiltroTipos(DateTime? data)
        {
            var query = DOTipoDocumentoSerie.GetAssistenteSeriesQuery(data);
            
            
            return query.Convert<AssistenteDeSeries>().ToList();
        }

        /// <summary>
        /// Creates one series per wizard row, copying type and copies from the template row, and
        /// returns a summary message. Rows whose sigla already exists are skipped and listed. An
        /// invalid template or a failed save returns an error before scope.Complete, so the series
        /// saved earlier in the call are not kept.
        /// </summary>
        public static Result CriaSeries(IvAssistenteDeSeries assistenteDeSeries)
        {
            List<string> seriesJaExistentes = new List<string>();
            int numSeriesCriadas = 0;

            using (var scope = App.DB2.GetTransationScope())
            {
                foreach (var serieAssistente in assistenteDeSeries.Series)
                {
                    // A blank sigla takes the template's, so the checks below look for the sigla
                    // that is saved.
                    if (String.IsNullOrWhiteSpace(serieAssistente.NovaSerie))
                        serieAssistente.NovaSerie = App.DB2.FindByKey<DOTipoDocumentoSerie>(serieAssistente.ID, true)?.Sigla;

                    // Matches a non-deleted series with this sigla in any entity or document type.
                    var jaexiste = App.DB2.Query<DOTipoDocumentoSerie>().Where("Sigla=@Sigla AND deleted = 0").Parameters(new {Sigla = serieAssistente.NovaSerie}).Any();

                    if (jaexiste)
                    {
                        seriesJaExistentes.Add(serieAssistente.NovaSerie);
                        continue;
                    }
                    
                    var mesmaSerieNaEntidade = App.DB2.Query<DOTipoDocumentoSerie>()
                        .Where("Sigla=@Sigla AND refTipoDocumento=@refTipoDocumento AND refEntidade = @refEntidade AND deleted = 0")
                        .Parameters(new { Sigla = serieAssistente.NovaSerie, refTipoDocumento = serieAssistente.refTipoDocumento, refEntidade = serieAssistente.refEntidade}).Any();

                    if (mesmaSerieNaEntidade)
                    {
                        seriesJaExistentes.Add(serieAssistente.NovaSerie);
                        continue;
                    }

                    // The template series whose ID the wizard row carries; type, copies and the
                    // fallback name come from it.
                    var serie = App.DB2.FindByKey<DOTipoDocumentoSerie>(serieAssistente.ID, true);

                    if (serie == null)
                    {
                        return Result.Error<long>("Série inválida.");
                    }

                    // Entity comes from the row, while establishment, dates and end flag are
                    // shared by the whole wizard.
                    var saveSerie = new DOTipoDocumentoSerie
                    {
                         refEntidade = serieAssistente.refEntidade,
                         refEstablecimento = assistenteDeSeries.refEstabelecimento,
                         refTipoDocumento = serie.refTipoDocumento,
                         Nome = String.IsNullOrWhiteSpace(serieAssistente.NomeNovaSerie) ? serie.Nome : serieAssistente.NomeNovaSerie,
                         Sigla = String.IsNullOrWhiteSpace(serieAssistente.NovaSerie) ? serie.Sigla : serieAssistente.NovaSerie,
                         DataInicio = assistenteDeSeries.DataInicio,
                         FimActivo = assistenteDeSeries.TemDataFim ? 1 : 0,
                         DataFim =  assistenteDeSeries.DataFim,
                         Copias = serie.Copias,
                         Activa = true
                    };

                    // result.Value is used below as the new series ID for the copied links.
                    var result = App.DB2.Save(saveSerie);

                    if (!result.Ok)
                        return Result.Error<long>("Não foi possível gravar a série " + serieAssistente.NovaSerie);

                    numSeriesCriadas++;

                    // Links of the template series to postos and aplicações are copied to the new
                    // series so it is offered where the template was.
                    var seriesPostosAplicacao = App.DB2.Query<DOTipoDocumentoSeriePostoAplicacao>()
                        .Where("refTipoDocumentoSerie = @TipoDocumentoSerieID")
                        .Parameters(new
                            {
                                TipoDocumentoSerieID = serieAssistente.ID
                            })
                        .ToList();

                    foreach (var seriePostoAplicao in seriesPostosAplicacao)
                    {
                        var saveSeriePostoAplicacao = new DOTipoDocumentoSeriePostoAplicacao
                        {
                            refAplicacao = seriePostoAplicao.refAplicacao,
                            refPosto = seriePostoAplicao.refPosto,
                            refTipoDocumentoSerie = result.Value,
                            Tipo = seriePostoAplicao.Tipo
                        };

                        var resultSeriePosto = App.DB2.Save(saveSeriePostoAplicacao);

                        if (!resultSeriePosto.Ok)
                        {
                            return Result.Error<long>("Não foi possível configurar  a série " + serieAssistente.NovaSerie);
                        }
                    }
                }
                // Reached only when every row was created or skipped without error.
                scope.Complete();
            }

            // Built with HTML line breaks. For example, two created and one skipped sigla FR gives
            // "Foram criadas 2 séries.  <br />" followed by the skipped-series text and "FR; ".
            // The message stays empty when nothing was created or skipped.
            string mensagem = "";
            if (numSeriesCriadas > 0)
            {
                mensagem += $"Foram criadas {numSeriesCriadas} séries.  <br />";
            }

            if (seriesJaExistentes.Any())
            {
                mensagem += "As séries com as seguintes siglas não foram criadas porque já existem: <br /> <br />";
                foreach (var i in seriesJaExistentes)
                {
                    mensagem += i + "; ";
                }
            }

            return Result.NewOk(mensagem);
        }

        /// <summary>
        /// Creates a new-year series for each series in force before the new year that has no
        /// counterpart already in force after it. The old series is closed on the day before the
        /// new year, its links are copied, and new FaturaRecibo series are linked to a Fatura
        /// series of the same establishment and entity. Everything runs in one scope.
        /// </summary>
        public static Result CriaSeriesATCUD()
        {
            try
            {
                // Start date of every new series; old series are closed on the day before.
                var novoAno = new DateTime(2023, 01, 01);

                var tiposDocumentos = new List<TiposDocumento>()
                {
                    TiposDocumento.FaturaRecibo,
                    TiposDocumento.Fatura,
                    TiposDocumento.NotaCredito,
                    TiposDocumento.NotaDebito,
                    TiposDocumento.GuiaTransporte
                };

                // Series in force before the new year are the candidates, and series in force
                // after it mark which candidates are already done.
                var listaSeries = GetAssistenteSeries(new DateTime(2022, 12, 25), tiposDocumentos);
                var seriesJaCriadasParaNovoAno = GetAssistenteSeries(new DateTime(2023, 01, 05), tiposDocumentos);

                // Walks backwards so that RemoveAt does not shift the indexes still to be visited.
                for (int i = listaSeries.Count - 1; i >= 0; i--)
                {
                    //Se já existir a série no ano 2023, a do ano anterior fica de fora
                    if (seriesJaCriadasParaNovoAno.Exists(o => o.refTipoDocumento == listaSeries[i].refTipoDocumento &&
                                                         o.refEstabelecimento == listaSeries[i].refEstabelecimento &&
                                                         o.refEntidade == listaSeries[i].refEntidade))
                    {
                        listaSeries.RemoveAt(i);
                        continue;
                    }

                    //Acrescentar 23 à sigla e ao nome da série
                    listaSeries[i].NovaSerie = listaSeries[i].Serie + "23";
                    listaSeries[i].NomeSerie = listaSeries[i].NomeSerieBase + " 23";
                }

                // Nothing left means every candidate already has a new-year counterpart, which
                // counts as success.
                if (listaSeries.Count == 0)
                {
                    Log.Debug($"Cria séries automaticamente | As séries para o ano 2023 já estão criadas");
                    return Result.NewOk("");
                }

                // New FaturaRecibo series, kept for the linking pass after all series are saved.
                var listaSeriesSimplificadas = new List<DOTipoDocumentoSerie>();

                using (var scope = App.DB2.GetTransationScope())
                {
                    foreach (var serieAssistente in listaSeries)
                    {
                        // Unlike CriaSeries this check ignores the deleted flag, so any row with
                        // this sigla and document type skips the candidate without closing the old
                        // series.
                        var jaexiste = App.DB2.Query<DOTipoDocumentoSerie>().Where("Sigla=@Sigla AND refTipoDocumento=@refTipoDocumento").Parameters(new { Sigla = serieAssistente.NovaSerie, refTipoDocumento = serieAssistente.refTipoDocumento }).Any();

                        if (jaexiste)
                        {
                            continue;
                        }

                        var serie = App.DB2.FindByKey<DOTipoDocumentoSerie>(serieAssistente.ID, true);

                        if (serie == null)
                        {
                            Log.Error($"Cria séries automaticamente | Série inválida: {serieAssistente.NomeSerie}");
                            return Result.Error<long>("Série inválida: " + serieAssistente.NomeSerie);
                        }

                        // Entity and establishment come from the stored old series, not from the
                        // assistant row, and the new series is open-ended.
                        var saveSerie = new DOTipoDocumentoSerie
                        {
                            refEntidade = serie.refEntidade,
                            refEstablecimento = serie.refEstablecimento,
                            refTipoDocumento = serie.refTipoDocumento,
                            Nome = serieAssistente.NomeSerie,
                            Sigla = serieAssistente.NovaSerie,
                            DataInicio = novoAno,
                            FimActivo = 0,
                            DataFim = null,
                            Copias = serie.Copias,
                            Activa = true,
                            Demo = false

                        };

                        var result = App.DB2.Save(saveSerie);

                        if (!result.Ok)
                        {
                            Log.Error($"Cria séries automaticamente | Não foi possível gravar a série {serieAssistente.NovaSerie}");
                            return Result.Error<long>("Não foi possível gravar a série " + serieAssistente.NovaSerie);
                        }
                        
                        if (saveSerie.TipoDocumento.Tipo == TiposDocumento.FaturaRecibo)
                            listaSeriesSimplificadas.Add(saveSerie);
                        
                        
                        //Termina a série antiga no último dia do ano anterior
                        if (serie.FimActivo.GetValueOrDefault(0) == 0 || serie.DataFim.GetValueOrDefault(DateTime.MinValue).Date >= novoAno.Date)
                        {
                            serie.FimActivo = 1;
                            serie.DataFim = novoAno.AddDays(-1).Date;
                         
                            var res = App.DB2.Update(serie);
                            
                            if (!res.Ok)
                            {
                                Log.Error($"Cria séries automaticamente | Não foi possível atualizar a série {serie.Sigla}");
                                return Result.Error<long>("Não foi possível atualizar a série " + serie.Sigla);
                            }
                        }
                        
                        // Links are read from the old series ID, so the new series gets the same
                        // postos and aplicações.
                        var seriesPostosAplicacao = App.DB2.Query<DOTipoDocumentoSeriePostoAplicacao>()
                            .Where("refTipoDocumentoSerie = @TipoDocumentoSerieID")
                            .Parameters(new
                            {
                                TipoDocumentoSerieID = serieAssistente.ID
                            })
                            .ToList();

                        foreach (var seriePostoAplicao in seriesPostosAplicacao)
                        {
                            var saveSeriePostoAplicacao = new DOTipoDocumentoSeriePostoAplicacao
                            {
                                refAplicacao = seriePostoAplicao.refAplicacao,
                                refPosto = seriePostoAplicao.refPosto,
                                refTipoDocumentoSerie = result.Value,
                                Tipo = seriePostoAplicao.Tipo
                            };

                            var resultSeriePosto = App.DB2.Save(saveSeriePostoAplicacao);

                            if (!resultSeriePosto.Ok)
                            {
                                Log.Error($"Cria séries automaticamente | Não foi possível configurar  a série {serieAssistente.NovaSerie}");
                                return Result.Error<long>("Não foi possível configurar  a série " + serieAssistente.NovaSerie);
                            }
                        }
                    }

                    // Runs after the main loop so that new Fatura series created in it are found.
                    // A FaturaRecibo series with no matching active Fatura series starting in the
                    // new year stays unlinked.
                    foreach (var serieSimplificada in listaSeriesSimplificadas)
                    {
                        var serieFatura = App.DB2.Query<DOTipoDocumentoSerie>()
                            .InnerJoin<DOTipoDocumento>($"{DOTipoDocumento.__Table}.TipoDocumentoID = {DOTipoDocumentoSerie.__Table}.refTipoDocumento AND {DOTipoDocumento.__Table}.Tipo = {Convert.ToInt32(SIGE.Business.Enums.TiposDocumento.Fatura)}")
                            .Where($@"{DOTipoDocumentoSerie.__Table}.refEstablecimento = @Estabelecimento 
                                             AND {DOTipoDocumentoSerie.__Table}.refEntidade = @Entidade 
                                             AND {DOTipoDocumentoSerie.__Table}.DataInicio >= '20230101'  
                                             AND {DOTipoDocumentoSerie.__Table}.Activa = 1")
                            .Parameters(new
                            {
                                Estabelecimento = serieSimplificada.refEstablecimento,
                                Entidade = serieSimplificada.refEntidade
                            })
                            .FirstOrDefault();

                        if (serieFatura == null)
                            continue;
                        
                        serieSimplificada.refSerieNaoSimplificada = serieFatura.ID;
                        
                        App.DB2.Save(serieSimplificada);
                    }
                    
                    // Commits only when every candidate was processed without an early return.
                    scope.Complete();
                }
                
                Log.Debug($"Criação de séries para o ano 2023 realizada com sucesso");

                return Result.NewOk("");
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // Any exception is logged and returned as an error carrying the exception message;
                // the transaction scope is disposed without Complete, so nothing is kept.
                return Result.Error(ex.Message);
            }
        }
    }
}
