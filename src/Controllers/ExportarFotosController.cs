/*
 * Serves the photo export page with no model; AJAX requests get the partial view, and all other
 * requests get the full view.
 */
using System;
using System.Net.NetworkInformation;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using IntegracoesDeDados.Models;
using MicroIO.Core.DataObjects;
using MicroIO;
using MicroIO.Core.Exceptions;
using MicroIO.Core.Types;
using Newtonsoft.Json;
using NLog;
using SIGE.Business;
using SIGE.Business.Apps.Security;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using SIGE.Business.Helpers;
using MicroIO.Core;
using SIGE.Business.Apps;
using MicroIO.Pages;

namespace IntegracoesDeDados.Controllers
{
    [Authorize]
    [System.ComponentModel.Composition.Export(typeof(IController))]
    public class ExportarFotosController : Controller
    {
        /// <summary>
        /// Secure ties this action to the MenuExportarFotos key, on top of the class-level
        /// Authorize that only requires a signed-in user.
        /// </summary>
        [Secure("MenuExportarFotos")]
        public ActionResult Index()
        {
            if (Request.IsAjaxRequest())
                return PartialView();

            return View();
        }

    }
}
