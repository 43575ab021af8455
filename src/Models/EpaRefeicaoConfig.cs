/*
 * Form model for a meal export: a user ID, a start and an end date picked with CDate inputs, and a
 * Periodo chosen by radio buttons from MesSamanaDia; labels come from MioResources.Strings
 * resource keys.
 */
using MicroIO.Pages.MVC;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace IntegracoesDeDados.Models
{
    public class EpaRefeicaoConfig
    {

        [Display(Name = "Utilizador", ResourceType = typeof(MioResources.Strings))]
        public long ExportUserID { get; set; }

        [CDate]
        [Display(Name = "DataInicial", ResourceType = typeof(MioResources.Strings))]
        public DateTime ExportRefeicaoDataInicial { get; set; }

        [CDate]
        [Display(Name = "DataFinal", ResourceType = typeof(MioResources.Strings))]
        public DateTime ExportRefeicaoDataFinal { get; set; }

        [CRadioButtons(typeof(IntegracoesDeDados.Enums.MesSamanaDia))]
        public Enums.MesSamanaDia Periodo { get; set; }

    }
}
