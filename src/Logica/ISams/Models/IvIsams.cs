/*
 * Settings row keyed by ID with four boolean flags, Alunos, Professores, Funcionarios and
 * Horarios; only the last two carry Display labels taken from MioResources.Strings, so the first
 * two show their property names.
 */
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using SIGE.Business.Data;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace IntegracoesDeDados.Logica.ISams.Models
{
    public class IvIsams
    {
        [MicroIO.Core.DataObjects.Key("")]
        public long ID { get; set; }

        public bool Alunos { get; set; }

        public bool Professores { get; set; }

        [Display(Name = "Funcionarios", ResourceType = typeof(MioResources.Strings))]
        public bool Funcionarios { get; set; }

        [Display(Name = "Horarios", ResourceType = typeof(MioResources.Strings))]
        public bool Horarios { get; set; }
    }
}
