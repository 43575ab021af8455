/*
 * Copies students, teachers, staff, schedules and photos from the Inovar API client into the local
 * SIGE database, following the flags and exceptions in an IvIntegracaoInovarSyncConfig.
 * Sincronizar and SincronizarUtilizador choose which import methods to run. Each import method
 * fetches data through the private API wrappers, filters classes through GetTurmasAfterExcecoes,
 * and writes each record with SincronizarInovarService. Most import methods open a schedule task
 * execution in a field, write progress to it through Message/LogMessage/Error, close it, and store
 * its date as the config's last sync date. The instance owns the API client and releases it in
 * Dispose.
 */
using IntegracoesDeDados.Logica.Inovar.Models;
using IntegracoesDeDados.Logica.IntegracaoSincronizacao;
using MicroIO.Core.Types;
using NLog;
using SIGE.Business.Apps;
using SIGE.Business.Components;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Threading;

namespace IntegracoesDeDados.Logica.Inovar
{
    public partial class SincronizarInovar : IDisposable
    {
        /// <summary>
        /// False whenever no client was created. The parameterless constructor never creates one,
        /// so on such an instance every import method returns the "not activated" error.
        /// </summary>
        public bool CanComunicate => client?.CanComunicate ?? false;

        private Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Created only by the configuring constructor. It is used by every API wrapper and by
        /// GravarFotos, and it is released in Dispose.
        /// </summary>
        private InovarApiService client = null;
        /// <summary>
        /// The active academic year's Ano. It stays 0 when there is no active year or its Ano is
        /// null, and it is sent to every API call as the year filter.
        /// </summary>
        private int anoLectivo = 0;
        /// <summary>
        /// Read from the database clock once, at construction, so a long-lived instance keeps the
        /// year it was created in. Only the teacher and staff queries send it.
        /// </summary>
        private int _anoCivil = App.DB2.Now.Year;
        /// <summary>
        /// ID of the active academic year, or 0. It picks the config when none is supplied and is
        /// passed to every GravarUtilizador call.
        /// </summary>
        private long _idAnoLetivoAtivo = 0;
        /// <summary>
        /// Selects the date-filtered client calls in GetAlunosPorTurma, GetDocentesEFuncionarios
        /// and GetHorariosPorUtilizador.
        /// </summary>
        private bool Diferencial = false;

        /// <summary>
        /// Wraps the config and resolves external codes to local IDs: establishments, escalões and
        /// exceptions. All filtering and mapping decisions go through it.
        /// </summary>
        private InovarSyncConfigHelper _configHelper;

        /// <summary>
        /// Callbacks for the UI. They default to no-op lambdas, so the import methods can call them
        /// even when nobody subscribed.
        /// </summary>
        public Action<int> Progress = (m) => { };
        public Action<string> ShowMessage = (m) => { };
        public Action<string> ShowError = (m) => { };
        /// <summary>
        /// Lower bound for the date-filtered calls. When it is null, GetValueOrDefault sends the
        /// default DateTime value.
        /// </summary>
        private DateTime? DataUltimaSincronizacao = null;
        private CancellationToken? cancelationToken = null;

        // syncronizações

        private DOScheduleTaskExecutions _tarefaSincronizacaoAlunos;
        /// <summary>
        /// Each field holds the task execution of the import currently running. Message and Error
        /// log against it, and it is read after the run to close the task and take its Data as the
        /// new sync date. The ImportarAlunos overloads both write the alunos field, and each
        /// ImportarHorarios overload replaces the horários field.
        /// </summary>
        private DOScheduleTaskExecutions _tarefaSincronizacaoHorarios;
        private DOScheduleTaskExecutions _tarefaSincronizacaoProfessores;
        private DOScheduleTaskExecutions _tarefaSincronizacaoFuncionarios;

        /// <summary>
        /// Loads the active academic year first, because its ID is needed to load the config from
        /// the database when config is null. A null token is replaced with CancellationToken.None
        /// before it is stored. checkCanComunicate is passed to the client and decides what it
        /// reports through CanComunicate.
        /// </summary>
        public SincronizarInovar(IvIntegracaoInovarSyncConfig config, CancellationToken? cancelationToken = null, bool checkCanComunicate = true, bool diferencial = false, DateTime? dataUltimaSincronizacao = null)
        {
            // Assigned false here, and the assignment does not read the diferencial argument.
            this.Diferencial = false;
            this.DataUltimaSincronizacao = dataUltimaSincronizacao;
            if (cancelationToken == null) cancelationToken = CancellationToken.None;
            client = new InovarApiService(checkCanComunicate);
            var anoLectivo = DOAnoLectivo.GetAnoLectivoActivo();
            if (anoLectivo != null)
            {
                this.anoLectivo = anoLectivo.Ano.GetValueOrDefault();
                this._idAnoLetivoAtivo = anoLectivo.ID;
            }
            this.cancelationToken = cancelationToken;
            // Happens after the academic year lookup, because the stored config is chosen by
            // _idAnoLetivoAtivo (0 when no active year exists).
            if (config == null) config = IvIntegracaoInovarSyncConfig.GetConfig(this._idAnoLetivoAtivo);
            _configHelper = new InovarSyncConfigHelper(config);
        }

        /// <summary>
        /// Loads the year and the config the same way but creates no API client. Only the config
        /// and year fields are ready, and CanComunicate stays false.
        /// </summary>
        public SincronizarInovar()
        {
            var anoLectivo = DOAnoLectivo.GetAnoLectivoActivo();
            if (anoLectivo != null)
            {
                this.anoLectivo = anoLectivo.Ano.GetValueOrDefault();
                this._idAnoLetivoAtivo = anoLectivo.ID;
            }
            var config = IvIntegracaoInovarSyncConfig.GetConfig(this._idAnoLetivoAtivo);
            _configHelper = new InovarSyncConfigHelper(config);
        }


        /// <summary>
        /// Sends the text to the UI callback and to both logs. It is used for progress lines the
        /// user should see.
        /// </summary>
        private void Message(DOScheduleTaskExecutions taskExecution, string mensagem)
        {
            ShowMessage(mensagem);
            LogMessage(taskExecution, mensagem);
        }

        /// <summary>
        /// Records an info entry in the task's schedule log and at Debug level without showing it
        /// in the UI. It is used for per-record success lines, so the UI stays short.
        /// </summary>
        private void LogMessage(DOScheduleTaskExecutions taskExecution, string mensagem)
        {
            IntegracaoSincronizacaoHelper.SaveScheduleLog(taskExecution, mensagem, ScheduleLogTipo.Info);
            Log.Debug(mensagem);
        }

