/*
 * Form model for requesting a SAF-T file: type, format, a simplified flag, a date range, a year
 * and month, and an image type.
 */
using MicroIO.Pages.MVC;
using SIGE.Business.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace IntegracoesDeDados.Models
{
    public class SaftConfig
    {
        /// <summary>
        /// Defaults the range to the whole current year: Inicio is 1 January and Fim is 1 January
        /// of next year minus one day, which is 31 December.
        /// </summary>
        public SaftConfig()
        {
            this.Inicio = new DateTime(DateTime.Now.Year, 1, 1);
            this.Fim = new DateTime(DateTime.Now.Year + 1, 1, 1).AddDays(-1);

            // Mes and Ano point to the previous month, so in January they give month 12 of the
            // previous year.
            DateTime m = DateTime.Now.AddMonths(-1);

            this.Mes = m.Month;
            this.Ano = m.Year;

        }

        [Required]
        [CDropDownList(typeof(SIGE.Business.Enums.TiposDeSaft), (string)null)]
        public SIGE.Business.Enums.TiposDeSaft Tipo { get; set; }

        [CDropDownList(typeof(SIGE.Business.Enums.FormatoExportacao), (string)null)]
        public SIGE.Business.Enums.FormatoExportacao Formato { get; set; }

        public bool Simplificado { get; set; }


        [CDate]
        public DateTime Inicio { get; set; }

        [CDate]
        public DateTime Fim { get; set; }

        [Range(2013, 99999)]
        public long Ano { get; set; }

        [Range(1, 12)]
        public int Mes { get; set; }


        [Required]
        [CDropDownList(typeof(SIGE.Business.Enums.ImagemTipos), ImagemTipos.PNG, ImagemTipos.JPG)]
        [Display(Name = "Tipo", ResourceType = typeof(MioResources.Strings))]
        public SIGE.Business.Enums.ImagemTipos TiposImagem { get; set; }


    }
}
