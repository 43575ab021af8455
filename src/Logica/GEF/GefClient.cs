/*
 * Calls the GEF HTTP API with a bearer token and base URL read from the application's integration
 * parameters: one method lists the available services, the other generates a ticket for a chosen
 * service. Each call builds and disposes its own HttpClient, so no connection or header state is
 * kept between calls. The listing throws on HTTP failure, while ticket generation returns null
 * instead. The response classes mirror the JSON returned by these two endpoints.
 */
using IntegracoesDeDados.Code;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace IntegracoesDeDados.Logica.GEF
{
    public class GefClient
    {
        /// <summary>
        /// Returns whatever the JSON body deserializes to, so an empty body yields null and an
        /// empty JSON array an empty list.
        /// </summary>
        public async Task<List<ServicoModel>> ObterServicosAsync()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", SIGE.Business.Apps.App.Parametros.Integracao.GefAPIToken);
                // A non-success status throws HttpRequestException, so an error body never
                // reaches the deserializer.
                var response = await httpClient.GetAsync(
                  $"{SIGE.Business.Apps.App.Parametros.Integracao.GefAPIUrl}/api/Senhas/ListarServicos");
                response.EnsureSuccessStatusCode();
                string jsonString = await response.Content.ReadAsStringAsync();
                var servicoLista = JsonConvert.DeserializeObject<List<ServicoModel>>(jsonString);
                return servicoLista;
            }
        }

        public async Task<SenhaDetails> GerarSenhaAsync(int servicoId)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", SIGE.Business.Apps.App.Parametros.Integracao.GefAPIToken);
                // The station id sent is always 0.
                var postoId = 0;
                HttpResponseMessage response = await httpClient
                .GetAsync(
                    $"{SIGE.Business.Apps.App.Parametros.Integracao.GefAPIUrl}/api/Senhas/GerarSenha?servicoId={servicoId}&postoId={postoId}");
                // This static setting is process-wide: clearing it removes any custom certificate
                // validation for every later HTTPS request in the process, not only this client's.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = null;
                if (response.IsSuccessStatusCode)
                {
                    // Dates in the response are read day first, then month, with 24-hour time and
                    // no seconds; invariant culture keeps parsing independent of the server
                    // locale.
                    var serializerSettings = new JsonSerializerSettings
                    {
                        DateFormatString = "dd/MM/yyyy HH:mm",
                        Culture = CultureInfo.InvariantCulture
                    };
                    // Only this JSON formatter is offered, so a response whose content type it
                    // cannot read throws rather than returning null.
                    var senhaGerada = await response.Content.ReadAsAsync<SenhaDetails>(new[] { new JsonMediaTypeFormatter { SerializerSettings = serializerSettings } });

                    return senhaGerada;
                }
                return null;
            }
        }
    }

    /// <summary>
    /// The call and attendance times are nullable and can stay null; the other DateTime fields keep
    /// their default value when absent from the JSON.
    /// </summary>
    public class SenhaDetails
    {
        public int id { get; set; }
        public int numSerie { get; set; }
        public DateTime dataCriacao { get; set; }
        public int servicoId { get; set; }
        public ServicosModel servico { get; set; }
        public int refSenhaId { get; set; }
        public int statusId { get; set; }
        public DateTime dataAtualizacao { get; set; }
        public int postoId { get; set; }
        public int operadorId { get; set; }
        public DateTime? dataChamada { get; set; }
        public DateTime? dataAtendimento { get; set; }
        public Boolean success { get; set; }
        public string errorMessage { get; set; }
    }

    public class ServicosModel
    {
        public int id { get; set; }
        public string nome { get; set; }
        public string abreviatura { get; set; }
        public string letra { get; set; }
        public string descricao { get; set; }
        public int minNumSerie { get; set; }
        public int? maxNumSerie { get; set; }
        public int? maxSenhasDia { get; set; }
        public bool resetDiario { get; set; }
        public int posicaoDas { get; set; }
        public string tecla { get; set; }
        public bool semLimiteMaximo { get; set; }
        public bool inibir { get; set; }
        public int numUtentesEspera { get; set; }
        public int tea { get; set; }
        public int ta { get; set; }
        public bool fechoAutomatico { get; set; }
        public bool prioritario { get; set; }
        public string cor { get; set; }
        public List<object> horarios { get; set; }
        public object postoServicos { get; set; }
    }
    
    /// <summary>
    /// Json.NET matches property names case-insensitively by default, so these capitalized names
    /// still bind to lower-case JSON keys.
    /// </summary>
    public class ServicoModel
    {
        public int Id { get; set; }
        public string Letra { get; set; }
        public string Nome { get; set; }
    }
}