        /// <summary>
        /// Sends the error to the UI, to the task's schedule log as Erro, and to NLog. Several
        /// callers pass null as the task, for example the connection error and the teacher/staff
        /// catch block.
        /// </summary>
        private void Error(DOScheduleTaskExecutions taskExecution, string mensagem)
        {
            ShowError(mensagem);
            IntegracaoSincronizacaoHelper.SaveScheduleLog(taskExecution, mensagem, ScheduleLogTipo.Erro);
            Log.Error(mensagem);
        }

        // ------------------ METODOS PUBLICOS ----------------------------

        /// <summary>
        /// Sincroniza alunos, docentes, funcionários e horários conforme a configuração
        /// </summary>
        /// <returns>Retorna o resultado da sincronização</returns>
        public Result Sincronizar()
        {
            // Never assigned, so every GetValueOrDefault below gives today's date from the
            // database clock. This means schedules are always requested for the current day.
            DateTime? data = null;
            Result resultado;

            // A Horario config targets one class or one user. TurmaID is checked before
            // UtilizadorID, so if both are set only the class is synced. If neither is set the
            // method returns Ok without doing anything.
            if (_configHelper.Config.Tipo == ImportacaoIntegracaoTipo.Horario)
            {
                if (_configHelper.Config.TurmaID != 0)
                {
                    // FindByKey can return null. The overload then reads turma.Ano inside its try,
                    // and the resulting exception comes back as an error Result.
                    var turma = App.DB2.FindByKey<DOTurma>(_configHelper.Config.TurmaID);
                    resultado = ImportarHorarios(data.GetValueOrDefault(App.DB2.Now.Date), turma);
                    if (!resultado.Ok)
                    {
                        ShowError(resultado.Message);
                        return resultado;
                    }

                    return resultado;
                }
                else if (_configHelper.Config.UtilizadorID != 0)
                {
                    var user = DOUtilizador.GetById(_configHelper.Config.UtilizadorID);
                    resultado = ImportarHorarios(data.GetValueOrDefault(App.DB2.Now.Date), user);
                    if (!resultado.Ok)
                    {
                        ShowError(resultado.Message);
                        return resultado;
                    }
                    return resultado;
                }
                return Result.NewOk();
            }
            else if (_configHelper.Config.Tipo == ImportacaoIntegracaoTipo.Alunos)
            {
                if (_configHelper.Config.TurmaID != 0)
                {
                    var turma = App.DB2.FindByKey<DOTurma>(_configHelper.Config.TurmaID);
                    resultado = ImportarAlunos(turma);
                    if (!resultado.Ok)
                    {
                        ShowError(resultado.Message);
                        return resultado;
                    }
                    return resultado;
                }
                return Result.NewOk();
            }
            else
            {
                // Full sync: each enabled part runs in turn, and one part failing does not stop
                // the next. Failures are only shown through ShowError, and the method still
                // reports progress 100 and returns Ok.
                if (_configHelper.Config.Alunos)
                {
                    resultado = ImportarAlunos();
                    if (!resultado.Ok)
                    {
                        ShowError(resultado.Message);
                    }


                }
                // A single fetch serves both flags. ImportarDocentesEFuncionarios then checks each
                // flag again to decide which group to save.
                if (_configHelper.Config.Funcionarios || _configHelper.Config.Professores)
                {
                    resultado = ImportarDocentesEFuncionarios();
                    if (!resultado.Ok)
                    {
                        ShowError(resultado.Message);
                    }

                }
                if (_configHelper.Config.Horarios)
                {
                    resultado = ImportarHorarios(data.GetValueOrDefault(App.DB2.Now.Date));
                    if (!resultado.Ok)
                    {
                        ShowError(resultado.Message);
                    }
                }

                Progress(100);
                ShowMessage("Sincronização terminada");
                return Result.NewOk();
            }
        }


        /// <summary>
        /// Syncs one local user by its ExternalID. Students are fetched by the student endpoint,
        /// teachers and staff by the shared one. Any other user type is rejected before the API is
        /// called.
        /// </summary>
        public Result SincronizarUtilizador(long utilizadorID)
        {
            Result result = null;
            var user = DOUtilizador.GetById(utilizadorID);
            if (user == null) return Result.Error("O utilizador não existe");

            if (!new[] { UtilizadorGrupoTipos.Aluno, UtilizadorGrupoTipos.Professor, UtilizadorGrupoTipos.Funcionario }.Contains(user.Tipo.GetValueOrDefault()))
                return Result.Error("O utilizador não pertence a um grupo de utilizadores válido");
            // ImportarAluno receives only the external ID, so it fetches the student and
            // re-resolves the establishment and escalão from the API data instead of the local
            // record.
            if (user.Tipo == UtilizadorGrupoTipos.Aluno) result = ImportarAluno(user.ExternalID);
            else
                result = ImportarFuncionarioOuProfessor(user);


            if (!result.Ok) ShowError(result.Message);
            return result;
        }

        /// <summary>
        /// Exclui as turmas e estabelecimentos.
        /// </summary>
        private IEnumerable<InovarTurma> GetTurmasAfterExcecoes(List<InovarTurma> turmas)
        {
            var result = new List<InovarTurma>();
            // Classes are grouped by establishment code, so the exception check and the code-to-ID
            // lookup run once per establishment and not once per class.
            foreach (var turmasPorEstabelecimento in turmas.GroupBy(x => x.Estabelecimento))
            {
                var codEstabelecimento = turmasPorEstabelecimento.Key;
                // The first class of the group is kept only so its NomeEstabelecimento can appear
                // in the error message.
                var unaInovar = turmasPorEstabelecimento.First();
                if (_configHelper.TemExcecao(codEstabelecimento.ToString(), IntegracaoInovarExcecaoTipo.Estabelecimento)) continue;

                var idEstabelecimento = _configHelper.GetIdEstabelecimento(codEstabelecimento);
                if (idEstabelecimento.HasValue)
                {
                    var estabelecimento = App.DB2.FindByKey<DOEstablecimento>(idEstabelecimento);
                    // A mapped ID whose local record no longer exists is treated as no mapping, so
                    // its classes are dropped with the same error.
                    if (estabelecimento == null) idEstabelecimento = null;
                }

                if (!idEstabelecimento.HasValue || idEstabelecimento.Value <= 0)
                {
                    var nomeInEstabelecimento = unaInovar.NomeEstabelecimento;
                    // This is always logged against the student task field, including when the
                    // schedule import calls this method.
                    Error(_tarefaSincronizacaoAlunos, $"Não existe correspondência para o estabelecimento {nomeInEstabelecimento}, com o código Misi: {codEstabelecimento}.");
                    continue;
                }

                // filtrar os ciclos por nivel.
                foreach (var turma in turmasPorEstabelecimento)
                {
                    if (_configHelper.TemExcecaoNivel(codEstabelecimento.ToString(), turma.Ciclo)) continue;
                    if (_configHelper.TemExcecao(turma.ExternalID, IntegracaoInovarExcecaoTipo.Turma)) continue;

                    // Every class returned carries a local establishment ID. This lets
                    // ImportarAlunos read refEstabelecimentoSIGE.Value without checking it.
                    turma.refEstabelecimentoSIGE = idEstabelecimento;
                    result.Add(turma);
                }
            }

            return result;
        }




