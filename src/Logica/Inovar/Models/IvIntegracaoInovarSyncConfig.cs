/*
 * Edits and persists the Inovar integration settings: per-area sync flags, photo and
 * process-number options, scheduled-task settings, school and grade-band mappings and
 * per-school-year exceptions. GetConfig builds the model from the first stored config row, the
 * integration parameter, the mapping tables, the active year's exceptions and the scheduled-task
 * settings. ValidateAndSave writes the main row, the parameter, the four task configurations, the
 * mappings, the exceptions and the class correspondences in that order. It then logs a diff
 * against a copy loaded before any write. The UpdateDataSincronizacao* methods are called after a
 * sync run to stamp one date column on the stored row, unless the run is manual.
 */
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using MicroIO.Pages.MVC;
using Newtonsoft.Json;
using NLog;
using SIGE.Business;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web.Mvc;

namespace IntegracoesDeDados.Logica.Inovar.Models
{
    public class IvIntegracaoInovarSyncConfig : ItemViewModel<DOIntegracaoInovarSyncConfig, IvIntegracaoInovarSyncConfig>
    {
        #region Chaves

        /// <summary>
        /// Task keys identify the four scheduled tasks: saving and loading a task's configuration
        /// and reading its last execution date all look it up by the key.
        /// </summary>
        public const string ChaveTarefaAlunos = "InovarSincronizacaoAlunos";
        public const string ChaveTarefaHorarios = "InovarSincronizacaoHorarios";
        public const string ChaveTarefaProfessores = "InovarSincronizacaoProfessores";
        public const string ChaveTarefaFuncionarios = "InovarSincronizacaoFuncionarios";

        /// <summary>
        /// Display names, passed alongside the matching key when a task configuration is saved.
        /// </summary>
        public const string NomeTarefaAlunos = "Sincronização inovar - Alunos";
        public const string NomeTarefaHorarios = "Sincronização inovar - Horarios";
        public const string NomeTarefaProfessores = "Sincronização inovar - Professores";
        public const string NomeTarefaFuncionarios = "Sincronização inovar - Personal";
        #endregion

        /// <summary>
        /// Used only to write the change list produced by GetDifferences at debug level.
        /// </summary>
        private NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        [NotMapped]
        public bool ShowEditAutomatismos { get; set; } = true;
        /// <summary>
        /// Creating the sub-objects and lists up front means a model that is not loaded from the
        /// database still has non-null task settings and empty mapping lists.
        /// </summary>
        public IvIntegracaoInovarSyncConfig()
        {
            this.SincronizacaoAlunos = new IntegracaoSincronizacao();
            this.SincronizacaoFuncionarios = new IntegracaoSincronizacao();
            this.SincronizacaoProfessores = new IntegracaoSincronizacao();
            this.SincronizacaoHorarios = new IntegracaoSincronizacao();
            this.ConfigEscolas = new List<IntegracaoInovarEscola>();
            this.ConfigEscaloes = new List<IntegracaoInovarEscalao>();
            this.ConfigExcecoes = new List<IntegracaoInovarExcecao>();
        }


        /// <summary>
        /// Row identifier; the UpdateDataSincronizacao* methods use it to pick the row whose date
        /// column they update.
        /// </summary>
        [MicroIO.Core.DataObjects.Key("")]
        public long ID { get; set; }

        #region alunos

        public bool Alunos { get; set; }

        //No inovar fica... "Validar presença"
        [Display(Name = "AutorizacoesSaida", ResourceType = typeof(MioResources.Strings))]
        public bool AutorizacoesSaida { get; set; }


        [Display(Name = "Fotos", ResourceType = typeof(MioResources.Strings))]
        public bool AlunosFotos { get; set; }
        //No inovar é "Instituição/permissões"
        [Display(Name = "Regra", ResourceType = typeof(MioResources.Strings))]
        [CDropDownList(typeof(DOAcessoRegra), null, MethodName = "GetAcessoRegras")]
        public virtual long? AlunosRegraAcesso {
            // When no rule has been set, reading returns the default access rule from the
            // application parameters, or null if there is none; for example, with nothing stored
            // and a default rule with ID 5, the getter returns 5.
            get
            {
                if (_AlunosRegraAcesso.HasValue)
                    return _AlunosRegraAcesso;

                return App.Parametros.Acessos.RegraAcessosDefault?.AcessoRegraID;
            }
            set
            {
                // Setting null clears the stored value, so the next read falls back to the default
                // rule again.
                _AlunosRegraAcesso = value;
            }
        }
        /// <summary>
        /// Backing field that holds only the explicitly chosen rule, kept apart from the default
        /// that the getter returns.
        /// </summary>
        long? _AlunosRegraAcesso;


