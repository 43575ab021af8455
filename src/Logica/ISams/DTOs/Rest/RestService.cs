/*
 * Wraps HTTP access to a remote API whose domain, client ID and secret are given at construction.
 * The constructor builds an authority URL by appending "/auth" to the domain, and BaseApi appends
 * "/api" after trimming trailing slashes. InternalGetAsync sends a GET on an HttpClient supplied
 * by the caller, reads the body as text and deserializes it with Json.NET into the requested type.
 * EachDay is a separate helper that lists the dates of one weekday inside a range.
 */
using IntegracoesDeDados.Logica.ISams.DTOs.Exceptions;
using IntegracoesDeDados.Logica.ISams.Rest;
using MicroIO.Core.Configuration;
using MicroIO.Core.Logs;
using Newtonsoft.Json;
using SIGE.Business.Apps;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;

namespace IntegracoesDeDados.Logica.ISams.DTOs.Rest
{
    public class RestService
    {
        private const string Auth = "/auth";

        public RestService(string clientDomain, string clientID, string clientSecret)
        {
            Domain = clientDomain;
            RestApiClientId = clientID;
            RestApiClientSecret = clientSecret;
            Authority = Domain + Auth;
        }

        private string Authority;
        private string Domain;
        private string RestApiClientId;
        private string RestApiClientSecret;
        public const string RestApiScope = "restapi";
        private const string TokenPath = "auth/connect/token";
        private const bool VerboseLogging = true;
        /// <summary>
        /// Static, so one counter is shared by every RestService instance and every T of
        /// InternalGetAsync; it only feeds the debug output.
        /// </summary>
        private static int _apiClientCounter;


        private string BaseApi()
        {
            return Domain.TrimEnd('/') + "/api";
        }

       

        #region Api Calls
        /// <summary>
        /// Clearing first means repeated calls on the same client replace the accepted media type
        /// instead of adding another.
        /// </summary>
        private static void SetRequestHeaders(HttpClient apiClient, string accept)
        {
            apiClient.DefaultRequestHeaders.Accept.Clear();
            apiClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(accept));
        }


        

        private static async Task<T> InternalGetAsync<T>(HttpClient apiClient, string apiPath)
        {
            _apiClientCounter++;
            System.Diagnostics.Debug.WriteLine("apiCall #" + _apiClientCounter);

            var resp = await apiClient.GetAsync(apiPath);
            var sResp = await resp.Content.ReadAsStringAsync();

            // The body is deserialized whatever came back, so T has to match the JSON shape of
            // that path.
            var result = JsonConvert.DeserializeObject<T>(sResp);
            return result;
        }



        

        #endregion Api Calls

        #region Consultas

        public async Task<ISams.Rest.OperationResponse<List<Aluno>>>  GetAllStudents(int anoLetivo)
        {

            var result = new OperationResponse<List<Aluno>>();
            return result;
        }


        public async Task<ISams.Rest.OperationResponse<List<Funcionario>>> GetAllEmployees()
        {

            var result = new OperationResponse<List<Funcionario>>();
            return result;
        }

        





        #endregion Consultas

        #region Helpers
        /// <summary>
        /// Walks each calendar day from the date part of from through thru inclusive and yields
        /// those falling on d; times of day are dropped, and from later than thru gives an empty
        /// sequence. Example: a Monday through the Monday two weeks later with Monday yields three
        /// dates.
        /// </summary>
        public static IEnumerable<DateTime> EachDay(DateTime from, DateTime thru, DayOfWeek d)
        {
            for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
                if(day.Date.DayOfWeek == d)
                    yield return day;
        }

        #endregion Helpers
    }
}