        #region IMPORTACOES ------------------------------------------

        #region Aluno

        /// <summary>
        /// Imports one student by Inovar external ID. Unlike the bulk import, a missing class,
        /// establishment mapping or escalão mapping stops the import with an error Result instead
        /// of being logged and skipped. Exceptions become an error Result without being logged.
        /// </summary>
        public Result ImportarAluno(string externalID)
        {
            if (!CanComunicate) return GetLigacaoClientesErrorAndLog();
            try
            {

                var tuple = GetAluno(externalID);
                if (!tuple.Ok) return tuple.ToResult();

                var result = tuple.Result;

                var utilizadores = result.Utilizadores;
                if (utilizadores == null || !utilizadores.Any()) return Result.Error("Não existem alunos para importar");
                // Only the first returned user is saved, and its first class decides the
                // establishment.
                InovarUtilizador una = utilizadores.First();

                if (una.Turmas == null || !una.Turmas.Any())
                {
                    return Result.Error("O aluno não tem turma associada");
                }

                InovarTurma unaInovar = una.Turmas.First();
                int cod = unaInovar.Estabelecimento;

                var idEstabelecimento = _configHelper.GetIdEstabelecimento(cod);
                if (!idEstabelecimento.HasValue)
                {

                    return Result.Error(string.Format("Não existe correspondência para o estabelecimento {0}", cod));
                }

                string icodEscalao = una.EscalaoAse;
                long? idEscalao = null;
                // The escalão is resolved only when the config enables escalões and the student
                // has a code. Otherwise idEscalao stays null and GravarUtilizador receives no
                // escalão.
                if (_configHelper.Config.Escaloes && !string.IsNullOrWhiteSpace(icodEscalao))
                {
                    idEscalao = _configHelper.GetIdEscalao(icodEscalao);
                    if (!idEscalao.HasValue || !DOEscaloes.ExisteEscalao(idEscalao.Value))
                    {
                        return Result.Error("Não existe correspondência para o escalão " + icodEscalao);
                    }
                }



                var utilizadorGrupo = DOUtilizadorGrupo.GetFirstByTipo(UtilizadorGrupoTipos.Aluno);

                // Called before GravarUtilizador in every path of this class that saves users.
                SincronizarInovarService.LoadEstabelecimentos();

                var utilizadoresSige = new List<DOUtilizador>();


                // No class external ID is passed here, unlike the bulk import, which passes the
                // class's ExternalID as the last argument.
                var result2 = SincronizarInovarService.GravarUtilizador(una, null, _idAnoLetivoAtivo, idEstabelecimento, idEscalao, utilizadorGrupo, _configHelper.Config.AutorizacoesSaida, _configHelper);
                if (!result2.Ok) Error(_tarefaSincronizacaoAlunos, $"Aluno não importado: {una.Processo} {una.NomeCompleto}: {result2.Message}");
                else utilizadoresSige.Add(result2.Value);

                // The list holds at most this one user, so photos are fetched only when the save
                // succeeded.
                if (_configHelper.Config.AlunosFotos) GravarFotos(utilizadoresSige);
            }
            catch (Exception ex)
            {

                return Result.Error(ex.Message);
            }

            return Result.NewOk();
        }