        #endregion

        #region professores

        public bool Professores { get; set; }
        [Display(Name = "Fotos", ResourceType = typeof(MioResources.Strings))]
        public bool ProfessoresFotos { get; set; }


        [Display(Name = "PrefixoNumeroProcesso", ResourceType = typeof(MioResources.Strings))]

        public int? ProfessoresPrefixoProcesso { get; set; }

        #endregion

        #region funcionarios

        public bool Funcionarios { get; set; }

        [Display(Name = "Fotos", ResourceType = typeof(MioResources.Strings))]
        public bool FuncionariosFotos { get; set; }

        [Display(Name = "PrefixoNumeroProcesso", ResourceType = typeof(MioResources.Strings))]
        public int? FuncionariosPrefixoProcesso { get; set; }

        #endregion

        #region horarios

        public bool Horarios { get; set; }

        [Display(Name = "Atividades", ResourceType = typeof(MioResources.Strings))]
        public bool HorariosAtividades { get; set; }

        [Display(Name = "Apoios", ResourceType = typeof(MioResources.Strings))]
        public bool HorariosApoios { get; set; }

        #endregion

        #region escaloes
        public bool Escaloes { get; set; }

        #endregion



        /// <summary>
        /// On load these are overwritten with the last execution date of each task; after a
        /// non-manual run the Update methods write them back to the row.
        /// </summary>
        public DateTime? DataSincronizacaoAlunos { get; set; }
        public DateTime? DataSincronizacaoProfessores { get; set; }
        public DateTime? DataSincronizacaoFuncionarios { get; set; }
        public DateTime? DataSincronizacaoHorarios { get; set; }

        #region ShowOnly properties

        //configurações gerais
        [Display(Name = "Integração ativa")]
        [NotMapped]
        public bool IntegracaoAtiva { get; set; }

        //IMPORTAÇÂO ALUNOS POR TURMA
        [NotMapped]
        public long TurmaID { get; set; }

        [NotMapped]
        public long UtilizadorID { get; set; }

        [NotMapped]
        public ImportacaoIntegracaoTipo Tipo { get; set; }

        /// <summary>
        /// When true, the four UpdateDataSincronizacao* methods return without changing the model
        /// or the database.
        /// </summary>
        [NotMapped]
        public bool IsSyncManual { get; set; }

        #endregion
        #region Configurations

        /// <summary>
        /// The four task settings are filled by CarregarConfiguracoesDaTarefas and saved one by one
        /// through the sync helper in ValidateAndSave, not through the base save.
        /// </summary>
        [NotMapped]
        public IntegracaoSincronizacao SincronizacaoAlunos { get; set; }

        [NotMapped]
        public IntegracaoSincronizacao SincronizacaoFuncionarios { get; set; }

        [NotMapped]
        public IntegracaoSincronizacao SincronizacaoProfessores { get; set; }

        [NotMapped]
        public IntegracaoSincronizacao SincronizacaoHorarios { get; set; }

        /// <summary>
        /// Mapping and exception lists are loaded by the Fill* methods and saved item by item in
        /// ValidateAndSave.
        /// </summary>
        [NotMapped]
        public List<IntegracaoInovarEscola> ConfigEscolas { get; set; }

        [NotMapped]
        public List<IntegracaoInovarEscalao> ConfigEscaloes { get; set; }

        [NotMapped]
        public List<IntegracaoInovarExcecao> ConfigExcecoes { get; set; }

        #endregion


