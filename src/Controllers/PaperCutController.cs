/*
 * Exposes the operations of PaperCutService as JSON endpoints that anonymous callers may reach.
 * The endpoints cover a licence check, balance and credit lookups, recording a transaction, and
 * reading users. Each action passes its model-bound input to the service and returns the Result
 * wrapper unchanged.
 */
using IntegracoesDeDados.Logica.PaperCut;
using IntegracoesDeDados.Logica.PaperCut.Models;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System.ComponentModel.Composition;
using System.Web.Mvc;

namespace IntegracoesDeDados.Controllers
{
    [AllowAnonymous]
    [Export(typeof(IController))]
    public class PaperCutController : Controller
    {
        [HttpGet]
        public ActionResult CanRun()
        {
            var lic = SIGE.Business.LicenseChecker.Instance.CheckPaperCut();
            return Json(lic, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// This action and the two after it do not pass AllowGet, so MVC answers them with JSON
        /// only for non-GET requests. The actions marked HttpGet do allow GET.
        /// </summary>
        public ActionResult GetBalance(UserData data)
        {
            Result<BalanceResponse> result = PaperCutService.GetBalance(data);
            return Json(result);
        }

        public ActionResult GetCredit(UserData data)
        {
            Result<CreditResponse> result = PaperCutService.GetCredit(data);
            return Json(result);
        }

        public ActionResult SetTransaction(Transaction data)
        {
            Result<long> result = PaperCutService.SetTransaction(data);
            return Json(result);
        }

        [HttpGet]
        public ActionResult GetUsers()
        {
            Result<UpdateUserData> result = PaperCutService.GetUsers();
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        [HttpGet]
        public ActionResult GetUser(long processo)
        {
            // Makes the same service call as GetUsers, narrowed by the processo value.
            Result<UpdateUserData> result = PaperCutService.GetUsers(processo);
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        [HttpGet]
        public ActionResult LogExecution()
        {
            Result<UpdateUserData> result = PaperCutService.GetUsers();
            return Json(result, JsonRequestBehavior.AllowGet);
        }
    }
}