        /// <summary>
        /// Bulk student sync. It gets all classes for the year, keeps those that pass
        /// GetTurmasAfterExcecoes, then fetches and saves the students of each class. Per-student
        /// failures are logged and skipped. A failed API response, or an exception, ends the whole
        /// run.
        /// </summary>
        public Result ImportarAlunos()
        {
            if (!CanComunicate) return GetLigacaoClientesErrorAndLog();
            try
            {
                // Opens the task execution that every Message, LogMessage and Error call below is
                // recorded under. It is closed as successful at the end, or as failed in the catch
                // block.
                _tarefaSincronizacaoAlunos = IntegracaoSincronizacaoHelper.BeginTaskExecutions("InovarSincronizacaoAlunos", _configHelper.Config.IsSyncManual);
                Message(_tarefaSincronizacaoAlunos, "A iniciar sincronização de alunos");
                Log.Trace("ImportarAlunos|Inicio");
                var utilizadorGrupo = DOUtilizadorGrupo.GetFirstByTipo(UtilizadorGrupoTipos.Aluno);

                SincronizarInovarService.LoadEstabelecimentos();
                var tuple = GetTurmas();
                // A failed class list returns the API result directly.
                if (!tuple.Ok) return tuple.ToResult();
                List<InovarTurma> turmasAlunos = tuple.Result.Turmas;

                Int32 i = 0;
                var turmasToSync = GetTurmasAfterExcecoes(turmasAlunos);
                if (turmasToSync == null || !turmasToSync.Any()) Message(_tarefaSincronizacaoAlunos, "Não existem turmas para sincronizar");
                else Message(_tarefaSincronizacaoAlunos, $"A sincronizar {turmasToSync.Count()} turma(s)");

                foreach (var unaInovar in turmasToSync)
                {
                    Log.Trace("ImportarAlunos|A importar alunos da turma " + unaInovar.Ano + "-" + unaInovar.Nome);
                    Message(_tarefaSincronizacaoAlunos, "A importar alunos da turma " + unaInovar.Ano + "-" + unaInovar.Nome);

                    var tuple2 = GetAlunosPorTurma(unaInovar.ExternalID);
                    // A failed fetch for one class returns straight away, so the classes after it
                    // are not processed.
                    if (!tuple2.Ok) return tuple2.ToResult();

                    var users = tuple2.Result.Utilizadores ?? new List<InovarUtilizador>();
                    Log.Trace("ImportarAlunos|Alunos na turma " + users.Count.ToString());

                    if (!users.Any()) Message(_tarefaSincronizacaoAlunos, "Não existem alunos associados à turma " + unaInovar.Ano + "-" + unaInovar.Nome);
                    else Message(_tarefaSincronizacaoAlunos, $"A importar {users.Count} aluno(s) da turma {unaInovar.Ano}-{unaInovar.Nome}");


                    // Students are grouped by escalão code, so each code is mapped and checked
                    // once per class, and photos are saved once per group.
                    foreach (var escalaoAux in users.GroupBy(x => x.EscalaoAse))
                    {

                        string icodEscalao = escalaoAux.First().EscalaoAse;
                        long? idEscalao = null;
                        if (_configHelper.Config.Escaloes && !string.IsNullOrWhiteSpace(icodEscalao))
                        {
                            idEscalao = _configHelper.GetIdEscalao(icodEscalao);
                            // An unmapped or missing escalão is logged but does not skip the
                            // group. The group is saved with whatever GetIdEscalao returned, which
                            // is null when there was no mapping.
                            if (!idEscalao.HasValue || !DOEscaloes.ExisteEscalao(idEscalao.Value))
                            {
                                Error(_tarefaSincronizacaoAlunos, "Não existe correspondência para o escalão " + icodEscalao);
                            }
                        }

                        if (escalaoAux == null || !escalaoAux.Any()) Message(_tarefaSincronizacaoAlunos, "Não existem alunos para importar do escalão " + icodEscalao);
                        else Message(_tarefaSincronizacaoAlunos, $"A importar {escalaoAux.Count()} aluno(s) do escalão {icodEscalao}");

                        var utilizadoresSige = new List<DOUtilizador>();
                        foreach (var una in escalaoAux)
                        {
                            // refEstabelecimentoSIGE is always set by GetTurmasAfterExcecoes, so
                            // .Value is safe here. The class ExternalID is passed as the last
                            // argument.
                            var result2 = SincronizarInovarService.GravarUtilizador(una, null, _idAnoLetivoAtivo, unaInovar.refEstabelecimentoSIGE.Value, idEscalao, utilizadorGrupo, _configHelper.Config.AutorizacoesSaida, _configHelper, unaInovar.ExternalID);
                            if (!result2.Ok) Error(_tarefaSincronizacaoAlunos, $"Erro ao importar o aluno {una.Processo} {una.NomeCompleto}: {result2.Message}");
                            else
                            {
                                utilizadoresSige.Add(result2.Value);
                                LogMessage(_tarefaSincronizacaoAlunos, $"Importação terminada para o aluno {una.Processo} {una.NomeCompleto}");
                            }
                        }

                        if (_configHelper.Config.AlunosFotos) GravarFotos(utilizadoresSige);
                    }

                    Log.Trace("ImportarAlunos| fim de turmar");

                    i++;
                    // Integer progress per class. With 3 classes it reports 33, 66, then 100.
                    Progress((100 * i) / turmasToSync.Count());
                }
            }
            catch (Exception ex)
            {
                Error(_tarefaSincronizacaoAlunos, "Erro ao importar alunos" + ex.ToString());
                // Closes the task as failed with the exception message before returning, so the
                // schedule does not stay open after an exception.
                IntegracaoSincronizacaoHelper.EndTaskExecutions(_tarefaSincronizacaoAlunos, false, ex.Message);
                return Result.Error(ex.Message);
            }
            Message(_tarefaSincronizacaoAlunos, "Sincronização de alunos terminada");
            IntegracaoSincronizacaoHelper.EndTaskExecutions(_tarefaSincronizacaoAlunos, true);
            // The last-sync date is updated only on the success path and takes the task
            // execution's Data.
            _configHelper.Config.UpdateDataSincronizacaoAlunos(_tarefaSincronizacaoAlunos.Data);
            return Result.NewOk();
        }



        #endregion

        #region DocentesEFuncionarios

        /// <summary>
        /// Maps the local user type to the Inovar type letter: "F" for staff, "P" for everyone
        /// else. The fetched list then goes to the matching import method, which opens its own task
        /// execution.
        /// </summary>
        public Result ImportarFuncionarioOuProfessor(DOUtilizador utilizadorSige)
        {
            Result result = null;
            if (!CanComunicate) return GetLigacaoClientesErrorAndLog();
            // Any non-staff type, including a student, is treated as a teacher here.
            // SincronizarUtilizador only routes teachers and staff to this method.
            var tipoInovar = utilizadorSige.Tipo == UtilizadorGrupoTipos.Funcionario ? "F" : "P";
            var tuple = GetFuncionarioOuProfessor(utilizadorSige.ExternalID, tipoInovar);
            
            if (!tuple.Ok) return tuple.ToResult();
            
            var users = tuple.Result.Utilizadores;

            if (utilizadorSige.Tipo == UtilizadorGrupoTipos.Funcionario) result = ImportaFuncionarios(users);
            else result = ImportarDocentes(users);

            return result;
        }



        /// <summary>
        /// Faz a sincronização de funcionários e docentes.
        /// </summary>
        public Result ImportarDocentesEFuncionarios()
        {


            if (!CanComunicate) return GetLigacaoClientesErrorAndLog();
            try
            {
                ShowMessage("A iniciar a sincronização de docentes e funcionários");
                var tuple = GetDocentesEFuncionarios();
                if (!tuple.Ok) return tuple.ToResult();

                var users = tuple.Result.Utilizadores;
                if (_configHelper.Config.Funcionarios) ImportaFuncionarios(users.FindAll(x => x.TipoUtilizador == InovarTipoUtilizador.Funcionario));
                if (_configHelper.Config.Professores) ImportarDocentes(users.FindAll(x => x.TipoUtilizador == InovarTipoUtilizador.Professor));


                ShowMessage("Sincronização de docentes e funcionarios terminada");
                return Result.NewOk();
            }
            catch (Exception ex)
            {
                // Logged with no task execution, because the failure may happen before either
                // sub-import opens its own task.
                Error(null, "Erro ao importar docentes e funcionários" + ex.ToString());
                return Result.Error(ex.Message);
            }
        }