        /// <summary>
        /// Saves whichever parts the flags and arguments select and collects item-level failures.
        /// It returns a joined error only after all the loops have run. A failure in the main
        /// config returns at once. A failure to parse the exceptions JSON also returns at once, and
        /// the steps before it have already run.
        /// </summary>
        public Result ValidateAndSave(string excecoesToSaveAsJson,
            bool saveMainConfig,
            bool saveExcecoes,
            List<IntegracaoInovarTurma> correspondenciaTurmas)
        {
            // Checked before anything is written: with grade-band sync on and any row still mapped
            // to 0, nothing is saved; with the flag off, such rows are simply skipped in the loop
            // below.
            if (this.Escaloes && ConfigEscaloes != null && ConfigEscaloes.Any(x => x.refEscalao == 0))
                return Result.Error("Existem escalões por corresponder.");

            List<string> erroList = new List<string>();
            // The original state is read before any write so that the diff at the end compares
            // stored values with the submitted ones.
            long anoLetivoIdActivo = SIGE.Business.Data.DOAnoLectivo.GetIDAnoLectivoActivo();
            var originalObj = GetConfig(anoLetivoIdActivo);

            Result result;
            
            #region main config
            if (saveMainConfig)
            {
                // A failure here stops everything, including the parameter, task, mapping and
                // exception saves below.
                result = base.Save();
                if (!result.Ok)
                    return result;

                // The active flag is stored as a text parameter, and cached entries under the
                // Parameters scope are dropped so that the new value is not shadowed by a stale
                // cached one.
                DOConfigParam.SaveParam("IntegracaoInovarAtiva", IntegracaoAtiva.ToString());
                CacheLogic.Cache.DeleteScopeStartWith("Parameters");

                // The four task configurations are saved in the order students, staff, teachers,
                // timetables; the first failure returns its message, and any saved before it stay
                // saved.
                var res1 = IntegracoesDeDados.Logica.IntegracaoSincronizacao.IntegracaoSincronizacaoHelper
                    .GuardarConfiguracaoDaTarefa(SincronizacaoAlunos, ChaveTarefaAlunos, NomeTarefaAlunos);
                if (!res1.Ok)
                    return Result<long>.Error(res1.Message);

                var res2 = IntegracoesDeDados.Logica.IntegracaoSincronizacao.IntegracaoSincronizacaoHelper
                    .GuardarConfiguracaoDaTarefa(SincronizacaoFuncionarios, ChaveTarefaFuncionarios, NomeTarefaFuncionarios);
                if (!res2.Ok)
                    return Result<long>.Error(res2.Message);

                var res3 = IntegracoesDeDados.Logica.IntegracaoSincronizacao.IntegracaoSincronizacaoHelper
                    .GuardarConfiguracaoDaTarefa(SincronizacaoProfessores, ChaveTarefaProfessores, NomeTarefaProfessores);
                if (!res3.Ok)
                    return Result<long>.Error(res3.Message);

                var res4 = IntegracoesDeDados.Logica.IntegracaoSincronizacao.IntegracaoSincronizacaoHelper
                    .GuardarConfiguracaoDaTarefa(SincronizacaoHorarios, ChaveTarefaHorarios, NomeTarefaHorarios);
                if (!res4.Ok)
                    return Result<long>.Error(res4.Message);
            }

            #endregion

            #region Escaloes IF
            if (ConfigEscaloes != null)
            {

                foreach (var item in ConfigEscaloes)
                {
                    // Value 0 means no match chosen, so the row is neither created nor saved.
                    if (item.refEscalao == 0)
                        continue;
                    else if (item.refEscalao == -999)
                    {
                        // Value -999 asks for a new grade band named after the Inovar one; if
                        // creation fails, refEscalao keeps -999 and the row is still saved with
                        // it.
                        var resultEscalao = SIGE.Business.Data.DOEscaloes.GetOrCreateById(0, item.EscalaoInovar);
                        if (resultEscalao.Ok)
                        {
                            item.refEscalao = resultEscalao.Value.EscalaoID;
                        }
                    }

                    // A failed save is recorded and the loop moves on to the remaining rows.
                    var resultCfgEscalao = item.Save();
                    if (!resultCfgEscalao.Ok)
                    {
                        erroList.Add(resultCfgEscalao.Message);
                        continue;
                    }
                }
            }
            #endregion

            #region Escolas IF
            if (ConfigEscolas != null)
            {

                foreach (var escola in ConfigEscolas)
                {
                    // Value 0 removes the link for this mapping row by its ID; on success the row
                    // is not saved, and on failure the error is recorded and the row falls through
                    // to the save below.
                    if (escola.refEstabelecimento == 0) //sem correspondência
                    {
                        var resultDesassocia = DOIntegracaoInovarEscola.DesassociaEstabelecimentoSigeInovar(escola.ID);
                        if (!resultDesassocia.Ok)
                            erroList.Add(resultDesassocia.Message);
                        else
                            continue;
                    }

                    if (escola.AbreviaturaEscola == null) escola.AbreviaturaEscola = "";
                    if (escola.refEstabelecimento == -999)//criar um novo estabelecimento
                    {
                        // If an establishment with this IDMISI already exists, nothing is created
                        // and this mapping row is not saved in this pass.
                        if (DOEstablecimento.ExistsByIDMisi(escola.IDMISI))
                            continue; //Não está correspondido mas já existe um estabelecimento
                        //create refeitório

                        var nomeRef = string.IsNullOrEmpty(escola.AbreviaturaInovar) ? escola.IDMISI.ToString() : escola.AbreviaturaInovar;

                        if (nomeRef.Length > 50)
                            nomeRef = nomeRef.Substring(0, 50);

                        // The canteen is saved first because the new establishment takes its ID as
                        // its default canteen; if the canteen save fails, no establishment is
                        // created.
                        var refeitorio = new DORefeitorio()
                        {
                            Nome = nomeRef
                        };
                        var resultRefeitorio = App.DB2.Save(refeitorio);
                        if (!resultRefeitorio.Ok)
                        {
                            erroList.Add(resultRefeitorio.Message);
                        }
                        else
                        {
                            var estabelecimento = new DOEstablecimento()
                            {
                                Nome = escola.Nome,
                                IDMISI = escola.IDMISI,
                                refRefeitorioDefault = refeitorio.ID
                            };
                            // Only on success does the mapping point at the new establishment;
                            // otherwise refEstabelecimento stays -999 when the row is saved below.
                            var resultEstabelecimento = App.DB2.Save(estabelecimento);
                            if (!resultEstabelecimento.Ok)
                                erroList.Add(resultEstabelecimento.Message);
                            else
                                escola.refEstabelecimento = estabelecimento.ID;
                        }

                    }

                    // The abbreviation is always stored empty, whatever was set or submitted
                    // before.
                    escola.AbreviaturaEscola = "";
                    var resultCfgEstabelecimento = escola.Save();
                    if (!resultCfgEstabelecimento.Ok)
                        erroList.Add(resultCfgEstabelecimento.Message);
                }
            }
            #endregion

            #region Exceções IF
            // The exceptions come from the JSON argument, not from the bound list; an empty or
            // null string yields an empty list.
            var processSaveExcecoes = new List<IntegracaoInovarExcecao>();
            try
            {
                if (!string.IsNullOrEmpty(excecoesToSaveAsJson))
                    processSaveExcecoes = JsonConvert.DeserializeObject<List<IntegracaoInovarExcecao>>(excecoesToSaveAsJson);
            }
            catch
            {
                return Result.Error("Não foi possível gravar as exceções.");
            }

            // The parsed list replaces the bound one even when saveExcecoes is false, so the diff
            // below reports only what came from the JSON.
            this.ConfigExcecoes = processSaveExcecoes;

            if (saveExcecoes && ConfigExcecoes != null)
            {
                // Saving replaces all exceptions of the active year: existing rows are deleted and
                // every submitted one is inserted again, so an empty JSON with saveExcecoes set
                // leaves the year with none.
                App.DB2.Delete<DOIntegracaoInovarExcecao>("refAnoLetivo=@anol",
                                                                    new { anol = anoLetivoIdActivo });

                foreach (var item in ConfigExcecoes)
                {
                    // Each exception is stamped with the active year, whatever year it carried in
                    // the JSON.
                    item.refAnoLetivo = anoLetivoIdActivo;
                    var resultCfgExcecao = item.Save();
                    if (!resultCfgExcecao.Ok)
                        erroList.Add(resultCfgExcecao.Message);
                }
            }

            #endregion
            // Class correspondences are saved only for a non-empty list, and the result of this
            // call is not checked here.
            if (correspondenciaTurmas != null && correspondenciaTurmas.Any())
            {
                SincronizarInovarTurmasHelper.SaveCorrespondenciasTurmas(correspondenciaTurmas);
            }

            // Collected messages are joined with HTML line breaks, and empty messages are dropped
            // from the text.
            if (erroList.Any())
                return Result.Error(string.Join("<br/>", erroList.Where(x => !string.IsNullOrEmpty(x))));



            List<string> difList = new List<string>();
            // Runs only when no item-level error occurred, and only writes a debug log entry; it
            // does not change the result.
            GetDifferences(originalObj, this, ref difList);


            if (difList.Any())
                Log.Debug(String.Join("; ", difList), "AlteraçõesIntegracaoInovar");

            return Result.NewOk("");
        }

