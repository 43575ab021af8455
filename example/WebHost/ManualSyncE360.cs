// The example host's part: the manual-sync runner of the E360 integration (see ManualSync.cs). It runs
// the plug-in's SincronizarE360 with the config the manual-sync page posts, reporting its progress
// and messages.
using System;
using IntegracoesDeDados.Logica.E360;
using IntegracoesDeDados.Logica.E360.Models;
using MicroIO.Core.Types;
using Newtonsoft.Json;

namespace WebHost
{
    public static partial class ManualSyncRunners
    {
        static Result E360(string configJson, Action<int> progress, Action<string> message)
        {
            var config = JsonConvert.DeserializeObject<IvIntegracaoE360>(configJson);
            using (var sync = new SincronizarE360(config))
            {
                sync.Progress.Progress = progress;
                sync.Progress.Message = message;
                return sync.Sincronizar();
            }
        }
    }
}