        /// <summary>
        /// RETORNA OS IDS DOS UTILIZADORES CRIADOS NO SIGE
        /// </summary>
        public Result<List<ResultInovarUtilizador>> ImportarDocentes(List<InovarUtilizador> usersToSync)
        {
            var result = new List<ResultInovarUtilizador>();
            _tarefaSincronizacaoProfessores = IntegracaoSincronizacaoHelper.BeginTaskExecutions("InovarSincronizacaoProfessores", _configHelper.Config.IsSyncManual);
            Message(_tarefaSincronizacaoProfessores, "A iniciar sincronização de professores");
            if (usersToSync == null || !usersToSync.Any()) Message(_tarefaSincronizacaoProfessores, "Não existem professores para sincronizar");
            var utilizadorGrupo = DOUtilizadorGrupo.GetFirstByTipo(UtilizadorGrupoTipos.Professor);

            SincronizarInovarService.LoadEstabelecimentos();
            long? idEstabelecimento = null;
            // Teachers come with no establishment, so the current establishment is used. If there
            // is none, null is passed.
            var defaultEstabelecimento = DOEstablecimento.GetAtual();
            if (defaultEstabelecimento != null) idEstabelecimento = defaultEstabelecimento.ID;
            int i = 0;
            // The escalão comes from the teacher group's refEscalao and not from Inovar data. It
            // is null when the group is missing.
            var idEscalao = DOUtilizadorGrupo.GetFirstByTipo(UtilizadorGrupoTipos.Professor)?.refEscalao;

            List<DOUtilizador> utilizadores = new List<DOUtilizador>();
            foreach (var una in usersToSync)
            {
                // The exit-authorisation flag is always false for teachers, whatever
                // AutorizacoesSaida says.
                var result2 = SincronizarInovarService.GravarUtilizador(una, null, _idAnoLetivoAtivo, idEstabelecimento, idEscalao, utilizadorGrupo, false, _configHelper);
                if (!result2.Ok)
                {
                    Error(_tarefaSincronizacaoProfessores, "Erro ao importar o utilizador " + una.NomeCompleto + ": " + result2.Message);
                    result.Add(ResultInovarUtilizador.Error(una.ExternalID, result2.Message));
                }
                else
                {
                    utilizadores.Add(result2.Value);
                    Message(_tarefaSincronizacaoProfessores, "Importação finalizada para o utilizador " + una.NomeCompleto);
                    result.Add(ResultInovarUtilizador.NewOk(una.ExternalID, result2.Value.UtilizadorID));
                }



                i++;
                // Float division, then truncation: with 7 users, the third reports (int)(300f/7) =
                // 42.
                Progress((int)((100f * i) / usersToSync.Count()));
            }

            // Photos are fetched in one pass after the loop, only for the users saved
            // successfully.
            if (_configHelper.Config.ProfessoresFotos) GravarFotos(utilizadores);

            Message(_tarefaSincronizacaoProfessores, "Sincronização de professores terminada");
            IntegracaoSincronizacaoHelper.EndTaskExecutions(_tarefaSincronizacaoProfessores, true);
            _configHelper.Config.UpdateDataSincronizacaoProfessores(_tarefaSincronizacaoProfessores.Data);
            return Result.NewOk(result);
        }


        /// <summary>
        /// Same flow as ImportarDocentes, but with the staff group, the staff task name, and the
        /// staff photo and sync-date settings.
        /// </summary>
        public Result<List<ResultInovarUtilizador>> ImportaFuncionarios(List<InovarUtilizador> usersToSync)
        {
            var result = new List<ResultInovarUtilizador>();
            _tarefaSincronizacaoFuncionarios = IntegracaoSincronizacaoHelper.BeginTaskExecutions("InovarSincronizacaoFuncionarios", _configHelper.Config.IsSyncManual);
            Message(_tarefaSincronizacaoFuncionarios, "A iniciar sincronização de funcionarios");
            if (usersToSync == null || !usersToSync.Any()) Message(_tarefaSincronizacaoFuncionarios, "Não existem funcionários para sincronizar");
            var utilizadorGrupo = DOUtilizadorGrupo.GetFirstByTipo(UtilizadorGrupoTipos.Funcionario);

            SincronizarInovarService.LoadEstabelecimentos();
            long? idEstabelecimento = null;
            var defaultEstabelecimento = DOEstablecimento.GetAtual();
            if (defaultEstabelecimento != null) idEstabelecimento = defaultEstabelecimento.ID;
            int i = 0;
            // Staff escalão also comes from their user group's refEscalao, not from the Inovar
            // record.
            var idEscalao = DOUtilizadorGrupo.GetFirstByTipo(UtilizadorGrupoTipos.Funcionario)?.refEscalao;
            List<DOUtilizador> utilizadores = new List<DOUtilizador>();
            foreach (var una in usersToSync)
            {
                var result2 = SincronizarInovarService.GravarUtilizador(una, null, _idAnoLetivoAtivo, idEstabelecimento, idEscalao, utilizadorGrupo, false, _configHelper);
                if (!result2.Ok)
                {
                    Error(_tarefaSincronizacaoFuncionarios, "Erro ao importar o utilizador " + una.NomeCompleto + ": " + result2.Message);
                    result.Add(ResultInovarUtilizador.Error(una.ExternalID, result2.Message));
                }
                else
                {
                    utilizadores.Add(result2.Value);
                    Message(_tarefaSincronizacaoFuncionarios, "Importação finalizada para o utilizador " + una.NomeCompleto);
                    result.Add(ResultInovarUtilizador.NewOk(una.ExternalID, result2.Value.UtilizadorID));
                }

                i++;
                Progress((int)((100f * i) / usersToSync.Count()));
            }

            if (_configHelper.Config.FuncionariosFotos) GravarFotos(utilizadores);

            Message(_tarefaSincronizacaoFuncionarios, "Sincronização de funcionarios terminada");
            IntegracaoSincronizacaoHelper.EndTaskExecutions(_tarefaSincronizacaoFuncionarios, true);
            _configHelper.Config.UpdateDataSincronizacaoFuncionarios(_tarefaSincronizacaoFuncionarios.Data);
            return Result.NewOk(result);
        }



        #endregion 

        #region Horarios