        /// <summary>
        /// Appends one message per change, covering the area flags, the photo and prefix options,
        /// the Sincronizar and Inicio values of each task, and the mappings. Every submitted
        /// exception is listed whether or not it changed. Both models must have non-null task
        /// settings, and the original must have non-null mapping lists whenever the altered one has
        /// entries.
        /// </summary>
        private void GetDifferences(IvIntegracaoInovarSyncConfig objOriginal, IvIntegracaoInovarSyncConfig objAlterado, ref List<string> lista)
        {
            if (objOriginal.Alunos != objAlterado.Alunos)
                lista.Add(string.Format("Alunos alterado para {0}", objAlterado.Alunos));

            if (objOriginal.Escaloes != objAlterado.Escaloes)
                lista.Add(string.Format("Escaloes alterado para {0}", objAlterado.Escaloes));

            if (objOriginal.AutorizacoesSaida != objAlterado.AutorizacoesSaida)
                lista.Add(string.Format("AutorizacoesSaida alterado para {0}", objAlterado.AutorizacoesSaida));

            if (objOriginal.AlunosFotos != objAlterado.AlunosFotos)
                lista.Add(string.Format("AlunosFotos alterado para {0}", objAlterado.AlunosFotos));

            if (objOriginal.SincronizacaoAlunos.Sincronizar != objAlterado.SincronizacaoAlunos.Sincronizar)
                lista.Add(string.Format("SincronizacaoAlunos.Sincronizar alterado para {0}", objAlterado.SincronizacaoAlunos.Sincronizar));

            if (objOriginal.SincronizacaoAlunos.Inicio != objAlterado.SincronizacaoAlunos.Inicio)
                lista.Add(string.Format("SincronizacaoAlunos.Inicio alterado para {0}", objAlterado.SincronizacaoAlunos.Inicio));


            if (objOriginal.Professores != objAlterado.Professores)
                lista.Add(string.Format("Professores alterado para {0}", objAlterado.Professores));

            if (objOriginal.ProfessoresFotos != objAlterado.ProfessoresFotos)
                lista.Add(string.Format("ProfessoresFotos alterado para {0}", objAlterado.ProfessoresFotos));

            if (objOriginal.ProfessoresPrefixoProcesso != objAlterado.ProfessoresPrefixoProcesso)
                lista.Add(string.Format("ProfessoresPrefixoProcesso alterado para {0}", objAlterado.ProfessoresPrefixoProcesso));

            if (objOriginal.SincronizacaoProfessores.Sincronizar != objAlterado.SincronizacaoProfessores.Sincronizar)
                lista.Add(string.Format("SincronizacaoProfessores.Sincronizar alterado para {0}", objAlterado.SincronizacaoProfessores.Sincronizar));

            if (objOriginal.SincronizacaoProfessores.Inicio != objAlterado.SincronizacaoProfessores.Inicio)
                lista.Add(string.Format("SincronizacaoProfessores.Inicio alterado para {0}", objAlterado.SincronizacaoProfessores.Inicio));


            if (objOriginal.Funcionarios != objAlterado.Funcionarios)
                lista.Add(string.Format("Funcionarios alterado para {0}", objAlterado.Funcionarios));

            if (objOriginal.FuncionariosFotos != objAlterado.FuncionariosFotos)
                lista.Add(string.Format("FuncionariosFotos alterado para {0}", objAlterado.FuncionariosFotos));

            if (objOriginal.FuncionariosPrefixoProcesso != objAlterado.FuncionariosPrefixoProcesso)
                lista.Add(string.Format("FuncionariosPrefixoProcesso alterado para {0}", objAlterado.FuncionariosPrefixoProcesso));



            if (objOriginal.SincronizacaoFuncionarios.Sincronizar != objAlterado.SincronizacaoFuncionarios.Sincronizar)
                lista.Add(string.Format("SincronizacaoFuncionarios.Sincronizar alterado para {0}", objAlterado.SincronizacaoFuncionarios.Sincronizar));

            if (objOriginal.SincronizacaoFuncionarios.Inicio != objAlterado.SincronizacaoFuncionarios.Inicio)
                lista.Add(string.Format("SincronizacaoFuncionarios.Inicio alterado para {0}", objAlterado.SincronizacaoFuncionarios.Inicio));



            if (objOriginal.Horarios != objAlterado.Horarios)
                lista.Add(string.Format("Horarios alterado para {0}", objAlterado.Horarios));

            if (objOriginal.SincronizacaoHorarios.Sincronizar != objAlterado.SincronizacaoHorarios.Sincronizar)
                lista.Add(string.Format("SincronizacaoHorarios.Sincronizar alterado para {0}", objAlterado.SincronizacaoHorarios.Sincronizar));

            if (objOriginal.SincronizacaoHorarios.Inicio != objAlterado.SincronizacaoHorarios.Inicio)
                lista.Add(string.Format("SincronizacaoHorarios.Inicio alterado para {0}", objAlterado.SincronizacaoHorarios.Inicio));



            if (objAlterado.ConfigEscolas != null && objAlterado.ConfigEscolas.Any())
            {
                foreach (var configEscolaAlterado in objAlterado.ConfigEscolas)
                {
                    var msg = string.Format("refEstabelecimento alterado para {0}", configEscolaAlterado.refEstabelecimento);
                    // Mapping rows are matched by ID; a row with no original counterpart is always
                    // reported, with its new establishment reference.
                    var configEscola = objOriginal.ConfigEscolas.Find(x => x.ID == configEscolaAlterado.ID);
                    if (configEscola == null)
                    {
                        lista.Add(msg);
                        continue;
                    }

                    if (configEscolaAlterado.refEstabelecimento != configEscola.refEstabelecimento)
                        lista.Add(msg);
                }

            }

            if (objAlterado.ConfigEscaloes != null && objAlterado.ConfigEscaloes.Any())
            {
                foreach (var configEscalaoAlterado in objAlterado.ConfigEscaloes)
                {
                    // Unlike schools, a grade-band row with no original counterpart is skipped
                    // without a message.
                    var configEscalao = objOriginal.ConfigEscaloes.Find(x => x.ID == configEscalaoAlterado.ID);
                    if (configEscalao == null)
                    {
                        continue;
                    }

                    if (configEscalaoAlterado.refEscalao != configEscalao.refEscalao)
                        lista.Add(string.Format("refEscalao alterado para {0}", configEscalaoAlterado.refEscalao));

                }
            }

            if (objAlterado.ConfigExcecoes != null && objAlterado.ConfigExcecoes.Any())
            {
                foreach (var item in objAlterado.ConfigExcecoes)
                {
                    // Each entry records the exception's year, its exception ID and its type.
                    lista.Add(string.Format("Exceção do ano letivo {0} alterado para {1} do tipo {2}", item.refAnoLetivo, item.IDExcecao, item.Tipo));
                }

            }

        }

