/*
 * Names a Sala by Nome and external identifier; Horario references it.
 */
namespace IntegracoesDeDados.Logica.ISams.DTOs
{
    public class Sala
    {
        public string ExternalID { get; set; }
        public string Nome { get; set; }
    }
}
