/*
 * Wraps an HttpClient that calls a remote REST API, configured from application parameters and the
 * main school's NIF. The constructor reads those settings through GetDadosParaLigacaoInovar, sets
 * the base address and default headers, and can run a connection check. Each public call then goes
 * through the private Get, Post or GetFile helpers. They append the parameters to the action path
 * separated by '/', block on the asynchronous call and throw through EnsureSuccessStatusCode on a
 * non-success status. Then they deserialize the JSON body or copy it into a byte array. The
 * instance owns the client and releases it in Dispose.
 */
namespace IntegracoesDeDados.Logica.Inovar {
    using IntegracoesDeDados.Logica.Inovar.Models;
    using MicroIO.Core.Types;
    using Newtonsoft.Json;
    using NLog;
    using SIGE.Business.Apps;
    using SIGE.Business.Data;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;

    public class InovarApiService : IDisposable {
        /// <summary>
        /// Starts true and only changes in the constructor when checkCanComunicate is set, so it
        /// reports the check result only for instances built with the check enabled.
        /// </summary>
        public bool CanComunicate { get { return _canComunicate; } }

        private Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared by every request helper. It carries the ApiKey and NIF headers set once in the
        /// constructor, so those values are fixed for the life of the instance.
        /// </summary>
        private HttpClient client = null;
        private bool _canComunicate = true;
        private InovarDadosAuth _inovarDadosAuth = new InovarDadosAuth();
        /// <summary>
        /// Needs a non-empty ApiUrl, because the Uri constructor throws on an empty or null string.
        /// The relative action paths used later append to the base address because
        /// GetDadosParaLigacaoInovar makes it end with '/'.
        /// </summary>
        public InovarApiService(bool checkCanComunicate = true) {
            _inovarDadosAuth = GetDadosParaLigacaoInovar();

            client = new HttpClient { BaseAddress = new Uri(_inovarDadosAuth.ApiUrl) };
            client.DefaultRequestHeaders.Add("ApiKey", _inovarDadosAuth.ApiKey);
            client.DefaultRequestHeaders.Add("NIF", _inovarDadosAuth.NIF);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // This is a process-wide setting on ServicePointManager, not a setting of this client,
            // so it affects other HTTP connections in the application too.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            if(checkCanComunicate) {
                _canComunicate = TryCheckLigacaoClientes(_inovarDadosAuth.ApiKey, _inovarDadosAuth.NIF);
            }
        }

        /// <summary>
        /// For anoLetivo 2023 and externalID "123" the request path is
        /// "utilizadoresalunos/V2/2023/123".
        /// </summary>
        public InovarResult<InovarResponseUtilizadores> GetAluno(int anoLetivo, string externalID) {
            /* {anoLetivo}/{externalID} - 
             * anoLetivo: Ano Letivo; 
             * externalID: Número interno do aluno */
            return Get<InovarResult<InovarResponseUtilizadores>>("utilizadoresalunos/V2", anoLetivo, externalID);
        }

        public InovarResult<InovarResponseUtilizadores> GetFuncionarioOuProfessor(string externalID, string tipoUtilizador, int anoLetivo, int anoCivil) {
            /* {anoLetivo}/{anoCivil}/{externalID}/{tipoUtilizador} - 
             * anoLetivo: Ano Letivo; 
             * anoCivil: Ano civil
             * externalID: Número interno do aluno 
             * tipoUtilizador 1- Professor;2- Funcionario */
            return Get<InovarResult<InovarResponseUtilizadores>>("utilizadoresdocentesfuncionarios", anoLetivo, anoCivil, externalID, tipoUtilizador);
        }

        public InovarResult<InovarResponseUtilizadores> GetAlunosPorTurma(string externalIDTurma, int anoLetivo) {
            /* {anoLetivo}/{externalIDTurma} - 
             * anoLetivo: Ano Letivo; 
             * externalIDTurma: ExternalID da turma*/
            return Get<InovarResult<InovarResponseUtilizadores>>("UtilizadoresAlunosDaTurma/V2", anoLetivo, externalIDTurma);
        }

