/*
 * Imports students from the E360 web services into the local user data for the active school year,
 * one establishment at a time. The constructor loads shared reference lists and the school data,
 * then builds two web service clients from configuration parameters. Importacao and SyncData both
 * list the student codes of each establishment with the listing service and ask the details
 * service for each student. Depending on the mode, they save the full user with parents, access
 * rules, classes and timetable, or update only the timetables or access rules of students who
 * already exist. The lookup helpers find regimes, cycles, years and disciplines in the cached
 * lists and create, save and append any missing ones, so later students in the same run reuse
 * them.
 */
using IntegracoesDeDados.E360ListStudent;
using IntegracoesDeDados.E360StudentDetails;
using IntegracoesDeDados.Logica.IntegracaoSincronizacao;
using MicroIO.Core.Types;
using MicroIO.Core.Utils;
using MicroIO.Pages;
using NLog;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using SIGE.Business.Logica.Utilizadores;
using SIGE.Business.Types;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using MicroIO.Core.Extensions;
using System.Security.Authentication;

using System.Security.Cryptography;

namespace IntegracoesDeDados.Logica.E360
{
    public class UtilizadorE360Service
    {
        /// <summary>
        /// NLog logger for this class; LogMessage writes every Importacao message here at Debug
        /// level, whether or not a task record exists.
        /// </summary>
        Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Selects what Importacao does for each student and which scheduled task record receives
        /// its log lines.
        /// </summary>
        public enum TipoImportacao
        {
            Utilizadores,
            Horarios,
            RegrasAcesso
        }

        const SslProtocols _Tls12 = SslProtocols.Tls12;
        const SecurityProtocolType Tls12 = SecurityProtocolType.Tls12;

        /// <summary>
        /// Execution records of the scheduled tasks, one per import type. Only Importacao sets
        /// them, and only when scheduledTask is true; otherwise they stay null and LogMessage skips
        /// the task log.
        /// </summary>
        private DOScheduleTaskExecutions _tarefaSincronizacaoUtilizadores;
        private DOScheduleTaskExecutions _tarefaSincronizacaoHorarios;
        private DOScheduleTaskExecutions _tarefaSincronizacaoRegrasAcesso;

        /// <summary>
        /// Static caches shared by every instance and reloaded by each constructor call. The lookup
        /// helpers append the records they create, so a name seen again later in the same run
        /// resolves to the same row.
        /// </summary>
        private static List<DORegimeEnsino> _regimesList { get; set; }
        private static List<DOTurmaCiclo> _clicosList { get; set; }
        private static List<DOAno> _anosList { get; set; }
        private static List<DOTurma> _turmasList { get; set; }
        private static List<DOEstablecimento> _establecimentosList { get; set; }
        /// <summary>
        /// Loaded only when a run includes timetables (Importacao with Horarios, SyncData with
        /// importHorario); GetDisciplina searches and extends it.
        /// </summary>
        private static List<DODisciplina> _disciplinasList { get; set; }
        /// <summary>
        /// Numeric form of the school's CodigoEscolar, sent as CodigoAgrupamento to both services;
        /// it is 0 when that code is not numeric.
        /// </summary>
        private static long _codigoAgrupamento { get; set; }
        private static DOAnoLectivo _anoLetivo { get; set; }
        private static DOEscola _dadosEscola { get; set; }

        /// <summary>
        /// Clients for the listing and details services, both created in InitConfiguration with the
        /// same credentials and header.
        /// </summary>
        private E360ListStudent _codigosAlunosService { get; set; }
        private E360StudentDetails _dadosAlunoService { get; set; }
        /// <summary>
        /// Null when the parameterless constructor is used, so every use in SyncData goes through
        /// the null-conditional operator.
        /// </summary>
        private ProgressReporter _progress { get; set; }

        /// <summary>
        /// Creates an instance that reports no progress; suitable for Importacao, which logs
        /// instead.
        /// </summary>
        public UtilizadorE360Service() : this(null)
        {
        }

        /// <summary>
        /// The database reads happen before InitConfiguration because it needs _dadosEscola to
        /// compute the group code.
        /// </summary>
        public UtilizadorE360Service(ProgressReporter progress)
        {
            _regimesList = DORegimeEnsino.GetAll().ToList();
            _clicosList = App.DB2.Query<DOTurmaCiclo>().ToList();
            _anosList = App.DB2.Query<DOAno>().ToList();
            // Only active classes are cached, so ImportTurmas matches against, and adds to, active
            // classes only.
            _turmasList = DOTurma.GetTurmasActivas().ToList();
            _establecimentosList = DOEstablecimento.GetAll();
            // The active year's Nome is sent as AnoLetivo to both services, and its ID stamps year
            // records, class links, new classes and timetables.
            _anoLetivo = DOAnoLectivo.GetAnoLectivoActivo();
            _dadosEscola = DOEscola.Get();
            _progress = progress;
            
            InitConfiguration();
        }

        void InitConfiguration()
        {
            // This setting is process-wide, so it applies to every connection made through
            // ServicePointManager in the process, not only to these two clients.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // Credentials and URL are read from configuration each time an instance is built, so
            // changed parameters take effect on the next instance.
            CredentialsE360 credentials = GetE360Credentials();
            // Both clients append a fixed path to the configured base URL. With base URL B, this
            // client calls B + "/listStudentCodes"; when the URL parameter is missing, C# string
            // concatenation yields just "/listStudentCodes".
            _codigosAlunosService = new E360ListStudent()
            {
                Url = credentials.Url + "/listStudentCodes",
                Credentials = new NetworkCredential(credentials.UserName, credentials.Password),
                PreAuthenticate = true,
                InputHeader = new IntegracoesDeDados.E360ListStudent.HeaderMessage()
                {
                    profile = credentials.Perfil,
                    username = credentials.UserName
                }
            };

            // Same credentials and header as the listing client; only the path suffix differs.
            _dadosAlunoService = new E360StudentDetails()
            {
                Url = credentials.Url + "/studentDetails",
                Credentials = new NetworkCredential(credentials.UserName, credentials.Password),
                PreAuthenticate = true,
                InputHeader = new IntegracoesDeDados.E360StudentDetails.HeaderMessage()
                {
                    profile = credentials.Perfil,
                    username = credentials.UserName
                }
            };

            long codigoEscola;
            // A missing or non-numeric CodigoEscolar makes TryParse fail and leaves 0, which is
            // then sent as the group code.
            long.TryParse(_dadosEscola.CodigoEscolar, out codigoEscola);
            _codigoAgrupamento = codigoEscola;
        }

