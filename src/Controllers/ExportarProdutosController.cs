/*
 * Returns the Index view to authenticated users who pass the Secure check keyed
 * ExportarUtilizadores, the same key the users export controller uses. Ajax requests get a partial
 * view and other requests get the full page.
 */
using SIGE.Business.Apps;
using MicroIO.Core.Types;
using SIGE.Business.Apps.Security;
using MicroIO.Pages;
using System.ComponentModel.Composition;
using System.Web.Mvc;
using System;
using Kendo.Mvc.UI;
using Kendo.Mvc.Extensions;
using MicroIO.Pages.Extensions;
using MicroIO.Core.Extensions;
using SIGE.Business.Data;
using MicroIO.Core.Utils;
using SIGE.Business.Enums;
using SIGE.Business.Service;
using MicroIO.Core.JsonWrapper;

namespace IntegracoesDeDados.Controllers
{
    [Authorize]
    [Export(typeof(IController))]
    public class ExportarProdutosController : Controller
    {   
        [Secure("ExportarUtilizadores")]
        public ActionResult Index()
        {
            return Request.IsAjaxRequest() ? PartialView() : (ActionResult)View();
        }
    }
}
