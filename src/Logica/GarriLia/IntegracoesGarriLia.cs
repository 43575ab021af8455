/*
 * Imports students from a remote web service into the local database, optionally with each
 * student's timetable. ImportAlunos builds an HttpClient using the credentials in
 * App.Parametros.Integracao and downloads the student list for the configured school code. It
 * passes that list and the same client to IntegraAlunos, which creates or updates one DOUtilizador
 * per student, matched by processo. When timetables are requested, each saved student goes through
 * ImportHorario, which fetches that student's timetable and hands it to IntegraHorarios to replace
 * the stored DOHorario rows. Failures are collected as Result entries and returned instead of
 * being thrown.
 */
using SIGE.Business.Apps;
using SIGE.Business.Data;
using MicroIO.Core.Types;
using NLog;
using System;
using System.Linq;
using System.Collections.Generic;
using SIGE.Business.Enums;
using System.Net.Http;
using System.Net;
using Newtonsoft.Json;

namespace IntegracoesDeDados.Logica.GarriLia
{
    public class IntegracoesGarriLia
    {
        private NLog.Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Receives a percentage from 0 to 100 and a status message; left null, progress reports
        /// are dropped.
        /// </summary>
        public Action<int, string> OnReportProgress { get; set; }

        public void ReportProgress(int percent, string message)
        {
            if (OnReportProgress != null)
                OnReportProgress(percent, message);
        }

        /// <summary>
        /// menso responde a 10% percentagem de 100
        /// </summary>
        public int CalculaPercentagem(int currentValue, int maxValue)
        {
            // Maps a step count onto the progress bar above the 10% already reported while
            // loading. For example, currentValue 5 and maxValue 20 give 5*90/20 = 22, plus 10 =
            // 32.
            return ((Int32)((currentValue * 90d) / maxValue)) + 10;
        }

        #region AlunoGarriLia

        public List<Result> IntegraAlunos(HttpClient client, List<Models.GarriLia.Aluno> alunos, bool importarHorario, string codescola)
        {
            List<Result> erros = new List<Result>();
            int count = 0;
            if (alunos != null)
            {
                foreach (var item in alunos)
                {
                    // Progress is reported before count is incremented. For 4 students the values
                    // are 10, 32, 55 and 77, and the final 100 comes after the loop.
                    this.ReportProgress(CalculaPercentagem(count, alunos.Count), "A importar:" + item.Nome);
                    count++;

                    DOUtilizador user = null;
                    // Matching on Processo means a student already in the database is updated, not
                    // duplicated.
                    user = DOUtilizador.GetUtilizadorByProcesso(item.Processo);

                    if (user == null)
                    {
                        user = new DOUtilizador();
                        user.Processo = item.Processo;
                    }

                    user.Nome = item.Nome;
                    user.NomeCompleto = item.Nome;
                    user.NContribuinte = item.Nif;
                    // Any Genero other than exactly "m", including "M" or null, maps to Mulher.
                    user.Sexo = item.Genero == "m" ? Sexos.Homem : Sexos.Mulher;
                    user.DataNascimento = item.DataNasc;

                    // Only a user with no group is added to the first group whose tipo is -5; if
                    // no such group exists, the user is saved without one.
                    if (user.UtilizadorGruposUtilizadors.Count() == 0)
                    {
                        DOUtilizadorGrupo dougrupo = App.DB2.Query<DOUtilizadorGrupo>().Where("tipo=-5").FirstOrDefault();
                        if (dougrupo != null)
                        {
                            dougrupo.AddUtilizador(user);
                        }
                    }

                    if (!App.DB2.Save<DOUtilizador>(user).Ok)
                        erros.Add(Result.Error("Não foi possivel gravar utilizador: " + user.Nome));
                    else
                    {
                        // Timetables are imported only after the user saves, because
                        // IntegraHorarios looks the user up by processo. A null Processo is sent
                        // as 0.
                        if (importarHorario)
                        {
                            var result = ImportHorario(client, codescola, user.Processo.GetValueOrDefault());

                            // All the timetable failures for one student collapse into this single
                            // error.
                            if (result.Exists(p => !p.Ok))
                                erros.Add(Result.Error("Não foi possivel gravar horario do utilizador: " + user.Nome));

                        }
                    }
                }

                this.ReportProgress(100, "Concluído.");
            }
            else
                this.ReportProgress(100, "Sem alunos.");

            return erros;
        }