        /// <summary>
        /// Writes the message to the task record of the given type when that task was started, and
        /// always to NLog.
        /// </summary>
        private void LogMessage(TipoImportacao tipo, string mensagem)
        {
            switch (tipo)
            {
                case TipoImportacao.Utilizadores:
                    if (_tarefaSincronizacaoUtilizadores != null)
                    {
                        IntegracaoSincronizacaoHelper.SaveScheduleLog(_tarefaSincronizacaoUtilizadores, mensagem, ScheduleLogTipo.Debug);
                    }
                    break;
                case TipoImportacao.Horarios:
                    if (_tarefaSincronizacaoHorarios != null)
                    {
                        IntegracaoSincronizacaoHelper.SaveScheduleLog(_tarefaSincronizacaoHorarios, mensagem, ScheduleLogTipo.Debug);
                    }
                    break;
                case TipoImportacao.RegrasAcesso:
                    if (_tarefaSincronizacaoRegrasAcesso != null)
                    {
                        IntegracaoSincronizacaoHelper.SaveScheduleLog(_tarefaSincronizacaoRegrasAcesso, mensagem, ScheduleLogTipo.Debug);
                    }
                    break;
                default:
                    break;
            }

            // Runs for every type, including when no task record exists.
            Log.Debug(mensagem);
        }

