// Stand-in for the host's libraries that the E360 integration calls: the progress reporter of its
// manual run, the helper that saves a user, the NIF check and its resource strings (each returns
// its own key name).
using System;
using System.Linq;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using SIGE.Business.Apps;
using SIGE.Business.Data;

namespace SIGE.Business.Types
{
    /// <summary>Reports a long run's progress and messages to whoever started it (the host's
    /// manual-sync runner sets Progress and Message).</summary>
    public class ProgressReporter
    {
        public Action<int> Progress { get; set; }
        public Action<string> Message { get; set; }

        public void ReportProgress(int current, int total) => Progress?.Invoke(total == 0 ? 0 : current * 100 / total);

        public void ShowMessage(string message) => Message?.Invoke(message);

        public void ReportError(int current, int total, string message)
        {
            ReportProgress(current, total);
            ShowMessage(message);
        }

        /// <summary>Throws when the run was cancelled; nothing cancels a run here.</summary>
        public void EnsureCancelation() { }
    }
}

namespace SIGE.Business.Logica.Utilizadores
{
    using SIGE.Business.Enums;

    public static class UtilizadorHelper
    {
        /// <summary>Merges the incoming user's set values into the target and saves it (the target
        /// gets its ID), then the user's parents' data and group.</summary>
        public static Result<DOUtilizador> GravarUtilizador(DOUtilizador utilizador, DOUtilizador destino, DOUtilizadorFiliacao filiacao, DOUtilizadorGrupo grupo)
        {
            var map = TableMap.Of(typeof(DOUtilizador));
            foreach (var p in map.Written.Where(p => p != map.Key))
            {
                var value = p.GetValue(utilizador);
                if (value != null && !value.Equals(p.PropertyType.IsValueType ? Activator.CreateInstance(p.PropertyType) : null))
                    p.SetValue(destino, value);
            }
            if (grupo != null)
                destino.refUtilizadorGrupo = grupo.ID;
            var result = App.DB2.Save(destino);
            if (!result.Ok)
                return Result<DOUtilizador>.Error(result.Message);

            if (filiacao != null)
            {
                var existente = App.DB2.FirstOrDefault<DOUtilizadorFiliacao>("tblUtilizadorFiliacao.refUtilizador = @id", new { id = destino.ID });
                filiacao.ID = existente?.ID ?? 0;
                filiacao.refUtilizador = destino.ID;
                App.DB2.Save(filiacao);
            }
            return Result<DOUtilizador>.NewOk(destino, "");
        }
    }
}

namespace MicroIO.Core.Utils
{
    using MicroIO.Core.Extensions;

    public static class Validation
    {
        /// <summary>A Portuguese tax number (the check of MicroIO.Core.Extensions).</summary>
        public static bool ValidateNIF(string nif)
        {
            return nif.ValidateNIF();
        }
    }
}

namespace MioResources
{
    public static partial class Strings
    {
        public static string Perfil => nameof(Perfil);
        public static string UrlImportacaoDeUtilizadores => nameof(UrlImportacaoDeUtilizadores);
        public static string Horarios => nameof(Horarios);
        public static string RegrasAcesso => nameof(RegrasAcesso);
        public static string Alunos => nameof(Alunos);
    }
}