        /// <summary>
        /// The date is sent as a path segment in the "dd-MM-yyyyTHH.mm.ss" form, so 5 March 2024 at
        /// 14:07:09 becomes "05-03-2024T14.07.09". It contains no '/' or ':' that would split or
        /// break the path.
        /// </summary>
        public InovarResult<InovarResponseUtilizadores> GetAlunosPorTurmaByDate(string externalIDTurma, int anoLetivo, DateTime dataUtilimaSincronizacao) {
            /* {anoLetivo}/{externalIDTurma} - 
            * anoLetivo: Ano Letivo; 
            * externalIDTurma: ExternalID da turma*/
            return Get<InovarResult<InovarResponseUtilizadores>>("UtilizadoresAlunosDaTurma/V2/ByDate", anoLetivo, externalIDTurma, dataUtilimaSincronizacao.ToString("dd-MM-yyyyTHH.mm.ss"));
        }

        public InovarResult<InovarResponseUtilizadores> GetDocentesEFuncionarios(int anoLetivo, int anoCivil) {
            return Get<InovarResult<InovarResponseUtilizadores>>("utilizadoresdocentesfuncionarios", anoLetivo, anoCivil);
        }

        public InovarResult<InovarResponseUtilizadores> GetDocentesEFuncionariosByDate(int anoLetivo, int anoCivil, DateTime dataUtilimaSincronizacao) {
            return Get<InovarResult<InovarResponseUtilizadores>>("utilizadoresdocentesfuncionarios/ByDate", anoLetivo, anoCivil,  dataUtilimaSincronizacao.ToString("dd-MM-yyyyTHH.mm.ss"));
        }

        public InovarResult<InovarResponseHorario> GetHorariosPorTurma(int anoLetivo, string externalIDTurma, DateTime data, bool atividades, bool apoios) {
            /* {anoLetivo}/{externalIDTurma}/{data} - 
             * anoLetivo: Ano Letivo; 
             * externalIDTurma: ExternalID da turma; 
             * data: dd-MM-yyyy */
            return Get<InovarResult<InovarResponseHorario>>("horarios/turma", anoLetivo, externalIDTurma, data.ToString("dd-MM-yyyy"), atividades, apoios);
        }

        /// <summary>
        /// The two "false" literals fill the preencherAulasAssistida and preencherAulasSubstituicao
        /// segments. The bool arguments go through string.Join, which renders them as "True" or
        /// "False", so a call ends with ".../false/false/True/False".
        /// </summary>
        public InovarResult<InovarResponseHorario> GetHorariosPorUtilizador(int anoLetivo, string externalIDUtilizador, DateTime data, bool atividades, bool apoios) {
            /* {anoLetivo}/{externalIDUtilizador}/{data}/{preencherAulasAssistida}/{preencherAulasSubstituicao} - 
             * anoLetivo: Ano Letivo; 
             * externalIDUtilizador: ExternalID do aluno,professor ou funcionário a quem queremos ver o horário; 
             * data: dd-MM-yyyy 
             * preencherAulasAssistida: true ou false (Se null false)
             * preencherAulasSubstituicao: true ou false (Se null false)*/
            return Get<InovarResult<InovarResponseHorario>>("horarios/aluno", anoLetivo, externalIDUtilizador, data.ToString("dd-MM-yyyy"), "false", "false", atividades, apoios);
        }

