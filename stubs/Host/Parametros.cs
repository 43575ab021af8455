// Stand-in for the host's settings: App.Parametros reads the settings table corConfigParam
// (Chave/Valor) that DOConfigParam.SaveParam writes, through the cache scope "Parameters", which
// CacheLogic.Cache.DeleteScopeStartWith("Parameters") empties so the next read sees what was saved.
using System;
using System.Collections.Concurrent;
using System.Linq;
using MicroIO.Core.DataObjects;
using SIGE.Business.Data;

namespace SIGE.Business.Apps
{
    public static partial class App
    {
        public static Parametros Parametros { get; } = new Parametros();
    }

    public partial class Parametros
    {
        public ParametrosIntegracao Integracao { get; } = new ParametrosIntegracao();

        internal static string Get(string chave) =>
            CacheLogic.Cache.Get("Parameters." + chave, () => DOConfigParam.GetFirstByChave(chave)?.Valor);
    }

    public partial class ParametrosIntegracao
    {
        public string UrlApiInovar => Parametros.Get(nameof(UrlApiInovar));
        public string ApiKeyInovar => Parametros.Get(nameof(ApiKeyInovar));
        public bool IntegracaoInovarAtiva => bool.TryParse(Parametros.Get(nameof(IntegracaoInovarAtiva)), out var ativa) && ativa;
    }

    public class CacheLogic
    {
        private readonly ConcurrentDictionary<string, object> items = new ConcurrentDictionary<string, object>();

        public static CacheLogic Cache { get; } = new CacheLogic();

        public T Get<T>(string key, Func<T> load) => (T)items.GetOrAdd(key, _ => load());

        public void DeleteScopeStartWith(string scope)
        {
            foreach (var key in items.Keys.Where(k => k.StartsWith(scope)))
                items.TryRemove(key, out _);
        }
    }
}

namespace SIGE.Business.Data
{
    [Table("corConfigParam")]
    public partial class DOConfigParam
    {
        [Key("ConfigParamID")]
        public long ConfigParamID { get; set; }
        public string Chave { get; set; }
        public string Valor { get; set; }

        public static DOConfigParam GetFirstByChave(string chave) =>
            SIGE.Business.Apps.App.DB2.Query<DOConfigParam>().Where("corConfigParam.Chave = @chave").Parameters(new { chave }).FirstOrDefault();

        public static void SaveParam(string chave, string valor)
        {
            var param = GetFirstByChave(chave) ?? new DOConfigParam { Chave = chave };
            param.Valor = valor;
            SIGE.Business.Apps.App.DB2.Save(param);
        }
    }
}