        /// <summary>
        /// Reads the first config row, or builds a default one if the table is empty, so the result
        /// is never null. It then overlays the active flag from the parameters, loads the mappings
        /// and the exceptions of the given school year, and finally loads the task settings.
        /// </summary>
        public static IvIntegracaoInovarSyncConfig GetConfig(long anoLetivo)
        {
            IvIntegracaoInovarSyncConfig model = App.DB2.Query<DOIntegracaoInovarSyncConfig>().FirstOrDefault<IvIntegracaoInovarSyncConfig>();
            if (model is null)
            {
                model = new IvIntegracaoInovarSyncConfig();

            }
            model.IntegracaoAtiva = App.Parametros.Integracao.IntegracaoInovarAtiva;

            model = FillCorrespondenciasEExcecoesFomDB(model, anoLetivo);
            return CarregarConfiguracoesDaTarefas(model);
        }

        /// <summary>
        /// Each date is the last execution date recorded for the task with that key, as returned
        /// for that key.
        /// </summary>
        public static void FillDatasSincronizacao(IvIntegracaoInovarSyncConfig model)
        {
            model.DataSincronizacaoAlunos = DOScheduleTaskExecutions.GetLastUpdateByChave(ChaveTarefaAlunos);
            model.DataSincronizacaoProfessores = DOScheduleTaskExecutions.GetLastUpdateByChave(ChaveTarefaProfessores);
            model.DataSincronizacaoHorarios = DOScheduleTaskExecutions.GetLastUpdateByChave(ChaveTarefaHorarios);
            model.DataSincronizacaoFuncionarios = DOScheduleTaskExecutions.GetLastUpdateByChave(ChaveTarefaFuncionarios);
        }