        /// <summary>
        /// Imports one local class's schedules for the given date. Each schedule row is matched to
        /// a local user through the helper's cache. Rows with no local user are logged and skipped,
        /// and rows that fail to save are logged, so neither stops the import.
        /// </summary>
        public Result ImportarHorarios(DateTime data, DOTurma turma)
        {
            if (!CanComunicate) return GetLigacaoClientesErrorAndLog();
            try
            {

                _tarefaSincronizacaoHorarios = IntegracaoSincronizacaoHelper.BeginTaskExecutions("InovarSincronizacaoHorarios", _configHelper.Config.IsSyncManual);
                int i = 0;

                Message(_tarefaSincronizacaoHorarios, "A importar horarios da turma " + turma.Ano + "-" + turma.Nome);
                // The local class keeps an ID that may need the Inovar prefix. The API is queried
                // with the value this helper returns, not with the raw local ID.
                var externalIDSige = SincronizarInovarTurmasHelper.TryGetExternalIDWithPrefixInovar(turma);
                var tuple = GetHorariosPorTurma(externalIDSige, data);
                if (!tuple.Ok) return tuple.ToResult();

                var horarios = tuple.Result.Horarios ?? new List<InovarHorarioUtilizador>();
                if (!horarios.Any()) Message(_tarefaSincronizacaoHorarios, "Não existem horários para importar para a turma " + turma.Ano + "-" + turma.Nome);

                var syncHorariosHelper = new SincronizarInovarHorariosHelper();
                // The cache must be filled before the loop, because TryGetUtilizadorSige looks
                // users up in it and returns null for anyone not loaded.
                syncHorariosHelper.AddRangeToCache(horarios);

                foreach (var una in horarios)
                {
                    var userSige = syncHorariosHelper.TryGetUtilizadorSige(una.UtilizadorExternalID);
                    if (userSige == null)
                    {
                        Error(_tarefaSincronizacaoHorarios, "Erro ao importar o horário do aluno " + una.UtilizadorExternalID + ": utilizador não encontrado");
                    }
                    else
                    {
                        var result2 = SincronizarInovarService.GravarHorario(una, userSige, _configHelper.Config.HorariosAtividades, _configHelper.Config.HorariosApoios, syncHorariosHelper);
                        if (!result2.Ok)
                        {
                            Error(_tarefaSincronizacaoHorarios, "Erro ao importar o horário do aluno " + userSige.Processo + " " + userSige.NomeCompleto + ": " + result2.Message);
                        }
                    }
                    i++;
                    // Progress is per schedule row: with 4 rows it reports 25, 50, 75, 100.
                    Progress((int)((100f * i) / horarios.Count()));
                }
            }
            catch (Exception ex)
            {
                Error(_tarefaSincronizacaoHorarios, "Erro ao importar horarios" + ex.ToString());
                IntegracaoSincronizacaoHelper.EndTaskExecutions(_tarefaSincronizacaoHorarios, false, ex.Message);
                return Result.Error(ex.Message);
            }
            Message(_tarefaSincronizacaoHorarios, "Sincronização de horarios terminada");
            IntegracaoSincronizacaoHelper.EndTaskExecutions(_tarefaSincronizacaoHorarios, true);
            _configHelper.Config.UpdateDataSincronizacaoHorarios(_tarefaSincronizacaoHorarios.Data);
            return Result.NewOk();
        }


        /// <summary>
        /// Syncs schedules for every class kept by GetTurmasAfterExcecoes. A failed fetch for any
        /// class returns immediately with that result. Per-row lookup and save failures are only
        /// logged.
        /// </summary>
        public Result ImportarHorarios(DateTime data)
        {
            if (!CanComunicate) return GetLigacaoClientesErrorAndLog();
            try
            {
                _tarefaSincronizacaoHorarios = IntegracaoSincronizacaoHelper.BeginTaskExecutions("InovarSincronizacaoHorarios", _configHelper.Config.IsSyncManual);

                Message(_tarefaSincronizacaoHorarios, "A iniciar sincronização de horários");
                var tuple = GetTurmas();
                if (!tuple.Ok) return tuple.ToResult();

                var turmas = tuple.Result.Turmas;
                int i = 0;

                var turmasToSync = GetTurmasAfterExcecoes(turmas);
                if (turmasToSync == null || !turmasToSync.Any()) Message(_tarefaSincronizacaoHorarios, "Não existem horários para sincronizar");
                else Message(_tarefaSincronizacaoHorarios, $"A sincronizar horários para {turmasToSync.Count()} turma(s)");

                // a importar os horarios por turma para poder usar a funçao GetUtilizadoresByExternalId
                var syncHorariosHelper = new SincronizarInovarHorariosHelper();

                foreach (var turma in turmasToSync)
                {
                    Message(_tarefaSincronizacaoHorarios, "A importar horarios da turma " + turma.Ano + "-" + turma.Nome);

                    var tuple2 = GetHorariosPorTurma(turma.ExternalID, data);
                    if (!tuple2.Ok) return tuple2.ToResult();

                    var horarios = tuple2.Result.Horarios ?? new List<InovarHorarioUtilizador>();

                    if (!horarios.Any()) Message(_tarefaSincronizacaoHorarios, "Não existem horários associados à turma " + turma.Ano + "-" + turma.Nome);
                    syncHorariosHelper.AddRangeToCache(horarios);

                    foreach (var una in horarios)
                    {
                        var userSige = syncHorariosHelper.TryGetUtilizadorSige(una.UtilizadorExternalID);
                        if (userSige == null) Error(_tarefaSincronizacaoHorarios, "Erro ao importar o horário do aluno " + una.UtilizadorExternalID + ": utilizador não encontrado");
                        else
                        {
                            var result2 = SincronizarInovarService.GravarHorario(una, userSige, _configHelper.Config.HorariosAtividades, _configHelper.Config.HorariosApoios, syncHorariosHelper);
                            if (!result2.Ok)
                            {
                                Error(_tarefaSincronizacaoHorarios, "Erro ao importar o horário do aluno " + userSige?.Processo + " " + userSige?.NomeCompleto + ": " + result2.Message);
                            }
                        }
                    }

                    i++;
                    // Integer progress based on the count of the full class list returned by the
                    // API.
                    Progress((100 * i) / turmas.Count());
                }
            }
            catch (Exception ex)
            {
                Error(_tarefaSincronizacaoHorarios, "Erro ao importar horarios" + ex.ToString());
                IntegracaoSincronizacaoHelper.EndTaskExecutions(_tarefaSincronizacaoHorarios, false, ex.Message);
                return Result.Error(ex.Message);
            }
            Message(_tarefaSincronizacaoHorarios, "Sincronização de horarios terminada");
            IntegracaoSincronizacaoHelper.EndTaskExecutions(_tarefaSincronizacaoHorarios, true);
            _configHelper.Config.UpdateDataSincronizacaoHorarios(_tarefaSincronizacaoHorarios.Data);
            return Result.NewOk();
        }

