/*
 * Matches Inovar classes to local classes and records each match in the local class's external ID.
 * BuildTurmasCorrespondencia groups incoming classes by establishment and resolves each one
 * through TryGetTurmaSige, which checks the cache first and then runs a series of database
 * lookups. It produces one correspondence row per class, using 0 as the reference when nothing
 * matched. SaveCorrespondenciasTurmas writes those rows back so that each external ID ends up on a
 * single local class. TryGetExternalIDWithPrefixInovar works the other way, rebuilding a prefixed
 * external ID from a stored ID and the class's regime.
 */
using IntegracoesDeDados.Logica.Inovar.Models;
using MicroIO.Core.DataObjects;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IntegracoesDeDados.Logica.Inovar
{
    public class SincronizarInovarTurmasHelper
    {
        /// <summary>
        /// Keyed by the external ID exactly as Inovar sends it; entries are only added, never
        /// removed.
        /// </summary>
        IDictionary<string, DOTurma> _turmasCache = new Dictionary<string, DOTurma> { };

        public SincronizarInovarTurmasHelper()
        {
            this._turmasCache = new Dictionary<string, DOTurma> { };
        }

        #region TryGet
        public DOTurma TryGetTurmaSige(InovarTurma turma, long idEstabelecimentoSIGE)
        {

            // The cache is keyed by the external ID as given, while the comparison below ignores
            // case; a class without an external ID is looked up in the database only.
            if (turma.ExternalID == null || !_turmasCache.TryGetValue(turma.ExternalID, out DOTurma turmaSIGE))
            {
                // Failed lookups are never cached, so a class that was not found is looked up in
                // the database again on every call.
                turmaSIGE = TryGetTurmaSigeFromDB(turma, idEstabelecimentoSIGE);
                if (turmaSIGE != null)
                {
                    // When the class was found by a fallback match, its stored external ID is
                    // overwritten so later runs match directly by ID, unless the incoming one is blank.
                    if (!string.IsNullOrWhiteSpace(turma.ExternalID) && turmaSIGE.ExternalID?.ToUpper() != turma.ExternalID.ToUpper())
                    {
                        turmaSIGE.ExternalID = turma.ExternalID;
                        // This write happens while correspondences are being built, so the
                        // database changes even if those correspondences are never saved.
                        App.DB2.UpdateProperties<DOTurma>(new
                        {
                            ExternalID = turma.ExternalID
                        }, turmaSIGE.ID);
                    }
                    // AddToCache ignores a blank external ID, so classes without one reach the
                    // database on every call.
                    AddToCache(turma.ExternalID, turmaSIGE);
                }
            }

            return turmaSIGE;
        }

        /// <summary>
        /// Tries up to three lookups in order and returns the first hit, or null. First comes the
        /// exact external ID. Next, for an ID starting with REG_, it tries that ID with REG_
        /// removed, together with year, name and establishment in the current school year. Last, it
        /// tries year, name and establishment alone. For example, REG_123 that is not found as such
        /// is retried as 123 with the class's year and name.
        /// </summary>
        private DOTurma TryGetTurmaSigeFromDB(InovarTurma turma, long idEstabelecimentoSIGE)
        {
            DOTurma turmaSIGE = null;
            if (!string.IsNullOrWhiteSpace(turma.ExternalID))
            {
                turmaSIGE = DOTurma.GetByExternalID(turma.ExternalID);
                if (turmaSIGE == null && turma.ExternalID.StartsWith("REG_"))
                {
                    turmaSIGE = DOTurma.GetByExternalIDAnoNomeEstabelecimentoAnoLectivoAtual(turma.ExternalID.Replace("REG_", ""), turma.Ano, turma.Nome, idEstabelecimentoSIGE);
                }
            }


            if (turmaSIGE == null)
                turmaSIGE = DOTurma.GetByAnoNomeEstabelecimentoAnoLectivoAtual(turma.Ano, turma.Nome, idEstabelecimentoSIGE);


            return turmaSIGE;
        }
        #endregion

        public bool ExistsInCache(string externalID)
        {
            return _turmasCache.ContainsKey(externalID);
        }

        public DOTurma TryGetFromCache(string externalID)
        {
            return externalID != null && _turmasCache.ContainsKey(externalID) ? _turmasCache[externalID] : null;
        }

        public void AddToCache(string externalID, DOTurma turmaSige)
        {
            if (string.IsNullOrWhiteSpace(externalID) || turmaSige == null)
                return;

            _turmasCache[externalID] = turmaSige;
        }


        public List<IntegracaoInovarTurma> BuildTurmasCorrespondencia(List<InovarTurma> turmasInovar, IvIntegracaoInovarSyncConfig config)
        {
            List<IntegracaoInovarTurma> correspondencias = new List<IntegracaoInovarTurma> { };
            if (turmasInovar == null || !turmasInovar.Any())
                return correspondencias;

            var turmasAgrupadas = turmasInovar.GroupBy(x => x.Estabelecimento);

            InovarSyncConfigHelper InovarConfigHelper = new InovarSyncConfigHelper(config);
            foreach (var grupo in turmasAgrupadas)
            {
                // Classes whose establishment has no local counterpart in the config are dropped
                // and get no correspondence row.
                long? idEstabelecimentoSIGE = InovarConfigHelper.GetIdEstabelecimento(grupo.Key);
                if (!idEstabelecimentoSIGE.HasValue) continue; // O estabelecimento tem que estar associado a um estabelecimento Sigema

                foreach (var turmaInovar in grupo)
                {
                    // Stays 0 when no local class matches, and SaveCorrespondenciasTurmas skips
                    // entries with 0.
                    var refTurmaSIGE = 0L;

                    DOTurma turmaSIGE = TryGetTurmaSige(turmaInovar, idEstabelecimentoSIGE.Value);

                    if (turmaSIGE != null)
                    {
                        // The row stores TurmaID, and SaveCorrespondenciasTurmas later passes this
                        // value as the ID of the class to update.
                        refTurmaSIGE = turmaSIGE.TurmaID;
                    }

                    correspondencias.Add(new IntegracaoInovarTurma
                    {
                        refTurmaSige = refTurmaSIGE,
                        TurmaInovar = turmaInovar.GetNomeCompleto(),
                        ExternalID = turmaInovar.ExternalID,
                        Ciclo = turmaInovar.Ciclo
                    });
                }
            }

            return correspondencias;
        }
        public static void SaveCorrespondenciasTurmas(List<IntegracaoInovarTurma> turmas)
        {
            if (turmas == null || !turmas.Any())
                return;

            // First clears the external ID from every class holding it, so at most one local class
            // keeps each external ID afterwards; a blank external ID is no correspondence.
            foreach (var externalIDGrupo in turmas.GroupBy(x => x.ExternalID))
            {
                // This also skips the group keyed by null, since GroupBy collects all entries
                // without an external ID under a null key.
                if (string.IsNullOrWhiteSpace(externalIDGrupo.Key))
                    continue;
                // Limpar ExternalID das turmas
                App.DB2.UpdateProperties<DOTurma>(new
                {
                    ExternalID = ""
                }, $"ExternalID='{externalIDGrupo.Key?.Replace("'", "''")}'");


                // Quotes in the external ID are doubled before it goes into the filter text above.
                // Only the first entry with a nonzero reference receives the ID: for two REG_5
                // entries with references 0 and 42, every class holding REG_5 is cleared and only
                // class 42 gets it back.
                foreach (var turma in externalIDGrupo)
                {
                    if (turma.refTurmaSige != 0)
                    {
                        App.DB2.UpdateProperties<DOTurma>(new
                        {
                            ExternalID = turma.ExternalID
                        }, turma.refTurmaSige);
                        break; // breaking because one turma as to be marked as corresponding to the turma from Inovar, the other turmas, from other estabelecimentos, are not marked
                    }
                }
            }
        }

        public static string TryGetExternalIDWithPrefixInovar(DOTurma turma)
        {
            if (turma == null) return string.Empty;

            var externalIDTurma = turma.ExternalID;
            if (string.IsNullOrWhiteSpace(externalIDTurma)) return string.Empty;

            // Only a stored ID that begins with a digit gets a prefix, so an ID that already
            // carries one is returned unchanged, and so is the ID of a class without a regime.
            if (turma.refRegime.HasValue && Char.IsDigit(externalIDTurma[0]))
            {
                // The regime name is compared in lower case. A blank name returns the ID without a
                // prefix, and any unlisted regime falls back to REG_. For example, regime
                // Profissional with ID 123 gives PROF_123.
                var regimeTurma = DORegimeEnsino.GetNameById(turma.refRegime.Value)?.ToLower();
                if (string.IsNullOrWhiteSpace(regimeTurma)) return externalIDTurma;


                string prefixoExternalID;
                if (regimeTurma == "normal")
                    prefixoExternalID = "REG_";
                else if (regimeTurma == "profissional")
                    prefixoExternalID = "PROF_";
                else if (regimeTurma == "recorrente")
                    prefixoExternalID = "RECOR_";
                else if (regimeTurma == "efa")
                    prefixoExternalID = "EFA_";
                else
                    prefixoExternalID = "REG_";

                externalIDTurma = prefixoExternalID + externalIDTurma;
            }

            return externalIDTurma;
        }
    }
}