        /// <summary>
        /// Runs one import mode over all establishments. Per-student failures are logged and
        /// skipped. An exception outside the per-student try returns Error and, for scheduled runs,
        /// closes the task as failed. Otherwise it returns Ok, even when every establishment or
        /// student was skipped.
        /// </summary>
        public Result Importacao(TipoImportacao tipo, bool scheduledTask = false)
        {
            try
            {
                // First group of type Aluno; it is passed to GravarUtilizador and is the fallback
                // escalão in ImportarRegrasAcesso, where a null group leaves refEscalao null.
                DOUtilizadorGrupo utilizadorGrupo = DOUtilizadorGrupo.GetFirstByTipo(UtilizadorGrupoTipos.Aluno);

                // Starts the task execution record for this type. Inside this branch, the second
                // argument !scheduledTask always evaluates to false.
                if (scheduledTask)
                {
                    switch (tipo)
                    {
                        case TipoImportacao.Utilizadores:
                            _tarefaSincronizacaoUtilizadores = IntegracaoSincronizacaoHelper.BeginTaskExecutions("E360SincronizacaoUtilizadores", !scheduledTask);
                            break;
                        case TipoImportacao.Horarios:
                            _tarefaSincronizacaoHorarios = IntegracaoSincronizacaoHelper.BeginTaskExecutions("E360SincronizacaoHorarios", !scheduledTask);
                            break;
                        case TipoImportacao.RegrasAcesso:
                            _tarefaSincronizacaoRegrasAcesso = IntegracaoSincronizacaoHelper.BeginTaskExecutions("E360SincronizacaoRegrasAcesso", !scheduledTask);
                            break;
                    }
                }

                // Only timetable imports call GetDisciplina here; the Utilizadores mode calls
                // GravarUtilizador with importHorario false, so it does not need this list.
                if (tipo == TipoImportacao.Horarios)
                    _disciplinasList = App.DB2.Query<DODisciplina>().ToList();

                foreach (var estabelecimento in _establecimentosList)
                {
                    // The MISI code is the CodigoEscola filter of the listing query, so an
                    // establishment without one cannot be queried and is skipped.
                    if (estabelecimento.IDMISI == null || estabelecimento.IDMISI.Value == 0)
                    {
                        LogMessage(tipo, "Importação E360 | ERRO - Estabelecimento sem MISI: " + estabelecimento.Nome);
                        continue;
                    }

                    // CodigoEscolaSpecified must be true for the XML serializer to send the
                    // value-type CodigoEscola field at all.
                    var query = new ListarCodigosAlunosDadosPesquisa
                    {
                        AnoLetivo = _anoLetivo.Nome,
                        CodigoAgrupamento = _codigoAgrupamento,
                        CodigoEscolaSpecified = true,
                        CodigoEscola = (int)estabelecimento.IDMISI.Value
                    };

                    // Call the listStudentsCodes web service
                    var listStudentCodesResult = _codigosAlunosService.ListarCodigosAlunos(new ListarCodigosAlunos { Item = query });

                    // Each of these three checks skips only the current establishment and moves on
                    // to the next one.
                    if (listStudentCodesResult == null)
                    {
                        LogMessage(tipo, "Importação E360 | Erro na pesquisa E360: resposta null");
                        continue;
                    }
                    if (listStudentCodesResult.ResultadoOperacao == null)
                    {
                        LogMessage(tipo, "Importação E360 | Erro na pesquisa E360: resultado da operação null");
                        continue;
                    }
                    // Only the exact status "Sucesso" counts as success; the error line names the
                    // school from _dadosEscola together with the service's MensagemErro.
                    if (listStudentCodesResult.ResultadoOperacao.EstadoOperacao != "Sucesso")
                    {
                        LogMessage(tipo, "Importação E360 | Erro ao importar: " + _dadosEscola.Nome + " > " + listStudentCodesResult.ResultadoOperacao.MensagemErro);
                        continue;
                    }

                    // A listing that succeeds with no NumerosUnicosAlunos counts as no students.
                    var aInserir = listStudentCodesResult.NumerosUnicosAlunos?.Length ?? 0;

                    LogMessage(tipo, string.Format("Importação E360 | Importar {0} alunos para o estabelecimento  {1}", aInserir, estabelecimento.Nome));

                    // An empty array makes the loop a no-op, so an establishment with no students
                    // only produces the count line above.
                    foreach (var numeroUnico in listStudentCodesResult.NumerosUnicosAlunos ?? new string[0])
                    {
                        // Any exception while handling one student, including one thrown by the
                        // details call or by a callee, is logged, and the loop moves on to the
                        // next student.
                        try
                        {
                            // Call the details web service for this student
                            var studentDetailResult = _dadosAlunoService.DetalheDadosAluno(new DetalheDadosAluno { NumeroUnicoAluno = numeroUnico, AnoLetivo = _anoLetivo.Nome, CodigoAgrupamento = _codigoAgrupamento });
                            // Any status other than "Sucesso" skips the student without touching
                            // local data.
                            if (studentDetailResult.ResultadoOperacao.EstadoOperacao != "Sucesso")
                            {
                                LogMessage(tipo, "Importação E360 | ERRO - Sem detalhes do aluno: " + numeroUnico);
                                continue;
                            }

                            var dadosPessoais = studentDetailResult.DadosAluno.DadosPessoais;
                            if (dadosPessoais == null)
                            {
                                LogMessage(tipo, "Importação E360 | ERRO - Sem dados pessoais: " + numeroUnico);
                                continue;
                            }

                            // The continue statements inside this switch apply to the enclosing
                            // foreach and skip to the next student.
                            switch (tipo)
                            {
                                case TipoImportacao.Utilizadores:
                                    // Saves the user, parents, year record and classes but not the
                                    // timetable. importRegrasAcesso is false, so exit
                                    // authorisations are not written, although establishment and
                                    // escalão still are.
                                    var res = GravarUtilizador(dadosPessoais, studentDetailResult, estabelecimento, null, utilizadorGrupo, false, false);
                                    if (!res.Ok)
                                        LogMessage(tipo, "Importação E360 | Erro ao importar o aluno " + numeroUnico + " - " + dadosPessoais.Nome);
                                    break;
                                case TipoImportacao.Horarios:
                                    // Horarios mode updates only users already linked by E360ID;
                                    // unlike GravarUtilizador, it does not fall back to Codigo,
                                    // NIF or process number.
                                    var utilizadorSigeHorarios = DOUtilizador.GetByE360ID(dadosPessoais.NumeroUnicoAluno);
                                    if (utilizadorSigeHorarios == null)
                                    {
                                        LogMessage(tipo, "Importação E360 | Erro ao importar horário - o aluno " + numeroUnico + " - " + dadosPessoais.Nome + " não existe no sige");
                                        continue;
                                    }
                                    ImportHorarios(studentDetailResult, utilizadorSigeHorarios);
                                    break;
                                case TipoImportacao.RegrasAcesso:
                                    // Same E360ID-only lookup as the Horarios case; students not
                                    // yet imported are logged and skipped.
                                    var utilizadorSige = DOUtilizador.GetByE360ID(dadosPessoais.NumeroUnicoAluno);
                                    if (utilizadorSige == null)
                                    {
                                        LogMessage(tipo, "Importação E360 | Erro ao importar regras de acesso - o aluno " + numeroUnico + " - " + dadosPessoais.Nome + " não existe no sige");
                                        continue;
                                    }
                                    // Passes true so that the exit authorisations from E360 are
                                    // applied as well.
                                    var regras = ImportarRegrasAcesso(dadosPessoais, estabelecimento, utilizadorGrupo, utilizadorSige, true);
                                    if (!regras.Ok)
                                        LogMessage(tipo, "Importação E360 | Erro ao importar regras de acesso do aluno " + numeroUnico + " - " + dadosPessoais.Nome);
                                    break;
                                default:
                                    break;
                            }

                        }
                        catch (Exception ex)
                        {
                            // Only the exception message is logged; the run continues with the
                            // next student.
                            LogMessage(tipo, "Importação E360 | Exception: " + ex.Message);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Reached mainly by failures outside the per-student try, such as the listing call
                // or a null establishment list; the whole run stops here.
                LogMessage(tipo, "Importação E360 | Exception: " + ex.Message);
                if (scheduledTask)
                    EndTaskExecution(tipo, false, ex.Message);
                return Result.Error(ex.Message);
            }

            // A scheduled run is closed as successful even when individual students failed,
            // because those failures were caught per student.
            if (scheduledTask)
                EndTaskExecution(tipo, true);

            return Result.NewOk();
        }

        /// <summary>
        /// Closes the task record of the given type with the outcome and message; it expects
        /// Importacao to have started that record, which happens only for scheduled runs.
        /// </summary>
        void EndTaskExecution(TipoImportacao tipo, bool success, string exception = "")
        {
            switch (tipo)
            {
                case TipoImportacao.Utilizadores:
                    IntegracaoSincronizacaoHelper.EndTaskExecutions(_tarefaSincronizacaoUtilizadores, success, exception);
                    break;
                case TipoImportacao.Horarios:
                    IntegracaoSincronizacaoHelper.EndTaskExecutions(_tarefaSincronizacaoHorarios, success, exception);
                    break;
                case TipoImportacao.RegrasAcesso:
                    IntegracaoSincronizacaoHelper.EndTaskExecutions(_tarefaSincronizacaoRegrasAcesso, success, exception);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Loads or creates the user's record for the active year, optionally applies exit
        /// authorisations, and always sets the establishment, UsaHorarioTurma and escalão before
        /// saving. It always returns Ok; the save result is not inspected.
        /// </summary>
        Result ImportarRegrasAcesso(DadosPessoaisAluno dadosPessoais, DOEstablecimento estabelecimento, DOUtilizadorGrupo utilizadorGrupo, DOUtilizador utilizadorSige, bool importRegrasAcesso)
        {
            // The record is looked up by the user's ID and the active year's ID; when it is
            // missing, a new one linked to both is built and saved below.
            var utilizadorAnoLetivo = DOUtilizadorAnoLectivo.GetByAnoLectivo(utilizadorSige.ID, _anoLetivo.ID);
            if (utilizadorAnoLetivo == null)
            {
                utilizadorAnoLetivo = new DOUtilizadorAnoLectivo
                {
                    refAnoLectivo = _anoLetivo.ID,
                    refUtilizador = utilizadorSige.ID
                };
            }

            // Regras de acesso
            if (importRegrasAcesso)
            {
                if (utilizadorAnoLetivo != null)
                {
                    utilizadorAnoLetivo.UsaAcessoEscolar = true;

                    // When AutorizacoesSaida is absent, the three flags keep their stored values,
                    // while UsaAcessoEscolar is still set to true.
                    if (dadosPessoais.AutorizacoesSaida != null)
                    {
                        // Each flag is true only for the exact string "1"; any other value, null
                        // included, sets it to false.
                        utilizadorAnoLetivo.AcessoAlmoco = dadosPessoais.AutorizacoesSaida.HoraAlmoco == "1";
                        utilizadorAnoLetivo.AcessoLivre = dadosPessoais.AutorizacoesSaida.TodosTemposLetivos == "1";
                        utilizadorAnoLetivo.AcessoUltimoTempo = dadosPessoais.AutorizacoesSaida.AposUltimaAulaDia == "1";
                    }
                }
            }

            if (utilizadorAnoLetivo != null)
            {
                // A null establishment clears the establishment link rather than keeping the old
                // one.
                utilizadorAnoLetivo.refEstabelecimento = estabelecimento?.ID;
                utilizadorAnoLetivo.UsaHorarioTurma = false;

                // The escalão code starts as EscalaoASE, and a reforço overrides it. For example,
                // EscalaoASE "C" with ReforcoEscalao "REF2" gives "A", with "REF3" gives "B", and
                // with any other reforço stays "C".
                if (dadosPessoais.DadosASE != null && !String.IsNullOrEmpty(dadosPessoais.DadosASE.EscalaoASE))
                {
                    var escalao = dadosPessoais.DadosASE.EscalaoASE;
                    if (!String.IsNullOrEmpty(dadosPessoais.DadosASE.ReforcoEscalao))
                    {
                        if (dadosPessoais.DadosASE.ReforcoEscalao == "REF2")
                            escalao = "A";
                        else if (dadosPessoais.DadosASE.ReforcoEscalao == "REF3")
                            escalao = "B";
                    }
                    // Lookup order is E360ID first, then the name "Escalão " plus the code, then a
                    // new row. A row found by name gets the E360ID stamped, so the next student
                    // hits the first lookup.
                    var escalaoFromDB = DOEscaloes.GetByE360ID(escalao);
                    if (escalaoFromDB == null)
                    {
                        escalaoFromDB = DOEscaloes.GetEscalaoByName("Escalão " + escalao);
                        if (escalaoFromDB == null)
                            escalaoFromDB = new DOEscaloes();

                        escalaoFromDB.E360ID = escalao;

                        // Only a new row (ID 0) gets a name; a row found by name keeps the name it
                        // already had.
                        if (escalaoFromDB.ID == 0)
                            escalaoFromDB.Nome = "Escalão " + escalao;

                        // Saved both when new and when found by name, so that the stamped E360ID
                        // is stored.
                        App.DB2.Save(escalaoFromDB);
                    }
                    utilizadorAnoLetivo.refEscalao = escalaoFromDB.ID;
                }
                else
                {
                    // Without ASE data, the student's escalão follows the Aluno group, and is null
                    // when the group or its escalão is null.
                    utilizadorAnoLetivo.refEscalao = utilizadorGrupo?.refEscalao;
                }

                // Saved in every case, whether the record was loaded or newly created above.
                App.DB2.Save(utilizadorAnoLetivo);

            }

            return Result.NewOk();
        }

        /// <summary>
        /// Same listing and detail flow as Importacao, but every student goes through
        /// GravarUtilizador with the given flags, and messages go to the progress reporter. A
        /// cancellation raised inside the student loop ends the run through the outer catch as an
        /// Error; students saved before it stay saved.
        /// </summary>
        public Result SyncData(bool importHorario = true, bool importRegrasAcesso = true)
        {
            try
            {
                DOUtilizadorGrupo utilizadorGrupo = DOUtilizadorGrupo.GetFirstByTipo(UtilizadorGrupoTipos.Aluno);
                // Disciplines are needed only when timetables are imported, because only
                // ImportHorarios calls GetDisciplina.
                if (importHorario)
                    _disciplinasList = App.DB2.Query<DODisciplina>().ToList();

                foreach (var estabelecimento in _establecimentosList)
                {
                    if (estabelecimento.IDMISI == null || estabelecimento.IDMISI.Value == 0)
                    {
                        // Establishment-level errors are reported at a fixed position of 0 out of
                        // 100, since no student count exists yet.
                        _progress?.ReportError(0, 100, "ERRO - Estabelecimento sem MISI: " + estabelecimento.Nome);
                        continue;
                    }
                    // Criar a query para request ao webservice listStudentCodes
                    var query = new ListarCodigosAlunosDadosPesquisa
                    {
                        AnoLetivo = _anoLetivo.Nome,
                        CodigoAgrupamento = _codigoAgrupamento,
                        CodigoEscolaSpecified = true,
                        CodigoEscola = (int)estabelecimento.IDMISI.Value
                    };

                    // Chamar o webserver listStudentsCodes
                    var listStudentCodesResult = _codigosAlunosService.ListarCodigosAlunos(new ListarCodigosAlunos { Item = query });

                    if (listStudentCodesResult == null)
                    {
                        _progress?.ReportError(0, 100, "Erro na pesquisa E360: resposta null");
                        continue;
                    }
                    if (listStudentCodesResult.ResultadoOperacao == null)
                    {
                        _progress?.ReportError(0, 100, "Erro na pesquisa E360: resultado da operação null");
                        continue;
                    }
                    // Any status other than "Sucesso" reports MensagemErro with the school name
                    // and skips this establishment.
                    if (listStudentCodesResult.ResultadoOperacao.EstadoOperacao != "Sucesso")
                    {
                        _progress?.ReportError(0, 100, "Erro ao importar: " + _dadosEscola.Nome + " > " + listStudentCodesResult.ResultadoOperacao.MensagemErro);
                        continue;
                    }

                    // aInserir is the student total of this establishment; numInseridos counts the
                    // students attempted, not those saved, and restarts at 0 for each
                    // establishment.
                    var aInserir = listStudentCodesResult.NumerosUnicosAlunos?.Length ?? 0;
                    var numInseridos = 0;

                    _progress?.ShowMessage(string.Format("Importar {0} alunos para o estabelecimento  {1}", aInserir, estabelecimento.Nome));

                    foreach (var numeroUnico in listStudentCodesResult.NumerosUnicosAlunos ?? new string[0])
                    {
                        // Checked before each student, so a cancellation takes effect between
                        // students. The exception it raises ends the run through the outer catch.
                        _progress?.EnsureCancelation();
                        try
                        {
                            // Incremented before any work, so progress 3 of 10 means the third
                            // student is being processed, whatever its outcome.
                            numInseridos++;
                            _progress?.ReportProgress(numInseridos, aInserir);

                            // para cada aluno invoca o serviço de detalhes para receber os dados pessoais
                            var studentDetailResult = _dadosAlunoService.DetalheDadosAluno(new DetalheDadosAluno { NumeroUnicoAluno = numeroUnico, AnoLetivo = _anoLetivo.Nome, CodigoAgrupamento = _codigoAgrupamento });

                            // A non-success status reports the student code and moves on without
                            // saving.
                            if (studentDetailResult.ResultadoOperacao.EstadoOperacao != "Sucesso")
                            {
                                _progress?.ReportError(numInseridos, aInserir, "ERRO - Sem detalhes do aluno: " + numeroUnico);
                                continue;
                            }

                            var dadosPessoais = studentDetailResult.DadosAluno.DadosPessoais;
                            if (dadosPessoais == null)
                            {
                                _progress?.ReportError(numInseridos, aInserir, "ERRO - Sem dados pessoais: " + numeroUnico);
                                continue;
                            }

                            // Saves the user and, as the flags allow, access rules and timetable;
                            // classes are always refreshed when the save succeeds.
                            var res = GravarUtilizador(dadosPessoais, studentDetailResult, estabelecimento, null, utilizadorGrupo, importHorario, importRegrasAcesso);

                            // Failures report the message of the save result; successes show the
                            // student code and name.
                            if (!res.Ok)
                                _progress?.ReportError(numInseridos, aInserir, res.Message);
                            else
                                _progress?.ShowMessage("Importado o aluno " + numeroUnico + " - " + dadosPessoais.Nome);
                        }
                        catch (Exception ex)
                        {
                            // Reported at the current position; the loop continues with the next
                            // student.
                            _progress?.ReportError(numInseridos, aInserir, ex.Message);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike Importacao, no task record is closed here; the caller only receives the
                // message.
                return Result.Error(ex.Message);
            }

            return Result.NewOk();
        }

        /// <summary>
        /// Finds the local match by E360ID, then by Codigo, then by NIF, then by process number
        /// among Aluno users, or else uses a new user. It builds a separate object with the
        /// incoming values and hands both to UtilizadorHelper.GravarUtilizador. If that save
        /// succeeds, it refreshes the year record, classes and, optionally, the timetable.
        /// </summary>
        public Result<DOUtilizador> GravarUtilizador(DadosPessoaisAluno dadosPessoais, DetalheDadosAlunoResponse result, DOEstablecimento estabelecimento, DOUtilizadorFiliacao filiacao, DOUtilizadorGrupo utilizadorGrupo, bool importHorario = true, bool importRegrasAcesso = true)
        {
            var utilizadorSige = DOUtilizador.GetByE360ID(dadosPessoais.NumeroUnicoAluno);
            // Users saved here get Codigo equal to NumeroUnicoAluno, so this finds them even when
            // their E360ID is empty.
            if (utilizadorSige == null) // Look by identity
                utilizadorSige = DOUtilizador.GetByCodigo(dadosPessoais.NumeroUnicoAluno);

            // The NIF lookup runs only for a non-null NIF that differs from the excluded value and
            // passes Validation.ValidateNIF.
            if (utilizadorSige == null && dadosPessoais.NIF != null && dadosPessoais.NIF != "999999990" && Validation.ValidateNIF(dadosPessoais.NIF)) // Look by NIF
                utilizadorSige = DOUtilizador.GetByNIF(dadosPessoais.NIF);

            long processo;
            // A missing or non-numeric value leaves 0, which disables the process lookup. For
            // example, "1234" gives 1234 and "A12" gives 0.
            long.TryParse(dadosPessoais.NumeroProcessoInterno, out processo); // Into a long

            if (utilizadorSige == null && processo > 0)
                utilizadorSige = DOUtilizador.GetByProcessoAndTipo(processo, UtilizadorGrupoTipos.Aluno);

            if (utilizadorSige == null)
                utilizadorSige = new DOUtilizador();

            // The incoming data goes on a fresh object, and the matched record is passed alongside
            // it to the helper.
            var utilizador = new DOUtilizador()
            {
                Nome = dadosPessoais.Nome,
                Codigo = dadosPessoais.NumeroUnicoAluno,
                E360ID = dadosPessoais.NumeroUnicoAluno,
                NomeCompleto = dadosPessoais.Nome
            };

            utilizador.Nome = dadosPessoais.Nome;

            // Without a positive process number, a numeric NIF becomes the process number; for
            // example, NIF "123456789" gives Processo 123456789. A null or non-numeric NIF leaves
            // Processo unset.
            if (processo > 0)
                utilizador.Processo = processo;
            else if (utilizador.Processo == 0)
            {
                long processoNIF;
                if (long.TryParse(dadosPessoais.NIF, out processoNIF)) // if no processo uses nif which is unique
                    utilizador.Processo = processoNIF;
            }

            // Only the exact strings "M" and "F" are recognised; null, lowercase or any other
            // value gives Indefinido.
            switch (dadosPessoais.Genero)
            {
                case "M":
                    utilizador.Sexo = Sexos.Masculino;
                    break;
                case "F":
                    utilizador.Sexo = Sexos.Feminino;
                    break;
                default:
                    utilizador.Sexo = Sexos.Indefinido;
                    break;
            }

            // Address fields are set only when Morada exists; Freguesia is stored as the postal
            // designation.
            if (dadosPessoais.Morada != null)
            {
                utilizador.Morada = dadosPessoais.Morada.Endereco;
                utilizador.CodigoPostal = dadosPessoais.Morada.CodigoPostal;
                utilizador.CodigoPostalExtencao = dadosPessoais.Morada.CodigoPostalExt;
                utilizador.CodigoPostalDesignacao = dadosPessoais.Morada.Freguesia;
                utilizador.Localidade = dadosPessoais.Morada.Localidade;
            }

            // Without the Specified flag, the serializer's date holds no real value, so it is
            // copied only when the flag is set.
            if (dadosPessoais.DataNascimentoSpecified)
                utilizador.DataNascimento = dadosPessoais.DataNascimento;

            // Contact fields are copied as received, null included.
            utilizador.EmailUtilizador = dadosPessoais.Email;
            utilizador.TelCasa = dadosPessoais.Telefone;
            utilizador.Telemovel = dadosPessoais.Telemovel;

            // Stored only when it has exactly nine characters; the earlier validation applies to
            // the lookup only.
            if (dadosPessoais.NIF != null && dadosPessoais.NIF.Length == 9)
                utilizador.NContribuinte = dadosPessoais.NIF;

            if (dadosPessoais.IdentificacaoAluno != null)
            {
                utilizador.BI = dadosPessoais.IdentificacaoAluno.NumeroDocumento;
                utilizador.BIValidade = dadosPessoais.IdentificacaoAluno.DataValidade;
            }

            if (dadosPessoais.EncarregadoEducacao != null)
                utilizador.EncEducacao = dadosPessoais.EncarregadoEducacao.Nome;

            // The default canteen comes from the establishment, and is null when the establishment
            // is null.
            utilizador.refRefeitorio = estabelecimento?.refRefeitorioDefault;
            utilizador.Tipo = UtilizadorGrupoTipos.Aluno;

            // Parents come from SetAndGetFiliacao. If the helper's save fails, the method returns
            // at once and neither access rules, classes nor timetable are touched.
            var res = UtilizadorHelper.GravarUtilizador(utilizador, utilizadorSige, SetAndGetFiliacao(dadosPessoais), utilizadorGrupo);
            if (!res.Ok)
                return res;

            // Uses the matched or new record, not the saved result; ImportarRegrasAcesso always
            // returns Ok, so its result is not checked.
            ImportarRegrasAcesso(dadosPessoais, estabelecimento, utilizadorGrupo, utilizadorSige, importRegrasAcesso);

            // info da Turma e horário aluno //
            ImportTurmas(result, res.Value);

            if (importHorario)
                ImportHorarios(result, res.Value);

            return res;
        }

        /// <summary>
        /// Maps the two E360 parent entries by exact Parentesco "Mãe" or "Pai"; any other relation
        /// is ignored, and if both entries have the same relation, the second wins. It always
        /// returns an object, with empty fields when no parent matched.
        /// </summary>
        private DOUtilizadorFiliacao SetAndGetFiliacao(DadosPessoaisAluno dadosPessoais)
        {
            Filiacao mae = null;
            Filiacao pai = null;

            if (dadosPessoais.Filiacao1 != null)
            {
                if (dadosPessoais.Filiacao1.Parentesco == "Mãe")
                    mae = dadosPessoais.Filiacao1;
                else if (dadosPessoais.Filiacao1.Parentesco == "Pai")
                    pai = dadosPessoais.Filiacao1;
            }

            if (dadosPessoais.Filiacao2 != null)
            {
                if (dadosPessoais.Filiacao2.Parentesco == "Mãe")
                    mae = dadosPessoais.Filiacao2;
                else if (dadosPessoais.Filiacao2.Parentesco == "Pai")
                    pai = dadosPessoais.Filiacao2;
            }

            var filiacao = new DOUtilizadorFiliacao();

            if (pai != null)
            {
                filiacao.Pai = pai.Nome;
                if (pai.Morada != null)
                {
                    // Postal code and extension are joined with a dash, for example "1000" and
                    // "100" give "1000-100"; a null extension gives "1000-".
                    filiacao.CodigoPostalPai = pai.Morada.CodigoPostal + "-" + pai.Morada.CodigoPostalExt;
                    filiacao.LocalidadePai = pai.Morada.Localidade;
                    filiacao.MoradaPai = pai.Morada.Endereco;
                }
                filiacao.EmailPai = pai.Email;
                filiacao.NIFPai = pai.NIF;
                filiacao.TelefonePai = pai.Telefone;
                filiacao.TelemovelPai = pai.Telemovel;
            }

            if (mae != null)
            {
                filiacao.Mae = mae.Nome;
                if (mae.Morada != null)
                {
                    filiacao.CodigoPostalMae = mae.Morada.CodigoPostal + "-" + mae.Morada.CodigoPostalExt;
                    filiacao.LocalidadeMae = mae.Morada.Localidade;
                    filiacao.MoradaMae = mae.Morada.Endereco;
                }
                filiacao.EmailMae = mae.Email;
                filiacao.NIFMae = mae.NIF;
                filiacao.TelefoneMae = mae.Telefone;
                filiacao.TelemovelMae = mae.Telemovel;
            }

            return filiacao;
        }

        /// <summary>
        /// Uses the first school path whose school code matches a known establishment. It unlinks
        /// the user from the classes that are missing from that path and links classes that are new to it.
        /// If a code is not numeric, int.Parse throws.
        /// </summary>
        private void ImportTurmas(DetalheDadosAlunoResponse result, DOUtilizador ut)
        {
            // Without paths the method returns before touching anything, so existing class links
            // are kept.
            if (result.DadosAluno.PercursosEscolares == null || result.DadosAluno.PercursosEscolares.Length == 0)
                return;

            DOEstablecimento estabelecimento = null;

            Percurso percursosEscolar = null;

            foreach (var item in result.DadosAluno.PercursosEscolares)
            {
                // The loop stops at the first path whose school matches; that establishment is the
                // one used to match and create classes below, and it may differ from the
                // establishment being imported.
                estabelecimento = _establecimentosList.FirstOrDefault(o => o.IDMISI == int.Parse(item.Escola.CodigoEscola));
                if (estabelecimento != null)
                {
                    percursosEscolar = item;
                    break;
                }
            }

            // With no matching path or no classes in it, nothing is removed or added.
            if (percursosEscolar == null || percursosEscolar.Turmas == null)
                return;

            // The user's current classes; the removal below and the skip check further down both
            // compare them with the path by E360ID.
            var turmasUtilizador = DOTurma.GetTurmasByUtilizadorID(ut.UtilizadorID).ToList();


            // Removes the student from the turmas that are no longer in the student's current path
            turmasUtilizador.ForEach(t =>
            {
                // Comparison is by E360ID, so links to local classes without an E360ID are always removed.
                if (!Array.Exists(percursosEscolar.Turmas, p => { return p.IdTurma == t.E360ID; }))
                {
                    // The deletion is limited to the active year, so class links of other years
                    // stay.
                    App.DB2.Delete<DOTurmaUtilizador>("refTurma = @turma AND refUtilizador = @utilizador AND refAnoLectivo = @anoLectivo", new { turma = t.ID, utilizador = ut.ID, anoLectivo = _anoLetivo.ID });
                }
            });

            foreach (var turma in percursosEscolar.Turmas)
            {
                // Classes already linked by E360ID need no new link.
                if (turmasUtilizador.Exists(o => o.E360ID == turma.IdTurma))
                {
                    continue;
                }

                // if we find the turma from all turmas of all utilizadores we change it accordingly
                DOTurma turmaObj = null;
                // Classes with an empty IdTurma skip the E360ID match and go straight to the name
                // match.
                if (!string.IsNullOrEmpty(turma.IdTurma))
                    turmaObj = _turmasList.Find(o => o.E360ID == turma.IdTurma);


                // if not we look for the turma by name and estabelecimento and ano de escolaridade
                var ano = GetAno(percursosEscolar.AnoTipoGrau);

                if (turmaObj == null)
                    turmaObj = _turmasList.Find(p => p.Nome == turma.Nome && p.refAno == ano.ID && p.refEstablecimento == estabelecimento.ID);

                // if not we create it
                if (turmaObj == null)
                {
                    // The cycle and regime come from the path; GetCiclo and GetRegime may create
                    // and save new rows for them.
                    turmaObj = new DOTurma()
                    {
                        Nome = turma.Nome,
                        refAno = ano.ID,
                        Ano = ano.Nome,
                        refCiclo = GetCiclo(percursosEscolar.NivelEnsino, percursosEscolar.CicloTipoCurso).ID,
                        refEstablecimento = estabelecimento.ID,
                        refRegime = GetRegime(percursosEscolar.ModalidadeEnsino).ID,
                        refAnoLectivo = _anoLetivo.ID,
                        E360ID = turma.IdTurma
                    };

                    var turmaRes = App.DB2.Save(turmaObj);
                    // A failed save or a zero ID stops linking the remaining classes of this path;
                    // removals already done are kept.
                    if (!turmaRes.Ok || turmaRes.Value == 0)
                    {
                        break;
                    }

                    // Cached so that other students in the same class find it by E360ID instead of
                    // creating it again.
                    _turmasList.Add(turmaObj);
                }

                // Links the user to the class for the active year.
                App.DB2.Save(new DOTurmaUtilizador() { Turma = turmaObj, Utilizador = ut, refAnoLectivo = _anoLetivo.ID });
            }
        }

        /// <summary>
        /// Matches by exact name; a missing regime is created, saved and cached, so each distinct
        /// name is created once per cache load.
        /// </summary>
        DORegimeEnsino GetRegime(string regimeEnsino)
        {
            var result = _regimesList.Find(p => p.Nome == regimeEnsino);
            if (result == null)
            {
                // create the regime
                result = new DORegimeEnsino() { Nome = regimeEnsino };
                App.DB2.Save(result);
                _regimesList.Add(result);
            }
            return result;
        }

        /// <summary>
        /// Known levels map to fixed cycle names, for example "Básico" with "1.ºCiclo" gives "1º.
        /// Ciclo". For those, the result comes only from that name match and nothing is created.
        /// </summary>
        DOTurmaCiclo GetCiclo(string NivelEnsino, string CicloTipoCurso)
        {
            switch (NivelEnsino)
            {
                case "Pré-Escolar":
                    return _clicosList.Find(p => p.Nome == "Pré-escolar");
                case "Básico":
                    switch (CicloTipoCurso)
                    {
                        case "1.ºCiclo":
                            return _clicosList.Find(p => p.Nome == "1º. Ciclo");
                        case "2.ºCiclo":
                            return _clicosList.Find(p => p.Nome == "2º. Ciclo");
                        case "3.ºCiclo":
                            return _clicosList.Find(p => p.Nome == "3º. Ciclo");
                    }
                    break;
                case "Secundário":
                    return _clicosList.Find(p => p.Nome == "Secundário");
            }

            // Other levels, and "Básico" with an unrecognised cycle such as "CEF", match by E360ID
            // "CEF", or else a cycle named and identified "CEF" is created.
            var result = _clicosList.Find(p => p.E360ID == CicloTipoCurso);

            if (result == null)
            {
                // create the ciclo
                result = new DOTurmaCiclo() { Nome = CicloTipoCurso, E360ID = CicloTipoCurso };
                App.DB2.Save(result);
                _clicosList.Add(result);
            }
            return result;
        }

        DOAno GetAno(string AnoTipoGrau)
        {
            // A missing grade becomes "[ND]", so all students without a grade share a single year
            // row.
            AnoTipoGrau = AnoTipoGrau ?? "[ND]";
            DOAno result = _anosList.Find(p => p.Nome == AnoTipoGrau);
            if (result != null)
                return result;

            result = new DOAno() { Nome = AnoTipoGrau };
            App.DB2.Save(result);
            _anosList.Add(result);
            return result;
        }

        /// <summary>
        /// Uses the first path whose school matches a known establishment. It builds the set of
        /// expected timetable keys, deletes the user's current timetables whose key is not in it,
        /// then saves each E360 entry under its key, updating the row found by that key or creating
        /// one.
        /// </summary>
        private void ImportHorarios(DetalheDadosAlunoResponse result, DOUtilizador ut)
        {
            if (result.DadosAluno.PercursosEscolares == null || result.DadosAluno.PercursosEscolares.Length == 0)
                return;

            Percurso percursosEscolar = null;

            foreach (var item in result.DadosAluno.PercursosEscolares)
            {
                if (_establecimentosList.Exists(o => o.IDMISI == int.Parse(item.Escola.CodigoEscola)))
                {
                    percursosEscolar = item;
                    break;
                }
            }

            if (percursosEscolar == null || percursosEscolar.Turmas == null)
                return;

            // Disciplines already linked to the user; they serve only to build the key set,
            // matching by name.
            var listDicsiplinas = DODisciplina.GetDisciplinasByUtilizadorID(ut.UtilizadorID).ToList(); ;

            var horarioAluno = new List<string>();

            // Cria a lista dos Ids dos horários do aluno, para quando for importar saber se já existe ou não
            foreach (var turma in percursosEscolar.Turmas)
            {
                if (turma.HorarioAluno != null)
                {
                    foreach (var horario in turma.HorarioAluno)
                    {
                        // Entries whose discipline is not linked to the user add no key, so any
                        // stored row for that entry is not protected from the deletion below.
                        var disc = listDicsiplinas.Find(d => d.Nome == horario.Disciplina);
                        if (disc != null)
                            horarioAluno.Add(disc.ID + "|" + (int)horario.DiaSemana + "|" + horario.HoraInicio
                            + "|" + horario.HoraFim + "|" + ut.ID + "|" + turma.IdTurma);
                    }
                }
            }

            // Only the rows that GetByUtilizadorData returns for the current moment are candidates
            // for deletion; other rows of the user are left alone.
            var horarios = DOHorario.GetByUtilizadorData(ut, DateTime.Now, DateTime.Now).ToList();
            horarios.ForEach(p =>
            {
                if (!horarioAluno.Contains(p.E360ID))
                {
                    App.DB2.Delete(p);
                }
            });

            foreach (var turma in percursosEscolar.Turmas)
            {
                if (turma.HorarioAluno == null)
                {
                    continue;
                }

                foreach (var Horario in turma.HorarioAluno)
                {
                    // The E360 discipline name is passed as both E360ID and name, with a
                    // single-space sigla, so any discipline created here carries those values.
                    var Disciplina = GetDisciplina(Horario.Disciplina, Horario.Disciplina, " ");
                    if (Disciplina == null)
                    {
                        continue;
                    }

                    // Same key format as the set above, so that rows saved here survive the next
                    // run's deletion when their discipline is linked to the user by name.
                    var HorarioE360ID = Disciplina.ID + "|" + (int)Horario.DiaSemana + "|" + Horario.HoraInicio
                        + "|" + Horario.HoraFim + "|" + ut.ID + "|" + turma.IdTurma;
                    // An existing row with this key is updated in place; otherwise a new one is
                    // saved.
                    var HorarioDB = DOHorario.GetByE360ID(HorarioE360ID) ?? new DOHorario();
                    // A day value outside these cases leaves DiaDaSemana as it was.
                    switch (Horario.DiaSemana)
                    {
                        case HorarioDiaSemana.SEG:
                            HorarioDB.DiaDaSemana = DayOfWeek.Monday;
                            break;
                        case HorarioDiaSemana.TER:
                            HorarioDB.DiaDaSemana = DayOfWeek.Tuesday;
                            break;
                        case HorarioDiaSemana.QUA:
                            HorarioDB.DiaDaSemana = DayOfWeek.Wednesday;
                            break;
                        case HorarioDiaSemana.QUI:
                            HorarioDB.DiaDaSemana = DayOfWeek.Thursday;
                            break;
                        case HorarioDiaSemana.SEX:
                            HorarioDB.DiaDaSemana = DayOfWeek.Friday;
                            break;
                        case HorarioDiaSemana.SAB:
                            HorarioDB.DiaDaSemana = DayOfWeek.Saturday;
                            break;
                        case HorarioDiaSemana.DOM:
                            HorarioDB.DiaDaSemana = DayOfWeek.Sunday;
                            break;
                        default:
                            break;
                    }
                    HorarioDB.Disciplina = Disciplina;
                    // Parsing a time-only string yields today's date at that time; an unparsable
                    // value throws, and the caller's per-student catch handles it.
                    HorarioDB.Inicio = DateTime.Parse(Horario.HoraInicio);
                    HorarioDB.Fim = DateTime.Parse(Horario.HoraFim);
                    HorarioDB.refAnoLectivo = _anoLetivo.ID;
                    HorarioDB.refUtilizador = ut.ID;
                    HorarioDB.Tipo = HorarioTipos.Aula;
                    HorarioDB.E360ID = HorarioE360ID;

                    App.DB2.Save(HorarioDB);
                }
            }

        }

        /// <summary>
        /// Looks up by E360ID first, then by sigla and name, each compared after SafeSubstring with
        /// the same limits used when storing. Otherwise it creates, saves and caches a new
        /// discipline with light grey background and black text. It returns null when the save
        /// fails, and ImportHorarios then skips that entry. It needs _disciplinasList to be loaded.
        /// </summary>
        public DODisciplina GetDisciplina(string e360ID, string nome, string sigla)
        {
            DODisciplina result = null;
            // An empty or whitespace E360ID skips the first lookup and goes straight to the sigla
            // and name match.
            if (!string.IsNullOrWhiteSpace(e360ID))
            {
                result = _disciplinasList.Find(o => o.E360ID == e360ID.SafeSubstring(50));
                if (result != null)
                    return result;
            }

            // E360ID can be empty or can change between imports
            // so the unique key will be Nome and Sigla
            if (result == null)
                result = _disciplinasList.Find(o => o.Sigla == sigla.SafeSubstring(10) && o.Nome == nome.SafeSubstring(150));

            if (result != null)
                return result;

            result = new DODisciplina()
            {
                E360ID = e360ID.SafeSubstring(50),
                Nome = nome.SafeSubstring(150),
                Sigla = sigla.SafeSubstring(10),
                CorBack = Color.LightGray.ToArgb(),
                CorText = Color.Black.ToArgb()
            };
            var dispres = App.DB2.Save(result);
            // A failed save returns null and leaves the cache unchanged.
            if (!dispres.Ok)
                return null;

            _disciplinasList.Add(result);
            return result;
        }

        /// <summary>
        /// Reads the base URL parameter; it is null when the parameter is missing.
        /// </summary>
        public static string GetUrlE360()
        {
            return DOConfigParam.GetFirstByChave("UrlE360")?.Valor;
        }

        /// <summary>
        /// Missing username or password parameters become empty strings. The profile defaults to
        /// "SRV_CRT" when its parameter or value is null, while an empty value is kept as it is.
        /// </summary>
        public static CredentialsE360 GetE360Credentials()
        {
            DOConfigParam usernameParam = DOConfigParam.GetFirstByChave("UserNameE360");
            DOConfigParam passwordParam = DOConfigParam.GetFirstByChave("PasswordE360");
            DOConfigParam perfilParam = DOConfigParam.GetFirstByChave("PerfilE360");

            return new CredentialsE360
            {
                UserName = usernameParam == null ? "" : usernameParam.Valor,
                Password = passwordParam == null ? "" : passwordParam.Valor,
                Perfil = perfilParam == null || perfilParam.Valor == null ? "SRV_CRT" : perfilParam.Valor,
                Url = GetUrlE360()
            };
        }
    }
}
