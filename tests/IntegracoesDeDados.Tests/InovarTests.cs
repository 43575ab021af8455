/*
 * Exercises the Inovar integration end to end. A replacement Inovar server is started on a copy of
 * the example JSON, and the host's settings point at it. Each test edits that JSON and reloads the
 * server with Serve, then drives the host's pages, form posts or the manual-sync runner, and
 * checks the host's SQLite tables directly. The fixture, server and seeded rows are shared by
 * every test in the collection, so later tests see users, classes and exclusions left by earlier
 * runs. Several tests therefore serve the unchanged example first or restore it in a finally
 * block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Script.Serialization;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IntegracoesDeDados.Tests
{
    /// <summary>
    /// A collection of its own gives these tests a separate HostFixture, and so a separate site
    /// copy and data file, from the ESPAP tests.
    /// </summary>
    [CollectionDefinition("inovar")]
    public class InovarCollection : ICollectionFixture<HostFixture> { }

    /// <summary>The Inovar integration through the example host, against the Inovar replacement
    /// started with the example data file (example/Servers/inovar.json) or a changed copy of it.</summary>
    [Collection("inovar")]
    public class InovarTests
    {
        private const string Controller = "/IntegracaoInovarConfig/";
        private static readonly object Seeded = new object();
        private static HostFixture seededHost;
        /// <summary>
        /// Static because the server is started once, with the seeding, and every later test
        /// instance reuses it through Serve.
        /// </summary>
        private static Servers.Service server;
        private readonly HostFixture host;

        public InovarTests(HostFixture host)
        {
            this.host = host;
            lock (Seeded)
            {
                if (seededHost == host)
                    return;
                // The server reads a temporary copy, so Serve can overwrite it without touching
                // the example file.
                var dataFile = Path.GetTempFileName();
                File.WriteAllText(dataFile, Data().ToString());
                var url = HostFixture.StartServer("inovar", dataFile, out server);
                // Calls the controller once before the inserts below, so they are made after the
                // host has served it.
                host.Get(Controller + "GetSincronizacoes?chave=x&isSyncAutomatica=false");
                // UrlApiInovar is the replacement's address, so every Inovar call the host makes
                // reaches it. The API key must agree with the served data, which the wrong-key
                // test changes to provoke a failure. School 401234 is matched to establishment 1,
                // Inovar escalões A and B to local escalões 1 and 2, and 2025 is the active year.
                host.Sql($@"
                    INSERT INTO corConfigParam (Chave, Valor) VALUES ('UrlApiInovar', '{url}'), ('ApiKeyInovar', 'chave-inovar-exemplo'), ('RefeitorioDefault', '1');
                    INSERT INTO tblEscola (NIF) VALUES ('500000000');
                    INSERT INTO tblAnoLectivo (ID, Ano, Activo) VALUES (1, 2024, 0), (2, 2025, 1);
                    INSERT INTO tblRefeitorio (ID, Nome) VALUES (1, 'Cantina');
                    INSERT INTO tblEstablecimento (ID, Nome, IDMISI, refRefeitorioDefault) VALUES (1, 'Escola Sede', 401234, 1);
                    INSERT INTO tblEscaloes (EscalaoID, Nome) VALUES (1, 'A'), (2, 'B');
                    INSERT INTO tblUtilizadorGrupo (Tipo) VALUES (1), (2), (3);
                    INSERT INTO tblIntegracaoInovarEscola (ID, refEstabelecimento, IDMISI, Nome) VALUES (1, 1, 401234, 'Escola Secundaria Exemplo');
                    INSERT INTO tblIntegracaoInovarSyncConfig (ID, Alunos) VALUES (1, 0);
                    INSERT INTO tblIntegracaoInovarEscalao (ID, refEscalao, EscalaoInovar) VALUES (1, 1, 'A'), (2, 2, 'B');");
                seededHost = host;
            }
        }

        /// <summary>
        /// Parsed afresh on each call, so a test can change the returned object freely. The
        /// relative path climbs from the test binaries' folder to the example data.
        /// </summary>
        private static JObject Data() =>
            JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../example/Servers/inovar.json")));

        /// <summary>
        /// Overwrites the server's file and reloads it, so the host's next calls to Inovar see the
        /// new data.
        /// </summary>
        private static void Serve(JObject data)
        {
            File.WriteAllText(server.DataFile, data.ToString());
            server.Load();
        }

        /// <summary>
        /// First throws when no user has that ExternalID, failing the test at the edit itself.
        /// </summary>
        private static JObject User(JObject data, string externalID) => data["Utilizadores"].Cast<JObject>().First(u => (string)u["ExternalID"] == externalID);

        /// <summary>
        /// The cells of the first timetable of that user. Edits made to the returned array change
        /// data itself, since it is part of the same JSON tree.
        /// </summary>
        private static JArray Celulas(JObject data, string externalID) => (JArray)data["Horarios"].First(h => (string)h["UtilizadorExternalID"] == externalID)["CelulaHorario"];

        private static Dictionary<string, object> Json(string json) => new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);

        /// <summary>
        /// Reads the host's data file through a connection of its own, each row as an array of raw
        /// values. Integer columns come back as long values, which is why expectations use 1L.
        /// </summary>
        private List<object[]> Rows(string sql)
        {
            var rows = new List<object[]>();
            using (var connection = new SqliteConnection("Data Source=" + host.DataFile))
            {
                connection.Open();
                using (var command = new SqliteCommand(sql, connection))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue).ToArray());
            }
            return rows;
        }

        /// <summary>
        /// First column of the first row, or null when the query finds nothing.
        /// </summary>
        private object Scalar(string sql) => Rows(sql).Select(r => r[0]).FirstOrDefault();

        /// <summary>What the manual-sync page does: saves its settings with UpdateAndGetConfigSyncManual,
        /// then posts the config it answers to the host's manual-sync runner.</summary>
        private Dictionary<string, object> RunManual(string excecoes = "[]", bool professores = true, bool horarios = true)
        {
            // professores sets both the teachers and staff boxes, while students, photos, escalões
            // and activities are always ticked. The config answered in Value is what the page
            // would pass on to the runner.
            var saved = Json(host.Post(Controller + "UpdateAndGetConfigSyncManual",
                ("ID", "1"), ("Alunos", "true"), ("AlunosFotos", "true"), ("Escaloes", "true"), ("Professores", professores.ToString()),
                ("Funcionarios", professores.ToString()), ("Horarios", horarios.ToString()), ("HorariosAtividades", "true"), ("ExcecoesToSaveAsJson", excecoes)));
            Assert.True((bool)saved["Ok"], (string)saved["Message"]);
            return Runner(saved["Value"]);
        }

        private Dictionary<string, object> Runner(object config)
        {
            // The config goes as a JSON body, not a form. Ok is asserted so a failed run stops the
            // test with its own message.
            var response = host.Client.PostAsync("/ManualSync/Run/Inovar", new StringContent(new JavaScriptSerializer().Serialize(config), Encoding.UTF8)).Result;
            var run = Json(response.Content.ReadAsStringAsync().Result);
            Assert.True((bool)run["Ok"], (string)run["Message"]);
            return run;
        }

        private static IEnumerable<string> Messages(Dictionary<string, object> run) => ((IEnumerable)run["Messages"]).Cast<string>();

        /// <summary>
        /// The cast to long throws a null reference exception when no user has that ExternalID.
        /// </summary>
        private long UserID(string externalID) => (long)Scalar($"SELECT ID FROM tblUtilizador WHERE ExternalID = '{externalID}'");

        /// <summary>
        /// ExternalIDs of the user's timetable rows, sorted so comparisons do not depend on insert
        /// order.
        /// </summary>
        private string[] Timetable(string externalID) =>
            Rows($"SELECT h.ExternalID FROM tblHorario h JOIN tblUtilizador u ON u.ID = h.refUtilizador WHERE u.ExternalID = '{externalID}' ORDER BY h.ExternalID").Select(r => (string)r[0]).ToArray();

        [Fact]
        public void TheSettingsPageRendersTheMatchingsOfSchoolsEscaloesAndClassesAndTheExclusionTree()
        {
            var page = host.Get(Controller + "IndexConfig");

            // As seeded: establishment 1 is selected for school 401234, and the second escalão row
            // carries B matched to local escalão 2.
            Assert.Contains("<option value=\"1\" selected>401234 - Escola Sede</option>", page);
            Assert.Contains("<input type=\"hidden\" name=\"ConfigEscaloes[1].EscalaoInovar\" value=\"B\" />", page);
            Assert.Contains("<option value=\"2\" selected>B</option>", page);
            Assert.Contains("name=\"ConfigTurmas[0].refTurmaSige\"", page);
            Assert.Contains("name=\"ConfigTurmas[1].ExternalID\" value=\"REG_102\"", page);
            Assert.Contains("data-item-id=\"401234_Secund&#225;rio\" data-item-tipo=\"Nivel\"", page);
            Assert.Contains("<h4 class=\"form-section\">Turmas</h4>", page);
            Assert.Contains("id=\"btn-turmas-confirm\"", page);
            Assert.Contains("action=\"/IntegracaoInovarConfig/Update\"", page);
            var manual = host.Get(Controller + "IndexSincronizacaoManual");
            Assert.Contains("action=\"/IntegracaoInovarConfig/UpdateAndGetConfigSyncManual\"", manual);
            Assert.Contains("<input type=\"hidden\" name=\"SincronizacaoHorarios.Sincronizar\"", manual);
        }

        [Fact]
        public void UpdateSavesTheSettingsMatchingsExclusionsAndTasksSeenOnReload()
        {
            // The second school has ID 0 and refEstabelecimento -999, and the test then expects a
            // new establishment plus a refeitório named after its abbreviation, EBE. Excluding
            // REG_102 leaves its box unticked on reload, while REG_101 stays ticked.
            var result = Json(host.Post(Controller + "Update",
                ("ID", "1"), ("Alunos", "true"), ("HorariosApoios", "true"), ("Escaloes", "true"),
                ("SincronizacaoAlunos.Sincronizar", "true"), ("SincronizacaoAlunos.Inicio", "07:30"),
                ("ConfigEscolas[0].ID", "1"), ("ConfigEscolas[0].IDMISI", "401234"), ("ConfigEscolas[0].Nome", "Escola Secundaria Exemplo"), ("ConfigEscolas[0].refEstabelecimento", "1"),
                ("ConfigEscolas[1].ID", "0"), ("ConfigEscolas[1].IDMISI", "402345"), ("ConfigEscolas[1].Nome", "Escola Basica Exemplo"), ("ConfigEscolas[1].AbreviaturaInovar", "EBE"), ("ConfigEscolas[1].refEstabelecimento", "-999"),
                ("ConfigEscaloes[0].ID", "1"), ("ConfigEscaloes[0].EscalaoInovar", "A"), ("ConfigEscaloes[0].refEscalao", "1"),
                ("ConfigEscaloes[1].ID", "2"), ("ConfigEscaloes[1].EscalaoInovar", "B"), ("ConfigEscaloes[1].refEscalao", "2"),
                ("ExcecoesToSaveAsJson", "[{\"IDExcecao\":\"REG_102\",\"Tipo\":\"Turma\",\"Nome\":\"10º B\"}]")));
            Assert.True((bool)result["Ok"], (string)result["Message"]);

            var page = host.Get(Controller + "IndexConfig");

            Assert.Contains("<input checked=\"checked\" id=\"HorariosApoios\"", page);
            Assert.Contains("<input checked=\"checked\" id=\"SincronizacaoAlunos_Sincronizar\"", page);
            Assert.Contains("name=\"SincronizacaoAlunos.Inicio\" value=\"07:30\"", page);
            Assert.Contains("class=\"inovar-excecao\"  data-item-id=\"REG_102\"", page);
            Assert.Contains("class=\"inovar-excecao\" checked data-item-id=\"REG_101\"", page);
            // Single fails if the save created that establishment more than once.
            var criado = Rows("SELECT ID, refRefeitorioDefault FROM tblEstablecimento WHERE IDMISI = 402345").Single();
            Assert.Contains($"<option value=\"{criado[0]}\" selected>402345 - Escola Basica Exemplo</option>", page);
            Assert.Equal("EBE", Scalar($"SELECT Nome FROM tblRefeitorio WHERE ID = {criado[1]}"));
        }

        [Fact]
        public void AManualRunThroughThePagesRunnerImportsUsersClassesAndTimetablesAndLogsTheRun()
        {
            // Starts from the unchanged example data, which earlier tests may have replaced.
            Serve(Data());

            // School 402345 is excluded, so the run works on the classes of school 401234 only.
            var run = RunManual("[{\"IDExcecao\":\"402345\",\"Tipo\":\"Escola\",\"Nome\":\"EBE\"}]");

            Assert.Equal(100, run["Progress"]);
            Assert.Contains("Sincronização terminada", Messages(run));
            Assert.Equal(new object[] { "10º", "A", "REG_101", 1L }, Rows("SELECT Ano, Nome, ExternalID, refEstablecimento FROM tblTurma WHERE ExternalID = 'REG_101'").Single());
            Assert.Equal(new object[] { "Ana Silva", 1L, 1L, 1L }, Rows(@"SELECT u.NomeCompleto, u.Tipo, a.refEscalao, a.refEstabelecimento FROM tblUtilizador u
                JOIN tblUtilizadorAnoLectivo a ON a.refUtilizador = u.ID WHERE u.ExternalID = 'A1'").Single());
            // A2's Inovar escalão B reaches local escalão 2 through the seeded matching.
            Assert.Equal(2L, Scalar("SELECT a.refEscalao FROM tblUtilizador u JOIN tblUtilizadorAnoLectivo a ON a.refUtilizador = u.ID WHERE u.ExternalID = 'A2'"));
            // Ordered by ExternalID descending, so P1 comes before F1: the teacher is stored with
            // Tipo 2 and the staff member with Tipo 3.
            Assert.Equal(new object[] { 2L, 3L }, Rows("SELECT Tipo FROM tblUtilizador WHERE ExternalID IN ('P1', 'F1') ORDER BY ExternalID DESC").Select(r => r[0]));
            Assert.DoesNotContain("A importar alunos da turma 5º-A", Messages(run));
            // A1 gets both cells of its timetable and exactly one live class link.
            Assert.Equal(new[] { "C1", "C2" }, Timetable("A1"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM tblTurmaUtilizador t JOIN tblUtilizador u ON u.ID = t.refUtilizador WHERE u.ExternalID = 'A1' AND t.deleted = 0"));
            Assert.NotNull(Scalar("SELECT i.Foto FROM tblImagem i JOIN tblUtilizador u ON u.refImagem = i.ID WHERE u.ExternalID = 'A1'"));

            // The run is logged under the students task. The manual list names it with a (Manual)
            // suffix, and the automatic list stays empty.
            var runs = new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(host.Get(Controller + "GetSincronizacoes?chave=InovarSincronizacaoAlunos&isSyncAutomatica=false"));
            Assert.EndsWith("(Manual)", (string)runs[0]["Name"]);
            Assert.Empty(new JavaScriptSerializer().Deserialize<List<object>>(host.Get(Controller + "GetSincronizacoes?chave=InovarSincronizacaoAlunos&isSyncAutomatica=true")));
            // The run's detail log must include the per-student message and end with the students'
            // closing message.
            var log = ((IEnumerable)Json(host.Get($"{Controller}GetDetalhesSincronizacao?chave=InovarSincronizacaoAlunos&isSyncAutomatica=false&sincronizacaoID={runs[0]["ID"]}"))["Data"])
                .Cast<Dictionary<string, object>>().Select(l => (string)l["Mensagem"]).ToList();
            Assert.Contains("Importação terminada para o aluno 1001 Ana Silva", log);
            Assert.Equal("Sincronização de alunos terminada", log.Last());
            // The bool is written as False, with .NET capitalisation, and the & is HTML-escaped
            // inside the attribute.
            Assert.Contains("data-source=\"/IntegracaoInovarConfig/GetSincronizacoes?chave=InovarSincronizacaoAlunos&amp;isSyncAutomatica=False\"",
                host.Get(Controller + "DetalhesSincronizacao?chave=InovarSincronizacaoAlunos&isSyncAutomatica=false"));
        }

        [Fact]
        public void ASecondRunUpdatesTheUsersItCreatedAndReplacesTheirTimetable()
        {
            Serve(Data());
            RunManual(professores: false);
            var id = UserID("A1");
            // After a first run, the second run sees A1 renamed and its first cell, C1, replaced
            // by C9 on a Thursday.
            var data = Data();
            User(data, "A1")["NomeCompleto"] = "Ana Silva Santos";
            Celulas(data, "A1")[0] = JObject.FromObject(new { ExternalID = "C9", HoraInicio = "1900-01-01T11:00:00", HoraTermo = "1900-01-01T11:50:00", Dia = "Thursday", Sala = new { ExternalID = "S1", Nome = "Sala 1" }, Tipo = "Aula", Descricao = "Estudo" });
            Serve(data);

            RunManual(professores: false);

            // Same row ID, so the user is updated rather than recreated. C1 is gone and C2 is
            // kept, and Thursday is stored as DiaDaSemana 4.
            Assert.Equal(new object[] { id, "Ana Silva Santos" }, Rows("SELECT ID, NomeCompleto FROM tblUtilizador WHERE ExternalID = 'A1'").Single());
            Assert.Equal(new[] { "C2", "C9" }, Timetable("A1"));
            Assert.Equal(new object[] { 4L, "Estudo" }, Rows("SELECT DiaDaSemana, Descricao FROM tblHorario WHERE ExternalID = 'C9'").Single());
        }

        [Fact]
        public void SincronizarUtilizadorRefreshesThatUserOnly()
        {
            Serve(Data());
            // Timetables are off, so only users are imported. P1 must exist for the UserID call
            // below.
            RunManual(horarios: false);
            var data = Data();
            User(data, "P1")["Email"] = "paulo.matos@example.org";
            User(data, "A1")["NomeCompleto"] = "Ana Outra";
            Serve(data);

            // P1's e-mail and A1's name both changed at the server, but only P1's change may reach
            // the database.
            var result = Json(host.Post(Controller + "SincronizarUtilizador", ("utilizadorID", UserID("P1").ToString())));

            Assert.True((bool)result["Ok"], (string)result["Message"]);
            Assert.Equal("paulo.matos@example.org", Scalar("SELECT Email FROM tblUtilizador WHERE ExternalID = 'P1'"));
            Assert.Equal("Ana Silva", Scalar("SELECT NomeCompleto FROM tblUtilizador WHERE ExternalID = 'A1'"));
            // An unknown ID still answers with a success status, so the failure shows only as Ok
            // false.
            Assert.False((bool)Json(host.Post(Controller + "SincronizarUtilizador", ("utilizadorID", "999")))["Ok"]);
        }

        [Fact]
        public void SincronizarHorarioAlunoRefreshesThatStudentsTimetableOnly()
        {
            Serve(Data());
            RunManual(professores: false);
            var data = Data();
            // Both students' first cells change at the server, but only A1 is refreshed. A2 keeps
            // C3 from the earlier run.
            Celulas(data, "A1")[0]["ExternalID"] = "C7";
            Celulas(data, "A1")[0]["HoraInicio"] = "1900-01-01T08:00:00";
            Celulas(data, "A2")[0]["ExternalID"] = "C8";
            Celulas(data, "A2")[0]["HoraInicio"] = "1900-01-01T09:00:00";
            Serve(data);
            // Executions counted before the call, so the check below finds exactly one new row.
            var runs = (long)Scalar("SELECT COUNT(*) FROM tblScheduleTaskExecutions");

            var result = Json(host.Post(Controller + "SincronizarHorarioAluno", ("alunoId", UserID("A1").ToString())));

            Assert.True((bool)result["Ok"], (string)result["Message"]);
            Assert.Equal(new[] { "C2", "C7" }, Timetable("A1"));
            Assert.Equal(new[] { "C3" }, Timetable("A2"));
            Assert.Equal(runs + 1, Scalar("SELECT COUNT(*) FROM tblScheduleTaskExecutions"));
        }

        [Fact]
        public void TheSpecificSyncPageRunsTheSyncOfOneClass()
        {
            Serve(Data());
            RunManual(professores: false, horarios: false);
            var data = Data();
            User(data, "A1")["NomeCompleto"] = "Ana da Turma A";
            User(data, "A2")["NomeCompleto"] = "Bruno da Turma B";
            Serve(data);
            var turma = (long)Scalar("SELECT ID FROM tblTurma WHERE ExternalID = 'REG_101'");

            var page = host.Get($"{Controller}IndexSincronizacaoEspecifica?turmaID={turma}&tipo=Alunos");
            Assert.Contains("action=\"/IntegracaoInovarConfig/ValidateAndGetConfigSyncManual\"", page);
            // Posts the fields the specific-sync form carries for class REG_101 and students. The
            // answered config goes to the same runner a full run uses.
            var config = Json(host.Post(Controller + "ValidateAndGetConfigSyncManual",
                ("TurmaID", turma.ToString()), ("Tipo", "Alunos"), ("IsSyncManual", "True"), ("Alunos", "true"), ("Escaloes", "true")));
            Runner(config["Value"]);

            // A1 belongs to REG_101 and takes the new name. A2 keeps Bruno Costa from the earlier
            // run.
            Assert.Equal("Ana da Turma A", Scalar("SELECT NomeCompleto FROM tblUtilizador WHERE ExternalID = 'A1'"));
            Assert.Equal("Bruno Costa", Scalar("SELECT NomeCompleto FROM tblUtilizador WHERE ExternalID = 'A2'"));
        }

        /// <summary>
        /// School 402345 is always excluded, which leaves 2 classes. Excluding school 401234 or its
        /// Secundário cycle leaves none, and excluding REG_102 leaves 1.
        /// </summary>
        [Theory]
        [InlineData("", "A sincronizar 2 turma(s)")]
        [InlineData(",{\"IDExcecao\":\"401234\",\"Tipo\":\"Escola\"}", "Não existem turmas para sincronizar")]
        [InlineData(",{\"IDExcecao\":\"401234_Secundário\",\"Tipo\":\"Ciclo\"}", "Não existem turmas para sincronizar")]
        [InlineData(",{\"IDExcecao\":\"REG_102\",\"Tipo\":\"Turma\"}", "A sincronizar 1 turma(s)")]
        public void ExclusionsSavedFromThePageLeaveTheirSchoolCycleOrClassOutOfTheSync(string excecao, string mensagem)
        {
            Serve(Data());

            var run = RunManual("[{\"IDExcecao\":\"402345\",\"Tipo\":\"Escola\"}" + excecao + "]", professores: false, horarios: false);

            Assert.Contains(mensagem, Messages(run));
        }

        [Fact]
        public void AClassExcludedAloneOnTheSettingsPageKeepsItsSchoolAndCycleThroughTwoSavesAndTheManualRunFromThePage()
        {
            Serve(Data());
            host.Sql("UPDATE tblIntegracaoInovarSyncConfig SET Alunos = 1 WHERE ID = 1");   // the page's students box is ticked

            // page.js clicks the boxes of school 402345 and class REG_102 and submits. The second
            // load submits again with no clicks, so the saved exclusions must survive a save of
            // the page as it reloads.
            Assert.Contains("\"Ok\": true", (string)Json(host.Page(Controller + "IndexConfig", "402345", "REG_102"))["Shown"]);
            Assert.Contains("\"Ok\": true", (string)Json(host.Page(Controller + "IndexConfig"))["Shown"]);
            var run = Json(host.Page(Controller + "IndexSincronizacaoManual"));

            // Besides REG_102, the exclusions hold school 402345 with its cycle and class REG_201.
            // School 401234 and its Secundário cycle stay out of the list.
            Assert.Equal(new[] { "402345", "402345_2º Ciclo", "REG_102", "REG_201" }, Rows("SELECT IDExcecao FROM tblIntegracaoInovarExcecao ORDER BY IDExcecao").Select(r => (string)r[0]));
            // The manual page makes exactly two calls, saving first and then running.
            Assert.Equal(new[] { Controller + "UpdateAndGetConfigSyncManual", "/ManualSync/Run/Inovar" }, ((IEnumerable)run["Requests"]).Cast<Dictionary<string, object>>().Select(r => (string)r["Url"]));
            // 10º-A is imported, but 10º-B, the excluded REG_102, is not.
            Assert.Contains("A importar alunos da turma 10º-A", (string)run["Shown"]);
            Assert.DoesNotContain("10º-B", (string)run["Shown"]);
        }

        [Fact]
        public void TheOneTeacherPageShowsTheAnswerOfItsOwnSync()
        {
            Serve(Data());
            RunManual(horarios: false);

            var page = Json(host.Page($"{Controller}IndexSincronizacaoEspecifica?utilizadorID={UserID("P1")}"));

            Assert.Null(page["Error"]);
            // The teacher page makes a single call and shows its answer, with no script error.
            Assert.Single((IEnumerable)page["Requests"]);
            Assert.Contains("\"Ok\": true", (string)page["Shown"]);
        }

        [Fact]
        public void AUserWithoutExternalIDIsMatchedByNIFOrProcessNumberBeforeANewOneIsCreated()
        {
            // Two local users without an ExternalID: a teacher with NIF 234567899 and a student
            // with process number 3001.
            host.Sql(@"INSERT INTO tblUtilizador (NomeCompleto, NContribuinte, Tipo, Processo) VALUES ('Pedro Antigo', '234567899', 2, 0), ('Aluno Antigo', NULL, 1, 3001);");
            var data = Data();
            var users = (JArray)data["Utilizadores"];
            // P2 shares the teacher's NIF, A4 shares the student's process number, and P3 matches
            // nobody.
            users.Add(JObject.FromObject(new { ExternalID = "P2", TipoUtilizador = "Professor", AnoLetivo = 2025, Nome = "Pedro", NomeCompleto = "Pedro Novo", NContribuinte = "234567899", Turmas = new string[0] }));
            users.Add(JObject.FromObject(new { ExternalID = "P3", TipoUtilizador = "Professor", AnoLetivo = 2025, Nome = "Quim", NomeCompleto = "Quim Novo", NContribuinte = "234567891", Turmas = new string[0] }));
            users.Add(JObject.FromObject(new { ExternalID = "A4", TipoUtilizador = "Aluno", AnoLetivo = 2025, Nome = "Rui", NomeCompleto = "Rui Novo", Processo = 3001, Turmas = new[] { "REG_101" } }));
            Serve(data);

            RunManual(horarios: false);

            // Single proves the old rows were taken over rather than duplicated, and P3 is created
            // as a new row.
            Assert.Equal(new object[] { "P2", "Pedro Novo" }, Rows("SELECT ExternalID, NomeCompleto FROM tblUtilizador WHERE NContribuinte = '234567899'").Single());
            Assert.Equal(new object[] { "A4", "Rui Novo" }, Rows("SELECT ExternalID, NomeCompleto FROM tblUtilizador WHERE Processo = 3001").Single());
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM tblUtilizador WHERE ExternalID = 'P3'"));
        }

        [Fact]
        public void AnInovarEscalaoWithoutAMatchIsShownAsItselfBesideAnUnmatchedSavedOne()
        {
            // A saved matching with refEscalao 0 and name Z, plus an Inovar escalão C whose
            // IdEscalaoSIGE is 0. The page must list C at index 2, after A and B, and show no Z.
            host.Sql("INSERT INTO tblIntegracaoInovarEscalao (ID, refEscalao, EscalaoInovar) VALUES (3, 0, 'Z');");
            var data = Data();
            ((JArray)data["Escaloes"]).Add(JObject.FromObject(new { IdEscalaoSIGE = 0, Nome = "C" }));
            Serve(data);
            try
            {
                var page = host.Get(Controller + "IndexConfig");

                Assert.Contains("<input type=\"hidden\" name=\"ConfigEscaloes[2].EscalaoInovar\" value=\"C\" />", page);
                Assert.DoesNotContain("value=\"Z\"", page);
            }
            finally
            {
                // The row and the served data are shared with later tests, so both are put back
                // even when an assertion fails.
                host.Sql("DELETE FROM tblIntegracaoInovarEscalao WHERE ID = 3;");
                Serve(Data());
            }
        }

        [Fact]
        public void AClassWithoutExternalIDIsListedOnTheSettingsPage()
        {
            // A class with no ExternalID at all must still appear on the page without the Inovar
            // error box.
            var data = Data();
            ((JArray)data["Turmas"]).Add(JObject.FromObject(new { Nome = "C", Ano = "11º", Regime = "Normal", Ciclo = "Secundário", Estabelecimento = 401234, NomeEstabelecimento = "Escola Secundária Exemplo", AnoLetivo = 2025 }));
            Serve(data);

            var page = host.Get(Controller + "IndexConfig");

            Assert.DoesNotContain("integracao-inovar-erro", page);
            Assert.Contains("11º C", page);
        }

        [Fact]
        public void AClassWithABlankExternalIDLeavesTheExternalIDOfTheLocalClassOfItsNameThroughTheSettingsPage()
        {
            Serve(Data());
            RunManual(professores: false, horarios: false);
            // The added class has an empty ExternalID and the same year and name, 10º A, as
            // REG_101. Saving the settings page must not clear REG_101 on the local class.
            var data = Data();
            ((JArray)data["Turmas"]).Add(JObject.FromObject(new { ExternalID = "", Nome = "A", Ano = "10º", Regime = "Normal", Ciclo = "Secundário", Estabelecimento = 401234, NomeEstabelecimento = "Escola Secundária Exemplo", AnoLetivo = 2025 }));
            Serve(data);

            Assert.Contains("\"Ok\": true", (string)Json(host.Page(Controller + "IndexConfig"))["Shown"]);

            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM tblTurma WHERE ExternalID = 'REG_101'"));
        }

        [Fact]
        public void ASubjectInTwoCellsOfATimetableLinksTheStudentToItOnce()
        {
            // A9 has two cells, Monday and Friday, with the same subject D9. Both cells are
            // stored, but the subject is linked only once.
            var data = Data();
            ((JArray)data["Utilizadores"]).Add(JObject.FromObject(new { ExternalID = "A9", TipoUtilizador = "Aluno", AnoLetivo = 2025, Nome = "Ivo", NomeCompleto = "Ivo Nunes", Processo = 1009, Turmas = new[] { "REG_101" }, SituacaoAluno = new { Situacao = "Matriculado", Data = "2025-09-01T00:00:00", IsMatriculado = true } }));
            var fisica = new { ExternalID = "D9", Nome = "Física", Sigla = "FIS" };
            ((JArray)data["Horarios"]).Add(JObject.FromObject(new
            {
                UtilizadorExternalID = "A9", AnoLetivo = 2025, CelulaHorario = new[] {
                    new { ExternalID = "C91", HoraInicio = "1900-01-01T08:30:00", HoraTermo = "1900-01-01T09:20:00", Dia = "Monday", Disciplina = fisica, Tipo = "Aula", Descricao = "Física" },
                    new { ExternalID = "C92", HoraInicio = "1900-01-01T08:30:00", HoraTermo = "1900-01-01T09:20:00", Dia = "Friday", Disciplina = fisica, Tipo = "Aula", Descricao = "Física" } }
            }));
            Serve(data);

            RunManual(professores: false);

            Assert.Equal(new[] { "C91", "C92" }, Timetable("A9"));
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM tblUtilizadorDisciplina d JOIN tblUtilizador u ON u.ID = d.refUtilizador WHERE u.ExternalID = 'A9'"));
        }

        [Fact]
        public void AStudentInTwoClassesIsGivenTheAppIDOfTheRecordOnce()
        {
            // A8 is in REG_101 and REG_102 with the app ID MB8. One run must store exactly one
            // MyBrivoza row for it.
            var data = Data();
            ((JArray)data["Utilizadores"]).Add(JObject.FromObject(new { ExternalID = "A8", TipoUtilizador = "Aluno", AnoLetivo = 2025, Nome = "Hugo", NomeCompleto = "Hugo Reis", Processo = 1008, MyBrivozaID = "MB8", Turmas = new[] { "REG_101", "REG_102" }, SituacaoAluno = new { Situacao = "Matriculado", Data = "2025-09-01T00:00:00", IsMatriculado = true } }));
            Serve(data);

            RunManual(professores: false, horarios: false);

            Assert.Equal(new object[] { "MB8" }, Rows("SELECT b.MyBrivozaID FROM tblUtilizadorMyBrivoza b JOIN tblUtilizador u ON u.ID = b.refUtilizador WHERE u.ExternalID = 'A8'").Select(r => r[0]));
        }

        [Fact]
        public void AWrongApiKeyIsReportedOnThePagesAndInTheRunsLog()
        {
            var data = Data();
            // A key differing from the seeded ApiKeyInovar makes the replacement reject the host's
            // calls.
            data["ApiKey"] = "outra-chave";
            Serve(data);
            try
            {
                // Decoded so the accented message can be compared as plain text.
                var page = WebUtility.HtmlDecode(host.Get(Controller + "IndexConfig"));
                Assert.Contains("<div class=\"integracao-inovar-erro\">Não foi possível comunicar com o sistema Inovar.</div>", page);

                var run = RunManual(professores: false, horarios: false);

                // The run itself still answers Ok. The failure shows in a message that mentions
                // 401, and in Sucesso 0 on the newest execution of the students task.
                Assert.Contains(Messages(run), m => m.StartsWith("Erro ao importar alunos") && m.Contains("401"));
                Assert.Equal(0L, Scalar("SELECT CAST(e.Sucesso AS INTEGER) FROM tblScheduleTaskExecutions e JOIN tblScheduleTasks t ON t.ID = e.refScheduleTasks WHERE t.Chave = 'InovarSincronizacaoAlunos' ORDER BY e.ID DESC"));
            }
            finally
            {
                // Restores the valid key so later tests reach the server.
                Serve(Data());
            }
        }
    }
}