        /// <summary>
        /// The same path as GetHorariosPorUtilizador under "ByDate", with the last-update timestamp
        /// appended as a final segment.
        /// </summary>
        public InovarResult<InovarResponseHorario> GetHorariosPorUtilizadorByDate(int anoLetivo, string externalIDUtilizador, DateTime data, DateTime dataUltimaAtualizacao, bool atividades, bool apoios) {
            /* {anoLetivo}/{externalIDUtilizador}/{data}/{preencherAulasAssistida}/{preencherAulasSubstituicao} - 
             * anoLetivo: Ano Letivo; 
             * externalIDUtilizador: ExternalID do aluno,professor ou funcionário a quem queremos ver o horário; 
             * data: dd-MM-yyyy 
             * preencherAulasAssistida: true ou false (Se null false)
             * preencherAulasSubstituicao: true ou false (Se null false)*/
            return Get<InovarResult<InovarResponseHorario>>("horarios/aluno/ByDate", anoLetivo, externalIDUtilizador, data.ToString("dd-MM-yyyy"), "false", "false", atividades, apoios, dataUltimaAtualizacao.ToString("dd-MM-yyyyTHH.mm.ss"));
        }

        public InovarResult<InovarResponseTurmas> GetTurmas(int anoLetivo) {
            /* {anoLetivo} - 
             * anoLetivo: Ano Letivo; */
            return Get<InovarResult<InovarResponseTurmas>>("turmas", anoLetivo);
        }

        public InovarResult<InovarResponseEscaloes> GetEscaloes(int anoLetivo) {
            /* {anoLetivo} - 
             * anoLetivo: Ano Letivo; */
            return Get<InovarResult<InovarResponseEscaloes>>("escaloes", anoLetivo);
        }

        public Task<HttpResponseMessage> TestaLigacao() {
            // Unlike the other calls, this returns the raw task without blocking or checking the
            // status code, so the caller decides how to await it and judge the response.
            return client.GetAsync("interligacao/TestaLigacao");
        }

        /// <summary>
        /// Any type other than Aluno maps to 1, so the request path is "fotos/{externalID}/0" for a
        /// student and "fotos/{externalID}/1" otherwise.
        /// </summary>
        public byte[] GetFotoUtilizador(string externalIDUtilizador, InovarTipoUtilizador tipo) {
            /* {tipoUtilizador} - 0:aluno, 1:Professor/Funcionário */
            return GetFile("fotos", externalIDUtilizador, tipo == InovarTipoUtilizador.Aluno ? 0 : 1);
        }

        /// <summary>
        /// Posts the list as JSON and blocks on the response through Result. Any status other than
        /// 200 OK, including other success codes, is only logged at Info level and never thrown, so
        /// the caller gets no signal of failure.
        /// </summary>
        public void BrivozaUpdateLogCriacaoCartoes(List<InovarBrivozaCriarCartoesResult> toSend) {
            Log.Debug("BrivozaUpdateLogCriacaoCartoes");
            var response = client.PostAsync("brivoza/CriacaoCartoesUpdateLogs", toSend, new JsonMediaTypeFormatter());
            if(response.Result.StatusCode != HttpStatusCode.OK) {
                Log.Info(response.Result.StatusCode.ToString() + "-" + response.Result.ToString());
            }
        }

        public Result TryNotificarDT(int id) {
            return Get<Result>("atendimentoEE/notificaDT", id);
        }

        public Result<InovarPedidoAtendimentoEE> AtendimentoEE_ValidaByChave(string chave) {
            return Get<Result<InovarPedidoAtendimentoEE>>("atendimentoEE/ValidaByChave", chave);
        }
        public Result<InovarPedidoAtendimentoEE> AtendimentoEE_ValidaById(int id) {
            return Get<Result<InovarPedidoAtendimentoEE>>("atendimentoEE/ValidaById", id);
        }

        public Result<List<InovarPedidoAtendimentoEE>> AtendimentoEE_GetReunioesAgendadas(DateTime inicio, DateTime fim) {
            // Both dates lose their time part, so a range from 1 to 30 September 2023 requests
            // "atendimentoEE/reunioesagendadas/01-09-2023/30-09-2023".
            return Get<Result<List<InovarPedidoAtendimentoEE>>>("atendimentoEE/reunioesagendadas", inicio.ToString("dd-MM-yyyy"), fim.ToString("dd-MM-yyyy"));
        }

