/*
 * Imports timetable data from six header-less text files in a folder into SIGE entities for the
 * active school year. Verify checks that every file exists, parses each into the in-memory lists
 * and loads the active school year. Import depends on those lists, so Verify must succeed first.
 * Import runs rooms, disciplines, classes, timetable rows and then room/teacher links, because
 * each step looks up SIGE entities stored in fields by an earlier one. GetAssociacaoTurmas pairs
 * external classes with SIGE classes, first from saved associations and then by name matching, and
 * ImportTurmas uses that pairing.
 */
using CsvHelper;
using CsvHelper.Configuration;
using IntegracoesDeDados.Logica.ImportacaoHorarios;
using MicroIO.Core.Extensions;
using MicroIO.Core.Types;
using MioResources;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using SIGE.Business.Extensions;
using SIGE.Business.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace IntegracoesDeDados.Logica.ImportacaoHorarios.GPUntis
{
    /// <summary>
    /// Keeps the parsed external rows and the SIGE entities they map to in fields, so that later
    /// import steps can look up the results of earlier ones.
    /// </summary>
    public class ImportarGPUntis : ImportarHorarios
    {
        #region Variáveis

        /// <summary>
        /// Parsed external rows, set by Verify. Turmas can also be filled by GetAssociacaoTurmas
        /// when it is called first.
        /// </summary>
        private List<GPUHorario> Horarios = null;
        private List<GPUAula> Aulas = null;
        private List<GPUTurma> Turmas = null;
        private List<GPUProfessor> Professors = null;
        private List<GPUSala> Salas = null;
        private List<GPUDisciplina> Disciplinas = null;

        /// <summary>
        /// SIGE entities. SigeDisciplinas and SigeSalas are the results of the discipline and room
        /// imports, and the others are loaded when first needed.
        /// </summary>
        private List<DODisciplina> SigeDisciplinas = null;
        private List<DOTurma> SigeTurmas = null;
        private List<DOSala> SigeSalas = null;
        private List<DOHorarioSala> SigeHorarioSalas = null;
        private List<DOUtilizador> SigeProfessores = null;
        private List<DOHorarioSalaProfessor> SigeHorarioSalaProfessores = null;

        /// <summary>
        /// Active school year, set only by Verify. ImportHorarios reads its ID, so it stays null
        /// until Verify has run.
        /// </summary>
        private DOAnoLectivo AnoLectivo = null;

        /// <summary>
        /// Declares that the input files carry no header row.
        /// </summary>
        protected override bool ContainsHeaders { get { return false; } }
        #endregion

        #region Construtores e Destrutores
        public ImportarGPUntis(string folder, CancellationToken cancellationToken) : base(folder, cancellationToken) { }
        #endregion

        #region Metodos
        /// <summary>
        /// Checks that all six files exist before parsing any of them, so a missing file is
        /// reported ahead of any parse error. Each step returns the first failing result unchanged.
        /// </summary>
        public override Result Verify()
        {

            Result result = Result.NewOk();

            result = FileExists<GPUHorario>();
            if (!result.Ok) return result;

            result = FileExists<GPUAula>();
            if (!result.Ok) return result;

            result = FileExists<GPUTurma>();
            if (!result.Ok) return result;

            result = FileExists<GPUProfessor>();
            if (!result.Ok) return result;

            result = FileExists<GPUSala>();
            if (!result.Ok) return result;

            result = FileExists<GPUDisciplina>();
            if (!result.Ok) return result;

            var resultHorario = LerFicheiro<GPUHorario>();
            if (!resultHorario.Ok) return resultHorario;
            Horarios = resultHorario.Value;

            var resultAula = LerFicheiro<GPUAula>();
            if (!resultAula.Ok) return resultAula;
            Aulas = resultAula.Value;

            var resultTurma = LerFicheiro<GPUTurma>();
            if (!resultTurma.Ok) return resultTurma;
            Turmas = resultTurma.Value;

            var resultProfessor = LerFicheiro<GPUProfessor>();
            if (!resultProfessor.Ok) return resultProfessor;
            Professors = resultProfessor.Value;

            var resultSala = LerFicheiro<GPUSala>();
            if (!resultSala.Ok) return resultSala;
            Salas = resultSala.Value;

            var resultDisciplina = LerFicheiro<GPUDisciplina>();
            if (!resultDisciplina.Ok) return resultDisciplina;
            Disciplinas = resultDisciplina.Value;

            // Without an active school year the import cannot stamp timetable rows, so
            // verification fails here even when every file parsed.
            AnoLectivo = DOAnoLectivo.GetAnoLectivoActivo();
            if (AnoLectivo == null) return Result.Error(Strings.FaltaConfigurarAnoLetivoAtivo);

            return Result.NewOk();
        }

        /// <summary>
        /// Decides whether an external class and a SIGE class are the same class, trying three
        /// tests in order, and the first that passes wins. The first test compares the whole
        /// lowercased SIGE name with the letters of the external description, plus the year. The
        /// second compares the letters of both names, plus the SIGE name's digits against the
        /// external year. The third ignores case on AnoTurma, so AnoTurma "10A" matches description
        /// "10a".
        /// </summary>
        bool Campare(GPUTurma turmaExterna, DOTurma turmaSIGE)
        {
            var nameExterna = OnlyLetters(turmaExterna.Descricao);
            var nameSIGE = OnlyLetters(turmaSIGE.Nome);
            var nameSIGENumber = OnlyNumbers(turmaSIGE.Nome);
            if (turmaSIGE.Nome.ToLower() == nameExterna && turmaSIGE.Ano == turmaExterna.GetAno())
                return true;
            else
             if (nameSIGE == nameExterna && nameSIGENumber == turmaExterna.GetAno())
                return true;
            else if (turmaSIGE.AnoTurma.ToLower() == turmaExterna.Descricao.ToLower())
                return true;

            return false;
        }

        /// <summary>
        /// Builds the list pairing each external class with a SIGE class. It reads the class file
        /// itself when Verify has not run, so it can be called on its own.
        /// </summary>
        public override Result<List<AssociacaoTurma>> GetAssociacaoTurmas()
        {
            if (Turmas == null)
            {
                var result = FileExists<GPUTurma>();
                if (!result.Ok) return Result.Error<List<AssociacaoTurma>>(result.Message);

                var resultMarcacoes = LerFicheiro<GPUTurma>();
                if (!resultMarcacoes.Ok) return Result.Error<List<AssociacaoTurma>>(resultMarcacoes.Message);
                Turmas = resultMarcacoes.Value;
            }

            // The active SIGE classes are reloaded on every call, even when a cached association
            // list is returned just below.
            SigeTurmas = DOTurma.GetTurmasActivas().ToList();
            if (AssociacaoTurmas != null) return Result.NewOk(AssociacaoTurmas);
            var assocTurmasDB = App.DB2.Query<DOImportacaoHorarioAssociacaoTurma>().ToList();

            // The inner joins keep only saved associations whose SIGE class is still active and
            // whose external class is still in the file. Stale rows drop out of the list.
            AssociacaoTurmas = assocTurmasDB.Join(SigeTurmas, assDB => assDB.TurmaSige, turmaSige => (long?)turmaSige.ID, (assDB, turmaSige) => new { assDB, turmaSige })
                                 .Join(Turmas, a => a.assDB.TurmaExterna, turmaExterna => turmaExterna.ID, (a, turmaExterna) =>
                                 new AssociacaoTurma
                                 {
                                     ID = a.assDB.ID,
                                     TurmaExternaID = a.assDB.TurmaExterna,
                                     TurmaExternaNome = a.assDB.DescricaoTurmaExterna,
                                     TurmaSIGEID = a.turmaSige.ID,
                                     TurmaSIGENome = a.turmaSige.AnoTurma
                                 }).ToList();
            // Name matching runs only when some external classes are still unpaired after the
            // saved associations.
            if (Turmas.Count > AssociacaoTurmas.Count)
            {
                var turmasNaoAssociadas = Turmas.Where(p => !AssociacaoTurmas.Any(a => a.TurmaExternaID == p.ID)).ToList();
                turmasNaoAssociadas.ForEach(tna =>
                {
                    // Takes the first active SIGE class that Campare accepts, so with two
                    // candidates the order of SigeTurmas decides.
                    var TurmaSIGE = SigeTurmas.FirstOrDefault(p => Campare(tna, p));

                    if (TurmaSIGE != null)
                    {
                        AssociacaoTurmas.Add(new AssociacaoTurma
                        {
                            TurmaExternaID = tna.ID,
                            TurmaExternaNome = tna.Descricao,
                            TurmaSIGEID = TurmaSIGE.ID,
                            TurmaSIGENome = TurmaSIGE.Nome
                        });

                    }
                });

                // Any external class still unpaired gets an entry with no SIGE class, so in this
                // branch the list covers every class in the file.
                Turmas.ForEach(p =>
                {
                    if (!AssociacaoTurmas.Any(t => t.TurmaExternaID == p.ID))
                        AssociacaoTurmas.Add(new AssociacaoTurma
                        {
                            TurmaExternaID = p.ID,
                            TurmaExternaNome = p.Descricao
                        });
                });
            }
            // The list is carried as the result's Value with an empty message. ImportTurmas reads
            // Value without checking Ok.
            return Result.Error<List<AssociacaoTurma>>(AssociacaoTurmas, "");

        }

        /// <summary>
        /// The steps run in this order because salas and disciplines must exist before timetable
        /// rows refer to them, and classes before rows are grouped by class. Failures inside a step
        /// go through ReportError, so this returns Ok even when rows fail.
        /// </summary>
        public override Result Import()
        {

            ImportarSalas();
            Thread.Sleep(500);
            ImportDisciplinas();
            Thread.Sleep(500);
            ImportTurmas();
            Thread.Sleep(500);
            ImportHorarios();
            Thread.Sleep(500);
            ImportHorarioSala();

            return Result.NewOk();
        }

        /// <summary>
        /// For each external timetable row that has a SigeID, links the SIGE room whose ExternalID
        /// equals the row's SalaID. When that link is new, it also attaches the teacher of the
        /// row's lesson.
        /// </summary>
        private void ImportHorarioSala()
        {
            ReportProgress(0, Horarios.Count, "Início importação horários sala");
            int i = 0;

            // Caches are loaded once and grown as records are created, so a second pass in the
            // same run finds what the first pass saved.
            if (SigeHorarioSalas == null) SigeHorarioSalas = DOHorarioSala.GetByAnoLetivoAtual();
            if (SigeProfessores == null) SigeProfessores = DOUtilizador.GetByTipo(UtilizadorGrupoTipos.Docente).ToList();
            if (SigeHorarioSalaProfessores == null)
            {
                SigeHorarioSalaProfessores = DOHorarioSalaProfessor.GetByAnoLetivoAtual();
            }
            // External teacher IDs already reported, so each missing teacher is announced once
            // rather than on every row.
            var professoresNaoEncontrados = new List<string>();

            foreach (var horario in Horarios)
            {
                i++;
                int impar;
                // Progress is reported only on even counters, for example rows 2, 4 and 6, to
                // halve the number of updates.
                Math.DivRem(i, 2, out impar);
                if (impar == 0)
                {
                    ReportProgress(i, Horarios.Count);
                }
                try
                {
                    if (!horario.SigeID.HasValue) continue;

                    // SigeSalas comes from ImportarSalas, so this lookup needs the room step to
                    // have run in the same import.
                    var sala = SigeSalas.Find(o => o.ExternalID == horario.SalaID);
                    if (sala == null)
                    {
                        continue;
                    }

                    // Reuses the existing room link for this row's ID. Otherwise it builds a new
                    // one carrying the external ID, room and timetable reference.
                    var horariosala = SigeHorarioSalas.Find(horario.ID) ?? new DOHorarioSala() { ExternalID = horario.ID, refSala = sala.SalaID, refHorario = horario.SigeID };
                    // Captured before saving, because saving an unsaved record gives it an ID.
                    bool created = horariosala.ID == 0;
                    Result<long> saveResult = App.DB2.Save(horariosala);

                    if (!saveResult.Ok)
                    {
                        ReportError<GPUAula>(i, saveResult.Message);
                        continue;
                    }
                    // The teacher link is handled only for newly created room links. Existing room
                    // links are saved again but their teacher is left unchanged.
                    if (created)
                    {
                        SigeHorarioSalas.Add(horariosala);
                        var aula = Aulas.Find(horario.AulaID);
                        var professorGPU = Professors.Find(aula.ProfessorID);
                        if (professorGPU == null)
                        {
                            if (!professoresNaoEncontrados.Contains(aula.ProfessorID))
                            {
                                professoresNaoEncontrados.Add(aula.ProfessorID);
                                ReportProgress(i, Horarios.Count, "Não existe professor com o ID:" + aula.ProfessorID);

                            }
                            continue;
                        }

                        // The SIGE teacher is matched by the external process number against the
                        // text form of Processo.
                        var professor = SigeProfessores.FirstOrDefault(p => p.Processo.ToString() == professorGPU.NProcesso);
                        if (professor == null)
                        {
                            if (!professoresNaoEncontrados.Contains(aula.ProfessorID))
                            {
                                professoresNaoEncontrados.Add(aula.ProfessorID);
                                ReportProgress(i, Horarios.Count, "Não existe professor com o ID:" + aula.ProfessorID);

                            }
                            continue;
                        }

                        var horarioProfessor = SigeHorarioSalaProfessores.Find(horario.ID) ?? new DOHorarioSalaProfessor() { ExternalID = horario.ID };
                        created = horarioProfessor.ID == 0;
                        // The value returned by the room-link save becomes the teacher link's
                        // reference to that room link.
                        horarioProfessor.refHorarioSala = saveResult.Value;
                        horarioProfessor.Professor = professor;

                        saveResult = App.DB2.Save(horarioProfessor);

                        if (!saveResult.Ok)
                        {
                            ReportError<GPUAula>(i, saveResult.Message);
                            continue;
                        }
                        if (created)
                        {
                            SigeHorarioSalaProfessores.Add(horarioProfessor);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception exc)
                {
                    ReportError<GPUAula>(i, exc);
                }
            }

            ReportProgress(100, 100, "Horários sala importados.");
        }

        /// <summary>
        /// Imports timetable rows one external class at a time, then deletes that class's SIGE rows
        /// that are no longer in the file.
        /// </summary>
        private void ImportHorarios()
        {
            var gurpHorario = Horarios.GroupBy(p => p.TurmaID);

            ReportProgress(0, gurpHorario.Count(), Strings.InicioImportacaoHorarios);
            var DateStart = App.DB2.Now;
            foreach (var horarios in gurpHorario)
            {
                List<GPUHorario> horarioList = horarios.ToList();
                // Groups whose class key finds no SIGE class are skipped entirely, including the
                // deletion of their old rows.
                var turmaSIGE = SigeTurmas.Find(horarios.Key);
                if (turmaSIGE == null) continue;

                var horarios_db = DOHorario.GetByTurma(turmaSIGE);
                Import<GPUHorario, DOHorario>(horarioList, (externo, sige) =>
                {
                    // The numeric day is cast to DayOfWeek, so 0 is Sunday and 1 is Monday.
                    sige.DiaDaSemana = (DayOfWeek)externo.DiaSemana;
                    sige.Disciplina = SigeDisciplinas.Find(externo.DisciplinaID);
                    sige.refAnoLectivo = AnoLectivo.ID;
                    sige.Turma = turmaSIGE;
                    sige.Tipo = HorarioTipos.Normal;

                    // A row whose time slot is unknown fails with an error naming the slot ID
                    // instead of being saved with empty times.
                    var Tempo = Tempos.FirstOrDefault(p => p.ID == externo.TempoID);
                    if (Tempo == null) return Result.Error("Não existe tempo com o ID:" + externo.TempoID);

                    sige.Inicio = Tempo.Inicio;
                    sige.Fim = Tempo.Fim;

                    return Result.NewOk();
                }, horarios_db);

                // Selects DB rows of this class with an empty external ID or one absent from the
                // file. For example, stored IDs "5" and "7" against a file holding only "5" select
                // the row for "7".
                var idsForDelete = horarios_db.Where(p => !horarioList.Exists(a => a.ID == p.ExternalID) || string.IsNullOrEmpty(p.ExternalID)).Select(p => p.ID).ToArray();
                if (idsForDelete.Count() > 0)
                {

                    // Deletes teacher links, then room links, then timetable rows, so that no
                    // dependent record is left pointing at a deleted row.
                    App.DB2.Delete<DOHorarioSalaProfessor>(@"refHorarioSala  in 
                                            (select HorarioSalaID from tblHorarioSala 
                                             where refHorario in (" + string.Join(",", idsForDelete) + "))");
                    App.DB2.Delete<DOHorarioSala>("refHorario in (" + string.Join(",", idsForDelete) + ")");
                    App.DB2.Delete<DOHorario>("HorarioEscolarID in (" + string.Join(",", idsForDelete) + ")");
                }
            }
        }

        /// <summary>
        /// Walks the class associations and copies name, year, year record, school year and
        /// establishment from each external class onto its paired SIGE class.
        /// </summary>
        private void ImportTurmas()
        {
            var turmas = GetAssociacaoTurmas().Value;

            ReportProgress(0, turmas.Count, Strings.Inicio_da_importacao_de_turmas);

            int i = 0;
            if (SigeTurmas == null) SigeTurmas = DOTurma.GetTurmasActivas().ToList();
            foreach (var associacao in turmas)
            {
                i++;
                try
                {
                    var turma = Turmas.FirstOrDefault(p => p.ID == associacao.TurmaExternaID);
                    if (turma == null)
                    {
                        var msg = "Turma com o external ID " + associacao.TurmaExternaID + " não encontrada";
                        ReportProgress(i, turmas.Count, msg);
                        continue;
                    }

                    DOTurma SIGE_Turma = null;

                    // Entries without a SIGE class match nothing here, so they are reported and
                    // skipped rather than creating a class.
                    SIGE_Turma = SigeTurmas.FirstOrDefault(pj => pj.ID == associacao.TurmaSIGEID);
                    if (SIGE_Turma == null)
                    {
                        ReportProgress(i, turmas.Count, string.Format("Turma SIGE com o ID {0} não encontrada", associacao.TurmaSIGEID));
                        continue;
                    }

                    ReportProgress(i, turmas.Count, "Importa turma " + turma.GetDescricao());
                    SIGE_Turma.ExternalID = turma.ID;
                    SIGE_Turma.Nome = turma.GetDescricao();
                    SIGE_Turma.Ano = turma.GetAno();
                    // CreateOrReturn is called with the external year, and the year record it
                    // returns supplies refAno.
                    SIGE_Turma.refAno = DOAno.CreateOrReturn(turma.GetAno()).ID;
                    SIGE_Turma.refAnoLectivo = DOAnoLectivo.GetAnoLectivoActivo().ID;
                    SIGE_Turma.refEstablecimento = DOEstablecimento.GetAtual().ID;
                    bool created = SIGE_Turma.ID == 0;
                    var result = App.DB2.Save(SIGE_Turma);
                    if (!result.Ok)
                    {
                        ReportError<GPUTurma>(i, result.Message);
                        continue;
                    }
                    if (created)
                    {
                        SigeTurmas.Add(SIGE_Turma);
                    }


                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception exc)
                {
                    ReportError<GPUTurma>(i, exc);
                }
            }
        }

        /// <summary>
        /// Maps each external discipline onto a SIGE discipline by name. The returned list becomes
        /// SigeDisciplinas, which the timetable step reads to set each row's discipline.
        /// </summary>
        private void ImportDisciplinas()
        {
            ReportProgress(0, Disciplinas.Count, Strings.InicioImportacaoDisciplinas);
            SigeDisciplinas = Import<GPUDisciplina, DODisciplina>(Disciplinas, (externa, sige) =>
            {
                sige.Nome = externa.Nome;

                return Result.NewOk();
            });
        }

        /// <summary>
        /// Maps each external room onto a SIGE room by name. The returned list becomes SigeSalas,
        /// which ImportHorarioSala searches by ExternalID.
        /// </summary>
        private void ImportarSalas()
        {
            ReportProgress(0, Salas.Count, Strings.InicioImportacaoSalas);
            SigeSalas = Import<GPUSala, DOSala>(Salas, (externa, sige) =>
            {
                sige.Nome = externa.Nome;
                return Result.NewOk();
            });
        }

        /// <summary>
        /// Gives the fixed file name for each external row type, for example GPUSala reads
        /// "GPU005.txt". Any other type gives null.
        /// </summary>
        protected override string GetFileName<T>()
        {
            Type type = typeof(T);
            if (type == typeof(GPUHorario)) return "GPU001.txt";
            if (type == typeof(GPUAula)) return "GPU002.txt";
            if (type == typeof(GPUTurma)) return "GPU003.txt";
            if (type == typeof(GPUProfessor)) return "GPU004.txt";
            if (type == typeof(GPUSala)) return "GPU005.txt";
            if (type == typeof(GPUDisciplina)) return "GPU006.txt";
            return null;
        }

        #endregion
    }
}
