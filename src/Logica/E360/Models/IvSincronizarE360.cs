using IntegracoesDeDados.Logica.E360.Models;

namespace IntegracoesDeDados.Logica.Inovar.Models
{
    // IvSincronizar and IvSincronizarE360 as in Logica/Inovar/Models/IvSincronizar.cs, which comes
    // into the build with the Inovar area; one of the two copies goes when both are in.
    /// <summary>
    /// Base request that identifies which integration to sync.
    /// </summary>
    public class IvSincronizar
    {
        public long ID { get; set; }
    }
    public class IvSincronizarE360 : IvSincronizar
    {
        public IvIntegracaoE360 Config { get; set; }
    }
}