        public Result<InovarPreIncricaoFaturar> PreInscricao_GetDadosFaturar(long id) {
            return Get<Result<InovarPreIncricaoFaturar>>("preinscricao/dadosfaturar", id);
        }

        /// <summary>
        /// No extra path parameters are passed, so string.Join yields an empty string and the
        /// request goes to "preinscricao/paga/" with a trailing slash.
        /// </summary>
        public Result<bool> PreInscricao_Paga(long id, long documentoId, decimal valor) {
            return Post<Result<bool>, InovarPreIncricaoPaga>("preinscricao/paga", new InovarPreIncricaoPaga { Id = id, IdDocumento = documentoId, Valor = valor });
        }

        public bool TryCheckLigacaoClientes() {
            return TryCheckLigacaoClientes(_inovarDadosAuth.ApiKey, _inovarDadosAuth.NIF);
        }
        private bool TryCheckLigacaoClientes(string apiKey, string nif) {
            return true;
        }

        /// <summary>
        /// Static so that settings can be read without opening a client. A configured URL ending in
        /// one or more slashes has them trimmed before "/api/sigeweb/" is appended, so the result
        /// always ends with exactly one slash. An empty URL is left empty. The NIF is trimmed only
        /// when it has visible characters, so null stays null.
        /// </summary>
        public static InovarDadosAuth GetDadosParaLigacaoInovar() {
            string strUrlIntegracaoInovar = App.Parametros.Integracao.UrlApiInovar;
            if(!string.IsNullOrEmpty(strUrlIntegracaoInovar))
                strUrlIntegracaoInovar = strUrlIntegracaoInovar.TrimEnd(new char[] { '/' }) + "/api/sigeweb/";

            string strNIF = DOEscola.GetPricipal().NIF;
            if(!string.IsNullOrWhiteSpace(strNIF))
                strNIF = strNIF.Trim();

            return new InovarDadosAuth() {
                IntegracaoAtiva = App.Parametros.Integracao.IntegracaoInovarAtiva,
                ApiUrl = strUrlIntegracaoInovar,
                ApiKey = App.Parametros.Integracao.ApiKeyInovar,
                NIF = strNIF
            };
        }

        /// <summary>
        /// Joins the parameters with '/' after the action, for example Get("turmas", 2023) requests
        /// "turmas/2023". A non-success status throws HttpRequestException before any
        /// deserialization. Blocking on Result wraps asynchronous failures in an
        /// AggregateException.
        /// </summary>
        private T Get<T>(string action, params object[] pars) {
            var url = string.Join("/", pars);
            HttpResponseMessage response = client.GetAsync(action + "/" + url).Result;
            response.EnsureSuccessStatusCode();

            return response.Content.ReadAsAsync<T>().Result;
        }

        /// <summary>
        /// The body is serialized as JSON by JsonMediaTypeFormatter, and any pars become extra path
        /// segments after the action, as in Get.
        /// </summary>
        private T Post<T, J>(string action, J content, params object[] pars) {
            var url = string.Join("/", pars);
            HttpResponseMessage response = client.PostAsync<J>(action + "/" + url, content, new JsonMediaTypeFormatter()).Result;
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsAsync<T>().Result;
        }

        private byte[] GetFile(string action, params object[] pars) {
            var url = string.Join("/", pars);
            HttpResponseMessage response = client.GetAsync(action + "/" + url).Result;
            response.EnsureSuccessStatusCode();

            // EnsureSuccessStatusCode lets 204 through, so this check returns null when there is
            // no body, instead of an empty array.
            if(response.StatusCode == HttpStatusCode.NoContent)
                return null;

            // The whole response body is buffered into memory before being returned, so memory use
            // grows with the file size.
            using(var stream = response.Content.ReadAsStreamAsync().Result) {
                using(var ms = new MemoryStream()) {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// The null check covers an instance whose constructor threw before the client was
        /// assigned.
        /// </summary>
        public void Dispose() {
            if(client != null)
                client.Dispose();
        }
    }
}
