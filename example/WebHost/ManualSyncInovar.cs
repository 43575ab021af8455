// The example host's part: the manual-sync runner of the Inovar integration. It runs the sync the
// config asks for (the config that UpdateAndGetConfigSyncManual / ValidateAndGetConfigSyncManual
// answer), with the page's progress and message callbacks.
using System;
using IntegracoesDeDados.Logica.Inovar;
using IntegracoesDeDados.Logica.Inovar.Models;
using MicroIO.Core.Types;
using Newtonsoft.Json;

namespace WebHost
{
    public static partial class ManualSyncRunners
    {
        static Result Inovar(string configJson, Action<int> progress, Action<string> message)
        {
            var config = JsonConvert.DeserializeObject<IvIntegracaoInovarSyncConfig>(configJson);
            using (var sincronizar = new SincronizarInovar(config))
            {
                sincronizar.Progress = progress;
                sincronizar.ShowMessage = message;
                sincronizar.ShowError = message;
                return sincronizar.Sincronizar();
            }
        }
    }
}
