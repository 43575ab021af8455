/*
 * Manages the Medidata integration settings and the revenue classification of each product family,
 * lists the stored CDR records, and starts the monthly document creation. EditView copies the
 * current App.Parametros.Integracao values into a MedidataFamiliaParams. Update writes the
 * classified families and every setting back in one transaction, then clears the cached
 * parameters. GetFamilias feeds the family grid and ReadCDR and ReadCDRLinha feed the CDR grids.
 * The two POST actions pass the last day of the previous month to MedidataHelpers.
 */
using IntegracoesDeDados.Logica.Medidata;
using IntegracoesDeDados.Logica.Medidata.Models;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using MicroIO.Pages.Enums;
using MioResources;
using SIGE.Business.Apps;
using SIGE.Business.Apps.Security;
using SIGE.Business.Data;
using System;
using System.Transactions;
using System.Web.Mvc;

namespace IntegracoesDeDados.Controllers
{
    [System.ComponentModel.Composition.Export(typeof(IController))]
    public class MedidataController : Controller
    {
        [Secure("ImportacaoMedidata")]
        public ActionResult EditView()
        {
            MedidataFamiliaParams model = new MedidataFamiliaParams();
            model.MedidataIntegracaoAtiva = App.Parametros.Integracao.MedidataIntegracaoAtiva;
            model.MedidataUtilizador = App.Parametros.Integracao.MedidataUtilizador;
            model.MedidataPassword = App.Parametros.Integracao.MedidataPassword;
            model.MedidataEndereco = App.Parametros.Integracao.MedidataEndereco;
            model.MedidataTipoReceita = App.Parametros.Integracao.MedidataTipoReceita;
            model.MedidataUnidadeOrganica = App.Parametros.Integracao.MedidataUnidadeOrganica;
            model.MedidataTipoPagamentoReceita = App.Parametros.Integracao.MedidataTipoPagamentoReceita;
            model.MedidataTipoPagamentoEstorno = App.Parametros.Integracao.MedidataTipoPagamentoEstorno;
            // Only the ID of the integrated entity goes into the model; when no entity is
            // configured the model gets null.
            model.MedidataEntidadeIntegrada = App.Parametros.Integracao.MedidataEntidadeIntegrada?.ID;
            model.MedidataPasswordAPI = App.Parametros.Integracao.MedidataPasswordAPI;

            if (Request.IsAjaxRequest())
                return PartialView(model);
            else
                return View(model);
        }

        [Secure("ImportacaoMedidata", ActionResultType.Button)]
        public ActionResult Update(MedidataFamiliaParams model)
        {
            // Family rows and parameter rows share one transaction scope, so if any save throws
            // before Complete the scope is disposed uncompleted and none of the writes are
            // committed.
            using (TransactionScope tran = App.DB2.GetTransationScope())
            {
                if (model.MedidataFamilias != null && model.MedidataFamilias.Count > 0)
                {
                    //save each family
                    foreach (IvMedidataFamilia item in model.MedidataFamilias)
                    {
                        //nao sao adicionadas sem classficação da receita
                        if (string.IsNullOrEmpty(item.ClassificacaoReceita))
                            continue;

                        this.SaveFamilias(item);
                    }
                }            

                // Each setting is stored as a string under a key equal to the property name read
                // back in EditView.
                DOConfigParam.SaveParam("MedidataIntegracaoAtiva", model.MedidataIntegracaoAtiva.ToString());
                DOConfigParam.SaveParam("MedidataUtilizador", model.MedidataUtilizador);
                DOConfigParam.SaveParam("MedidataPassword", model.MedidataPassword);
                DOConfigParam.SaveParam("MedidataEndereco", model.MedidataEndereco);
                DOConfigParam.SaveParam("MedidataTipoReceita", model.MedidataTipoReceita);
                DOConfigParam.SaveParam("MedidataUnidadeOrganica", model.MedidataUnidadeOrganica);
                DOConfigParam.SaveParam("MedidataTipoPagamentoReceita", model.MedidataTipoPagamentoReceita);
                DOConfigParam.SaveParam("MedidataTipoPagamentoEstorno", model.MedidataTipoPagamentoEstorno);
                DOConfigParam.SaveParam("MedidataEntidadeIntegrada", model.MedidataEntidadeIntegrada.ToString());
                DOConfigParam.SaveParam("MedidataPasswordAPI", model.MedidataPasswordAPI);

                // Complete only marks the scope for commit; the commit itself happens when the
                // using block disposes the scope.
                tran.Complete();
                // Removes cached entries whose scope starts with Parameters, which would otherwise
                // still hold the values from before this save.
                CacheLogic.Cache.DeleteScopeStartWith("Parameters");
                return Json(Result.NewOk(""));
            }
        }

        /// <summary>
        /// Upserts one family's classification. It looks up an existing tblMedidataFamilia row by
        /// refFamilia and reuses its ID, so that row is overwritten rather than duplicated. With no
        /// match the ID stays 0. Null cancellation types are stored as empty strings.
        /// </summary>
        private void SaveFamilias(IvMedidataFamilia item)
        {
            //read from db
            DOMedidataFamilia aux = App.DB2.Query<DOMedidataFamilia>()
                                .Where("tblMedidataFamilia.refFamilia=@refFamilia")
                                .Parameters(new
                                {
                                    refFamilia = item.refFamilia
                                }).FirstOrDefault();

            //save
            DOMedidataFamilia data = new DOMedidataFamilia
            {
                ID = aux == null ? 0 : aux.ID,
                refFamilia = item.refFamilia,
                ClassificacaoReceita = item.ClassificacaoReceita,
                TipoAnulacaoAnoAnterior = item.TipoAnulacaoAnoAnterior ?? "",
                TipoAnulacaoAnoAtual = item.TipoAnulacaoAnoAtual ?? "",
            };
            App.DB2.Save(data);
        }

