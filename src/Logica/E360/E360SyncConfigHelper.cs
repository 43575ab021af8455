/*
 * Wraps an IvIntegracaoE360 configuration so that SincronizarE360 can reach its sync flags through
 * one field.
 */
using IntegracoesDeDados.Logica.E360.Models;

namespace IntegracoesDeDados.Logica.E360
{
    internal class E360SyncConfigHelper
    {
        public IvIntegracaoE360 Config;

        public E360SyncConfigHelper(IvIntegracaoE360 config)
        {
            Config = config;
        }
    }
}
