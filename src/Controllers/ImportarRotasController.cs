/*
 * Accepts an uploaded spreadsheet, stores it under App_Data, and serves the page that hosts the
 * upload. ExcelImport returns a partial view for AJAX requests and the full view otherwise.
 * ExcelImportSave takes the first posted file, saves it under its bare file name and answers with
 * a JSON Result: OK with an empty message, or an error carrying the invalid-file text.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Linq;
using System.IO;
using MicroIO.Pages.Enums;
using MicroIO.Pages.Identifier;
using MicroIO.Core;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Event;
using MicroIO.Core.Types;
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
    [Authorize]
    [Export(typeof(IController))]
    public class ImportarRotasController : Controller, IController
    {      
        [Secure("MenuImportarRotas", ActionResultType.Menu)]
        public ActionResult ExcelImportSave(IEnumerable<HttpPostedFileBase> userupload)
        {
            // A null or empty upload collection gives null here and falls to the error branch; any
            // files after the first are ignored.
            var file = userupload?.FirstOrDefault();
            if (file != null)
            {
                // GetFileName drops any client-side folder part, so a posted name such as
                // C:\docs\rotas.xlsx is saved as App_Data\rotas.xlsx, and a later upload with the
                // same name targets the same path.
                var fileName = Path.GetFileName(file.FileName);
                var path = Path.Combine(Server.MapPath("~/App_Data"), fileName);
                file.SaveAs(path);

                return Json(Result.NewOk(""));
            }
            else
            {
                return Json(Result.Error(Strings.FicheiroInvalido));
            }
        }


        public ActionResult ExcelImport()
        {
            if (Request.IsAjaxRequest())
                return PartialView();
            else
                return View();
        }
    }
}
