/*
 * Reads and writes the schedule settings of a sync task identified by a key, formats last-sync
 * labels, and records task runs and their log entries through App.DB2. The load and save methods
 * map an IntegracaoSincronizacao onto a DOScheduleTasks row and its first DOSchedulePeriodicity
 * row. The execution returned by BeginTaskExecutions is the one passed to SaveScheduleLog and then
 * to EndTaskExecutions.
 */
using IntegracoesDeDados.Logica.Inovar.Models;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Enums;
using MicroIO.Core.Types;
using MicroIO.Core.Utils;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System;
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.IntegracaoSincronizacao
{
    public class IntegracaoSincronizacaoHelper
    {
        private const string TextoDataUltimaSincronizacao = "(Última sincronização em: {0})";

        /// <summary>
        /// An empty key, or a key with no task, yields a default IntegracaoSincronizacao rather
        /// than null. Only the first periodicity is read. With none, Inicio falls back to 1 January
        /// 1800 at 10:00, and a null Inicio gives DateTime's default.
        /// </summary>
        public static Inovar.Models.IntegracaoSincronizacao CarregarConfiguracaoDaTarefa(string chave, DateTime? dataUltimaAtualizacaoAutomatica)
        {
            if (string.IsNullOrEmpty(chave))
                return new Inovar.Models.IntegracaoSincronizacao();

            var t = DOScheduleTasks.GetByChave(chave);
            if (t == null)
                return new Inovar.Models.IntegracaoSincronizacao();

            var list = DOSchedulePeriodicity.GetByTask(t.ID);

            var info = new Inovar.Models.IntegracaoSincronizacao()
            {
                Sincronizar = t.Ativo.GetValueOrDefault(false),
                Inicio = (list.Count == 0 ? new DateTime(1800, 1, 1, 10, 0, 0) : list[0].Inicio.GetValueOrDefault()),
                Chave = chave,
                UltimaSyncAutomatica = dataUltimaAtualizacaoAutomatica
            };

            return info;
        }


        /// <summary>
        /// Null info or an empty key returns Ok without saving anything. A missing task is created,
        /// visible, with the given name and key. The task is saved before its ID is read for the
        /// periodicity. The first failed save's Result is returned, so a failed periodicity save
        /// still leaves the task saved.
        /// </summary>
        public static Result GuardarConfiguracaoDaTarefa(Inovar.Models.IntegracaoSincronizacao info, string chave, string nome)
        {
            if (info == null || string.IsNullOrEmpty(chave))
                return Result.NewOk("");

            var t = DOScheduleTasks.GetByChave(chave);
            if (t == null)
            {
                t = new DOScheduleTasks();
                t.Nome = nome;
                t.Chave = chave;
                t.Visivel = true;
            }

            t.Ativo = info.Sincronizar;
            var r = App.DB2.Save(t);
            if (!r.Ok)
                return r;

            var list = DOSchedulePeriodicity.GetByTask(t.ID);
            // Only the first periodicity is updated. When none exists, a daily one with Valor 1 is
            // built, and only Inicio is copied from info.
            var p = list.Count > 0 ? list[0] : new DOSchedulePeriodicity()
            {
                refScheduleTask = t.ID,
                Tipo = SchedulePeriodicityTypes.Daily,
                Name = "Exportação diária",
                Valor = 1
            };
            p.Inicio = info.Inicio;

            r = App.DB2.Save(p);
            if (!r.Ok)
                return r;

            return Result.NewOk("");
        }

        public static string GetTextoUltimaSync(DateTime? data)
        {
            if (!data.HasValue) return string.Empty;
            return string.Format(TextoDataUltimaSincronizacao, FormatUtils.DateTimeWithSeconds(data.Value));
        }

        /// <summary>
        /// Unlike GetTextoUltimaSync, this uses the DateTime's default culture-dependent text
        /// inside plain parentheses.
        /// </summary>
        public static string GetTextoUltimaSyncAutomatica(DateTime? data)
        {
            if (!data.HasValue) return string.Empty;
            return string.Format("({0})", data);
        }

        /// <summary>
        /// The key's task is created if absent. The execution is saved at once so log entries can
        /// refer to its ID, and the save Result is not checked.
        /// </summary>
        public static DOScheduleTaskExecutions BeginTaskExecutions(string chave, bool isSyncManual)
        {
            var exe = new DOScheduleTaskExecutions()
            {
                Data = DateTime.Now,
                refScheduleTasks = DOScheduleTasks.GetOrCreateByChave(chave).ID,
                Obs = "",
                Tipo = isSyncManual ? TaskExecutionsTipo.Manual : TaskExecutionsTipo.Automatic,
                refOperador = App.OperadorID
            };
            App.DB2.Save(exe);
            return exe;
        }


        /// <summary>
        /// An empty obs keeps the execution's existing Obs.
        /// </summary>
        public static void EndTaskExecutions(DOScheduleTaskExecutions exe, bool Sucesso, string obs ="")
        {
            exe.Sucesso = Sucesso;
            if (!String.IsNullOrEmpty(obs))
                exe.Obs = obs;
            App.DB2.Save(exe);
        }

        public static void SaveScheduleLog(DOScheduleTaskExecutions taskExecution, string mensagem, ScheduleLogTipo tipo)
        {
            // A null execution writes no log entry.
            if (taskExecution != null)
            {
                DOScheduleLog log = new DOScheduleLog
                {
                    Data = DateTime.Now,
                    refScheduleTasks = taskExecution.refScheduleTasks,
                    refScheduleTaskExecutions = taskExecution.ID,
                    Titulo = "",
                    Mensagem = mensagem,
                    Tipo = tipo
                };
                App.DB2.Save(log);
            }
        }

    }
}