        /// <summary>
        /// Mappings are not filtered by year; only the exceptions are limited to the given school
        /// year.
        /// </summary>
        public static IvIntegracaoInovarSyncConfig FillCorrespondenciasEExcecoesFomDB(IvIntegracaoInovarSyncConfig model, long anoLetivo)
        {
            model = FillCorrespondenciasFomDB(model);
            model.ConfigExcecoes = App.DB2.Query<DOIntegracaoInovarExcecao>()
                                                  .Where("refAnoLetivo = @idAno")
                                                  .Parameters(new { idAno = anoLetivo })
                                                  .ToList<IntegracaoInovarExcecao>();

            return model;
        }
        /// <summary>
        /// Loads every school and grade-band mapping row and replaces both lists on the model.
        /// </summary>
        public static IvIntegracaoInovarSyncConfig FillCorrespondenciasFomDB(IvIntegracaoInovarSyncConfig model)
        {
            model.ConfigEscaloes = App.DB2.Query<DOIntegracaoInovarEscalao>()
                                                 .ToList<IntegracaoInovarEscalao>();

            model.ConfigEscolas = App.DB2.Query<DOIntegracaoInovarEscola>()
                                                 .ToList<IntegracaoInovarEscola>();
            return model;
        }
        /// <summary>
        /// Each task setting is loaded with the date currently on the model, which comes from the
        /// stored row when called from GetConfig. The dates are then replaced with the last
        /// execution dates, so the ordering decides which date the helper receives.
        /// </summary>
        public static IvIntegracaoInovarSyncConfig CarregarConfiguracoesDaTarefas(IvIntegracaoInovarSyncConfig model)
        {
            model.SincronizacaoAlunos = IntegracoesDeDados.Logica.IntegracaoSincronizacao.IntegracaoSincronizacaoHelper
                .CarregarConfiguracaoDaTarefa(ChaveTarefaAlunos, model.DataSincronizacaoAlunos);

            model.SincronizacaoHorarios = IntegracoesDeDados.Logica.IntegracaoSincronizacao.IntegracaoSincronizacaoHelper
                .CarregarConfiguracaoDaTarefa(ChaveTarefaHorarios, model.DataSincronizacaoHorarios);

            model.SincronizacaoProfessores = IntegracoesDeDados.Logica.IntegracaoSincronizacao.IntegracaoSincronizacaoHelper
                .CarregarConfiguracaoDaTarefa(ChaveTarefaProfessores, model.DataSincronizacaoProfessores);

            model.SincronizacaoFuncionarios = IntegracoesDeDados.Logica.IntegracaoSincronizacao.IntegracaoSincronizacaoHelper
                .CarregarConfiguracaoDaTarefa(ChaveTarefaFuncionarios, model.DataSincronizacaoFuncionarios);

            FillDatasSincronizacao(model);
            return model;
        }


