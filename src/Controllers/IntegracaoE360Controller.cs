/*
 * Edits and applies the settings for the E360 integration. EditView and IndexSincronizacaoManual
 * both render the IndexSincronizacao view from the stored sync configuration. They differ only in
 * the flags that show the automation editor or mark a manual sync. Update writes escalão mappings,
 * credential parameters and the model inside one transaction scope, and commits only when the
 * model saves. The two SyncManual actions save the posted model flagged as manual and answer with
 * the reloaded configuration. GetEscaloes feeds a Kendo grid with the non-deleted escalões and
 * their E360 IDs.
 */
using IntegracoesDeDados.Logica.E360;
using IntegracoesDeDados.Logica.E360.Models;
using MicroIO.Pages.Enums;
using SIGE.Business.Apps.Security;
using SIGE.Business.Data;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using SIGE.Business;
using MicroIO.Pages;
using Kendo.Mvc.UI;
using Kendo.Mvc.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using IntegracoesDeDados.Logica.Inovar.Models;
using SIGE.Business.Enums;
using SIGE.Business.Apps;

namespace IntegracoesDeDados.Controllers
{
    [Authorize]
    [System.ComponentModel.Composition.Export(typeof(IController))]
    public class IntegracaoE360Controller : Controller
    {
        [Secure("SemSeguranca")]
        public ActionResult EditView()
        {
            // GetModel loads the stored configuration on every call, so the flags set next only
            // affect this response and are not persisted.
            var model = GetModel();
            model.ShowEditAutomatismos = true;
            model.IsSyncManual = false;
            ViewBag.Title = "Integração E360";
            var viewModel = new IvSincronizarE360() { Config = model };
            if (Request.IsAjaxRequest())
                return PartialView("IndexSincronizacao", viewModel);

            return View("IndexSincronizacao", viewModel);
        }

        public ActionResult IndexSincronizacaoManual(long turmaID = 0, long utilizadorID = 0, ImportacaoIntegracaoTipo tipo = ImportacaoIntegracaoTipo.ImportarDocumentos)
        {
            var model = GetModel();
            model.ShowEditAutomatismos = false;
            model.IsSyncManual = true;
            ViewBag.Title = "Sincronização E360";
            var viewModel = new IvSincronizarE360() { Config = model };
            if (Request.IsAjaxRequest())
                return PartialView("IndexSincronizacao", viewModel);

            return View("IndexSincronizacao", viewModel);
        }


        [Secure("SemSeguranca", ActionResultType.JsonTrueFalse)]
        public ActionResult Update(IvIntegracaoE360 model)
        {
            // Complete is only reached after model.Save succeeds; on failure the scope is left
            // without it, so the escalão and parameter writes made before are not committed.
            using (var scope = App.DB2.GetTransationScope())
            {

                // A null or empty list leaves the stored escalão mappings untouched.
                if (model.Escaloes != null && model.Escaloes.Count > 0)
                    SaveEscaloes(model.Escaloes);

                SaveConfiguracoes("UserNameE360", model.UserNameE360);
                SaveConfiguracoes("PasswordE360", model.PasswordE360);
                SaveConfiguracoes("PerfilE360", model.PerfilE360);
                // The URL is not taken from the posted model but from UtilizadorE360Service.
                SaveConfiguracoes("UrlE360", UtilizadorE360Service.GetUrlE360());

                var result = model.Save();
                if (!result.Ok)
                    return Json(result);
                scope.Complete();
                return Json(Result.NewOk(""));
            }

        }

        [Secure("SemSeguranca", ActionResultType.JsonTrueFalse)]
        public ActionResult ValidateAndGetConfigSyncManual(IvIntegracaoE360 vm)
        {

            // The flag is forced before saving so the save runs as a manual sync whatever the
            // client sent; the reply carries the configuration reloaded after the save.
            vm.IsSyncManual = true;
            var result = vm.Save();
            if (!result.Ok)
                return Json(result);
            var model = GetModel();
            return Json(Result<IvIntegracaoE360>.NewOk(model, ""));
        }

        [Secure("SemSeguranca", ActionResultType.JsonTrueFalse)]
        public ActionResult UpdateAndGetConfigSyncManual(IvIntegracaoE360 vm)
        {
            vm.IsSyncManual = true;
            var result = vm.Save();
            if (!result.Ok)
                return Json(result);
            var model = GetModel();
            return Json(Result<IvIntegracaoE360>.NewOk(model, ""));
        }


        [Secure("SemSeguranca", ActionResultType.KendoDataSource)]
        public ActionResult GetEscaloes([DataSourceRequest]DataSourceRequest request)
        {
            // The where clause is raw SQL text; only the ID, E360ID and name columns are loaded
            // into LvEscaloesE360, and Kendo then applies paging and sorting to the in-memory
            // list.
            var data = App.DB2.Query<DOEscaloes>()
                .Where("tblEscaloes.deleted=0")
                .Columns("tblEscaloes.EscalaoID as EscalaoID", "tblEscaloes.E360ID as E360ID", "tblEscaloes.Nome")
                .Convert<LvEscaloesE360>()
                .ToList();

            return Json(data.ToDataSourceResult(request), JsonRequestBehavior.AllowGet);
        }


        private void SaveEscaloes(List<LvEscaloesE360> escaloes)
        {
            foreach (var item in escaloes)
            {
                // Each row is reread by EscalaoID and rebuilt with its stored name, SIGA ID and
                // external ID, so only E360ID comes from the posted item.
                var escalaoframework = App.DB2.Query<DOEscaloes>()
                .Where("tblEscaloes.EscalaoID=@EscalaoID")
                .Parameters(new { EscalaoID = item.EscalaoID })
                .FirstOrDefault();

                var escalao = new DOEscaloes
                {
                    Nome = escalaoframework.Nome,
                    SIGAID = escalaoframework.SIGAID,
                    E360ID = item.E360ID,
                    EscalaoID = escalaoframework.EscalaoID,
                    ExternalID = escalaoframework.ExternalID
                };

                App.DB2.Save(escalao);
            }
        }


        private IvIntegracaoE360 GetModel()
        {
            var model = new IvIntegracaoE360();
            model.LoadFromModel(DOIntegracaoE360SyncConfig.Get());
            return model;
        }

        /// <summary>
        /// Writes one key-value parameter and does nothing when the stored value already equals the
        /// new one; for example, saving UrlE360 with its current URL makes no write. A missing key
        /// gets ConfigParamID 0, and an existing key reuses its ID.
        /// </summary>
        void SaveConfiguracoes(string chave, string valor)
        {
            var paramBDatual = App.DB2.Query<DOConfigParam>()
                    .Where("corConfigParam.Chave=@Chave")
                    .Parameters(new { Chave = chave }
                    )
                    .FirstOrDefault();

            // se o parâmetro de BD tem o mesmo valor que o objeto UI, isto é, não mudou
            if (paramBDatual != null && paramBDatual.Valor == valor)
                return;

            var param = new DOConfigParam
            {
                ConfigParamID = paramBDatual == null ? 0 : paramBDatual.ConfigParamID,
                Chave = chave,
                Valor = valor
            };

            App.DB2.Save(param);
        }

    }
}
