/*
 * Imports meal records for one user from an external database into the local meal bookings.
 * ImportarRefeicoes looks up the user named in the config. It then runs a stored procedure on a
 * separately opened connection, passing the user's external ID and the date range. Each returned
 * meal is booked or cancelled according to its authorisation code. All meals are processed even
 * after a failure, and the JSON reply carries the last failing result, or an OK with an empty
 * message when none failed. EPARefeicoesView only renders an empty config form for the import.
 */
using System.Collections.Generic;
using System.Linq;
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
using IntegracoesDeDados.Models.EPA;

namespace IntegracoesDeDados.Controllers
{
    [Authorize]
    [System.ComponentModel.Composition.Export(typeof(IController))]
    public class EPAController : Controller
    {
        private Logger Log = LogManager.GetCurrentClassLogger();

        public ActionResult EPARefeicoesView()
        {
            if (Request.IsAjaxRequest())
                return PartialView(new EpaRefeicaoConfig());

            return View(new EpaRefeicaoConfig());
        }

        public ActionResult ImportarRefeicoes(EpaRefeicaoConfig config)
        {
            Result<DORefeicao> resultEntity;
            var user = DOUtilizador.GetById(config.ExportUserID);
            // An unknown ExportUserID ends the import before the external query runs, and the
            // reply is an error whose message is empty.
            if (user == null)
                return Json(Result.Error(""), JsonRequestBehavior.AllowGet);

            List<RefeicaoEpa> refeicoes;
            // Meals are read through a connection built from the EPA connection string, and the
            // using block closes it before any booking is written.
            using (var db_Snapshot = App.GetNewDBConn(App.Parametros.Integracao.EPAConnectionString))
            {
                //query atribui refeicoes
                string query = $"SIM.dbo.SIGErefAtribuir '{user.ExternalID}','{DbFunctions.Data(config.ExportRefeicaoDataInicial)}','{DbFunctions.Data(config.ExportRefeicaoDataFinal)}'";
                refeicoes = db_Snapshot.Query<RefeicaoEpa>(query).ToList();
            }

            if (refeicoes == null)
                return Json(Result.Error(""), JsonRequestBehavior.AllowGet);

            var Escalao = user.Escalao;
            // The first period returned is reused for every meal; if there are no periods it is
            // null and is still passed on.
            var DefaultPeriodo = DOProdPeriodo.GetPeriodos().FirstOrDefault();

            // erro keeps only the latest failure: if the second and fifth meals fail, only the
            // fifth's result is returned.
            Result erro = null;
            //loop refeicoes
            foreach (RefeicaoEpa refeicaoEpa in refeicoes)
            {
                // Codes 0 and 1 both book the meal via MarcaRefeicao, 2 cancels it via
                // DesmarcaRefeicao (which takes no Escalao), and any other code is skipped.
                switch (refeicaoEpa.Autorizacao)
                {
                    case 0: //MARCAR
                        resultEntity = DORefeicao.MarcaRefeicao(refeicaoEpa.data, DORefeitorio.GetRefeitorio((long)refeicaoEpa.idRefeitorio), DefaultPeriodo, App.Parametros.Integracao.EPAProdutoRefeicao, user, Escalao);
                        if (!resultEntity.Ok)
                        {
                            erro = resultEntity;
                        }
                        break;
                    case 1: //SERVIR
                        var resultMarcarRefeicao =  DORefeicao.MarcaRefeicao(refeicaoEpa.data, DORefeitorio.GetRefeitorio((long)refeicaoEpa.idRefeitorio), DefaultPeriodo, App.Parametros.Integracao.EPAProdutoRefeicao, user, Escalao);
                        if (!resultMarcarRefeicao.Ok)
                        {
                            erro = resultMarcarRefeicao;
                        }

                        break;
                    case 2: //DESMARCAR
                        var resultDesmarcarRefeicao = DORefeicao.DesmarcaRefeicao(refeicaoEpa.data, DORefeitorio.GetRefeitorio((long)refeicaoEpa.idRefeitorio), DefaultPeriodo, App.Parametros.Integracao.EPAProdutoRefeicao, user);
                        if (!resultDesmarcarRefeicao.Ok)
                        {
                            erro = resultDesmarcarRefeicao;
                        }
                        break;
                }
            }

            return Json(erro ?? Result.NewOk(""), JsonRequestBehavior.AllowGet);
        }

        
    }
}
