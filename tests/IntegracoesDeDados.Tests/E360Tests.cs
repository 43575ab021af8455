/*
 * Exercises the integration end to end through the shared host fixture. The constructor clears and
 * reseeds the tables for every test. Servico starts a replacement service that reads student data
 * from a temp JSON file. The tests then drive the controller endpoints over HTTP and read the
 * host's SQLite file directly to check what was written. Student and class JSON comes from Aluno
 * and Turma and is written by Escrever. Servico must run before Sincronizar so the URL setting
 * points at the running service, and later syncs in one test rewrite the file and reload that same
 * server.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IntegracoesDeDados.Tests
{
    /// <summary>
    /// All test classes in this collection share one HostFixture instance, so database state
    /// carries over between tests; the constructor's deletes are what isolate each test.
    /// </summary>
    [CollectionDefinition("e360")]
    public class E360Collection : ICollectionFixture<HostFixture> { }

    /// <summary>The E360 integration through the example host, against the replacement E360 service.</summary>
    [Collection("e360")]
    public class E360Tests : IDisposable
    {
        /// <summary>
        /// Indexed by the integer value of DayOfWeek, which counts from Sunday as 0, to turn the
        /// current day into the weekday code used in the timetable strings.
        /// </summary>
        private static readonly string[] Dias = { "DOM", "SEG", "TER", "QUA", "QUI", "SEX", "SAB" };
        private readonly HostFixture host;
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own temp file holding the
        /// service data; Dispose deletes it.
        /// </summary>
        private readonly string dataFile = Path.GetTempFileName();
        /// <summary>
        /// Stays null until Servico starts the service; Escrever checks it to decide whether a
        /// reload is needed.
        /// </summary>
        private Servers.Service server;

        /// <summary>
        /// Runs before every test. The page is requested first, and then the SQL empties every
        /// table the tests read or fill. It seeds one school code, two establishments, two school
        /// years (only the second active), three cycles and stored credentials. The establishment
        /// with no MISI number is the one the manual run reports as an error. The credentials match
        /// the ones Escrever writes into the service file.
        /// </summary>
        public E360Tests(HostFixture host)
        {
            this.host = host;
            host.Get("/IntegracaoE360/EditView");
            host.Sql(@"
                DELETE FROM corConfigParam; DELETE FROM tblIntegracaoE360SyncConfig; DELETE FROM tblScheduleTasks; DELETE FROM tblSchedulePeriodicity; DELETE FROM tblScheduleTaskExecutions;
                DELETE FROM tblEscaloes; DELETE FROM tblEscola; DELETE FROM tblEstablecimento; DELETE FROM tblAnoLectivo; DELETE FROM tblTurmaCiclo; DELETE FROM tblAno; DELETE FROM tblRegimeEnsino;
                DELETE FROM tblUtilizadorGrupo; DELETE FROM tblUtilizador; DELETE FROM tblUtilizadorFiliacao; DELETE FROM tblUtilizadorAnoLectivo; DELETE FROM tblTurma; DELETE FROM tblTurmaUtilizador;
                DELETE FROM tblHorario; DELETE FROM tblDisciplina;
                INSERT INTO tblEscola (Nome, CodigoEscolar) VALUES ('Agrupamento', '152000');
                INSERT INTO tblEstablecimento (ID, Nome, IDMISI) VALUES (1, 'EB 2,3', 340001), (2, 'Sede', NULL);
                INSERT INTO tblAnoLectivo (ID, Nome, Activo) VALUES (1, '2023/2024', 0), (2, '2024/2025', 1);
                INSERT INTO tblTurmaCiclo (ID, Nome) VALUES (1, '1º. Ciclo'), (2, '2º. Ciclo'), (3, '3º. Ciclo');
                INSERT INTO tblUtilizadorGrupo (ID, Tipo) VALUES (1, 1);
                INSERT INTO corConfigParam (Chave, Valor) VALUES ('UserNameE360', 'escola'), ('PasswordE360', 'segredo');");
        }

        /// <summary>
        /// Stops the service only if this test started one, then removes the data file.
        /// </summary>
        public void Dispose()
        {
            server?.Dispose();
            File.Delete(dataFile);
        }

        /// <summary>Starts the replacement service with these students and points the UrlE360 setting at it.</summary>
        private void Servico(params JObject[] alunos)
        {
            // The file is written before the service starts, so its first load already sees these
            // students.
            Escrever(alunos);
            // The server comes back through the out parameter, which Dispose later stops; the
            // return value is the base URL.
            var url = HostFixture.StartServer("e360", dataFile, out server);
            // The old row is deleted first so repeated calls leave a single UrlE360 setting
            // pointing at the service endpoint.
            host.Sql($"DELETE FROM corConfigParam WHERE Chave = 'UrlE360'; INSERT INTO corConfigParam (Chave, Valor) VALUES ('UrlE360', '{url}services/e360');");
        }

        /// <summary>
        /// Replaces the whole service data set with the expected credentials, the school code
        /// seeded in the constructor and the given students. When the service is already running,
        /// Load makes it pick up the new file, which is how tests simulate a change between two
        /// syncs.
        /// </summary>
        private void Escrever(JObject[] alunos)
        {
            File.WriteAllText(dataFile, new JObject { ["Utilizador"] = "escola", ["Password"] = "segredo", ["CodigoAgrupamento"] = 152000, ["Alunos"] = new JArray(alunos) }.ToString());
            if (server != null)
                server.Load();
        }

        /// <summary>
        /// Builds one student for the active school year with a single enrolment path in the
        /// establishment whose MISI code the constructor seeds. The dados object is modified in
        /// place to carry the number and name, so a reused object takes the latest call's values.
        /// </summary>
        private static JObject Aluno(string numero, string nome, JObject dados = null, params JObject[] turmas)
        {
            // A null dados gives a student with only the number and the name.
            var pessoais = dados ?? new JObject();
            pessoais["NumeroUnicoAluno"] = numero;
            pessoais["Nome"] = nome;
            return new JObject
            {
                ["AnoLetivo"] = "2024/2025",
                ["DadosPessoais"] = pessoais,
                ["PercursosEscolares"] = new JArray(new JObject
                {
                    ["Escola"] = new JObject { ["CodigoEscola"] = "340001" },
                    ["AnoTipoGrau"] = "5", ["NivelEnsino"] = "Básico", ["CicloTipoCurso"] = "2.ºCiclo", ["ModalidadeEnsino"] = "Regular",
                    ["Turmas"] = new JArray(turmas)
                })
            };
        }

        /// <summary>
        /// Each lesson string is subject, day, start and end separated by single spaces. For
        /// example, "Matemática SEG 08:30 09:20" gives Disciplina Matemática, DiaSemana SEG,
        /// HoraInicio 08:30 and HoraFim 09:20, so a subject name cannot contain a space.
        /// </summary>
        private static JObject Turma(string id, string nome, params string[] aulas)
        {
            var horario = new JArray();
            foreach (var aula in aulas)
            {
                var partes = aula.Split(' ');
                horario.Add(new JObject { ["Disciplina"] = partes[0], ["DiaSemana"] = partes[1], ["HoraInicio"] = partes[2], ["HoraFim"] = partes[3] });
            }
            return new JObject { ["IdTurma"] = id, ["Nome"] = nome, ["HorarioAluno"] = horario };
        }

        /// <summary>The manual sync as the page runs it: save and get the config, then the host's runner.</summary>
        private JObject Sincronizar()
        {
            // First step: saves the run choices with ID 0 and all three areas enabled; the answer
            // carries the saved configuration under Value.
            var config = JObject.Parse(host.Post("/IntegracaoE360/UpdateAndGetConfigSyncManual", ("ID", "0"), ("IntegracaoAtiva", "true"), ("Alunos", "true"), ("Horarios", "true"), ("RegrasAcesso", "true")));
            // Stops the test with the server's own message if saving failed, before any sync is
            // attempted.
            Assert.True((bool)config["Ok"], (string)config["Message"]);
            // Second step: the configuration JSON is posted as plain text to the manual runner,
            // blocking on Result, and the runner's answer with Ok and Messages is returned as
            // parsed.
            var response = host.Client.PostAsync("/ManualSync/Run/E360", new StringContent(config["Value"].ToString(), Encoding.UTF8, "text/plain")).Result;
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Reads one scalar straight from the host's SQLite file, bypassing the web app; integer
        /// results come back as long, which is why the expectations are written as 1L or 2L.
        /// </summary>
        private object Valor(string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + host.DataFile))
            {
                connection.Open();
                using (var command = new SqliteCommand(sql, connection))
                    return command.ExecuteScalar();
            }
        }

        [Fact]
        public void EditViewRendersTheSettingsWithTheLastAutomaticSync()
        {
            // Seeds a saved configuration and an automatic student-sync task with one successful
            // execution, whose time the page shows as the last sync.
            host.Sql(@"INSERT INTO corConfigParam (Chave, Valor) VALUES ('UrlE360', 'http://127.0.0.1:5082/services/e360');
                INSERT INTO tblIntegracaoE360SyncConfig (ID, IntegracaoAtiva, Horarios, RegrasAcesso, Utilizadores) VALUES (1, 1, 0, 1, 1);
                INSERT INTO tblScheduleTasks (ID, Nome, Chave, Ativo, Visivel) VALUES (7, 'Alunos', 'E360SincronizacaoUtilizadores', 1, 1);
                INSERT INTO tblScheduleTaskExecutions (Data, refScheduleTasks, Sucesso) VALUES ('2025-01-02 03:04:05', 7, 1);");

            var page = host.Get("/IntegracaoE360/EditView");

            Assert.Contains("action=\"/IntegracaoE360/Update\"", page);
            Assert.Contains("value=\"escola\"", page);
            Assert.Contains("value=\"http://127.0.0.1:5082/services/e360\" readonly", page);
            // Accented characters are rendered as numeric HTML entities, and the time appears in
            // day-month-year order, so the expected text matches that exact form.
            Assert.Contains("sincroniza&#231;&#227;o em: 02-01-2025 03:04:05)", page);
            Assert.Contains("data-source=\"/IntegracaoE360/GetEscaloes\"", page);
        }

        [Fact]
        public void IndexSincronizacaoManualRendersTheRunFormKeepingTheSchedule()
        {
            // Fetched with the ajax flag, as the page loads this form.
            var page = host.Get("/IntegracaoE360/IndexSincronizacaoManual", ajax: true);

            Assert.Contains("action=\"/IntegracaoE360/UpdateAndGetConfigSyncManual\"", page);
            // The schedule start time travels only as a hidden field, so a manual run keeps the
            // schedule, and the password field is absent from this form.
            Assert.Contains("<input type=\"hidden\" name=\"SincronizacaoAlunos.Inicio\"", page);
            Assert.DoesNotContain("name=\"PasswordE360\"", page);
            Assert.Contains("/ManualSync/Run/E360", page);
        }

        [Fact]
        public void ValidateAndGetConfigSyncManualSavesTheRunChoicesAndAnswersTheConfig()
        {
            // Regarding the validation endpoint, the asserts show it still stores the choices as
            // one config row and echoes the stored user name back.
            var result = JObject.Parse(host.Post("/IntegracaoE360/ValidateAndGetConfigSyncManual", ("ID", "0"), ("IntegracaoAtiva", "true"), ("Horarios", "true"), ("RegrasAcesso", "false"), ("Alunos", "true")));

            Assert.True((bool)result["Ok"]);
            Assert.Equal(1L, Valor("SELECT COUNT(*) FROM tblIntegracaoE360SyncConfig WHERE Horarios = 1 AND RegrasAcesso = 0"));
            Assert.True((bool)result["Value"]["Horarios"]);
            Assert.Equal("escola", (string)result["Value"]["UserNameE360"]);
        }

        [Fact]
        public void UpdateSavesCredentialsEscaloesAndTasksSeenOnReload()
        {
            host.Sql("INSERT INTO tblEscaloes (EscalaoID, Nome, deleted) VALUES (4, 'Escalão A', 0);");

            // The indexed Escaloes[0] field names bind a list of code mappings, and the student
            // area plus start time should produce an active user-sync task.
            var result = host.Post("/IntegracaoE360/Update", ("ID", "0"), ("IntegracaoAtiva", "true"), ("UserNameE360", "outra"), ("PasswordE360", "nova"), ("PerfilE360", "SRV_X"),
                ("Alunos", "true"), ("Horarios", "false"), ("RegrasAcesso", "false"), ("SincronizacaoAlunos.Inicio", "10:30"),
                ("Escaloes[0].EscalaoID", "4"), ("Escaloes[0].E360ID", "A"));

            Assert.Contains("\"Ok\":true", result);
            var page = host.Get("/IntegracaoE360/EditView");
            Assert.Contains("value=\"outra\"", page);
            Assert.Contains("value=\"SRV_X\"", page);
            Assert.Contains("name=\"SincronizacaoAlunos.Inicio\" id=\"SincronizacaoAlunos.Inicio\" value=\"10:30\"", page);
            Assert.Contains("name=\"Alunos\" id=\"Alunos\" value=\"true\" checked", page);
            Assert.DoesNotContain(".Sincronizar", page);
            // Saving turns the area flags into schedule tasks: the student task on, the timetable
            // task off, and one periodicity row of type 1; Ativo is read back as a boolean.
            Assert.Equal(true, Valor("SELECT Ativo FROM tblScheduleTasks WHERE Chave = 'E360SincronizacaoUtilizadores'"));
            Assert.Equal(false, Valor("SELECT Ativo FROM tblScheduleTasks WHERE Chave = 'E360SincronizacaoHorarios'"));
            Assert.Equal(1L, Valor("SELECT Tipo FROM tblSchedulePeriodicity"));
            Assert.Equal("A", Valor("SELECT E360ID FROM tblEscaloes WHERE EscalaoID = 4"));
        }

        [Fact]
        public void GetEscaloesListsTheEscaloesNotDeletedWithTheirE360Code()
        {
            // Row 3 is flagged deleted and row 2 has no code, so the list should hold rows 1 and 2
            // in that order, the missing code included.
            host.Sql("INSERT INTO tblEscaloes (EscalaoID, Nome, E360ID, deleted) VALUES (1, 'Escalão A', 'A', 0), (2, 'Escalão B', NULL, 0), (3, 'Antigo', 'X', 1);");

            var data = (JArray)JObject.Parse(host.Post("/IntegracaoE360/GetEscaloes"))["Data"];

            Assert.Equal(2, data.Count);
            Assert.Equal("Escalão A", (string)data[0]["Nome"]);
            Assert.Equal("A", (string)data[0]["E360ID"]);
            Assert.Equal(2, (int)data[1]["EscalaoID"]);
        }

        [Fact]
        public void ManualRunCreatesTheStudentsWithGuardiansAccessClassesAndTimetablesThenUpdatesThem()
        {
            // The exit permissions "1", "0" and "1" are expected back as the lunch, free and
            // last-lesson access flags 1|0|1, and the postal code and its extension as one
            // hyphen-joined value.
            var dados = JObject.Parse(@"{ ""NIF"": ""123456789"", ""NumeroProcessoInterno"": ""501"", ""Genero"": ""F"", ""DataNascimento"": ""2013-04-12"",
                ""DadosASE"": { ""EscalaoASE"": ""C"", ""ReforcoEscalao"": ""REF2"" },
                ""Filiacao1"": { ""Parentesco"": ""Mãe"", ""Nome"": ""Rita"", ""Morada"": { ""Endereco"": ""Rua 1"", ""CodigoPostal"": ""4700"", ""CodigoPostalExt"": ""123"" } },
                ""Filiacao2"": { ""Parentesco"": ""Pai"", ""Nome"": ""João"" },
                ""AutorizacoesSaida"": { ""HoraAlmoco"": ""1"", ""TodosTemposLetivos"": ""0"", ""AposUltimaAulaDia"": ""1"" } }");
            // Both students share class T5A, and the Monday mathematics lesson appears for each,
            // giving three timetable rows but only two distinct subjects.
            Servico(Aluno("E1", "Ana", dados, Turma("T5A", "5A", "Matemática SEG 08:30 09:20", "Português TER 10:00 10:50")),
                Aluno("E2", "Bruno", null, Turma("T5A", "5A", "Matemática SEG 08:30 09:20")));

            var first = Sincronizar();

            Assert.True((bool)first["Ok"], first.ToString());
            // Ok stays true even though the establishment without a MISI number is reported with
            // an error message.
            Assert.Contains("ERRO - Estabelecimento sem MISI: Sede", first["Messages"].ToString());
            Assert.Equal(2L, Valor("SELECT COUNT(*) FROM tblUtilizador WHERE Tipo = 1"));
            Assert.Equal("Rita|João|4700-123", Valor("SELECT Mae || '|' || Pai || '|' || CodigoPostalMae FROM tblUtilizadorFiliacao f JOIN tblUtilizador u ON u.ID = f.refUtilizador WHERE u.E360ID = 'E1'"));
            Assert.Equal("1|0|1|Escalão A", Valor("SELECT a.AcessoAlmoco || '|' || a.AcessoLivre || '|' || a.AcessoUltimoTempo || '|' || e.Nome FROM tblUtilizadorAnoLectivo a JOIN tblEscaloes e ON e.EscalaoID = a.refEscalao"));
            Assert.Equal("5A|2|2", Valor("SELECT Nome || '|' || refCiclo || '|' || refAnoLectivo FROM tblTurma"));
            Assert.Equal(2L, Valor("SELECT COUNT(*) FROM tblTurmaUtilizador"));
            Assert.Equal(3L, Valor("SELECT COUNT(*) FROM tblHorario"));
            Assert.Equal(2L, Valor("SELECT COUNT(*) FROM tblDisciplina"));

            // The same students with one name changed: the second run must update rows in place,
            // so every count stays as after the first run.
            Escrever(new[] { Aluno("E1", "Ana Maria", dados, Turma("T5A", "5A", "Matemática SEG 08:30 09:20", "Português TER 10:00 10:50")),
                Aluno("E2", "Bruno", null, Turma("T5A", "5A", "Matemática SEG 08:30 09:20")) });
            var second = Sincronizar();

            Assert.True((bool)second["Ok"], second.ToString());
            Assert.Equal(2L, Valor("SELECT COUNT(*) FROM tblUtilizador"));
            Assert.Equal("Ana Maria", Valor("SELECT Nome FROM tblUtilizador WHERE E360ID = 'E1'"));
            Assert.Equal(2L, Valor("SELECT COUNT(*) FROM tblUtilizadorFiliacao"));
            Assert.Equal(2L, Valor("SELECT COUNT(*) FROM tblUtilizadorAnoLectivo"));
            Assert.Equal(2L, Valor("SELECT COUNT(*) FROM tblTurmaUtilizador"));
            Assert.Equal(3L, Valor("SELECT COUNT(*) FROM tblHorario"));
        }

        [Fact]
        public void ManualRunReportsWrongCredentials()
        {
            // The service is started with matching credentials, then the stored password is
            // changed so the login fails and no user may be written.
            Servico(Aluno("E1", "Ana"));
            host.Sql("UPDATE corConfigParam SET Valor = 'errada' WHERE Chave = 'PasswordE360';");

            var result = Sincronizar();

            Assert.False((bool)result["Ok"]);
            Assert.Equal(0L, Valor("SELECT COUNT(*) FROM tblUtilizador"));
        }

        [Fact]
        public void StudentsAreMatchedByE360IdCodeNifAndProcessNumberButNotByTheGenericNif()
        {
            // Five existing users, one for each key: E360 id, Codigo, NIF, a second NIF and
            // process number; the second NIF (user 14) must not produce a match.
            host.Sql(@"INSERT INTO tblUtilizador (ID, Nome, E360ID, Tipo) VALUES (11, 'a', 'E1', 1);
                INSERT INTO tblUtilizador (ID, Nome, Codigo, Tipo) VALUES (12, 'b', 'E2', 1);
                INSERT INTO tblUtilizador (ID, Nome, NContribuinte, Tipo) VALUES (13, 'c', '123456789', 1), (14, 'd', '999999990', 1);
                INSERT INTO tblUtilizador (ID, Nome, Processo, Tipo) VALUES (15, 'e', 777, 1);");
            Servico(Aluno("E1", "A"), Aluno("E2", "B"), Aluno("E3", "C", new JObject { ["NIF"] = "123456789" }),
                Aluno("E4", "D", new JObject { ["NIF"] = "999999990" }), Aluno("E5", "E", new JObject { ["NumeroProcessoInterno"] = "777" }));

            Assert.True((bool)Sincronizar()["Ok"]);

            // Users 11, 12, 13 and 15 take the new names and ids; user 14 keeps its name, and E4
            // becomes a separate new user.
            Assert.Equal("11:A|12:B|13:C|15:E", Valor("SELECT GROUP_CONCAT(ID || ':' || Nome, '|') FROM (SELECT * FROM tblUtilizador WHERE E360ID IN ('E1','E2','E3','E5') ORDER BY ID)"));
            Assert.Equal("d", Valor("SELECT Nome FROM tblUtilizador WHERE ID = 14"));
            Assert.NotEqual(14L, Valor("SELECT ID FROM tblUtilizador WHERE E360ID = 'E4'"));
        }

        [Fact]
        public void ClassesAreFoundByCodeOrNameAndAStudentWhoChangesClassLeavesTheOldOneInPlace()
        {
            // Class 5B already exists in establishment 1 for the active year without a code, so
            // the second run must find it by name instead of creating it, while T5A is created by
            // the first run.
            host.Sql(@"INSERT INTO tblAno (ID, Nome) VALUES (5, '5');
                INSERT INTO tblTurma (ID, Nome, refAno, refEstablecimento, refAnoLectivo) VALUES (20, '5B', 5, 1, 2);");
            Servico(Aluno("E1", "Ana", null, Turma("T5A", "5A")), Aluno("E2", "Bruno", null, Turma("T5A", "5A")));
            Assert.True((bool)Sincronizar()["Ok"]);

            Escrever(new[] { Aluno("E1", "Ana", null, Turma("T5B", "5B")), Aluno("E2", "Bruno", null, Turma("T5A", "5A")) });
            Assert.True((bool)Sincronizar()["Ok"]);

            // Two classes in total proves 5B was reused. E1 has a single link, to 5B, while 5A
            // stays in place for E2.
            Assert.Equal(2L, Valor("SELECT COUNT(*) FROM tblTurma"));
            Assert.Equal("5B", Valor("SELECT t.Nome FROM tblTurmaUtilizador l JOIN tblTurma t ON t.ID = l.refTurma JOIN tblUtilizador u ON u.ID = l.refUtilizador WHERE u.E360ID = 'E1'"));
            Assert.Equal(1L, Valor("SELECT COUNT(*) FROM tblTurmaUtilizador l JOIN tblUtilizador u ON u.ID = l.refUtilizador WHERE u.E360ID = 'E1'"));
            Assert.Equal("5A", Valor("SELECT t.Nome FROM tblTurmaUtilizador l JOIN tblTurma t ON t.ID = l.refTurma JOIN tblUtilizador u ON u.ID = l.refUtilizador WHERE u.E360ID = 'E2'"));
        }

        [Fact]
        public void TodaysLessonsThatLeaveTheTimetableAreDeletedAndTheOthersKept()
        {
            var hoje = Dias[(int)DateTime.Now.DayOfWeek];
            // Modulo 7 wraps Saturday (6) to Sunday (0), so this is always a day other than today.
            var outro = Dias[((int)DateTime.Now.DayOfWeek + 1) % 7];
            Servico(Aluno("E1", "Ana", null, Turma("T5A", "5A", $"Matemática {hoje} 08:30 09:20", $"Português {hoje} 10:00 10:50", $"Inglês {outro} 11:00 11:50")));
            Assert.True((bool)Sincronizar()["Ok"]);

            // Today's Portuguese lesson and the other day's English lesson both leave the
            // timetable, but only today's removed lesson is expected to be deleted.
            Escrever(new[] { Aluno("E1", "Ana", null, Turma("T5A", "5A", $"Matemática {hoje} 08:30 09:20")) });
            Assert.True((bool)Sincronizar()["Ok"]);

            Assert.Equal("Inglês|Matemática", Valor("SELECT GROUP_CONCAT(Nome, '|') FROM (SELECT d.Nome FROM tblHorario h JOIN tblDisciplina d ON d.ID = h.refDisciplina ORDER BY d.Nome)"));
        }
    }
}
