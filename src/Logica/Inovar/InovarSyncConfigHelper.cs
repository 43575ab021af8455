/*
 * Translates Inovar identifiers into SIGE record ids and answers which Inovar items are excluded
 * from a sync. Either constructor fills the private lookup tables once, and the getters then only
 * read them, returning null when there is no mapping. Where several entries share a key, the first
 * one wins, so duplicates never throw.
 */
using IntegracoesDeDados.Logica.Inovar.Models;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IntegracoesDeDados.Logica.Inovar
{
    public class InovarSyncConfigHelper
    {
        public IvIntegracaoInovarSyncConfig Config;
        public bool CriarAlunosSemTurma { get; set; }

        private HashSet<(string idExcecao, int tipo)> _excecoes = new HashSet<(string, int)>();
        private Dictionary<int, long> _estabelecimentos = new Dictionary<int, long>();
        private Dictionary<long, long?> _estabelecimentosRegraAcesso = new Dictionary<long, long?>();
        private Dictionary<string, long> _escaloes = new Dictionary<string, long>();

        /// <summary>
        /// Builds the mappings straight from the database when no saved configuration is given. The
        /// exception and access-rule tables stay empty, so TemExcecao is false and
        /// GetRefRegraAcessoEstabelecimento is null for any input.
        /// </summary>
        public InovarSyncConfigHelper()
        {
            Config = new IvIntegracaoInovarSyncConfig();
            Config.Escaloes = true;

            // The IDMISI > 0 filter keeps null keys out, so Key.Value cannot fail, and
            // establishments sharing an IDMISI map to the first one returned.
            _estabelecimentos = App.DB2.Query<DOEstablecimento>().Where("IDMISI > 0").ToList().GroupBy(x => x.IDMISI).ToDictionary(x => x.Key.Value, z => z.First().ID);
            _escaloes = DOEscaloes.GetAll().GroupBy(x => x.Nome).ToDictionary(x => x.Key, z => z.First().ID);
        }
        public InovarSyncConfigHelper(IvIntegracaoInovarSyncConfig config)
        {
            Config = config;


            if (config.ConfigExcecoes != null)
                _excecoes = new HashSet<(string idExcecao, int tipo)>(config.ConfigExcecoes.Select(x => (x.IDExcecao, (int)x.Tipo)));
            if (config.ConfigEscolas != null)
            {
                // Rows without a positive SIGE establishment are dropped, so a school configured
                // with refEstabelecimento 0 gets null from GetIdEstabelecimento.
                _estabelecimentos = config.ConfigEscolas
                    .Where(x => x.refEstabelecimento > 0)
                    .GroupBy(x => x.IDMISI)
                    .ToDictionary(x => x.Key, z => z.First().refEstabelecimento);
                // Keyed by the SIGE establishment rather than IDMISI, so it takes the id that
                // GetIdEstabelecimento returns.
                _estabelecimentosRegraAcesso = config.ConfigEscolas
                    .Where(x => x.refEstabelecimento > 0)
                    .GroupBy(x => x.refEstabelecimento)
                    .ToDictionary(x => x.Key, z => z.First().refRegraAcesso);
            }
            if (config.ConfigEscaloes != null)
                _escaloes = config.ConfigEscaloes
                    .Where(x => x.refEscalao > 0)
                    .GroupBy(x => x.EscalaoInovar)
                    .ToDictionary(x => x.Key, z => z.First().refEscalao);
        }

        public long? GetIdEstabelecimento(int idMISI)
        {
            return _estabelecimentos.ContainsKey(idMISI) ? _estabelecimentos[idMISI] : (long?)null;
        }
        public long? GetIdEscalao(string escalaoInovar)
        {
            return _escaloes.ContainsKey(escalaoInovar) ? _escaloes[escalaoInovar] : (long?)null;
        }

        public bool TemExcecao(string idExcecao, IntegracaoInovarExcecaoTipo tipo)
        {
            return _excecoes.Contains((idExcecao, (int)tipo));
        }
        public bool TemExcecaoNivel(string idExcecaoEscola, string idExcecaoNivel)
        {
            // Level exceptions are stored under a composite id, so school "12" and level "3" match
            // the Nivel entry "12_3".
            return _excecoes.Contains((idExcecaoEscola + "_" + idExcecaoNivel, (int)IntegracaoInovarExcecaoTipo.Nivel));
        }

        public long? GetRefRegraAcessoEstabelecimento(long idEstabelecimento)
        {
            // Null means either no entry or an entry whose access rule is itself null, and callers
            // cannot tell these apart.
            return _estabelecimentosRegraAcesso.ContainsKey(idEstabelecimento) ? _estabelecimentosRegraAcesso[idEstabelecimento] : null;
        }
    }
}