        /// <summary>
        /// After a non-manual run, sets the students date in memory and writes only that column for
        /// the row with this ID.
        /// </summary>
        public void UpdateDataSincronizacaoAlunos(DateTime data)
        {
            if (IsSyncManual)
                return;

            this.DataSincronizacaoAlunos = data;
            App.DB2.UpdateProperties<DOIntegracaoInovarSyncConfig>(new { DataSincronizacaoAlunos = data },
                this.ID);
        }


        /// <summary>
        /// Same pattern for the teachers date: skipped on manual sync, otherwise only this column
        /// is written.
        /// </summary>
        public void UpdateDataSincronizacaoProfessores(DateTime data)
        {
            if (IsSyncManual)
                return;
            this.DataSincronizacaoProfessores = data;
            App.DB2.UpdateProperties<DOIntegracaoInovarSyncConfig>(new { DataSincronizacaoProfessores = data },
                this.ID);
        }

        /// <summary>
        /// Same pattern for the staff date column.
        /// </summary>
        public void UpdateDataSincronizacaoFuncionarios(DateTime data)
        {
            if (IsSyncManual)
                return;
            this.DataSincronizacaoFuncionarios = data;
            App.DB2.UpdateProperties<DOIntegracaoInovarSyncConfig>(new { DataSincronizacaoFuncionarios = data },
                this.ID);
        }
        /// <summary>
        /// Same pattern for the timetables date column.
        /// </summary>
        public void UpdateDataSincronizacaoHorarios(DateTime data)
        {
            if (IsSyncManual)
                return;
            this.DataSincronizacaoHorarios = data;
            App.DB2.UpdateProperties<DOIntegracaoInovarSyncConfig>(new { DataSincronizacaoHorarios = data },
                this.ID);
        }

    }

}
