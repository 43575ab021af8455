/*
 * Extends the shared sync settings with an E360 integration configuration.
 */
using IntegracoesDeDados.Logica.Inovar.Models;

namespace IntegracoesDeDados.Logica.E360.Models
{
    public class IvSincronizarE360 : IvSincronizar
    {
        public IvIntegracaoE360 Config { get; set; }
    }
}