        /// <summary>
        /// Deletes every stored horario of the user before rebuilding it from the model. A missing
        /// user or a failed delete returns one error and stops before anything is written.
        /// </summary>
        public List<Result> IntegraHorarios(Models.GarriLia.HorarioUtilizador model)
        {
            List<Result> erros = new List<Result>();
            DOUtilizador user = DOUtilizador.GetUtilizadorByProcesso(model.Processo);

            if (user == null)
            {
                erros.Add(Result.Error("Utilizador inválido"));
                return erros;
            }

            if (!DOHorario.DeletreAllByUtilizador(user.ID))
            {
                erros.Add(Result.Error("Não foi possivel apagar horário de utilizador"));
                return erros;
            }

            // Disciplines are loaded once and matched by exact name. New ones are appended below,
            // so a name repeated later in the same model reuses the saved row.
            List<DODisciplina> disciplinas = App.DB2.Query<DODisciplina>().ToList();

            foreach (var c in model.Calendarios)
            {
                foreach (var h in c.Horario)
                {
                    DOHorario horario = new DOHorario();
                    horario.refUtilizador = user.ID;

                    // Casts the number straight to DayOfWeek, so 0 is Sunday and 1 is Monday.
                    horario.DiaDaSemana = (DayOfWeek)h.DiaSemana;

                    var d = disciplinas.Find(p => p.Nome == h.Disciplina);

                    if (d == null)
                    {
                        d = new DODisciplina();

                        d.Nome = h.Disciplina;

                        if (!App.DB2.Save<DODisciplina>(d).Ok)
                        {
                            erros.Add(Result.Error("Não foi possivel gravar disciplina: " + h.Disciplina));
                            // When a new discipline cannot be saved, this slot is skipped entirely
                            // and no horario is written for it.
                            continue;
                        }

                        horario.refDisciplina = d.ID;

                        disciplinas.Add(d);
                    }
                    else
                        horario.refDisciplina = d.ID;

                    // The user-discipline link is created only when none exists. A failed link
                    // save is recorded, but the horario below is still saved.
                    var us = App.DB2.Query<DOUtilizadorDisciplina>().Where("refDisciplina=@refDisciplina and refUtilizador=@refUtilizador").Parameters(new { refDisciplina = d.ID, refUtilizador = user.ID }).Count() == 0;

                    if (us)
                    {
                        DOUtilizadorDisciplina userdis = new DOUtilizadorDisciplina();
                        userdis.refDisciplina = d.ID;
                        userdis.refUtilizador = user.ID;
                        if (!App.DB2.Save<DOUtilizadorDisciplina>(userdis).Ok)
                        {
                            erros.Add(Result.Error("Não foi possivel gravar desciplina: " + h.Disciplina + " | " + h.DiaSemana + " | " + h.HoraInicio));
                        }
                    }

                    horario.Tipo = HorarioTipos.NORMAL;
                    horario.Inicio = h.HoraInicio;
                    horario.Fim = h.HoraFim;

                    if (!App.DB2.Save<DOHorario>(horario).Ok)
                    {
                        erros.Add(Result.Error("Não foi possivel gravar horário: " + h.Disciplina + " | " + h.DiaSemana + " | " + h.HoraInicio));
                    }
                }
            }

            // Clears UsaHorarioTurma and persists it with the user. If this save fails, the
            // horario rows already saved stay in place.
            user.UtilizadorAnoLetivo.UsaHorarioTurma = false;

            if (!App.DB2.Save<DOUtilizador>(user).Ok)
                erros.Add(Result.Error("Não foi possivel gravar utilizador: " + user.Nome));

            return erros;
        }

        /// <summary>
        /// Reuses the authenticated client from ImportAlunos and queries by school code and
        /// processo. TT1.Wait blocks until the continuation has assigned model, so IntegraHorarios
        /// always sees the parsed result. A failed request surfaces from Wait as an
        /// AggregateException.
        /// </summary>
        public List<Result> ImportHorario(HttpClient client, string codescola, long processo)
        {
            Models.GarriLia.HorarioUtilizador model=null;

            var TT1 = client.GetAsync(App.Parametros.Integracao.URLWebServiceGarriLia + "?Appid=Educacao&metodoid=HorarioParcialAluno&CodEscola=" + codescola + "&ProcessoAluno=" + processo).ContinueWith((taskwithresponse) =>
            {
                var r = taskwithresponse.Result;

                var r1 = r.Content.ReadAsStringAsync();
                r1.Wait();

                 model = JsonConvert.DeserializeObject<Models.GarriLia.HorarioUtilizador>(r1.Result);
            });

            TT1.Wait();

            return IntegraHorarios(model);
        }

        public List<Result> ImportAlunos(bool importarHorarios)
        {
            // obter o código da escola

            var codigo = App.Parametros.Integracao.CodigoEscola;

            ReportProgress(0, "A carregar dados");

            List<Models.GarriLia.Aluno> model=null;

            // The service user and password are attached as network credentials on the handler, so
            // every request through this client carries them.
            HttpClientHandler hch = new HttpClientHandler();
            hch.Credentials = new NetworkCredential(App.Parametros.Integracao.UserWebServiceGarriLia,
               App.Parametros.Integracao.PassWebServiceGarriLia);

            var client = new HttpClient(hch);

            var T1 = client.GetAsync(App.Parametros.Integracao.URLWebServiceGarriLia + "?Appid=Educacao&metodoid=AlunosEscola&CodEscola=" + codigo).ContinueWith((taskwithresponse) =>
            {
                var r = taskwithresponse.Result;

                var r1 = r.Content.ReadAsStringAsync();
                r1.Wait();

                 model = JsonConvert.DeserializeObject<List<Models.GarriLia.Aluno>>(r1.Result);
            });

            // Blocking here guarantees model is set before use. A body of "null" leaves it null,
            // and IntegraAlunos then reports "Sem alunos".
            T1.Wait();

            ReportProgress(10, "A importar");

            // The same client is passed on so the per-student timetable requests reuse its
            // credentials.
            return IntegraAlunos(client, model, importarHorarios, codigo);
        }

        #endregion
    }
}
