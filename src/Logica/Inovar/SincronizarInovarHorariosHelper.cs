/*
 * Resolves the external IDs found in Inovar timetable cells and users to local subject, room,
 * teacher and user records, and keeps them in in-memory dictionaries for as long as the helper
 * lives. AddRangeToCache is meant to run first over a batch. For each kind it gathers the distinct
 * external IDs, queries the database once for those not cached yet, and fills the dictionary. The
 * TryGet methods then read from those dictionaries; only the room and subject lookups go further
 * on a miss, obtaining a record through the data objects and caching its ID. Nothing is ever
 * removed from the caches.
 */
using IntegracoesDeDados.Logica.Inovar.Models;
using MicroIO.Core.Data;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using System.Collections.Generic;
using System.Linq;

namespace IntegracoesDeDados.Logica.Inovar
{
    public class SincronizarInovarHorariosHelper
    {
        /// <summary>
        /// Maps a subject external ID to a local subject ID; the room and teacher caches below work
        /// the same way, while the user cache keeps the whole record.
        /// </summary>
        Dictionary<string, long> _disciplinasCache = new Dictionary<string, long> { };
        Dictionary<string, long> _salasCache = new Dictionary<string, long> { };
        Dictionary<string, long> _professoresCache = new Dictionary<string, long> { };
        Dictionary<string, DOUtilizador> _utilizadoresCache = new Dictionary<string, DOUtilizador> { };

        public SincronizarInovarHorariosHelper()
        {
            this._disciplinasCache = new Dictionary<string, long> { };
            this._salasCache = new Dictionary<string, long> { };
            this._professoresCache = new Dictionary<string, long> { };
            _utilizadoresCache = new Dictionary<string, DOUtilizador> { };
        }

        #region Add Cache

        /// <summary>
        /// A null or empty batch is ignored. With comUtilizadores false, the users behind each
        /// timetable are not loaded, so TryGetUtilizadorSige returns null for any user not cached
        /// by an earlier call.
        /// </summary>
        public void AddRangeToCache(List<InovarHorarioUtilizador> horarios, bool comUtilizadores = true)
        {
            if (horarios == null || !horarios.Any())
                return;

            AddRangeToCacheDisciplinas(horarios);
            AddRangeToCacheSalas(horarios);
            AddRangeToCacheProfessores(horarios);

            if (comUtilizadores)
                AddRangeToCacheUtilizadores(horarios);
        }

        private void AddRangeToCacheUtilizadores(List<InovarHorarioUtilizador> horarios)
        {
            var utilizadoresIDs = horarios.Select(x => x.UtilizadorExternalID).Distinct().ToList();
            if (utilizadoresIDs == null || !utilizadoresIDs.Any())
                return;

            // Only IDs not cached yet are queried. IDs the database does not know stay absent from
            // the cache, so they are queried again with the next batch.
            var toSearchUtilizadores = utilizadoresIDs.FindAll(x => !_utilizadoresCache.ContainsKey(x));
            if (toSearchUtilizadores == null || !toSearchUtilizadores.Any())
                return;

            var utilizadores = App.DB2.Query<DOUtilizador>().In("ExternalID", toSearchUtilizadores).ToList();
            if (!utilizadores.Any())
                return;

            // When several local users share one external ID, grouping keeps the first record
            // returned, so each key gets a single entry.
            foreach (var item in utilizadores.GroupBy(x => x.ExternalID))
            {
                this._utilizadoresCache[item.Key] = item.First();
            }

        }

        private void AddRangeToCacheProfessores(List<InovarHorarioUtilizador> horarios)
        {
            // Each cell can list several teacher external IDs; these are flattened over all cells
            // of all timetables and deduplicated. Teachers are looked up in the same user table as
            // above, but only their IDs are cached.
            var professoresIDs = horarios
                                    .SelectMany(x =>
                                        x.CelulaHorario
                                            .Where(w => w.ProfessorExternalID != null && w.ProfessorExternalID.Any())
                                            .SelectMany(z => z.ProfessorExternalID))
                                    .Distinct().ToList();
            if (professoresIDs == null || !professoresIDs.Any())
                return;

            var toAddProfessores = professoresIDs.FindAll(x => !_professoresCache.ContainsKey(x));
            if (toAddProfessores == null || !toAddProfessores.Any())
                return;

            var utilizadores = App.DB2.Query<DOUtilizador>().In("ExternalID", toAddProfessores).ToList();
            if (!utilizadores.Any())
                return;

            foreach (var item in utilizadores.GroupBy(x => x.ExternalID))
            {
                this._professoresCache[item.Key] = item.First().ID;
            }
        }

