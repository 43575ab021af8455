/*
 * Form model for a SIAG run: ImportOrExport picks the direction, six flags choose which kinds of
 * data are imported, and a start and end date bound the documents exported. Labels come from
 * MioResources.Strings resource keys.
 */
using MicroIO.Pages.MVC;
using SIGE.Business.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace IntegracoesDeDados.Models
{
    public class SIAGConfig
    {
        /// <summary>
        /// Rendered as one radio button per ImportExport value and required before the form
        /// validates.
        /// </summary>
        [Required]
        [CRadioButtons(typeof(SIGE.Business.Enums.ImportExport))]
        [Display(Name = "Operacao", ResourceType = typeof(MioResources.Strings))]
        public SIGE.Business.Enums.ImportExport ImportOrExport { get; set; }

        [Display(Name = "ImportarUnidadesProcessadoras", ResourceType = typeof(MioResources.Strings))]
        public bool ImportUnidadesProcessadoras { get; set; }

        [Display(Name = "ImportarUnidadesUtilizadoras", ResourceType = typeof(MioResources.Strings))]
        public bool ImportUnidadesUtilizadoras { get; set; }

        [Display(Name = "ImportarSeries", ResourceType = typeof(MioResources.Strings))]
        public bool ImportSeries { get; set; }

        [Display(Name = "ImportarOrcamento", ResourceType = typeof(MioResources.Strings))]
        public bool ImportOrcamento { get; set; }

        [Display(Name = "ImportarProdutos", ResourceType = typeof(MioResources.Strings))]
        public bool ImportProdutos { get; set; }

        [Display(Name = "ImportarCofres", ResourceType = typeof(MioResources.Strings))]
        public bool ImportCofres { get; set; }

        /// <summary>
        /// The import flags and the export dates sit side by side; the model itself does not tie
        /// either group to the chosen ImportOrExport value.
        /// </summary>
        [CDate]
        [Display(Name = "DataInicial", ResourceType = typeof(MioResources.Strings))]
        public DateTime ExportDocumentoDataInicial { get; set; }

        [CDate]
        [Display(Name = "DataFinal", ResourceType = typeof(MioResources.Strings))]
        public DateTime ExportDocumentoDataFinal { get; set; }


    }
}
