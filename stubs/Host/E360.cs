// Stand-in for the host's libraries that the E360 integration calls: its enums, the item view model
// of its pages, the progress reporter of its manual run, the helper that saves a user, the NIF check,
// a string helper and its resource strings (each returns its own key name).
using System;
using System.Linq;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using SIGE.Business.Apps;
using SIGE.Business.Data;

namespace SIGE.Business.Enums
{
    public enum UtilizadorGrupoTipos { Aluno = 1 }

    public enum Sexos { Indefinido = 0, Masculino = 1, Feminino = 2 }

    public enum HorarioTipos { Aula = 0 }

    public enum ImportacaoIntegracaoTipo { ImportarDocumentos = 0 }
}

namespace MicroIO.Pages.MVC
{
    /// <summary>A page's model of one data object: its mapped properties are copied from the data
    /// object by column name ([Column], [Key]; [NotMapped] left out) and saved back into one.</summary>
    public abstract class ItemViewModel<TDataObject, TSelf> where TDataObject : new()
    {
        public virtual void LoadFromModel(TDataObject model)
        {
            var view = TableMap.Of(GetType());
            var data = TableMap.Of(typeof(TDataObject));
            foreach (var p in view.Columns)
            {
                var source = data.Columns.FirstOrDefault(d => data.ColumnOf(d) == view.ColumnOf(p));
                if (source != null)
                    p.SetValue(this, TableMap.ToType(source.GetValue(model), p.PropertyType));
            }
        }

        /// <summary>Saves the mapped, writable properties as the data object (a new row when the key
        /// is 0, whose key is then set here too).</summary>
        public virtual Result<long> Save()
        {
            var view = TableMap.Of(GetType());
            var data = TableMap.Of(typeof(TDataObject));
            var model = new TDataObject();
            foreach (var p in view.Written)
            {
                var target = data.Columns.FirstOrDefault(d => data.ColumnOf(d) == view.ColumnOf(p));
                if (target != null)
                    target.SetValue(model, TableMap.ToType(p.GetValue(this), target.PropertyType));
            }
            var result = App.DB2.Save(model);
            if (result.Ok && view.Key != null)
                view.Key.SetValue(this, TableMap.ToType(result.Value, view.Key.PropertyType));
            return result;
        }
    }
}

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
    public static class Validation
    {
        /// <summary>A Portuguese tax number: nine digits whose last is the mod-11 check digit.</summary>
        public static bool ValidateNIF(string nif)
        {
            if (nif == null || nif.Length != 9 || !nif.All(char.IsDigit))
                return false;
            var soma = 0;
            for (var i = 0; i < 8; i++)
                soma += (nif[i] - '0') * (9 - i);
            var controlo = 11 - soma % 11;
            return (controlo >= 10 ? 0 : controlo) == nif[8] - '0';
        }
    }
}

namespace MicroIO.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>At most the first <paramref name="length"/> characters (null stays null).</summary>
        public static string SafeSubstring(this string value, int length) =>
            value == null || value.Length <= length ? value : value.Substring(0, length);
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
        public static string SincronizacaoAutomatica => nameof(SincronizacaoAutomatica);
        public static string HoraInicio => nameof(HoraInicio);
    }
}