        private void AddRangeToCacheDisciplinas(List<InovarHorarioUtilizador> horarios)
        {
            var disciplinas = horarios.SelectMany(x => x.CelulaHorario.Where(w => w.Disciplina != null && !string.IsNullOrWhiteSpace(w.Disciplina.ExternalID)).Select(z => z.Disciplina.ExternalID)).Distinct().ToList();
            if (disciplinas == null || !disciplinas.Any())
                return;

            var toAddDisciplinas = disciplinas.FindAll(x => !_disciplinasCache.ContainsKey(x));
            if (toAddDisciplinas == null || !toAddDisciplinas.Any())
                return;

            var disciplinasSIGE = App.DB2.Query<DODisciplina>().In("ExternalID", toAddDisciplinas).ToList();
            if (!disciplinasSIGE.Any())
                return;

            foreach (var item in disciplinasSIGE.GroupBy(x => x.ExternalID))
            {
                this._disciplinasCache[item.Key] = item.First().ID;
            }
        }

        private void AddRangeToCacheSalas(List<InovarHorarioUtilizador> horarios)
        {
            // Rooms with a blank name are not prefetched even when they have an external ID, so
            // they are resolved later through TryGetIdSalaSige.
            var salas = horarios.SelectMany(x => x.CelulaHorario.Where(w => w.Sala != null && !string.IsNullOrWhiteSpace(w.Sala.Nome) && !string.IsNullOrWhiteSpace(w.Sala.ExternalID)).Select(z => z.Sala.ExternalID)).Distinct().ToList();
            if (salas == null || !salas.Any())
                return;

            var toAddSalas = salas.FindAll(x => !_salasCache.ContainsKey(x));
            if (toAddSalas == null || !toAddSalas.Any())
                return;

            var salasSIGE = App.DB2.Query<DOSala>().In("ExternalID", toAddSalas).ToList();
            if (!salasSIGE.Any())
                return;

            foreach (var item in salasSIGE.GroupBy(x => x.ExternalID))
            {
                this._salasCache[item.Key] = item.First().ID;
            }
        }
        #endregion

        #region TryGet

        /// <summary>
        /// Returns null for any external ID not loaded by AddRangeToCache, without querying the
        /// database.
        /// </summary>
        public DOUtilizador TryGetUtilizadorSige(string externalID)
        {
            if (_utilizadoresCache.ContainsKey(externalID))
                return _utilizadoresCache[externalID];

            return null;
        }

        public long? TryGetIdProfessorSige(string externalID)
        {
            return TryGetFromCache(_professoresCache, externalID);
        }

        /// <summary>
        /// On a miss, the room comes from DOSala.Create with the Inovar name and external ID, and
        /// its ID is cached so later cells with the same room skip that call. A failed create comes
        /// back as an error result and nothing is cached.
        /// </summary>
        public Result<long?> TryGetIdSalaSige(InovarSala sala)
        {
            var key = sala.ExternalID;
            var referencia = TryGetFromCache(_salasCache, key);
            if (referencia.HasValue)
                return Result.NewOk<long?>(referencia);


            var salaSIGE = DOSala.Create(sala.Nome, sala.ExternalID);
            if (!salaSIGE.Ok)
                return Result.Error<long?>(salaSIGE.Message);


            AddToCache(_salasCache, key, salaSIGE.Value.ID);
            return Result.NewOk<long?>(salaSIGE.Value.ID);
        }

        public Result<long?> TryGetIdDisciplinaSige(InovarDisciplina disciplina)
        {
            var key = disciplina.ExternalID;
            var referencia = TryGetFromCache(_disciplinasCache, key);
            if (referencia.HasValue)
                return Result.NewOk<long?>(referencia);


            // On a miss, the subject is fetched or created from its short name, name and external
            // ID. A failure is passed back as an error result and leaves the cache unchanged.
            var disciplinaSIGE = DODisciplina.GetOrCreateByNomeAndSigla(disciplina.Sigla, disciplina.Nome, disciplina.ExternalID);
            if (!disciplinaSIGE.Ok)
                return Result.Error<long?>(disciplinaSIGE.Message);

            AddToCache(_disciplinasCache, key, disciplinaSIGE.Value.ID);
            return Result.NewOk<long?>(disciplinaSIGE.Value.ID);
        }

        private void AddToCache(Dictionary<string, long> cache, string key, long value)
        {
            // A blank key or a zero ID is not cached, yet callers still return the value, so that
            // lookup repeats on every call.
            if (string.IsNullOrWhiteSpace(key) || value == 0)
                return;

            cache[key] = value;
        }

        /// <summary>
        /// Returns null instead of throwing when the key is absent, which lets callers tell a miss
        /// from a stored ID.
        /// </summary>
        private long? TryGetFromCache(Dictionary<string, long> cache, string key)
        {
            if (cache.ContainsKey(key))
                return cache[key];

            return null;
        }
        #endregion
    }
}
