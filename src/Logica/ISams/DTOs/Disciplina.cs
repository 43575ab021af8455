/*
 * Holds an external identifier, a Nome and a Sigla for a Disciplina that a Horario references.
 */
namespace IntegracoesDeDados.Logica.ISams.DTOs
{
    public class Disciplina
    {
        public string ExternalID { get; set; }
        public string Nome { get; set; }
        public string Sigla { get; set; }
    }
}
