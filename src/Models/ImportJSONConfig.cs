/*
 * Form model with one boolean option; its Display has no ResourceType, so ImportarHorarios is used
 * as literal label text.
 */
using MicroIO.Pages.MVC;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace IntegracoesDeDados.Models
{
    public class ImportJSONConfig
    {
        [Display(Name ="ImportarHorarios")]
        public bool ImportHoraio { get; set; }
    }
}
