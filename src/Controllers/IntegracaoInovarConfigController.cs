/*
 * Serves the MVC pages and JSON endpoints that configure and run data synchronization with the
 * Inovar system. To build the configuration screen, it checks the integration parameters and
 * fetches classes and levels from Inovar through SincronizarInovar. It then merges them with the
 * stored configuration for the active school year, reusing saved mappings and proposing new ones
 * by matching local records, and places the mappings and a Kendo exceptions tree in ViewBag. The
 * save endpoints receive the edited configuration, the exceptions as a JSON string and per-class
 * mappings, and leave validation and storage to the configuration model. Other actions run
 * targeted synchronizations for one user and return execution history and logs.
 */
using IntegracoesDeDados.Logica.Inovar;
using IntegracoesDeDados.Logica.Inovar.Models;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using Newtonsoft.Json;
using NLog;
using SIGE.Business.Apps;
using SIGE.Business.Apps.Security;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using MicroIO.Core.Enums;
using MicroIO.Core.Types;
using MicroIO.Pages.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Web.Mvc;

namespace IntegracoesDeDados.Controllers
{
    /// <summary>
    /// Only authenticated users reach these actions; the MEF export publishes the controller as an
    /// IController so it can be discovered through composition.
    /// </summary>
    [Authorize]
    [Export(typeof(IController))]
    public class IntegracaoInovarConfigController : Controller
    {
        public ActionResult IndexConfig()
        {
            // The flags are set after the build so they apply even to the blank configuration
            // returned on an error path.
            IvIntegracaoInovarSyncConfig config = GetAndBuildConfigAndViewBag();
            config.ShowEditAutomatismos = true;
            config.IsSyncManual = false;
            ViewBag.Title = "Integração Inovar";

            var vm = new IvSincronizarInovar()
            {
                Config = config
            };

            // Ajax requests get only the partial, so the same screen can be loaded into an
            // existing page or opened as a full page.
            if (Request.IsAjaxRequest())
                return PartialView("IndexSincronizacao", vm);

            return View("IndexSincronizacao", vm);
        }
        /// <summary>
        /// Every exit path returns a configuration, and errors are signalled only through
        /// ViewBag.Erro. The early returns hand back a new, empty configuration rather than the
        /// stored one.
        /// </summary>
        public IvIntegracaoInovarSyncConfig GetAndBuildConfigAndViewBag()
        {
            IvIntegracaoInovarSyncConfig result = new IvIntegracaoInovarSyncConfig();

            // These defaults are set before any early return so the view always finds both ViewBag
            // entries, even when the integration is not set up.
            ViewBag.ExcecoesTree = new List<TreeViewItemModel>();
            ViewBag.ExcecoesToSaveAsJson = "";

            // Both parameters are checked before returning so that each missing one gets its own
            // log entry.
            bool hasAllConfigs = true;

            if (string.IsNullOrEmpty(App.Parametros.Integracao.ApiKeyInovar))
            {
                Log.Error("ApiKey inovar não configurada", "GetAndBuildConfigAndViewBag");
                hasAllConfigs = false;
            };

            if (string.IsNullOrEmpty(App.Parametros.Integracao.UrlApiInovar))
            {
                Log.Error("Endereço inovar não configurado", "GetAndBuildConfigAndViewBag");
                hasAllConfigs = false;
            };

            if (!hasAllConfigs)
            {
                ViewBag.Erro = "Esta interligação não está ativada. Para o fazer deve contactar o apoio técnico.";
                return result;
            }

            InovarResult<InovarResponseTurmas> turmasResult = null;
            InovarResult<InovarResponseEscaloes> escaloesResult = null;

            try
            {
                // The service is built with the empty configuration here. It is used only to test
                // communication and to read the class and level lists, and it is disposed before
                // those lists are processed.
                using (var sincronizarInovar = new SincronizarInovar(result))
                {
                    if (!sincronizarInovar.CanComunicate)
                    {
                        ViewBag.Erro = "Esta interligação não está ativada. Para o fazer deve contactar o apoio técnico.";
                        return result;
                    }

                    turmasResult = sincronizarInovar.GetTurmas();
                    escaloesResult = sincronizarInovar.GetEscaloes();
                }
            }
            catch (Exception ex)
            {
                ViewBag.Erro = "Não foi possível comunicar com o sistema Inovar.";
                Log.Error(ex.ToString(), "GetAndBuildConfigAndViewBag");
                return result;
            }

            // A null result or one with Ok false from either call aborts the build, so the code
            // below can rely on both lists being present.
            if (turmasResult == null || !turmasResult.Ok || escaloesResult == null || !escaloesResult.Ok)
            {
                ViewBag.Erro = "Não foi possível comunicar com o sistema Inovar.";
                return result;
            }

            try
            {
                var anoLectivoID = DOAnoLectivo.GetIDAnoLectivoActivo();
                // From here on, result is the stored configuration, which replaces the empty one
                // passed to the service above.
                result = IvIntegracaoInovarSyncConfig.GetConfig(anoLectivoID);

                var configEscolas = new List<IntegracaoInovarEscola>();
                var configEscalao = new List<IntegracaoInovarEscalao>();
                var escaloes = DOEscaloes.GetEscaloes().ToList();
                var estabelecimentos = DOEstablecimento.GetAll().ToList();

                // Classes are grouped by school number, so each Inovar school yields exactly one
                // entry in configEscolas.
                var turmasInovar = turmasResult?.Result?.Turmas ?? new List<InovarTurma>();
                var groupEstabelecimentos = turmasInovar.GroupBy(x => x.Estabelecimento);

                foreach (var item in groupEstabelecimentos)
                {
                    int idMisi = item.Key;
                    var first = item.First();
                    var name = idMisi + " - " + first.NomeEstabelecimento;

                    // A saved mapping is reused only if it links to a local school
                    // (refEstabelecimento not 0). A saved entry with 0 is rebuilt, which gives a
                    // new automatic match a chance.
                    var configitem = result.ConfigEscolas.Find(x => x.refEstabelecimento != 0 && x.IDMISI == idMisi);
                    if (configitem != null)
                    {
                        configEscolas.Add(configitem);
                        continue;
                    }

                    // If no local school has the same IDMISI, the entry is kept with
                    // refEstabelecimento 0, meaning not mapped.
                    long idSige = 0;
                    var estabelecimentofound = estabelecimentos.Find(x => x.IDMISI == idMisi);
                    if (estabelecimentofound != null)
                    {
                        idSige = estabelecimentofound.ID;
                    };

                    configEscolas.Add(new IntegracaoInovarEscola()
                    {
                        IDMISI = idMisi,
                        refEstabelecimento = idSige,
                        Nome = first.NomeEstabelecimento,
                        AbreviaturaInovar = first.AbrevEstabelecimento
                    });
                }

                if (escaloesResult.Ok)
                {
                    foreach (var item in escaloesResult.Result.Escalao)
                    {
                        long idSige = item.IdEscalaoSIGE;
                        var nomeEscalaoInovar = item.Nome;

                        // Finds the first stored mapping that matches in one of two ways. The
                        // first is the same local id, where an id of 0 also needs the same name.
                        // The second is a stored entry with a nonzero local id and the same Inovar
                        // name. Example: if Inovar sends id 0 with name "A", a stored {ref 0, "A"}
                        // matches through the first clause and a stored {ref 5, "A"} through the
                        // second, but {ref 0, "B"} does not match.
                        var configitem = result.ConfigEscaloes.Find(x => (x.refEscalao == idSige && (idSige != 0 || x.EscalaoInovar == nomeEscalaoInovar)) || (x.refEscalao != 0 && x.EscalaoInovar == nomeEscalaoInovar));
                        if (configitem != null)
                        {
                            configEscalao.Add(configitem);
                            continue;
                        }

                        // With no id from Inovar and no saved mapping, the code tries an exact,
                        // case-sensitive name match against the local levels, and otherwise keeps
                        // 0.
                        if (idSige == 0)
                        {
                            var escalao = escaloes.Find(x => x.Nome == nomeEscalaoInovar);
                            if (escalao != null)
                                idSige = escalao.EscalaoID;
                        }

                        configEscalao.Add(new IntegracaoInovarEscalao()
                        {
                            EscalaoInovar = nomeEscalaoInovar,
                            refEscalao = idSige
                        });
                    }
                }

                // Assigning the rebuilt lists drops any stored mapping whose school or level did
                // not appear in this Inovar response. Sorting by name gives the view a stable
                // order.
                result.ConfigEscaloes = configEscalao.OrderBy(x => x.EscalaoInovar).ToList();
                result.ConfigEscolas = configEscolas.OrderBy(x => x.Nome).ToList();

                ViewBag.ConfigTurmas = new SincronizarInovarTurmasHelper().BuildTurmasCorrespondencia(turmasInovar, result);
                ViewBag.ExcecoesTree = GetExcecoesTree(result.ConfigExcecoes, turmasInovar);
                // The exceptions are also serialized so the page can post them back unchanged in
                // the ExcecoesToSaveAsJson parameter of the save actions.
                ViewBag.ExcecoesToSaveAsJson = JsonConvert.SerializeObject(result.ConfigExcecoes);
            }
            catch (Exception ex)
            {
                // In this block the error is shown but the partly built configuration is still
                // returned.
                ViewBag.Erro = ex.Message;
                Log.Error(ex, "GetAndBuildConfigAndViewBag");
            }

            return result;
        }

