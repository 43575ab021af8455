// Stand-in for the host's pieces that the EPA meal import uses: its settings, resource strings, the
// radio-button form attribute, and App.GetNewDBConn, the host's connection to an outside SQL Server
// database.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using MicroIO.Core.DataObjects;
using SIGE.Business.Data;

namespace SIGE.Business.Apps
{
    public partial class ParametrosIntegracao
    {
        public string EPAConnectionString => Parametros.Get(nameof(EPAConnectionString));
        public DOProduto EPAProdutoRefeicao => long.TryParse(Parametros.Get(nameof(EPAProdutoRefeicao)), out var id) ? App.DB2.FindByKey<DOProduto>(id) : null;
    }

    public static partial class App
    {
        public static EpaDatabase GetNewDBConn(string connectionString) => new EpaDatabase(connectionString);
    }

    /// <summary>
    /// REPLACEMENT of the EPA database (SQL Server database SIM), which cannot be had. It works over the
    /// SQLite file that the connection string names (Data Source=...) and answers the one call the
    /// plug-in makes, the procedure SIM.dbo.SIGErefAtribuir '&lt;user external id&gt;','&lt;start&gt;','&lt;end&gt;':
    /// the rows of its table atribuicoes (ExternalID, data, idRefeitorio, Autorizacao, mensagem) of
    /// that user whose day lies between the two days, both included. Any other statement is refused.
    /// </summary>
    public class EpaDatabase : IDisposable
    {
        private static readonly Regex Atribuir = new Regex(@"^\s*SIM\.dbo\.SIGErefAtribuir\s+'([^']*)'\s*,\s*'([^']*)'\s*,\s*'([^']*)'\s*$", RegexOptions.IgnoreCase);
        private readonly DataBase db;

        public EpaDatabase(string connectionString)
        {
            db = new DataBase(new SqliteConnectionStringBuilder(connectionString).DataSource);
        }

        public IEnumerable<T> Query<T>(string sql)
        {
            var call = Atribuir.Match(sql);
            if (!call.Success)
                throw new NotSupportedException("EPA database: " + sql);
            return db.Read<T>(
                "SELECT data, idRefeitorio, mensagem, Autorizacao FROM atribuicoes WHERE ExternalID = @utilizador AND date(data) BETWEEN date(@inicio) AND date(@fim) ORDER BY data",
                new Dictionary<string, object> { ["utilizador"] = call.Groups[1].Value, ["inicio"] = call.Groups[2].Value, ["fim"] = call.Groups[3].Value });
        }

        public void Dispose()
        {
        }
    }
}

namespace MicroIO.Pages.MVC
{
    /// <summary>The property is chosen with radio buttons, one for each member of the given enum.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CRadioButtonsAttribute : Attribute
    {
        public CRadioButtonsAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }
}

namespace MioResources
{
    public static partial class Strings
    {
        public static string Utilizador => nameof(Utilizador);
        public static string DataInicial => nameof(DataInicial);
        public static string DataFinal => nameof(DataFinal);
    }
}
