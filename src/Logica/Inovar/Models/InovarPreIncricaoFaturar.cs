/*
 * Plain data holder for one record's Id plus its name, NIF and address fields, with no behaviour
 * of its own.
 */
namespace IntegracoesDeDados.Logica.Inovar.Models
{
    public class InovarPreIncricaoFaturar
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Nif { get; set; }
        public string Morada { get; set; }
        public string CodigoPostal { get; set; }
        public string Localidade { get; set; }

    }
}