        /// <summary>
        /// Returns a node that is checked (included) unless a stored exception has the same id and
        /// type, or unless setCheckedFalse is true because the parent is already unchecked. The
        /// HtmlAttributes carry the id, type and name that the client needs to rebuild the
        /// exception list.
        /// </summary>
        private TreeViewItemModel BuildTreeItem(string id, string name, IntegracaoInovarExcecaoTipo tipo, List<IntegracaoInovarExcecao> config, bool setCheckedFalse)
        {
            bool isChecked = setCheckedFalse || config.Any(x => x.IDExcecao == id && x.Tipo == tipo);
            var dict = new Dictionary<string, string>();
            dict.Add("data_item_id", id);
            dict.Add("data_item_tipo", tipo.ToString());
            dict.Add("data_item_name", name);

            return new TreeViewItemModel
            {
                Checked = !isChecked,
                Text = name,
                HtmlAttributes = dict,
            };
        }

        /// <summary>
        /// Builds a three-level tree of school, cycle and class from the Inovar classes. The ids
        /// are the school number, the school number and cycle joined by "_" (for example "1234_2"),
        /// and the class ExternalID. These ids must match the IDExcecao values stored in the
        /// exceptions.
        /// </summary>
        private List<TreeViewItemModel> GetExcecoesTree(List<IntegracaoInovarExcecao> config, List<InovarTurma> turmas)
        {
            var result = new List<TreeViewItemModel>();

            // A null exception list is treated as empty, so every node starts checked.
            if (config == null) config = new List<IntegracaoInovarExcecao>();

            var est = turmas.GroupBy(x => x.Estabelecimento);

            foreach (var item in est)
            {
                var itemID = item.Key.ToString();
                var itemName = item.First().NomeEstabelecimento;
                var itemTree = BuildTreeItem(itemID, itemName, IntegracaoInovarExcecaoTipo.Escola, config, false);

                //Ciclo
                var grpCiclo = item.GroupBy(x => x.Ciclo);
                foreach (var itemCiclo in grpCiclo)
                {
                    var cicloID = itemID + "_" + itemCiclo.Key;
                    // An unchecked school forces all its cycles, and through them all its classes,
                    // to unchecked.
                    var cicloTree = BuildTreeItem(cicloID, itemCiclo.Key, IntegracaoInovarExcecaoTipo.Ciclo, config, !itemTree.Checked);

                    var grpTurma = itemCiclo.GroupBy(x => x.ExternalID);
                    foreach (var itemTurma in grpTurma)
                    {
                        var firstTurma = itemTurma.First();
                        var turmaName = firstTurma.Ano + " " + firstTurma.Nome;
                        var turmaTree = BuildTreeItem(itemTurma.Key, turmaName, IntegracaoInovarExcecaoTipo.Turma, config, !cicloTree.Checked);

                        cicloTree.Items.Add(turmaTree);
                    }
                    cicloTree.HasChildren = cicloTree.Items.Any();
                    // A parent stays checked only if all its children are checked. A school with
                    // one excluded class therefore shows as unchecked. A node with no children
                    // keeps its own state, because All is true on an empty list.
                    cicloTree.Checked = cicloTree.Checked && cicloTree.Items.All(x => x.Checked);

                    itemTree.Items.Add(cicloTree);
                }

                itemTree.HasChildren = itemTree.Items.Any();
                itemTree.Checked = itemTree.Checked && itemTree.Items.All(x => x.Checked);

                result.Add(itemTree);
            }

            return result;
        }

