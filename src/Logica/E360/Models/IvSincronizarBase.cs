namespace IntegracoesDeDados.Logica.Inovar.Models
{
    // IvSincronizar as in Logica/Inovar/Models/IvSincronizar.cs, which comes into the build with the
    // Inovar area; this copy goes when that file is in.
    /// <summary>
    /// Base request that identifies which integration to sync.
    /// </summary>
    public class IvSincronizar
    {
        public long ID { get; set; }
    }
}
