/*
 * Serves the page for exporting TUC cards with no model; AJAX requests receive the partial view,
 * and other requests get the full view.
 */
using System.Web.Mvc;
using MicroIO;
using SIGE.Business;
using SIGE.Business.Data;
using System;
using IntegracoesDeDados.Models;
using MicroIO.Pages.Enums;
using SIGE.Business.Apps.Security;
using MicroIO.Pages.MVC;
using SIGE.Business.Utils;
using MicroIO.Core.DataObjects;
using SIGE.Business.Apps;
using MicroIO.Core.Types;
using SIGE.Business.Helpers;

namespace IntegracoesDeDados.Controllers
{
    /// <summary>
    /// Export lets the composition container discover this controller as an IController.
    /// </summary>
    [Authorize]
    [System.ComponentModel.Composition.Export(typeof(IController))]
    public class ExportarCartoesTUCController : Controller
    {
        public ActionResult Index()
        {
            if (Request.IsAjaxRequest())
                return PartialView();

            return View();
        }
    }
}