        /// <summary>
        /// Casting to object selects the View(name, model) overload. Without the cast, the string
        /// would be taken as a master page name.
        /// </summary>
        public ActionResult DetalhesSincronizacao(string chave, bool isSyncAutomatica)
        {
            ViewBag.IsSyncAutomatica = isSyncAutomatica;
            if (Request.IsAjaxRequest())
                return PartialView("_DetalhesSincronizacao", chave);

            return View("_DetalhesSincronizacao", (object)chave);
        }

        public ActionResult GetSincronizacoes(string chave, bool isSyncAutomatica)
        {
            var query = DOScheduleTaskExecutions.GetByChave(chave);
            if (isSyncAutomatica)
                query.Where("Tipo=0");

            // ToList runs the query before the projection, so the date formatting and the
            // "Automático"/"Manual" label are computed in memory. The newest executions come
            // first, by descending ID.
            var results = query.OrderByDescending("tblScheduleTaskExecutions.ID").ToList().Select(x => new NamedItem<long>()
            {
                ID = x.ID,
                Name = string.Format("{0} ({1})", x.Data, x.Tipo == TaskExecutionsTipo.Automatic ? "Automático" : "Manual")
            }).ToList();

            return Json(results, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// When no execution id is given, the latest execution for the key (highest ID) is used. If
        /// none exists, the id stays 0.
        /// </summary>
        public ActionResult GetDetalhesSincronizacao([DataSourceRequest] DataSourceRequest request, string chave, bool isSyncAutomatica, long sincronizacaoID = 0)
        {
            if (sincronizacaoID == 0 && !string.IsNullOrWhiteSpace(chave))
            {
                var q = DOScheduleTaskExecutions.GetByChave(chave);
                if (isSyncAutomatica)
                    q.Where("Tipo=0");
                sincronizacaoID = (q.OrderByDescending("tblScheduleTaskExecutions.ID").FirstOrDefault() as DOScheduleTaskExecutions)?.ID ?? 0;
            }
            // MensagemID is an alias for the log ID so the columns map onto
            // LvDetalhesSincronizacao. The whole list is loaded, and Kendo then applies the grid's
            // paging, sorting and filtering in memory.
            var result = App.DB2.Query<DOScheduleLog>()
                .Where("tblScheduleLog.refScheduleTaskExecutions=@sincronizacaoID")
                .Parameters(new { sincronizacaoID = sincronizacaoID })
                .Columns("tblScheduleLog.ID as MensagemID", "tblScheduleLog.Mensagem", "tblScheduleLog.Data")
                .ToList<LvDetalhesSincronizacao>();
            return Json(result.ToDataSourceResult(request), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Builds the same screen as IndexConfig but in manual mode, with editing of the automatic
        /// schedules hidden.
        /// </summary>
        public ActionResult IndexSincronizacaoManual(long turmaID = 0, long utilizadorID = 0, ImportacaoIntegracaoTipo tipo = ImportacaoIntegracaoTipo.Colaboradores)
        {
            IvIntegracaoInovarSyncConfig config = GetAndBuildConfigAndViewBag();
            config.ShowEditAutomatismos = false;
            config.IsSyncManual = true;

            ViewBag.Title = "Sincronização Inovar";

            var vm = new IvSincronizarInovar()
            {
                Config = config
            };

            if (Request.IsAjaxRequest())
                return PartialView("IndexSincronizacao", vm);

            return View("IndexSincronizacao", vm);
        }
        /// <summary>
        /// Unlike the other screens, this one loads the stored configuration without contacting
        /// Inovar. The requested class, user and type narrow the run.
        /// </summary>
        public ActionResult IndexSincronizacaoEspecifica(long turmaID = 0, long utilizadorID = 0, ImportacaoIntegracaoTipo tipo = ImportacaoIntegracaoTipo.Colaboradores)
        {
            var anoLectivoID = DOAnoLectivo.GetIDAnoLectivoActivo();
            IvIntegracaoInovarSyncConfig config = IvIntegracaoInovarSyncConfig.GetConfig(anoLectivoID);
            config.ShowEditAutomatismos = false;
            config.IsSyncManual = true;
            config.TurmaID = turmaID;
            config.UtilizadorID = utilizadorID;
            config.Tipo = tipo;

            // Horarios turns on timetables, and Colaboradores turns on both students and teachers.
            // Any other type keeps the stored flags.
            if (tipo == ImportacaoIntegracaoTipo.Horarios)
                config.Horarios = true;
            if (tipo == ImportacaoIntegracaoTipo.Colaboradores)
            {
                config.Alunos = true;
                config.Professores = true;
            }

            // The exceptions are cleared so that nothing is excluded from this targeted run.
            config.ConfigExcecoes = new List<IntegracaoInovarExcecao>();

            ViewBag.Title = "Sincronização Inovar";

            if (Request.IsAjaxRequest())
                return PartialView("IndexSincronizacaoEspecifica", config);

            return View("IndexSincronizacaoEspecifica", config);
        }

        /// <summary>
        /// The edited configuration is validated and saved with both flags false, then completed
        /// with the mappings read back from the database. The client receives either the failed
        /// validation result or the completed configuration wrapped in an Ok result.
        /// </summary>
        [Secure("SemSeguranca", ActionResultType.Json)]
        public ActionResult ValidateAndGetConfigSyncManual(
            IvIntegracaoInovarSyncConfig vm,
            string ExcecoesToSaveAsJson,
            List<IntegracaoInovarTurma> ConfigTurmas)
        {
            vm.IsSyncManual = true;
            var result = vm.ValidateAndSave(ExcecoesToSaveAsJson, false, false, ConfigTurmas);
            if (!result.Ok) return Json(result);
            var config = IvIntegracaoInovarSyncConfig.FillCorrespondenciasFomDB(vm);
            return Json(Result<IvIntegracaoInovarSyncConfig>.NewOk(config, ""));
        }

        /// <summary>
        /// Same as ValidateAndGetConfigSyncManual, except that ValidateAndSave is called with both
        /// flags true.
        /// </summary>
        [Secure("SemSeguranca", ActionResultType.Json)]
        public ActionResult UpdateAndGetConfigSyncManual(
            IvIntegracaoInovarSyncConfig vm,
            string ExcecoesToSaveAsJson,
            List<IntegracaoInovarTurma> ConfigTurmas)
        {
            vm.IsSyncManual = true;
            var result = vm.ValidateAndSave(ExcecoesToSaveAsJson, true, true, ConfigTurmas);
            if (!result.Ok) return Json(result);
            var config = IvIntegracaoInovarSyncConfig.FillCorrespondenciasFomDB(vm);
            return Json(Result<IvIntegracaoInovarSyncConfig>.NewOk(config, ""));
        }

        /// <summary>
        /// Saves the configuration with both flags true and returns the validation result as it is,
        /// without reloading the mappings.
        /// </summary>
        [Secure("SemSeguranca", ActionResultType.Json)]
        public ActionResult Update(IvIntegracaoInovarSyncConfig vm, string ExcecoesToSaveAsJson, List<IntegracaoInovarTurma> ConfigTurmas)
        {
            var result = vm.ValidateAndSave(ExcecoesToSaveAsJson, true, true, ConfigTurmas);
            return Json(result);
        }

        [Secure("SemSeguranca", ActionResultType.Json)]
        public ActionResult SincronizarHorarioAluno(long alunoId = 0)
        {
            if (alunoId == 0)
                return Json(Result.Error("Utilizador incorreto"));

            var anoLectivoID = DOAnoLectivo.GetIDAnoLectivoActivo();
            // The stored configuration is narrowed to one student's timetable, with the exceptions
            // cleared so that student is not filtered out.
            IvIntegracaoInovarSyncConfig config = IvIntegracaoInovarSyncConfig.GetConfig(anoLectivoID);
            config.ShowEditAutomatismos = false;
            config.IsSyncManual = true;
            config.UtilizadorID = alunoId;
            config.Tipo = ImportacaoIntegracaoTipo.Horarios;
            config.Horarios = true;
            config.Alunos = true;
            config.ConfigExcecoes = new List<IntegracaoInovarExcecao>();

            try
            {
                using (var sincronizarInovar = new SincronizarInovar(config))
                {
                    // The synchronization runs during the request, and the service is disposed
                    // only after the JSON result has been built.
                    var result = sincronizarInovar.Sincronizar();
                    return Json(result);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the client gets a generic error.
                Log.Error(ex.Message, "SincronizarHorarioAluno");
                return Json(Result.Error("Não foi possível sincronizar o horário"));
            }
        }

        [Secure("SemSeguranca", ActionResultType.Json)]
        public ActionResult SincronizarUtilizador(long utilizadorID = 0)
        {
            if (utilizadorID == 0)
                return Json(Result.Error("Utilizador inválido"));

            var anoLectivoID = DOAnoLectivo.GetIDAnoLectivoActivo();
            IvIntegracaoInovarSyncConfig config = IvIntegracaoInovarSyncConfig.GetConfig(anoLectivoID);
            config.ShowEditAutomatismos = false;
            config.IsSyncManual = true;
            config.UtilizadorID = utilizadorID;
            config.ConfigExcecoes = new List<IntegracaoInovarExcecao>();

            try
            {
                using (var sincronizarInovar = new SincronizarInovar(config))
                {
                    // This action does not set Tipo or the data flags, so the run uses the stored
                    // values for those flags through the service's per-user method.
                    var result = sincronizarInovar.SincronizarUtilizador(utilizadorID);
                    return Json(result);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, "SincronizarHorarioAluno");
                return Json(Result.Error("Não foi possível sincronizar o utilizador"));
            }
        }

        /// <summary>
        /// Returns true only when the integration flag is on and both the key and the address
        /// contain non-whitespace text.
        /// </summary>
        public static bool TemIntegracaoInovarAtiva()
        {
            return App.Parametros.Integracao.IntegracaoInovarAtiva
                && !string.IsNullOrWhiteSpace(App.Parametros.Integracao.ApiKeyInovar)
                && !string.IsNullOrWhiteSpace(App.Parametros.Integracao.UrlApiInovar);
        }

        /// <summary>
        /// Each controller instance gets a logger named after this class.
        /// </summary>
        private Logger Log = LogManager.GetCurrentClassLogger();

    }
}
