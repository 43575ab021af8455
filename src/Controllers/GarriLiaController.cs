/*
 * Serves the JSON import page, handing the view a new ImportJSONConfig so the form starts from
 * that type's defaults; AJAX requests get the partial view, others the full view.
 */
using System.ComponentModel.Composition;
using IntegracoesDeDados.Models;
using System.Web.Mvc;
using System.Net.NetworkInformation;
using System.Web;
using System.Web.Script.Serialization;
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

namespace IntegracoesDeDados.Controllers
{
    [Authorize]
    [Export(typeof(IController))]
    public class GarriLiaController : Controller
    {
        public ActionResult ImportJSON()
        {
            if (Request.IsAjaxRequest())
                return PartialView(new ImportJSONConfig());

            return View(new ImportJSONConfig());
        }

    }
}