        /// <summary>
        /// Imports schedules for one known local user. Every row is saved against that user, with
        /// no lookup by external ID. Progress jumps straight to 100 after the loop.
        /// </summary>
        public Result ImportarHorarios(DateTime data, DOUtilizador utilizador)
        {
            if (!CanComunicate) return GetLigacaoClientesErrorAndLog();
            try
            {
                _tarefaSincronizacaoHorarios = IntegracaoSincronizacaoHelper.BeginTaskExecutions("InovarSincronizacaoHorarios", _configHelper.Config.IsSyncManual);
                Message(_tarefaSincronizacaoHorarios, "A importar horarios do utilizador " + utilizador.NomeCompleto);

                // Uses the date-filtered endpoint when Diferencial is set. Otherwise it fetches
                // the full schedule for the date.
                var tuple2 = GetHorariosPorUtilizador(utilizador.ExternalID, data);
                if (!tuple2.Ok) return tuple2.ToResult();
                var horarios = tuple2.Result.Horarios ?? new List<InovarHorarioUtilizador>();
                if (!horarios.Any()) Message(_tarefaSincronizacaoHorarios, "Não existem horários para importar do utilizador " + utilizador.NomeCompleto);

                var syncHorariosHelper = new SincronizarInovarHorariosHelper();
                // The second argument changes how the cache is filled. The rows are still cached
                // because GravarHorario receives the helper.
                syncHorariosHelper.AddRangeToCache(horarios, false);
                foreach (var una in horarios)
                {
                    var result2 = SincronizarInovarService.GravarHorario(una, utilizador, _configHelper.Config.HorariosAtividades, _configHelper.Config.HorariosApoios, syncHorariosHelper);
                    if (!result2.Ok)
                    {
                        Error(_tarefaSincronizacaoHorarios, $"Erro ao importar o aluno " + utilizador.Processo + " " + utilizador.NomeCompleto + ": " + result2.Message);
                    }
                }

                Progress(100);
            }
            catch (Exception ex)
            {
                Error(_tarefaSincronizacaoHorarios, "Erro ao importar horarios" + ex.ToString());
                IntegracaoSincronizacaoHelper.EndTaskExecutions(_tarefaSincronizacaoHorarios, false, ex.Message);
                return Result.Error(ex.Message);
            }
            Message(_tarefaSincronizacaoHorarios, "Sincronização de horarios terminada");
            IntegracaoSincronizacaoHelper.EndTaskExecutions(_tarefaSincronizacaoHorarios, true);
            _configHelper.Config.UpdateDataSincronizacaoHorarios(_tarefaSincronizacaoHorarios.Data);
            return Result.NewOk();
        }



        #endregion

        #region IMPORTACOES PARA UMA TURMA OU UM UTILIZADOR



        /// <summary>
        /// Imports the students of one local class. It follows the same steps as the bulk import,
        /// but uses the class's own refEstablecimento instead of an establishment mapping and
        /// applies no exceptions. Progress advances per escalão group, not per class.
        /// </summary>
        public Result ImportarAlunos(DOTurma turma)
        {
            if (!CanComunicate) return GetLigacaoClientesErrorAndLog();
            try
            {
                _tarefaSincronizacaoAlunos = IntegracaoSincronizacaoHelper.BeginTaskExecutions("InovarSincronizacaoAlunos", _configHelper.Config.IsSyncManual);
                var utilizadorGrupo = DOUtilizadorGrupo.GetFirstByTipo(UtilizadorGrupoTipos.Aluno);

                SincronizarInovarService.LoadEstabelecimentos();
                int i = 0;

                ShowMessage("A importar alunos da turma " + turma.Ano + "-" + turma.Nome);



                // As with schedules, the local class ID goes through the Inovar-prefix helper
                // before it is sent to the API.
                var externalIDSige = SincronizarInovarTurmasHelper.TryGetExternalIDWithPrefixInovar(turma);
                var tuple = GetAlunosPorTurma(externalIDSige);
                if (!tuple.Ok) return tuple.ToResult();

                var users = tuple.Result.Utilizadores ?? new List<InovarUtilizador>();

                Message(_tarefaSincronizacaoAlunos, "A importar alunos da turma " + turma.Ano + "-" + turma.Nome);


                // Grouping by EscalaoAse means a class with two escalão codes yields two groups
                // and two progress steps.
                var escaloes = (from o in users
                                group o by o.EscalaoAse into grp
                                select grp).ToList();
                if (escaloes == null || !escaloes.Any()) Message(_tarefaSincronizacaoAlunos, "Não existem alunos para importar da turma " + turma.Ano + "-" + turma.Nome);
                else Message(_tarefaSincronizacaoAlunos, $"A importar {escaloes.Count} aluno(s) da turma {turma.Ano}-{turma.Nome}");

                foreach (var escalaoAux in escaloes)
                {

                    var icodEscalao = escalaoAux.First().EscalaoAse;
                    long? idEscalao = null;
                    if (_configHelper.Config.Escaloes && !string.IsNullOrWhiteSpace(icodEscalao))
                    {
                        idEscalao = _configHelper.GetIdEscalao(icodEscalao);
                        // As in the bulk import, a missing escalão is logged while the group is
                        // still saved with the ID as returned.
                        if (!idEscalao.HasValue || !DOEscaloes.ExisteEscalao(idEscalao.Value))
                        {
                            Error(_tarefaSincronizacaoAlunos, "Não existe correspondência para o escalão " + icodEscalao);
                        }
                    }

                    if (escalaoAux == null || !escalaoAux.Any()) Message(_tarefaSincronizacaoAlunos, "Não existem alunos para importar do escalão " + icodEscalao);
                    else Message(_tarefaSincronizacaoAlunos, $"A importar {escalaoAux.Count()} aluno(s) do escalão {icodEscalao}");

                    var utilizadoresSige = new List<DOUtilizador>();
                    foreach (var una in escalaoAux.ToList())
                    {
                        // The establishment comes from the local class record, and no class
                        // external ID is passed, unlike the bulk path.
                        var result2 = SincronizarInovarService.GravarUtilizador(una, null, _idAnoLetivoAtivo, turma.refEstablecimento, idEscalao, utilizadorGrupo, _configHelper.Config.AutorizacoesSaida, _configHelper);
                        if (!result2.Ok) Error(_tarefaSincronizacaoAlunos, $"Erro ao importar o aluno {una.Processo} {una.NomeCompleto}: {result2.Message}");
                        else
                        {
                            utilizadoresSige.Add(result2.Value);
                            LogMessage(_tarefaSincronizacaoAlunos, $"Importação terminada para o aluno {una.Processo} {una.NomeCompleto}");
                        }
                    }

                    if (_configHelper.Config.AlunosFotos) GravarFotos(utilizadoresSige);

                    i++;
                    // Integer progress per group: with 2 escalão groups it reports 50, then 100.
                    Progress((100 * i) / escaloes.Count());
                }
            }
            catch (Exception ex)
            {
                Error(_tarefaSincronizacaoAlunos, "Erro ao importar alunos" + ex.ToString());
                IntegracaoSincronizacaoHelper.EndTaskExecutions(_tarefaSincronizacaoAlunos, false, ex.Message);
                return Result.Error(ex.Message);
            }

            Message(_tarefaSincronizacaoAlunos, "Sincronização de alunos terminada");
            IntegracaoSincronizacaoHelper.EndTaskExecutions(_tarefaSincronizacaoAlunos, true);
            _configHelper.Config.UpdateDataSincronizacaoAlunos(_tarefaSincronizacaoAlunos.Data);
            return Result.NewOk();
        }



