/*
 * Runs an E360 sync with a given or stored configuration and reports its progress. The constructor
 * falls back to IvIntegracaoE360.GetConfig when no configuration is passed. Sincronizar hands the
 * Horarios and RegrasAcesso flags to UtilizadorE360Service, shows any error message, and on
 * success reports full progress.
 */
using System;
using System.Net.Http;
using IntegracoesDeDados.Logica.E360.Models;
using MicroIO.Core.Types;
using SIGE.Business.Types;

namespace IntegracoesDeDados.Logica.E360
{
    public class SincronizarE360 : IDisposable
    {
        private E360SyncConfigHelper _configHelper;
        
        HttpClient client = null;

        public SincronizarE360(IvIntegracaoE360 config, bool checkCanComunicate = true)
        {
            if(config == null) config = IvIntegracaoE360.GetConfig();  
            
            _configHelper = new E360SyncConfigHelper(config);
            
            Progress = new ProgressReporter();
            

        }

        public ProgressReporter Progress { get; set; }  
        
        public Result Sincronizar()
        {
            // The service shares this instance's ProgressReporter, so its progress reaches the
            // same listener.
            var response = new UtilizadorE360Service(Progress).SyncData(_configHelper.Config.Horarios, _configHelper.Config.RegrasAcesso);

            if(!response.Ok)
            {
                // A failed result is shown and returned as is, without the final 100/100 report.
                Progress?.ShowMessage(response.Message);
                return response;
            }

            Progress?.ReportProgress(100, 100);
            Progress?.ShowMessage("Sincronização terminada");
            return Result.NewOk("");
        }

        /// <summary>
        /// Disposes the HTTP client only when one has been assigned.
        /// </summary>
        public void Dispose()
        {
            if (client != null)
                client.Dispose();
        }
    }
}
