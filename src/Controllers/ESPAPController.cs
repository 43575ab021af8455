/*
 * Lists documents with their ESPAP export status for a Kendo grid, and supplies the dropdown of
 * series that filters it. Both queries limit documents to the types in the TiposDocumento field:
 * either through joins from document to series to document type, or by a single chosen series.
 * Read left-joins each document to its optional ESPAP record, so documents that were never
 * exported still appear, with Exportado false and empty ESPAP columns.
 */
using IntegracoesDeDados.Models.ESPAP;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using MicroIO.Core.Utils;
using MicroIO.Pages;
using MicroIO.Pages.Enums;
using MicroIO.Pages.Extensions;
using SIGE.Business.Apps;
using SIGE.Business.Apps.Security;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Web.Mvc;

namespace IntegracoesDeDados.Controllers
{
    [Authorize]
    [Export(typeof(IController))]
    public class ESPAPController : Controller
    {
        /// <summary>
        /// Both queries compare these values with tblTipoDocumento.Tipo, so adding a type here
        /// widens the grid and the dropdown together.
        /// </summary>
        private List<long> TiposDocumento = new List<long> { 
            2, //Faturas 
            3, //Faturas Simplificadas
            7, //Notas de Crédito
            8 //Notas de Débito
        };

        public ActionResult Index()
        {
            return Request.IsAjaxRequest() ? PartialView() : View();
        }

        [Secure("SemSeguranca", ActionResultType.Json)]
        public ActionResult Read([DataSourceRequest] DataSourceRequest request, DateTime dataInicio, DateTime dataFim, long refTipoDocumentoSerie = 0)
        {
            // The left join keeps documents that have no tblEspapDocumento row.
            var query = App.DB2.Query<DODocumento>().LeftJoin<DOEspapDocumento>("tblEspapDocumento.refDocumento = tblDocumento.DocumentoID");
            query.Where(DbFunctions.BetweenDate("tblDocumento.Data", dataInicio, dataFim));

            // Estado and Exportado are cast to bit so they arrive as booleans. Exportado is 1
            // whenever an ESPAP row matched, even if that row's Estado is null.
            query.Columns(
                "tblDocumento.DocumentoID as ID",
                "tblDocumento.Descricao as Documento",
                "tblDocumento.Data as DataDoc",
                "cast(tblEspapDocumento.Estado AS bit) AS Estado",
                "tblDocumento.NIF",
                "tblEspapDocumento.IdentificacaoPedido",
                "tblEspapDocumento.DataEstado",
                "tblEspapDocumento.NumeroVezes",
                "cast(CASE WHEN tblEspapDocumento.ID IS NOT NULL THEN 1 ELSE 0 END as Bit) AS Exportado"
                );

            // A series id above zero filters by that series alone, passed as a bound parameter.
            // The default 0, or any negative value, takes the join branch and applies the type
            // list instead.
            if(refTipoDocumentoSerie > 0)
                query.Where("tblDocumento.refTipoDocumentoSerie = @refTipoDocumentoSerie").Parameters(new { refTipoDocumentoSerie});
            else
                query.InnerJoin<DOTipoDocumentoSerie>("tblTipoDocumentoSerie.TipoDocumentoSerieID = tblDocumento.refTipoDocumentoSerie")
                    .InnerJoin<DOTipoDocumento>("tblTipoDocumento.TipoDocumentoID = tblTipoDocumentoSerie.refTipoDocumento")
                    .In("tblTipoDocumento.Tipo", this.TiposDocumento);

            // The rows are loaded and sorted newest first in memory; ToDataSourceResult then pages
            // that list and applies any sort the grid requests.
            return Json(query.Convert<LvMovimentosESPAP>("_Converted").ToList().OrderByDescending(x => x.DataDoc).ToDataSourceResult(request), JsonRequestBehavior.AllowGet);
        }
		
		/// <summary>
		/// Feeds the series dropdown with ID and Name pairs, limited to series whose document type
		/// is in TiposDocumento, the same rule as the grid's unfiltered branch.
		/// </summary>
		public ActionResult GetNamedItemListSeries()
        {
            var items = App.DB2.Query<DOTipoDocumentoSerie>()
                .InnerJoin<DOTipoDocumento>("tblTipoDocumento.TipoDocumentoID = tblTipoDocumentoSerie.refTipoDocumento")
                .In("tblTipoDocumento.Tipo", this.TiposDocumento)
                .Columns("tblTipoDocumentoSerie.TipoDocumentoSerieID as ID", "tblTipoDocumentoSerie.Nome AS Name")
                .ToList<NamedItem>();

            return Json(items, JsonRequestBehavior.AllowGet);
        }
    }
}