        #endregion

        #region FOTOS

        /// <summary>
        /// For each user with an Inovar type, fetches the photo. An empty or null photo deletes the
        /// user's existing image record. Otherwise it creates or overwrites the image and points
        /// the user's refImagem at it. Any exception stops the remaining users and is logged
        /// against the student task field.
        /// </summary>
        public void GravarFotos(List<DOUtilizador> utilizadores)
        {

            try
            {
                foreach (var utilizadorSIGE in utilizadores)
                {
                    // Users whose local type has no Inovar equivalent are skipped without an API
                    // call.
                    var tipo = SincronizarInovarService.TipoUtilizadorSigeParaTipoInovar(utilizadorSIGE.Tipo.GetValueOrDefault());
                    if (tipo.HasValue)
                    {


                        var foto = client.GetFotoUtilizador(utilizadorSIGE.ExternalID, tipo.Value);
                        if (foto == null || foto.Length == 0)
                        {
                            if (utilizadorSIGE.Imagem != null) App.DB2.Delete(utilizadorSIGE.Imagem);
                            continue;
                        }

                        if (utilizadorSIGE.Imagem == null) utilizadorSIGE.Imagem = new DOImagem();
                        // The raw bytes from the API are turned into an image with
                        // IOUtils.GetImage before they are saved.
                        utilizadorSIGE.Imagem.Foto = QuabeLor.Core.Utils.IOUtils.GetImage(foto);
                        var result = App.DB2.Save(utilizadorSIGE.Imagem);
                        // refImagem is updated only when the image save reports Ok, so a failed
                        // save leaves the user's reference unchanged.
                        if (result.Ok)
                            App.DB2.UpdateProperties<DOUtilizador>(new
                            {
                                refImagem = utilizadorSIGE.Imagem.ID
                            }, utilizadorSIGE.ID);
                    }

                }

            }
            catch (Exception ex)
            {
                Error(_tarefaSincronizacaoAlunos, $"Erro ao importar fotos:" + ex.ToString());
            }
        }
    
        #endregion

        #endregion

        #region Métodos privados API's

        private InovarResult<InovarResponseUtilizadores> GetAluno(string externalID)
        {
            // Students are queried by the academic year only. The civil year is used only for
            // teachers and staff.
            return client.GetAluno(this.anoLectivo, externalID);
        }

        private InovarResult<InovarResponseUtilizadores> GetFuncionarioOuProfessor(string externalID, string tipoUtilizador)
        {
            // Sends the type letter chosen by ImportarFuncionarioOuProfessor ("F" or "P") together
            // with both the academic and the civil year.
            return client.GetFuncionarioOuProfessor(externalID, tipoUtilizador, this.anoLectivo, this._anoCivil);
        }
        public InovarResult<InovarResponseUtilizadores> GetAlunosPorTurma(string externalIDTurma)
        {

            if (Diferencial)
            {
                // The date-filtered form sends DataUltimaSincronizacao, or the default DateTime
                // when it is null.
                return client.GetAlunosPorTurmaByDate(externalIDTurma, this.anoLectivo, DataUltimaSincronizacao.GetValueOrDefault());
            }
            else
                return client.GetAlunosPorTurma(externalIDTurma, this.anoLectivo);

        }

        public InovarResult<InovarResponseUtilizadores> GetDocentesEFuncionarios()
        {
            if (Diferencial)
            {
                return client.GetDocentesEFuncionariosByDate(this.anoLectivo, this._anoCivil, DataUltimaSincronizacao.GetValueOrDefault());

            }
            else
                return client.GetDocentesEFuncionarios(this.anoLectivo, this._anoCivil);
        }

        /// <summary>
        /// No date-filtered branch here: class schedules are always fetched in full for the date,
        /// filtered only by the config's activity and support flags.
        /// </summary>
        public InovarResult<InovarResponseHorario> GetHorariosPorTurma(string externalIDTurma, DateTime data)
        {
            return client.GetHorariosPorTurma(this.anoLectivo, externalIDTurma, data, _configHelper.Config.HorariosAtividades, _configHelper.Config.HorariosApoios);
        }
        private InovarResult<InovarResponseHorario> GetHorariosPorUtilizador(string externalIDUtilizador, DateTime data)
        {
            if (Diferencial)
            {
                return client.GetHorariosPorUtilizadorByDate(this.anoLectivo, externalIDUtilizador, data, DataUltimaSincronizacao.GetValueOrDefault(), _configHelper.Config.HorariosAtividades, _configHelper.Config.HorariosApoios);
            }
            else
                return client.GetHorariosPorUtilizador(this.anoLectivo, externalIDUtilizador, data, _configHelper.Config.HorariosAtividades, _configHelper.Config.HorariosApoios);

        }

        /// <summary>
        /// The class list for the year is the source for both bulk student and bulk schedule syncs,
        /// before exceptions are applied.
        /// </summary>
        public InovarResult<InovarResponseTurmas> GetTurmas()
        {
            return client.GetTurmas(this.anoLectivo);
        }

        public InovarResult<InovarResponseEscaloes> GetEscaloes()
        {
            return client.GetEscaloes(this.anoLectivo);
        }

        #endregion

        #region Finalização

        public void Dispose()
        {
            // Only the configuring constructor creates a client, so this check is needed for
            // instances made with the parameterless constructor.
            if (client != null)
                client.Dispose();
        }

        /// <summary>
        /// Returned by every import method when CanComunicate is false. The error is logged with no
        /// task execution, because the check runs before any task is opened.
        /// </summary>
        public Result GetLigacaoClientesErrorAndLog()
        {
            var err = $"Esta interligação não está ativada. Para o fazer deve contactar o apoio técnico.";
            Error(null, err);
            return Result.Error(err);
        }

        public bool TryCheckLigacaoClientes()
        {
            // Reports false when there is no client instead of throwing.
            return client?.TryCheckLigacaoClientes() ?? false;
        }
        #endregion
    }
}
