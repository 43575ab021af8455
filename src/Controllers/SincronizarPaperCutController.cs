/*
 * Serves the PaperCut synchronisation page to signed-in users. Index returns a partial view for
 * AJAX requests, so it can be loaded into an existing page, and the full view otherwise.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using MicroIO.Pages.Enums;
using MicroIO.Pages.Identifier;
using MicroIO.Core;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Event;
using MicroIO.Core.Types;
using System;
using SIGE.Business.Apps.Security;
using MioResources;
using SIGE.Business.Logic.Serie;
using SIGE.Business.Apps;
using IntegracoesDeDados.Logica.PaperCut;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using System.ComponentModel.Composition;
using SIGE.Business.Logic.Recibo;
using SIGE.Business.Logic.NotaCredito;
using SIGE.Business.Logic.NotaDebito;
using SIGE.Business.Logic.ProformaFatura;
using System.Web.Configuration;
using SIGE.Business.Logic.Documento;
using SIGE.Business.Logic.DocRegistoConta;
using System.Data.SqlTypes;
using SIGE.Business.Logic;
using System.Transactions;
using SIGE.Business.Data;

namespace IntegracoesDeDados.Controllers
{
    /// <summary>
    /// Authorize requires a signed-in user for every action here, and Export registers the
    /// controller as an IController for composition.
    /// </summary>
    [Authorize]
    [Export(typeof(IController))]
    public class SincronizarPaperCutController : Controller, IController
    {
        public ActionResult Index()
        {
            if (Request.IsAjaxRequest())
                return PartialView();
            else
                return View();
        }
    }

}