        [Secure("ImportacaoMedidata", ActionResultType.Read)]
        public ActionResult GetFamilias([DataSourceRequest] DataSourceRequest request)
        {
            // Starts from every family and left-joins its Medidata classification. Families never
            // classified still appear, with empty classification fields, so they can be filled in
            // the grid. refFamilia carries the family ID that SaveFamilias later matches on.
            var data = App.DB2.Query<DOFamilia>()
                                .LeftJoin<DOMedidataFamilia>("tblMedidataFamilia.refFamilia=tblFamilia.ID", "", true, true)
                                .Columns("tblFamilia.ID as refFamilia", "tblFamilia.Nome as Nome", "tblMedidataFamilia.ID as ID",
                                        "tblMedidataFamilia.ClassificacaoReceita as ClassificacaoReceita",
                                        "tblMedidataFamilia.TipoAnulacaoAnoAtual as TipoAnulacaoAnoAtual",
                                        "tblMedidataFamilia.TipoAnulacaoAnoAnterior as TipoAnulacaoAnoAnterior"
                                        )
                                .Convert<IvMedidataFamilia>("_Converted")
                                .ToList();

            // The whole list is loaded first; the Kendo request's paging, sorting and filtering
            // are then applied to it in memory.
            return Json(data.ToDataSourceResult(request), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Renders the CDR page with an empty model; the grids load their rows through ReadCDR and
        /// ReadCDRLinha.
        /// </summary>
        public ActionResult ExportView()
        {
            IvMedidataFamiliaCDR model = new IvMedidataFamiliaCDR();
            
            if (Request.IsAjaxRequest())
                return PartialView(model);
            else
                return View(model);
        }

        /// <summary>
        /// Lists CDR headers, optionally bounded by date. Either bound may be omitted, and with
        /// neither bound every row is returned.
        /// </summary>
        public ActionResult ReadCDR([DataSourceRequest] DataSourceRequest request, DateTime? dataInicio = null, DateTime? dataFim = null)
        {
            //general
            var query = App.DB2.Query<DOMedidataCDR>()          
                .Columns("tblMedidataCDR.ID as ID", "tblMedidataCDR.Data as Data", "tblMedidataCDR.RAno as Ano", "tblMedidataCDR.RNumero as Numero",
                         "tblMedidataCDR.Login as Login");

            // Both bounds are inclusive, so a record dated exactly on dataInicio or dataFim is
            // listed.
            if (dataInicio.HasValue)
                query.Where(DbFunctions.DataMaiorOuIgual("tblMedidataCDR.Data", dataInicio.GetValueOrDefault()));
            if (dataFim.HasValue)
                query.Where(DbFunctions.DataMenorOuIgual("tblMedidataCDR.Data", dataFim.GetValueOrDefault()));

            var data = query.ToList<IvMedidataFamiliaCDR>();

            return Json(data.ToDataSourceResult(request), JsonRequestBehavior.AllowGet);
        }

        public ActionResult ReadCDRLinha([DataSourceRequest] DataSourceRequest request)
        {
            // Returns every CDR line, not filtered by header, and the grid request then narrows
            // the full list.
            var data = App.DB2.Query<DOMedidataCDRLinha>()          
                .Columns("tblMedidataCDRLinha.ID as ID", "tblMedidataCDRLinha.Linha as Linha", "tblMedidataCDRLinha.ClassRec as ClassRec", 
                         "tblMedidataCDRLinha.ValorLin as ValorLin", "tblMedidataCDRLinha.ValorIva as ValorIva", "tblMedidataCDRLinha.ValorTot as ValorTot").Convert<IvMedidataFamiliaCDRLinha>("_Converted")
                                .ToList();

            return Json(data.ToDataSourceResult(request), JsonRequestBehavior.AllowGet);
        }

        public ActionResult ConsultarTipoPagamento()
        {
            // Delegates to MedidataHelpers and returns its Result as JSON, allowing GET callers.
            Result result = new MedidataHelpers().ConsultarTipoPagamento();
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [Secure("ImportacaoMedidata", ActionResultType.Json)]
        public ActionResult CriarDocumentoReceita()
        {
            // The first day of the current month minus one day is the last day of the previous
            // month. Any day in March gives the last day of February, including the 29th in a leap
            // year, and any day in January gives 31 December of the year before.
            DateTime mesAnterior = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddDays(-1);
            // Builds the revenue document for the month ending on that date, passing "Integrador"
            // as it stands.
            Result result = new MedidataHelpers().DocumentoReceita(mesAnterior, "Integrador");
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [Secure("ImportacaoMedidata", ActionResultType.Json)]
        public ActionResult CriarDocumentoRecebimento()
        {
            // Same previous-month date as CriarDocumentoReceita, here for the receipt document.
            DateTime mesAnterior = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddDays(-1);
            Result result = new MedidataHelpers().DocumentoRecebimento(mesAnterior, "Integrador");
            return Json(result, JsonRequestBehavior.AllowGet);
        }
    }
}
