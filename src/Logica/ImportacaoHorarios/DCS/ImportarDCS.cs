/*
 * Imports a school timetable, exported as DCS text files in Folder, into SIGE records: rooms,
 * subjects, classes, lessons, and the links from lessons to rooms and teachers. Verify must run
 * first. It detects the file suffix, checks that all six files exist, reads them into the external
 * lists and loads the active school year, all of which Import relies on. GetAssociacaoTurmas pairs
 * external classes with SIGE classes, from saved pairings or by name matching, and ImportTurmas
 * writes through those pairs. Import runs its steps in a fixed order because each later step looks
 * up records that earlier steps loaded or saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MicroIO.Core;
using MicroIO.Core.Serializers;
using MicroIO.Core.Types;
using MicroIO.Partners.DCS;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using System.Threading;
using SIGE.Business.Enums;
using SIGE.Business.Types;

using MioResources = App_GlobalResources.MioResources.MioResources;

namespace IntegracoesDeDados.Logica.ImportacaoHorarios.DCS
{
    public class ImportarDCS : ImportarHorarios
    {
        /// <summary>
        /// Chooses the lessons row format: v3 reads DCSHorarioV3 rows and any other value reads
        /// DCSHorario rows, both from the same lessons file.
        /// </summary>
        private VersaoDCS Versao;
        /// <summary>
        /// External rows filled by Verify; the Import steps use them directly, so Verify must have
        /// succeeded first.
        /// </summary>
        private List<IDCSHorario> Horarios;
        private List<DCSTempo> Tempos;
        private List<DCSTurma> Turmas;
        private List<DCSProfessor> Professors;
        private List<DCSSala> Salas;
        private List<DCSDisciplina> Disciplinas;

       
        /// <summary>
        /// SIGE records used as lookup tables during Import; rooms and subjects come back from the
        /// base Import step, and the others are loaded lazily or reloaded.
        /// </summary>
        private List<DODisciplina> SigeDisciplinas;  
        private List<DOTurma> SigeTurmas;  
        private List<DOSala> SigeSalas;  
        private List<DOHorarioSala> SigeHorarioSalas;  
        private List<DOUtilizador> SigeProfessores;  
        private List<DOHorarioSalaProfessor> SigeHorarioSalaProfessores;  

        /// <summary>
        /// Active school year loaded by Verify and stamped on every imported lesson.
        /// </summary>
        private DOAnoLectivo AnoLectivo;

        /// <summary>
        /// File suffix found in Folder; until GetTipoFicheiro runs it stays Undefined, and
        /// GetFileName then builds names ending in ".Undefined".
        /// </summary>
        private DCSTipoFicheiro TipoFicheiro = DCSTipoFicheiro.Undefined;


        /// <summary>
        /// Only stores the version; no file is touched until ContainsHeaders, Verify or
        /// GetAssociacaoTurmas runs.
        /// </summary>
        public ImportarDCS(string folder, VersaoDCS versao, CancellationToken cancellationToken)
            : base(folder, cancellationToken)
        {
            Versao = versao;
        }


        /// <summary>
        /// Tells whether the first non-blank line of the lessons file (for v3) or of the time-slots
        /// file is a header, by looking for "codigo" in any case. A file holding only blank lines
        /// gives false. The path comes from GetFileName, so TipoFicheiro should already be
        /// detected.
        /// </summary>
        protected override bool ContainsHeaders
        {
            get
            { 
                var file = "";
                if (Versao == VersaoDCS.v3)
                    file = Path.Combine(Folder, GetFileName<DCSHorarioV3>());
                else
                    file = Path.Combine(Folder, GetFileName<DCSTempo>());

                // Blank lines are dropped so that leading empty lines don't hide the header line.
                var strs = File.ReadAllLines(file).ToList();
                strs.RemoveAll(p => string.IsNullOrEmpty(p));
                var str = strs.FirstOrDefault();
                if (str == null)
                    return false;

                return str.ToLower().Contains("codigo");
            }
        }

        /// <summary>
        /// Builds the external-to-SIGE class pairs used by ImportTurmas. Turmas is read from disk
        /// only if Verify has not loaded it, but SigeTurmas is reloaded on every call. A list kept
        /// from an earlier call is returned as it is; otherwise the new list is kept in
        /// AssociacaoTurmas, so later calls give the same pairs.
        /// </summary>
        public override Result<List<AssociacaoTurma>> GetAssociacaoTurmas()
        {

            // Detected here as well, so the file name below can be built even when Verify has not
            // run.
            TipoFicheiro = GetTipoFicheiro();
            // ler Turmas externas: usar a variavel Turmas
            if (this.Turmas == null)
            {
               var res =  FileExists<DCSTurma>();
               if (!res.Ok)
                   return Result.Error<List<AssociacaoTurma>>(res.Message);

               var res2 = LerFicheiro<DCSTurma>();
               if (!res2.Ok)
                   return Result.Error<List<AssociacaoTurma>>(res2.Message);

               this.Turmas = res2.Value;
            }


            // ler Turmas SIGE
            this.SigeTurmas = (DOTurma.GetTurmasActivas()).ToList();

            // retornar as turmas associadas caso já exista
            if (AssociacaoTurmas != null)
                 return Result.NewOk<List<AssociacaoTurma>>(AssociacaoTurmas);


            //Ler Associações já efectuadas
            var Asso = App.DB2.Query<DOImportacaoHorarioAssociacaoTurma>().ToList();

            // - Retorn lista de associações na base de dados
            this.AssociacaoTurmas =     (from assDB in Asso
                                        join turmaSige in SigeTurmas on assDB.TurmaSige equals turmaSige.ID
                                        join turmaExterna in this.Turmas on assDB.TurmaExterna equals turmaExterna.ID
                                        select new { assDB, turmaSige })
                                        .Select(a => new AssociacaoTurma { 
                                            ID                  = a.assDB.ID,
                                            TurmaExternaID      = a.assDB.TurmaExterna,
                                            TurmaExternaNome    = a.assDB.DescricaoTurmaExterna,
                                            TurmaSIGEID         = a.turmaSige.ID,
                                            TurmaSIGENome       = a.turmaSige.AnoTurma
                                        }).ToList();
            

            // - adcionar as que não foram associadas // caso seja inicialmente criada ou ocorra alguma alteração noutra fonte de dados
            if (Turmas.Count > AssociacaoTurmas.Count)
            {
                // Saved pairs survive the joins above only when their SIGE class is active and
                // their external class is in the file. This step runs only when the file has more
                // classes than pairs kept. Unpaired external classes are matched by name with
                // Campare, and the first matching active SIGE class wins.
                var turmasNovas = Turmas.Where(p => !AssociacaoTurmas.Any(a => a.TurmaExternaID == p.ID)).ToList();
                turmasNovas.ForEach(
                    tna =>
                    {
                        var  tExist = SigeTurmas.FirstOrDefault(p => Campare(tna, p));
                        if (tExist != null)
                        {
                            AssociacaoTurmas.Add(new AssociacaoTurma
                            {
                                TurmaExternaID = tna.ID,
                                TurmaExternaNome = tna.Descritivo,
                                TurmaSIGEID = tExist.ID,
                                TurmaSIGENome = tExist.Nome,
                            });
                        }
                    });
                // Any external class still unpaired is added with only its external side, leaving
                // the SIGE side unset.
                Turmas.ForEach(p =>
                {
                    if (!AssociacaoTurmas.Any(t => t.TurmaExternaID == p.ID))
                        AssociacaoTurmas.Add(new AssociacaoTurma
                        {
                            TurmaExternaID = p.ID, 
                            TurmaExternaNome = p.Descritivo
                        });
                });
            }


            // The pairs travel as the result's Value, which is the only part ImportTurmas reads.
            return Result.Error<List<AssociacaoTurma>>(AssociacaoTurmas, "");
        }


        /// <summary>
        /// Three tests, any one of which is enough: the SIGE name in lower case equals the letters
        /// of the external description and the years agree; the letters and digits of the SIGE name
        /// equal the external letters and year; or the SIGE year-and-class text equals the external
        /// description, ignoring case. For example, AnoTurma "8º A" matches the description "8º a"
        /// by the third test.
        /// </summary>
        private bool Campare(DCSTurma turmaExterna, DOTurma turmaSIGE)
        {
            
            // Ex: 8º A
            var extNomes = OnlyLetters(turmaExterna.Descritivo);
            var sigeTurma = OnlyLetters(turmaSIGE.Nome);
            var sigeAno = OnlyNumbers(turmaSIGE.Nome);
            if (turmaSIGE.Nome.ToLower() == extNomes && turmaSIGE.Ano == turmaExterna.GetAno())
                return true;
            else if (sigeTurma == extNomes && sigeAno == turmaExterna.GetAno())
                return true;
            else if (turmaSIGE.AnoTurma.ToLower() == turmaExterna.Descritivo.ToLower())
                return true;
            return false;
        }


        /// <summary>
        /// Runs rooms and subjects first to fill SigeSalas and SigeDisciplinas, then classes to set
        /// their external IDs, then lessons, which look up subjects and classes, then room links,
        /// which need saved lessons and rooms. Row errors are reported inside the steps rather than
        /// returned here.
        /// </summary>
        public override Result Import()
        {

            ImportarSalas();

            ImportDisciplinas();

            ImportTurmas();

            ImportHorarios();

            ImportHorarioSala();
            
            return Result.NewOk("");
        }

        /// <summary>
        /// Links each lesson to its room and, when the room link is new, to its teacher. Lessons
        /// without a SIGE ID are skipped, as are lessons whose room code matches no SIGE room by
        /// ExternalID. The three lookup lists are loaded once and extended with each newly saved
        /// record.
        /// </summary>
        private void ImportHorarioSala()
        {
            // Row number for error reports and progress; it advances for every lesson, skipped
            // ones included, because the increment sits in finally.
            int linhaAtual = 1;
            // ler lista de Horario sala na base de dados
            if (this.SigeHorarioSalas == null)
                this.SigeHorarioSalas = SIGE.Business.Data.DOHorarioSala.GetByAnoLetivoAtual();

            if (this.SigeProfessores == null)
                this.SigeProfessores = SIGE.Business.Data.DOUtilizador.GetByTipo(UtilizadorGrupoTipos.Professor).ToList();

            // ler lista de Horario Sala Professor na base de dados
            if (this.SigeHorarioSalaProfessores == null)
            {
                this.SigeHorarioSalaProfessores = SIGE.Business.Data.DOHorarioSalaProfessor.GetByAnoLetivoAtual();
            }
            

            foreach (var horario in this.Horarios)
            {
                try
                {
                    if (!horario.SigeID.HasValue)
                    {
                        continue;
                    }

                    // Get Sala Sige
                    var salaSIGE = SigeSalas.Find(o => o.ExternalID == horario.SalaAsStr);
                    if (salaSIGE == null)
                    {
                        continue;
                    }

                    //  Get HorarioSala
                    var HS = SigeHorarioSalas.Find(horario.ID);

                    // With no saved room link for this lesson's ID, a new record is started, keyed
                    // by that ID.
                    if (HS == null)
                    {
                        HS = new DOHorarioSala
                        {
                            ExternalID = horario.ID,
                        };
                    }
                    HS.refSala = salaSIGE.SalaID;
                    HS.refHorario = horario.SigeID;

                    // An existing room link counts as not new. For such a lesson the save still
                    // runs with the lesson's current room, but the teacher step is skipped, so the
                    // teacher is only set when the room link is first created.
                    var isNew = HS.ID == 0;

                    // Save
                    var res = App.DB2.Save(HS);
                    // Report Erro
                    if (!res.Ok)
                    {
                        ReportError<DCSHorario>(linhaAtual, res.Message);

                    }
                    else if (isNew)
                    {
                        SigeHorarioSalas.Add(HS);

                        // Importar Horario Sala Professor
                        var Professor = SigeProfessores.Find(horario.ProfessorAsStr);
                        // A missing teacher is reported and the loop moves on; the room link saved
                        // above stays in place.
                        if (Professor == null)
                        {
                            ReportError<DCSHorario>(linhaAtual, "Não existe professor com o ID:" + horario.ProfessorAsStr);
                            continue;
                        }

                        var HSP = SigeHorarioSalaProfessores.Find(horario.ID);
                        if (HSP == null)
                        {
                            HSP = new DOHorarioSalaProfessor();
                            HSP.ExternalID = horario.ID;
                        }

                        // isNew is reused for the teacher link and only decides whether HSP joins
                        // the list.
                        isNew = HSP.ID == 0;

                        // The teacher link points at the value returned by saving the room link.
                        HSP.refHorarioSala = res.Value;
                        HSP.Professor = Professor;
                        res = App.DB2.Save(HSP);

                        if (!res.Ok)
                        {
                            ReportError<DCSHorario>(linhaAtual, res.Message);
                            continue;
                        }
                        else if (isNew)
                        {
                            SigeHorarioSalaProfessores.Add(HSP);
                        }
                    }
                }
                catch (Exception ex)
                {
                   ReportError<DCSHorario>(linhaAtual, ex);
                }
                finally
                {
                    linhaAtual++;
                    // Report Progress
                    ReportProgress(linhaAtual, Horarios.Count, MioResources.Strings.AssociacaoSalasAoHorario);
                }
            }

        }

        /// <summary>
        /// For each class, hands its file rows, the mapping below and its saved lessons to the base
        /// Import, then removes saved lessons the file no longer holds. Lessons are grouped by
        /// class code. A group whose code finds no SIGE class is skipped entirely, leaving that
        /// class's lessons untouched.
        /// </summary>
        private void ImportHorarios()
        {
            // Report Progess
            ReportProgress(1, 100, MioResources.Strings.InicioImportacaoHorarios);

            var now = App.DB2.Now;

            var horarioGrupos = Horarios.GroupBy(p => p.TurmaAsStr);

            foreach (var hg in horarioGrupos)
            {
                //Fazer lista de horarios externos da Turma
                var horarioList = hg.ToList();

                // Identificar a turma SIGE
                var turmaSIGE = SigeTurmas.Find(hg.Key);

                if (turmaSIGE == null)
                    continue;

                // Fazer lista de horarios da bd
                var horariosSIGE = DOHorario.GetByTurma(turmaSIGE);

                // Importar
                Import(horarioList,
                    (externo, sige) =>
                    {
                        // Subjects come from ImportDisciplinas and time slots from Tempos; a
                        // time-slot code not found there makes the mapping return an error for
                        // that row.
                        sige.Disciplina = SigeDisciplinas.Find(externo.DisciplinaAsStr);
                        sige.refAnoLectivo = AnoLectivo.ID;
                        sige.Turma = turmaSIGE;
                        sige.Tipo = HorarioTipos.Normal;
                        // buscar tempo 
                        var tempo = DCSHorario.GetTempo(this.Tempos, externo.TempoAsInt, this.Versao);
                        if (tempo == null)
                            return Result.Error("Não existe tempo com o ID:" + externo.TempoAsInt);

                        sige.DiaDaSemana = tempo.DayOfWeek;
                        sige.Inicio = tempo.Inicio;
                        sige.Fim = tempo.Fim;

                        return Result.NewOk("");
                    },
                    horariosSIGE);

                // Saved lessons of this class are removed when their external ID is empty or
                // absent from the file's group.
                var idsForDelete = horariosSIGE.Where(p => !horarioList.Exists(a => a.ID == p.ExternalID) || string.IsNullOrEmpty(p.ExternalID)).Select(p => p.ID).ToArray();
                if (idsForDelete.Count() > 0)
                {
                     // Teacher links go first, then room links, then lessons, so no link row is
                     // left pointing at a removed lesson. For example, ids 4 and 9 give the
                     // condition "refHorario in (4,9)".
                     App.DB2.Delete<DOHorarioSalaProfessor>(@"refHorarioSala  in 
                                                                    (select HorarioSalaID from tblHorarioSala 
                                                                     where refHorario in (" + string.Join(",", idsForDelete) + "))");
                    App.DB2.Delete<DOHorarioSala>(@"refHorario in ("+string.Join(",", idsForDelete)+")");
                    App.DB2.Delete<DOHorario>(@"HorarioEscolarID in (" + string.Join(",", idsForDelete) + ")");
                }
            }
        }

        /// <summary>
        /// Writes each paired external class onto its SIGE class: external ID, name, year, year
        /// record, active school year and current establishment. Pairs with no external class in
        /// the file, or with no matching SIGE class, are skipped. This runs before ImportHorarios,
        /// which looks classes up by the lessons' class code.
        /// </summary>
        private void ImportTurmas()
        {
            // Report Progress
            ReportProgress(1, 100, MioResources.Strings.Inicio_da_importacao_de_turmas);
            // A skipped pair leaves the try before the increment below, so only processed pairs
            // advance this counter.
            int linhaAtual = 1;

            if (SigeTurmas == null)
                SigeTurmas = ( DOTurma.GetTurmasActivas()).ToList();
            
            // GetAssociacaoTurmas reloads SigeTurmas from the database, replacing the list loaded
            // just above.
            foreach (var associacao in GetAssociacaoTurmas().Value)
            {
                try
                {
                    var turma = this.Turmas.FirstOrDefault(p => p.ID == associacao.TurmaExternaID);

                    if (turma == null)
                        continue;

                    DOTurma turmaSIGE = null;
                    turmaSIGE = SigeTurmas.FirstOrDefault(pj => pj.ID == associacao.TurmaSIGEID);
                    if (turmaSIGE == null)
                        continue;

                    turmaSIGE.ExternalID = turma.ID;
                    turmaSIGE.Nome = turma.GetDescricao();
                    turmaSIGE.Ano = turma.GetAno();
                    // Ano
                    turmaSIGE.refAno = DOAno.CreateOrReturn(turma.GetAno()).ID;
                    // AnoLectivo
                    turmaSIGE.refAnoLectivo = DOAnoLectivo.GetAnoLectivoActivo().ID;
                    // Estabelecimento
                    turmaSIGE.refEstablecimento = DOEstablecimento.GetAtual().ID;

                    var isNew = turmaSIGE.ID == 0;

                    //Save
                    var res = App.DB2.Save(turmaSIGE);
                    if (!res.Ok)
                    {
                        ReportError<DCSTurma>(linhaAtual, res.Message);
                    }
                    else
                    {
                        if (isNew)
                        {
                            SigeTurmas.Add(turmaSIGE);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ReportError<DCSTurma>(linhaAtual, ex);
                }
                linhaAtual++;

            }
        }

        /// <summary>
        /// Imports subject rows through the base Import, copying the full name, and keeps the
        /// returned SIGE subjects for the lesson mapping.
        /// </summary>
        private void ImportDisciplinas()
        {
            // Report Progress
            ReportProgress(1, 100, MioResources.Strings.InicioImportacaoDisciplinas);
            // Import
            this.SigeDisciplinas = Import(Disciplinas,
                                            // add sige
                                            (externa, sige) =>
                                            {
                                                sige.Nome = externa.NomeCompleto; 
                                                    
                                                return Result.NewOk("");
                                            });
            
        }


        /// <summary>
        /// Same pattern as subjects; SigeSalas is later searched by ExternalID against each
        /// lesson's room code.
        /// </summary>
        private void ImportarSalas()
        {
            // Report Progress
            ReportProgress(1, 100, MioResources.Strings.InicioImportacaoSalas);

            
            // Import
            this.SigeSalas = Import(Salas,
                                    // add sige
                                    (externa, sige) =>
                                        {
                                            sige.Nome = externa.Descritivo;
                                            return Result.NewOk("");
                                        });
        }


        /// <summary>
        /// Checks the six files in a fixed order and returns the first failure, then reads them and
        /// loads the active school year. Reading stops at the first error, so on failure some lists
        /// may already be filled while the rest keep their earlier values.
        /// </summary>
        public override Result Verify()
        {
            TipoFicheiro = GetTipoFicheiro();

            var res = Result.NewOk("");

            
            res = FileExists<DCSDisciplina>();
            if (!res.Ok)
                return res;

            res = FileExists<DCSHorario>();
            if (!res.Ok)
                return res;

            res = FileExists<DCSTurma>();
            if (!res.Ok)
                return res;

            res = FileExists<DCSProfessor>();
            if (!res.Ok)
                return res;

            res = FileExists<DCSSala>();
            if (!res.Ok)
                return res;

            res = FileExists<DCSTempo>();
            if (!res.Ok)
                return res;

           

            Result<List<DCSTempo>> tempos;

            if (Versao == VersaoDCS.v3)
            {
                // Either way the rows are stored as IDCSHorario, so later steps work the same for
                // both formats.
                var r = LerFicheiro<DCSHorarioV3>();
                if (!r.Ok)
                    return r.ToResult();
                this.Horarios = r.Value.Cast<IDCSHorario>().ToList();
            }
            else
            {
                var r = LerFicheiro<DCSHorario>();
                if (!r.Ok)
                    return r;
                this.Horarios = r.Value.Cast<IDCSHorario>().ToList();
            }
            
            tempos = LerFicheiro<DCSTempo>();
            if (!tempos.Ok)
                return tempos;
            this.Tempos = tempos.Value;


            var turmas = LerFicheiro<DCSTurma>();
            if (!turmas.Ok)
                return turmas;
            this.Turmas = turmas.Value;


            var professores = LerFicheiro<DCSProfessor>();
            if (!professores.Ok)
                return professores;
            this.Professors = professores.Value;


            var salas = LerFicheiro<DCSSala>();
            if (!salas.Ok)
                return salas;
            this.Salas = salas.Value;

            var disciplinas = LerFicheiro<DCSDisciplina>();
            if (!disciplinas.Ok)
                return disciplinas;
            this.Disciplinas = disciplinas.Value;

            // Every imported lesson needs this year, so a missing one fails the check.
            this.AnoLectivo = DOAnoLectivo.GetAnoLectivoActivo();
            if (this.AnoLectivo == null)
                return Result.Error(MioResources.Strings.FaltaConfigurarAnoLetivoAtivo);

            return Result.NewOk("");
        }


        /// <summary>
        /// Builds names such as "microio_turmas.v11" from the detected file type. Unknown types
        /// give an empty name. DCSHorarioV3 reads the same lessons file as DCSHorario.
        /// </summary>
        protected override string GetFileName<T>()
        {
            // Enum.GetName returns the member name, so v11 yields the suffix "v11" and an
            // undetected type yields "Undefined".
            var prefix = Enum.GetName(typeof(DCSTipoFicheiro), TipoFicheiro);

            var name = "";

            var type = typeof(T);

            if (type == typeof(DCSDisciplina))
                name = "microio_disciplinas";
            else if (type == typeof(DCSHorario) || type == typeof(DCSHorarioV3))
                name = "microio_horarios";
            else if (type == typeof(DCSProfessor))
                name = "microio_profs";
            else if (type == typeof(DCSSala))
                name = "microio_salas";
            else if (type == typeof(DCSTempo))
                name = "microio_tempos";
            else if (type == typeof(DCSTurma))
                name = "microio_turmas";
            else
                return "";

            return name + "." + prefix;
        }

        
        /// <summary>
        /// True when Folder holds at least one file with the given extension; subfolders are not
        /// searched.
        /// </summary>
        private bool ExtensaoExiste(string extensao)
        {
            var files = Directory.GetFiles(Folder, "*." + extensao);
            if (files.Length == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Probes the extensions in a fixed order and returns the first one present, so a folder
        /// holding both .v9 and .v12 files is read as v9. With none of them present the result is
        /// Undefined.
        /// </summary>
        private DCSTipoFicheiro GetTipoFicheiro()
        {
            if (ExtensaoExiste("v9"))
                return DCSTipoFicheiro.v9;
            else if (ExtensaoExiste("v10"))
                return DCSTipoFicheiro.v10;
            else if (ExtensaoExiste("v11"))
                return DCSTipoFicheiro.v11;
            else if (ExtensaoExiste("v12"))
                return DCSTipoFicheiro.v12;
            else if (ExtensaoExiste("v13"))
                return DCSTipoFicheiro.v13;
            else if (ExtensaoExiste("v14"))
                return DCSTipoFicheiro.v14;
            else if (ExtensaoExiste("v15"))
                return DCSTipoFicheiro.v15;
            else if (ExtensaoExiste("sig"))
                return DCSTipoFicheiro.sig;
            else if (ExtensaoExiste("FMM"))
                return DCSTipoFicheiro.FMM;
            else
                return DCSTipoFicheiro.Undefined;
        }

        
    }
}
