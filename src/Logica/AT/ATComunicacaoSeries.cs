/*
 * Registers document series with the AT series web service and records each outcome in the local
 * database. GetProxy builds a SOAP proxy with a client certificate, the configured URL and,
 * optionally, a user security token. The public ComunicarSeries checks its input, loads the series
 * data through ATSeriesService and hands the list to the private overload. That overload sends
 * each series either through an HTTP relay, when DOLicenca.IsAcores() is true, or straight through
 * the proxy. Each attempt updates or creates a DOTipoDocumentoSerieAT row, and the call returns a
 * Result counting the accepted series; ConsultarSeries and ComunicarSerie are thin single-call
 * wrappers over the proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using AT.Secure;
using AT.WebServices;
using IntegracoesDeDados.Logica.AT.Models;
using MicroIO.Core.Extensions;
using MicroIO.Core.Types;
using NLog;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;

namespace IntegracoesDeDados.Logica.AT
{
    public class ATComunicacaoSeries
    {
        /// <summary>
        /// Shared by every call; NLog names it after this class.
        /// </summary>
        static Logger Log = NLog.LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Read from application settings on every access, so each new proxy takes the address
        /// configured at that moment.
        /// </summary>
        private static string _url => Properties.Settings.Default.IntegracoesDeDados_AT_SeriesWSService;

        /// <summary>
        /// With setUser false the proxy has no SecurityToken, and the caller sets one with
        /// SetSecurityToken before calling, as the batch path does per series. The proxy is
        /// returned undisposed, so the caller owns it, as the using blocks below show.
        /// </summary>
        public static SeriesWSService GetProxy(string user, string pw, bool setUser  = true)
        {
            // Instanciar uma nova instância do proxy 
            var proxy = new SeriesWSService();
            // Attaches the certificate loaded from resources as the client certificate sent with
            // every request of this proxy.
            proxy.ClientCertificates.Add(ATEncryptor.GetCertificadoFromResources());
            proxy.Url = _url;

            if (setUser)
                proxy.SecurityToken = new UserSecurityV2().UtilizadorV2(user, pw);

            return proxy;
        }

        /// <summary>
        /// Builds a fresh token from the credentials and replaces whatever token the proxy already
        /// carries.
        /// </summary>
        public static void SetSecurityToken(SeriesWSService proxy, string user, string pw)
        {
            proxy.SecurityToken = new UserSecurityV2().UtilizadorV2(user, pw);
        }

        /// <summary>
        /// Lists the series known to the service for these credentials; any exception is logged and
        /// turned into a null return, so callers must check for null.
        /// </summary>
        public static consultSeriesResp ConsultarSeries(string user, string pw)
        {
            try
            {
                using (var proxy = GetProxy(user, pw))
                {
                    return proxy.consultarSeries();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Checks run cheapest first: credentials, then the selection, then the start date, and
        /// only then the database lookup. Each failure returns Result.Error with a user-facing
        /// message and nothing is sent.
        /// </summary>
        public static Result ComunicarSeries(string user, string pw, List<long> ids, DateTime dataInicioPrevUtiliz)
        {
            if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(pw))
            {
                return Result.Error("Não preencheu as credenciais de acesso à AT.");
            }

            if (ids == null || !ids.Any())
                return Result.Error("Não foram selecionadas séries a comunicar à AT.");

            // A date equal to or later than App.DB2.Now passes; a date-only value for today is
            // midnight, which is earlier than Now for the rest of the day, so it is rejected.
            if (dataInicioPrevUtiliz < App.DB2.Now)
                return Result.Error("A data a partir da qual se prevê a utilização das séries " +
                                    "tem de ser superior à data de hoje.");

            // The date travels with the ids; a null or empty result means none of the selected
            // series qualifies, and this is reported before any proxy is built.
            var series = ATSeriesService.GetSeriesComunicacao(ids, dataInicioPrevUtiliz);

            if (series == null || !series.Any())
                return Result.Error("As séries selecionadas não são passíveis de comunicar à AT.");

            return ComunicarSeries(user, pw, series);
        }

        /// <summary>
        /// Sends the series one by one and keeps going after a per-series failure. It returns an
        /// error when none is accepted, success only when all are, and an error with both counts
        /// otherwise; for 5 series with 3 accepted, erros is 5 - 3 = 2 and the message reports 3
        /// sent and 2 not sent.
        /// </summary>
        private static Result ComunicarSeries(string user, string pw, List<SerieComunicacao> series)
        {
            var novasSeries = 0;

            try
            {
                // No token is set here; the non-relay path sets one right before each
                // registarSerie call.
                using (var proxy = GetProxy(user, pw, false))
                {
                    foreach (var serie in series)
                    {
                        // Finds the existing status row for this series, or creates one when
                        // absent. This lookup sits outside the inner try, so a database error here
                        // ends the whole batch through the outer catch.
                        var record = App.DB2.FirstOrDefault<DOTipoDocumentoSerieAT>("refTipoDocumentoSerie = @refTipoDocumentoSerie", new {refTipoDocumentoSerie = serie.refTipoDocumentoSerie });

                        if (record == null)
                            record = new DOTipoDocumentoSerieAT
                            {
                                refTipoDocumentoSerie = serie.refTipoDocumentoSerie
                            };

                        try
                        {
                            seriesResp response = null;

                            // With IsAcores true the series goes to the relay as an HTTP GET
                            // instead of through the SOAP proxy, and the proxy built above stays
                            // unused for this series.
                            if (DOLicenca.IsAcores()){
                                using (var httpClient = new HttpClient())
                                {
                                    var dic = new Dictionary<string, string>();

                                    dic.Add("user", user);
                                    dic.Add("pw", pw);
                                    dic.Add("Serie", serie.Serie);
                                    dic.Add("TipoSerie", serie.TipoSerie);
                                    dic.Add("ClasseDoc", serie.ClasseDoc);
                                    dic.Add("TipoDocAT", serie.TipoDocAT);
                                    dic.Add("NumInicialSeq", serie.NumInicialSeq);
                                    // The date is sent as yyyy-MM-dd text because the query string
                                    // carries only strings.
                                    dic.Add("DataInicioPrevUtiliz", serie.DataInicioPrevUtiliz.ToString("yyyy-MM-dd"));
                                    dic.Add("NumCertSWFatur", serie.NumCertSWFatur);
                                    dic.Add("MeioProcessamento", serie.MeioProcessamento);

                                    var url = new Uri("https://relay.example/API/Integracao/ComunicarSerie");

                                    // conversão do username e da pass em base64
                                    var byteToken = System.Text.Encoding.ASCII.GetBytes(Properties.Settings.Default.ATRelayUtilizador + ":" + Properties.Settings.Default.ATRelaySenha);
                                    // HTTP Basic authentication: the base64 of the relay user and
                                    // password from settings, joined by a colon. The AT user and
                                    // password travel separately as query parameters.
                                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteToken));

                                    Log.Error("Realizar pedido: "+ url);

                                    // SetQueryParameters appends the dictionary to the URL, and
                                    // .Result blocks this thread until the response arrives.
                                    var r = httpClient
                                            .GetAsync(url.SetQueryParameters(dic)).Result;

                                    // A non-success HTTP status throws here and lands in the
                                    // per-series catch, which stores the message on the record.
                                    r.EnsureSuccessStatusCode();

                                    // The relay wraps the answer in a Result whose Value is used
                                    // as the same seriesResp the proxy would return.
                                    var result = r.Content.ReadAsAsync<Result<seriesResp>>().Result;

                                    if (!result.Ok)
                                    {
                                        Log.Error("erro no processamento https://relay.example/API/Integracao/ComunicarSerie");
                                        // When the relay reports failure the loop moves to the
                                        // next series without saving the record and without the
                                        // one-second pause.
                                        continue;
                                    }

                                    response = result.Value;
                                }
                            }
                            else
                            {
                                // A fresh token is set before every call, in line with the proxy
                                // having been created without one.
                                SetSecurityToken(proxy, user, pw);
                                response = proxy.registarSerie(
                                                    serie.Serie, 
                                                    serie.TipoSerie, 
                                                    serie.ClasseDoc, 
                                                    serie.TipoDocAT, 
                                                    serie.NumInicialSeq, 
                                                    serie.DataInicioPrevUtiliz, 
                                                    serie.NumCertSWFatur, 
                                                    serie.MeioProcessamento);
                            }

                            // Copies the series data onto the record before the outcome fields
                            // below are set.
                            serie.UpdateBDModel(record);

                            // Only result code 2001 counts as accepted; any other code stores the
                            // service's message in UltimoErro and leaves Estado unchanged.
                            if (response.infoResultOper.codResultOper != "2001")
                            {
                                record.UltimoErro = response.infoResultOper.msgResultOper;
                            }
                            else
                            {
                                novasSeries = novasSeries + 1;

                                record.UltimoErro = "";
                                record.Estado = EstadoSeriesAT.A.ToString();
                                // Stores the returned validation code on the DOTipoDocumentoSerie
                                // row whose key is refTipoDocumentoSerie.
                                App.DB2.UpdateProperties<DOTipoDocumentoSerie>(new { CodigoValidacao = response.infoSerie.codValidacaoSerie}, serie.refTipoDocumentoSerie);
                            }

                            // Saved for accepted and rejected series alike, so each series keeps
                            // its latest outcome.
                            App.DB2.Save(record);

                        }
                        catch (Exception ex)
                        {
                            // An exception for one series is written to that series' row and the
                            // loop continues with the next.
                            Log.Error(ex);
                            record.UltimoErro = ex.Message;
                            App.DB2.Save(record);
                        }

                        // Waits one second after each series that reaches this point before
                        // sending the next.
                        System.Threading.Thread.Sleep(1000);
                    }

                    if (novasSeries == 0)
                        return Result.Error("Nenhuma série foi comunicada à AT.");

                    var erros = series.Count - novasSeries;

                    if (erros == 0)
                        return Result.NewOk($"{novasSeries} comunicada(s) à AT com sucesso.");

                    return Result.Error($"{novasSeries} série(s) comunicada(s) à AT com sucesso. {erros} série(s) não comunicada(s).");
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the per-series catch, such as building the proxy or the
                // status lookup; the counts so far are dropped and one generic error is returned.
                Log.Error(ex);
                return Result.Error("Não foi possível comunicar as séries à AT");
            }

        }
        

        /// <summary>
        /// Registers one series straight through the proxy, using the token set at creation; it
        /// does not validate input, write to the database or catch exceptions, and it returns the
        /// raw response.
        /// </summary>
        public static seriesResp ComunicarSerie(string user, string pw, string serie, string tipoSerie, string classeDoc, string tipoDoc, string numInicialSeq, DateTime dataInicioPrevUtiliz, string numCertSWFatur, string meioProcessamento)
        {
            using (var proxy = GetProxy(user, pw))
            {
                return proxy.registarSerie(serie, tipoSerie, classeDoc, tipoDoc, numInicialSeq, dataInicioPrevUtiliz, numCertSWFatur, meioProcessamento);
            }
        }
    }
}
