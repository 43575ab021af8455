/*
 * Serves the pages and JSON endpoints for managing AT document series. Its endpoints list series
 * by state and date range, list the rows the series wizard proposes, create series from the wizard
 * or for ATCUD, and send selected series for communication using credentials supplied by the
 * caller. Each action hands its arguments to ATSeriesService or ATComunicacaoSeries and returns
 * their result as JSON. Grid reads go through Kendo's ToDataSourceResult, so the grid's own
 * request decides paging, sorting and filtering.
 */
using IntegracoesDeDados.Logica.AT;
using IntegracoesDeDados.Logica.AT.Models;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using MicroIO.Core.Types;
using MicroIO.Core.Utils;
using MicroIO.Pages.Extensions;
using SIGE.Business.Apps;
using SIGE.Business.Apps.Security;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web.Mvc;

namespace IntegracoesDeDados.Controllers
{
    [Export(typeof(IController))]
    public class ComunicacaoDeSeriesController : Controller
    {
        public ActionResult Index()
        {
            // Before a fixed cut-off date the proposed start of use is that date; from then on it
            // is tomorrow, so the page never proposes today or a past day.
            this.ViewBag.DataInicioPrevUtiliz = DateTime.Now.Date < new DateTime(2023, 1, 1) ? new DateTime(2023, 1, 1) : DateTime.Now.Date.AddDays(1).Date;
            // Ajax requests get the view without its layout, so it can be loaded into an existing
            // page; direct requests get the full page.
            return Request.IsAjaxRequest() ? PartialView() : View();
        }

        public ActionResult AssistenteDeSeries()
        {
            return Request.IsAjaxRequest() ? PartialView() : View();
        }

        public ActionResult ATCUD()
        {
            return Request.IsAjaxRequest() ? PartialView() : View();
        }

        public ActionResult Read([DataSourceRequest] DataSourceRequest request, EstadoSeriesAT? estado, DateTime? dataInicial, DateTime? dataFinal)
        {
            return Json(ATSeriesService.GetSeriesAT(estado, dataInicial, dataFinal).Convert<ComunicacaoDeSeries>("_Converted").ToDataSourceResult(request), JsonRequestBehavior.AllowGet);
        }

        public ActionResult ReadAssistenteSeries([DataSourceRequest] DataSourceRequest request, DateTime? data)
        {
            // The rows are sorted by establishment and then by document type before Kendo applies
            // the grid's paging and sorting to them.
            return Json((ATSeriesService.GetAssistenteSeriesSemFiltroTipos(data)).OrderBy(x => x.Estabelecimento).ThenBy(x => x.TipoDocumento).ToDataSourceResult(request), JsonRequestBehavior.AllowGet);
        }

        public ActionResult CriaSeries(IvAssistenteDeSeries modelList)
        {
            // An empty selection is rejected before the establishment is checked. Series starts as
            // an empty list in the model's constructor.
            if (modelList.Series.Count() == 0)
            {
                return Json(Result.Error("Não existem séries selecionadas."), JsonRequestBehavior.AllowGet);
            }

            // An establishment id of zero means nothing was chosen in the dropdown.
            if (modelList.refEstabelecimento == 0)
            {
                return Json(Result.Error("Tem de selecionar um estabelecimento."), JsonRequestBehavior.AllowGet);
            }

            var r = ATSeriesService.CriaSeries(modelList);
            // There is no JsonRequestBehavior.AllowGet here, so MVC refuses to return this JSON to
            // a GET request and only posts get a successful reply.
            return Json(r);
        }

        public ActionResult CriaSeriesATCUD()
        {
            var r = ATSeriesService.CriaSeriesATCUD();
            return Json(r, JsonRequestBehavior.AllowGet);
        }

        public ActionResult Comunicar(List<long> ids, string username, string password, DateTime dataInicioPrevUtiliz)
        {
            var r = ATComunicacaoSeries.ComunicarSeries(username, password, ids, dataInicioPrevUtiliz);
            return Json(r, JsonRequestBehavior.AllowGet);
        }

        public ActionResult ComunicarSeriesSeExistirem(string username, string password, DateTime dataInicioPrevUtiliz)
        {
            // Gathers series of these four invoice and note types that have not yet been
            // communicated, using a fixed date, and sends their ids through the same call that
            // Comunicar uses.
            var tiposAOriginar = new List<TiposDocumento>() { TiposDocumento.FaturaSimplificada, TiposDocumento.FaturaNormal, TiposDocumento.NotaCredito, TiposDocumento.NotaDebito };
            var series = ATSeriesService.GetSeriesNaoComunicadas(new DateTime(2023, 01, 05), tiposAOriginar);
            var ids = series.Select(o => o.ID).ToList();
            var r = ATComunicacaoSeries.ComunicarSeries(username, password, ids, dataInicioPrevUtiliz);
            return Json(r, JsonRequestBehavior.AllowGet);
        }

        public ActionResult GetEstadosAT()
        {
            // Turns the EstadoSeriesAT enum into a named-item list for the state filter.
            var estados = TypeUtils.EnumToNamedItemList(typeof(EstadoSeriesAT), true, false);
            return Json(estados, JsonRequestBehavior.AllowGet);
        }
    }
}
