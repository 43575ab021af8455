/*
 * View model for the E360 integration settings, stored as a DOIntegracaoE360SyncConfig row and
 * tied to three scheduled tasks for timetables, access rules and students. Loading copies the
 * stored fields, fetches the E360 credentials from UtilizadorE360Service, reads each task's
 * configuration and last execution date, and then sets each task's Sincronizar flag from the
 * matching stored bool. Saving runs the other way: each task and its first periodicity are created
 * or updated from the flags and start times, and the settings row is saved only after all three
 * tasks saved without error. GetConfig returns a fully loaded instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using MicroIO.Pages.MVC;
using MioResources;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;

namespace IntegracoesDeDados.Logica.E360.Models
{
    using IntegracoesDeDados.Logica.Inovar.Models;
    using IntegracaoSincronizacaoHelper = IntegracoesDeDados.Logica.IntegracaoSincronizacao.IntegracaoSincronizacaoHelper;

    public class IvIntegracaoE360 : ItemViewModel<DOIntegracaoE360SyncConfig, IvIntegracaoE360>
    {
        /// <summary>
        /// These keys locate the scheduled tasks and their executions; changing one detaches the
        /// settings from tasks already stored under the old key.
        /// </summary>
        public const string ChaveTarefaHorarios = "E360SincronizacaoHorarios";
        public const string ChaveTarefaRegrasAcesso = "E360SincronizacaoRegrasAcesso";
        public const string ChaveTarefaAlunos = "E360SincronizacaoUtilizadores";
        /// <summary>
        /// The names are used only when a task is first created.
        /// </summary>
        public const string NomeTarefaHorarios = "Sincronização E360 - Importação de horários";
        public const string NomeTarefaRegrasAcesso = "Sincronização E360 - Importação de regras de acesso";
        public const string NomeTarefaAlunos = "Sincronização E360 - Importação de alunos";

        [NotMapped]
        public bool ShowEditAutomatismos { get; set; } = true;

        /// <summary>
        /// Gives the three sync objects non-null defaults, which stay in place when LoadFromModel
        /// receives a null model and returns early.
        /// </summary>
        public IvIntegracaoE360()
        {
            SincronizacaoHorarios = new IntegracaoSincronizacao();
            SincronizacaoRegrasAcesso = new IntegracaoSincronizacao();
            SincronizacaoAlunos = new IntegracaoSincronizacao();
        }

        [MicroIO.Core.DataObjects.Key("ID")]
        public long ID { get; set; }

        [Display(Name = "IntegracaoAtiva", ResourceType = typeof(Strings))]
        public bool IntegracaoAtiva { get; set; }

        /// <summary>
        /// The credential fields are not mapped to this model's table; LoadFromModel fills them
        /// from UtilizadorE360Service.
        /// </summary>
        [NotMapped]
        [Display(Name = "Username")]
        public string UserNameE360 { get; set; }

        [NotMapped]
        [DataType(DataType.Password)]
        [Display(Name = "Password", ResourceType = typeof(Strings))]
        public string PasswordE360 { get; set; }

        [NotMapped]
        [Display(Name = "Perfil", ResourceType = typeof(Strings))]
        public string PerfilE360 { get; set; }

        [NotMapped]
        [MicroIO.Core.DataObjects.ReadOnly]
        [Display(Name = "UrlImportacaoDeUtilizadores", ResourceType = typeof(Strings))]
        public string UrlE360 { get; set; }

        [Display(Name = "Horarios", ResourceType = typeof(Strings))]
        public bool Horarios { get; set; }

        [Display(Name = "RegrasAcesso", ResourceType = typeof(Strings))]
        public bool RegrasAcesso { get; set; }

        /// <summary>
        /// Bound to the column Utilizadores, which matches the task key used for students.
        /// </summary>
        [Display(Name = "Alunos", ResourceType = typeof(Strings))]
        [MicroIO.Core.DataObjects.Column("Utilizadores")]
        public bool Alunos { get; set; }

        [NotMapped]
        public IntegracaoSincronizacao SincronizacaoHorarios { get; set; }

        [NotMapped]
        public IntegracaoSincronizacao SincronizacaoRegrasAcesso { get; set; }

        [NotMapped]
        public IntegracaoSincronizacao SincronizacaoAlunos { get; set; }

        [NotMapped]
        public List<LvEscaloesE360> Escaloes { get; set; }

        [NotMapped]
        public DateTime? DataSincronizacaoHorarios { get; set; }

        [NotMapped]
        public DateTime? DataSincronizacaoRegrasAcesso { get; set; }

        [NotMapped]
        public DateTime? DataSincronizacaoAlunos { get; set; }

        [NotMapped]
        public List<DOEscaloes> ConfigEscaloes { get; set; }

        [NotMapped]
        public ImportacaoIntegracaoTipo Tipo { get; set; }

        [NotMapped]
        public bool IsSyncManual { get; set; }

        /// <summary>
        /// Order matters: CarregarConfiguracoesDaTarefas replaces the three sync objects, so the
        /// Sincronizar flags are set after it or they would be lost.
        /// </summary>
        public override void LoadFromModel(DOIntegracaoE360SyncConfig model)
        {
            if (model == null)
                return;

            base.LoadFromModel(model);

            // Credentials are fetched from UtilizadorE360Service on every load, not read from this
            // row.
            var credentials = UtilizadorE360Service.GetE360Credentials();
            UserNameE360 = credentials.UserName;
            PasswordE360 = credentials.Password;
            PerfilE360 = credentials.Perfil;
            UrlE360 = credentials.Url;

            CarregarConfiguracoesDaTarefas();

            SincronizacaoAlunos.Sincronizar = Alunos;
            SincronizacaoHorarios.Sincronizar = Horarios;
            SincronizacaoRegrasAcesso.Sincronizar = RegrasAcesso;
        }

        /// <summary>
        /// Saves the three tasks in a fixed order and stops at the first failure, returning its
        /// message as Result&lt;long&gt;.Error; base.Save writes the settings row only when all
        /// three succeed.
        /// </summary>
        public override Result<long> Save()
        {
            var result = GuardarConfiguracaoTarefa(SincronizacaoHorarios, ChaveTarefaHorarios, NomeTarefaHorarios);
            if (!result.Ok)
                return Result<long>.Error(result.Message);

            result = GuardarConfiguracaoTarefa(SincronizacaoRegrasAcesso, ChaveTarefaRegrasAcesso, NomeTarefaRegrasAcesso);
            if (!result.Ok)
                return Result<long>.Error(result.Message);

            result = GuardarConfiguracaoTarefa(SincronizacaoAlunos, ChaveTarefaAlunos, NomeTarefaAlunos);
            if (!result.Ok)
                return Result<long>.Error(result.Message);

            return base.Save();
        }

        public void CarregarConfiguracoesDaTarefas()
        {
            // The last execution dates are read first because each is passed to the helper that
            // builds the matching sync object.
            DataSincronizacaoHorarios = DOScheduleTaskExecutions.GetLastUpdateByChave(ChaveTarefaHorarios);
            DataSincronizacaoRegrasAcesso = DOScheduleTaskExecutions.GetLastUpdateByChave(ChaveTarefaRegrasAcesso);
            DataSincronizacaoAlunos = DOScheduleTaskExecutions.GetLastUpdateByChave(ChaveTarefaAlunos);

            SincronizacaoHorarios = IntegracaoSincronizacaoHelper.CarregarConfiguracaoDaTarefa(ChaveTarefaHorarios, DataSincronizacaoHorarios);
            SincronizacaoRegrasAcesso = IntegracaoSincronizacaoHelper.CarregarConfiguracaoDaTarefa(ChaveTarefaRegrasAcesso, DataSincronizacaoRegrasAcesso);
            SincronizacaoAlunos = IntegracaoSincronizacaoHelper.CarregarConfiguracaoDaTarefa(ChaveTarefaAlunos, DataSincronizacaoAlunos);
        }

        /// <summary>
        /// Starts from the first stored settings row read as this view model, or a new instance
        /// when there is none, then loads it from DOIntegracaoE360SyncConfig.Get(); if that returns
        /// null, LoadFromModel returns early and the queried values stay.
        /// </summary>
        public static IvIntegracaoE360 GetConfig()
        {
            var config = App.DB2.Query<DOIntegracaoE360SyncConfig>().FirstOrDefault<IvIntegracaoE360>() ?? new IvIntegracaoE360();
            config.LoadFromModel(DOIntegracaoE360SyncConfig.Get());
            return config;
        }

        private Result GuardarConfiguracaoTarefa(IntegracaoSincronizacao info, string chave, string nome)
        {
            // A null sync object or an empty key counts as nothing to save and is reported as
            // success.
            if (info == null || string.IsNullOrEmpty(chave))
                return Result.NewOk("");

            var task = DOScheduleTasks.GetByChave(chave);

            if (task == null)
            {
                // A missing task is created visible with the given name and key; its Ativo flag is
                // set by the switch below.
                task = new DOScheduleTasks
                {
                    Nome = nome,
                    Chave = chave,
                    Visivel = true
                };
            }

            // Ativo follows the stored flag for the task's key; a key that matches none of the
            // three leaves Ativo as it was.
            switch (chave)
            {
                case ChaveTarefaHorarios:
                    task.Ativo = Horarios;
                    break;
                case ChaveTarefaRegrasAcesso:
                    task.Ativo = RegrasAcesso;
                    break;
                case ChaveTarefaAlunos:
                    task.Ativo = Alunos;
                    break;
            }

            // The task is saved before its periodicity is looked up or created, since the
            // periodicity refers to it through task.ID.
            var r = App.DB2.Save(task);
            if (!r.Ok)
                return r;

            var periodicidades = DOSchedulePeriodicity.GetByTask(task.ID);

            DOSchedulePeriodicity periodicity;
            // With no periodicity a daily one with Valor 1 is created; otherwise only the first
            // one returned is updated.
            if (periodicidades.Count <= 0)
            {
                periodicity = new DOSchedulePeriodicity
                {
                    refScheduleTask = task.ID,
                    Tipo = SchedulePeriodicityTypes.Daily,
                    Name = "Sincronização E360",
                    Valor = 1
                };
            }
            else
            {
                periodicity = periodicidades[0];
            }

            // Only the start time comes from the sync object; the type and value of an existing
            // periodicity stay unchanged.
            periodicity.Inicio = info.Inicio;

            r = App.DB2.Save(periodicity);
            if (!r.Ok)
                return r;

            return Result.NewOk("");
        }
    }
}
