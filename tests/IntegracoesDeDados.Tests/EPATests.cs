/*
 * Tests the meal import against a separate SQLite file that holds the external assignments. The
 * constructor seeds that file, the config pointing at it, and the host's users, canteens, periods,
 * product and existing meals. A static lock makes this happen once per fixture, so the import
 * tests share and change the same meal rows. Importar posts a fixed one-month window with a user
 * id, and Refeicoes lists the host's meals in a stable pipe-joined form for comparison.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Mono.Data.Sqlite;
using Xunit;

namespace IntegracoesDeDados.Tests
{
    [CollectionDefinition("epa")]
    public class EPACollection : ICollectionFixture<HostFixture> { }

    [Collection("epa")]
    public class EPATests
    {
        /// <summary>
        /// seededHost records which fixture was seeded, so later instances for the same fixture
        /// skip seeding; the lock keeps two constructors from seeding at once.
        /// </summary>
        private static readonly object Seeded = new object();
        private static HostFixture seededHost;
        private readonly HostFixture host;

        public EPATests(HostFixture host)
        {
            this.host = host;
            lock (Seeded)
            {
                if (seededHost == host)
                    return;
                var epaFile = Path.Combine(host.SiteDir, "App_Data", "epa.db");
                // The rows cover each case the first test checks: Autorizacao 0, 1 and 2 inside
                // the window, rows outside it on both sides, another user's row, and an unknown
                // canteen 9.
                Run(epaFile, @"
                    CREATE TABLE atribuicoes (ExternalID TEXT, data DATETIME, idRefeitorio INTEGER, Autorizacao INTEGER, mensagem TEXT);
                    INSERT INTO atribuicoes VALUES
                        ('EXT-1', '2025-03-03', 1, 0, 'marcar'),
                        ('EXT-1', '2025-03-04', 2, 0, 'marcar'),
                        ('EXT-1', '2025-03-05', 1, 2, 'desmarcar'),
                        ('EXT-1', '2025-03-06', 1, 1, 'servir'),
                        ('EXT-1', '2025-02-28', 1, 0, 'fora do periodo'),
                        ('EXT-1', '2025-04-01', 1, 2, 'fora do periodo'),
                        ('EXT-2', '2025-03-03', 1, 0, 'outro utilizador'),
                        ('EXT-3', '2025-03-10', 9, 0, 'refeitorio desconhecido'),
                        ('EXT-3', '2025-03-11', 1, 0, 'marcar');");
                host.Post("/EPA/ImportarRefeicoes", ("ExportUserID", "0"));
                // Product 7 and escalão 3 are what newly booked rows carry; the seeded meals have
                // neither, which tells them apart from imported ones.
                host.Sql($@"
                    INSERT INTO corConfigParam (Chave, Valor) VALUES ('EPAConnectionString', 'Data Source={epaFile}'), ('EPAProdutoRefeicao', '7');
                    INSERT INTO tblUtilizador (ID, ExternalID, refEscalao) VALUES (1, 'EXT-1', 3), (2, 'EXT-2', NULL), (3, 'EXT-3', NULL);
                    INSERT INTO tblEscaloes (EscalaoID) VALUES (3);
                    INSERT INTO tblRefeitorio (ID) VALUES (1), (2);
                    INSERT INTO tblProdPeriodo (ProdPeriodoID) VALUES (1), (2);
                    INSERT INTO tblProduto (ID) VALUES (7);
                    INSERT INTO tblRefeicao (Data, refUtilizador, refRefeitorio, refProdPeriodo) VALUES
                        ('2025-03-05', 1, 1, 1), ('2025-03-06', 1, 1, 1), ('2025-04-01', 1, 1, 1), ('2025-03-05', 2, 1, 1);");
                seededHost = host;
            }
        }

        private static void Run(string file, string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                using (var command = new SqliteCommand(sql, connection))
                    command.ExecuteNonQuery();
            }
        }

        private List<string> Refeicoes()
        {
            var rows = new List<string>();
            using (var connection = new SqliteConnection("Data Source=" + host.DataFile))
            {
                connection.Open();
                // Null columns become empty fields in the join, so a seeded meal ends with two
                // empty fields.
                using (var command = new SqliteCommand("SELECT refUtilizador, date(Data), refRefeitorio, refProdPeriodo, refProduto, refEscalao FROM tblRefeicao ORDER BY refUtilizador, Data", connection))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(string.Join("|", reader[0], reader[1], reader[2], reader[3], reader[4], reader[5]));
            }
            return rows;
        }

        /// <summary>
        /// Deserialized to a dictionary, so Ok compares as a boolean and Message as a string.
        /// </summary>
        private Dictionary<string, object> Importar(string userID) =>
            new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(host.Post("/EPA/ImportarRefeicoes",
                ("ExportUserID", userID), ("ExportRefeicaoDataInicial", "2025-03-01"), ("ExportRefeicaoDataFinal", "2025-03-31"), ("Periodo", "Mes")));

        [Fact]
        public void ImportarRefeicoesBooksTheUsersAssignmentsToBookOrServeOfThePeriodAndCancelsTheOthers()
        {
            Assert.Equal(true, Importar("1")["Ok"]);

            // User 1's two Autorizacao 0 rows in the window are booked with product and escalão,
            // and the Autorizacao 2 day is removed. The Autorizacao 1 day and the out-of-window
            // rows stay as seeded, and user 2's meal is untouched.
            Assert.Equal(new[]
            {
                "1|2025-03-03|1|1|7|3",
                "1|2025-03-04|2|1|7|3",
                "1|2025-03-06|1|1||",
                "1|2025-04-01|1|1||",
                "2|2025-03-05|1|1||",
            }, Refeicoes());

            // A meal that cannot be booked (its canteen is unknown) makes the answer an error; the others are booked.
            Assert.Equal(false, Importar("3")["Ok"]);
            // User 3 has no escalão, so the row booked for the known canteen ends with an empty
            // field.
            Assert.Equal(new[] { "3|2025-03-11|1|1|7|" }, Refeicoes().Where(r => r.StartsWith("3|")));
        }

        [Fact]
        public void ImportarRefeicoesOfAnUnknownUserAnswersTheErrorAndBooksNothing()
        {
            // The snapshot is needed because the tests share meal rows, so the expected state
            // depends on what already ran.
            var before = Refeicoes();

            var result = Importar("99");

            Assert.Equal(false, result["Ok"]);
            Assert.Equal("", result["Message"]);
            Assert.Equal(before, Refeicoes());
        }

        [Fact]
        public void EPARefeicoesViewRendersTheFormPostingToImportarRefeicoes()
        {
            var page = host.Get("/EPA/EPARefeicoesView");
            var partial = host.Get("/EPA/EPARefeicoesView", ajax: true);

            // The plain request is wrapped in the full page layout while the ajax request gets
            // only the form.
            Assert.Contains("<html>", page);
            Assert.DoesNotContain("<html>", partial);
            Assert.Contains("action=\"/EPA/ImportarRefeicoes\"", partial);
            Assert.Contains("name=\"ExportUserID\"", partial);
            Assert.Contains(">DataInicial</label>", partial);
            Assert.Contains("name=\"ExportRefeicaoDataFinal\"", partial);
            Assert.Contains("type=\"radio\" value=\"Semana\"", partial);
        }
    }
}
