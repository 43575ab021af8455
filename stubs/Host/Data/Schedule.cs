// Stand-in for the host's scheduled tasks (tblScheduleTasks), their periodicity, their runs
// (tblScheduleTaskExecutions) and the runs' log lines (tblScheduleLog).
using System;
using System.Collections.Generic;
using MicroIO.Core.DataObjects;
using SIGE.Business.Apps;
using SIGE.Business.Enums;

namespace SIGE.Business.Data
{
    public partial class DOScheduleTasks
    {
        public string Nome { get; set; }
        public string Chave { get; set; }
        public bool? Ativo { get; set; }
        public bool Visivel { get; set; }

        public static DOScheduleTasks GetByChave(string chave) =>
            App.DB2.FirstOrDefault<DOScheduleTasks>("tblScheduleTasks.Chave = @chave", new { chave });

        public static DOScheduleTasks GetOrCreateByChave(string chave)
        {
            var task = GetByChave(chave);
            if (task == null)
            {
                task = new DOScheduleTasks { Nome = chave, Chave = chave, Visivel = true, Ativo = false };
                App.DB2.Save(task);
            }
            return task;
        }
    }

    public partial class DOSchedulePeriodicity
    {
        public long refScheduleTask { get; set; }
        public SchedulePeriodicityTypes Tipo { get; set; }
        public string Name { get; set; }
        public int Valor { get; set; }
        public DateTime? Inicio { get; set; }

        public static List<DOSchedulePeriodicity> GetByTask(long taskID) =>
            App.DB2.Query<DOSchedulePeriodicity>().Where("tblSchedulePeriodicity.refScheduleTask = @taskID").Parameters(new { taskID })
                .OrderBy("tblSchedulePeriodicity.ID").ToList();
    }

    public partial class DOScheduleTaskExecutions
    {
        public DateTime Data { get; set; }
        public long refScheduleTasks { get; set; }
        public string Obs { get; set; }
        public TaskExecutionsTipo Tipo { get; set; }
        public long refOperador { get; set; }
        public bool? Sucesso { get; set; }

        /// <summary>The runs of the task with that key.</summary>
        public static BaseQuery<DOScheduleTaskExecutions> GetByChave(string chave) =>
            App.DB2.Query<DOScheduleTaskExecutions>()
                .InnerJoin<DOScheduleTasks>("tblScheduleTasks.ID = tblScheduleTaskExecutions.refScheduleTasks")
                .Where("tblScheduleTasks.Chave = @chave").Parameters(new { chave });

        /// <summary>When the task with that key last ran successfully (null if never).</summary>
        public static DateTime? GetLastUpdateByChave(string chave) =>
            GetByChave(chave).Where("tblScheduleTaskExecutions.Sucesso = 1").OrderByDescending("tblScheduleTaskExecutions.Data").FirstOrDefault()?.Data;
    }

    public partial class DOScheduleLog
    {
        public DateTime Data { get; set; }
        public long refScheduleTasks { get; set; }
        public long refScheduleTaskExecutions { get; set; }
        public string Titulo { get; set; }
        public string Mensagem { get; set; }
        public ScheduleLogTipo Tipo { get; set; }
    }
}

namespace SIGE.Business.Enums
{
    public enum SchedulePeriodicityTypes { Daily = 1, Weekly = 2, Monthly = 3 }

    /// <summary>How a task run was started: by the scheduler (0) or by hand.</summary>
    public enum TaskExecutionsTipo { Automatic = 0, Manual = 1 }

    public enum ScheduleLogTipo { Debug = 0, Info = 1, Erro = 2 }
}
