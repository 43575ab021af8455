/*
 * Drives the plug-in's ComunicacaoDeSeries actions over HTTP, then checks the JSON answers, the
 * pages' markup, the database through a separate SQLite connection and the series the replacement
 * service recorded. The constructor runs before every test but seeds document types,
 * establishments, series, workstation rows and documents only once per fixture, guarded by a lock
 * and a static reference. Every test shares that one database and service, and xUnit promises no
 * order among tests, so a test that creates or communicates series can change what another one
 * reads; a change to the seed or to one test's writes can upset another test's assertions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Mono.Data.Sqlite;
using Xunit;

namespace IntegracoesDeDados.Tests
{
    /// <summary>
    /// Sharing this definition gives every class marked [Collection("at")] one ATHostFixture
    /// instance, created before the first of their tests and disposed after the last, and runs
    /// those tests one at a time rather than in parallel.
    /// </summary>
    [CollectionDefinition("at")]
    public class ATCollection : ICollectionFixture<ATHostFixture> { }

    /// <summary>The example host with the plug-in's series web service address (Properties.Settings in
    /// Web.config) pointed at the replacement series service, started on a free loopback port.</summary>
    public class ATHostFixture : HostFixture, IDisposable
    {
        /// <summary>
        /// Written into the replacement service's data file as its only user and sent with every
        /// communication; ComunicarWithAWrongPassword sends a different password to get a refusal.
        /// </summary>
        public const string Utilizador = "555555550/1", Senha = "segredo";
        /// <summary>
        /// Kept so tests can read back the series the service received, such as their tipoDoc,
        /// classeDoc and the codValidacaoSerie it issued.
        /// </summary>
        public readonly Servers.AtService At;

        /// <summary>
        /// StartAt runs as the argument to the private constructor, so the server is up and its URL
        /// known before the base constructor applies the Web.config edit; a constructor body would
        /// run too late for that.
        /// </summary>
        public ATHostFixture() : this(StartAt()) { }

        /// <summary>
        /// The edit selects the setting named IntegracoesDeDados_AT_SeriesWSService and sets its
        /// value to the server's URL followed by SeriesWSService; First throws if no such setting
        /// exists, so a renamed setting fails the fixture instead of leaving the address unchanged.
        /// </summary>
        private ATHostFixture(Tuple<string, Servers.Service> at)
            : base(config => config.Descendants("setting").First(e => (string)e.Attribute("name") == "IntegracoesDeDados_AT_SeriesWSService").Element("value").Value = at.Item1 + "SeriesWSService")
        {
            // The cast expects the service started under the name at to be an AtService; any other
            // type throws InvalidCastException here.
            At = (Servers.AtService)at.Item2;
        }

        private static Tuple<string, Servers.Service> StartAt()
        {
            // GetTempFileName creates an empty file with a unique name, which the JSON then
            // overwrites.
            var dataFile = Path.GetTempFileName();
            // Doubled braces are literal braces in the interpolated string. Besides the
            // credentials, the file holds one series, FT2022 in state A with a validation code, so
            // the service already knows that sigla; seed series 15 reuses it to provoke a refusal.
            File.WriteAllText(dataFile, $"{{ \"Utilizador\": \"{Utilizador}\", \"Senha\": \"{Senha}\", \"Series\": [ {{ \"serie\": \"FT2022\", \"tipoSerie\": \"N\", \"classeDoc\": \"SI\", \"tipoDoc\": \"FT\", \"codValidacaoSerie\": \"AAAA1111\", \"estado\": \"A\" }} ] }}");
            var url = StartServer("at", dataFile, out var service);
            return Tuple.Create(url, service);
        }

        /// <summary>
        /// Re-implementing IDisposable explicitly routes disposal through this method; the
        /// unqualified Dispose() cannot name this explicit member, so it calls the inherited one
        /// and does not recurse. The host is disposed first, then the replacement service.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose();
            At.Dispose();
        }
    }

    [Collection("at")]
    public class ATTests
    {
        /// <summary>
        /// xUnit builds a new ATTests for each test, so the constructor runs every time; the lock
        /// and the static seededHost limit seeding to once per fixture instance.
        /// </summary>
        private static readonly object Seeded = new object();
        private static ATHostFixture seededHost;
        private readonly ATHostFixture host;
        /// <summary>
        /// Tomorrow as yyyy-MM-dd, computed once per run and used as the planned start date; Index
        /// expects it as the date field's default, and the Comunicar tests need it not to be in the
        /// past, as 2020-01-01 is refused.
        /// </summary>
        private static readonly string Amanha = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");

        public ATTests(ATHostFixture host)
        {
            this.host = host;
            lock (Seeded)
            {
                if (seededHost == host)
                    return;
                host.Get("/ComunicacaoDeSeries/GetEstadosAT");
                host.Get("/ComunicacaoDeSeries/ReadAssistenteSeries");
                // Rows are shaped for the assertions below: series 13 (FT20) ended on 2020-12-31
                // and has documents numbered 2 and 3; series 30 to 33 of establishment 3 end in
                // 2022, except NC23; series 15 reuses the sigla FT2022 the replacement service
                // already holds; series 20 is linked to applications 1 and 2 and series 30 to
                // application 3, the rows CriaSeries and CriaSeriesATCUD copy.
                host.Sql(@"
                    INSERT INTO tblTipoDocumento (TipoDocumentoID, Nome, Tipo) VALUES (1, 'Fatura', 2), (2, 'Fatura simplificada', 3), (3, 'Nota de credito', 7), (4, 'Recibo', 6), (5, 'Guia de transporte', 9);
                    INSERT INTO tblEstablecimento (ID, Nome) VALUES (1, 'Sede'), (2, 'Polo'), (3, 'Anexo');
                    INSERT INTO tblEntidade (ID, Nome) VALUES (1, 'Escola');
                    INSERT INTO tblTipoDocumentoSerie (TipoDocumentoSerieID, Nome, Sigla, refTipoDocumento, refEntidade, refEstablecimento, DataInicio, FimActivo, DataFim, Activa, deleted, Copias, Demo) VALUES
                        (10, 'Faturas 2026', 'FT26', 1, 1, 1, '2026-01-01 00:00:00', 0, NULL, 1, 0, 2, 0),
                        (11, 'Simplificadas 2026', 'FS26', 2, 1, 1, '2026-01-01 00:00:00', 0, NULL, 1, 0, 1, 0),
                        (12, 'Recibos 2026', 'RC26', 4, 1, 1, '2026-01-01 00:00:00', 0, NULL, 1, 0, 1, 0),
                        (13, 'Faturas 2020', 'FT20', 1, 1, 1, '2020-01-01 00:00:00', 1, '2020-12-31 00:00:00', 1, 0, 1, 0),
                        (14, 'Guias 2026', 'GT26', 5, 1, 1, '2026-01-01 00:00:00', 0, NULL, 1, 0, 1, 0),
                        (15, 'Faturas antigas', 'FT2022', 1, 1, 1, '2026-01-01 00:00:00', 0, NULL, 1, 0, 1, 0),
                        (16, 'Notas 2026', 'NC26', 3, 1, 1, '2026-01-01 00:00:00', 0, NULL, 1, 0, 1, 0),
                        (20, 'Faturas 2025', 'FT25', 1, 1, 2, '2025-01-01 00:00:00', 0, NULL, 1, 0, 3, 0),
                        (21, 'Simplificadas 2025', 'FS25', 2, 1, 2, '2025-01-01 00:00:00', 0, NULL, 1, 0, 1, 0),
                        (30, 'Faturas 2022', 'FT22', 1, 1, 3, '2022-01-01 00:00:00', 1, '2022-12-31 00:00:00', 1, 0, 2, 0),
                        (31, 'Notas 2022', 'NC22', 3, 1, 3, '2022-01-01 00:00:00', 1, '2022-12-31 00:00:00', 1, 0, 1, 0),
                        (32, 'Notas 2023', 'NC23', 3, 1, 3, '2023-01-01 00:00:00', 0, NULL, 1, 0, 1, 0),
                        (33, 'Simplificadas 2022', 'FS22', 2, 1, 3, '2022-01-01 00:00:00', 1, '2022-12-31 00:00:00', 1, 0, 1, 0),
                        (40, 'Faturas 2023', 'FTA23', 1, 1, 2, '2023-01-01 00:00:00', 0, NULL, 1, 0, 1, 0),
                        (41, 'Faturas 2024', 'FTA24', 1, 1, 2, '2024-01-01 00:00:00', 0, NULL, 1, 0, 1, 0);
                    INSERT INTO tblTipoDocumentoSeriePostoAplicacao (refAplicacao, refPosto, refTipoDocumentoSerie, Tipo) VALUES (1, 7, 20, 1), (2, 8, 20, 1), (3, 9, 30, 2);
                    INSERT INTO tblDocumento (DocumentoID, Descricao, refTipoDocumentoSerie, Num) VALUES (500, 'FT20/2', 13, 2), (501, 'FT20/3', 13, 3);");
                // Set only once the SQL has run without throwing, so a failed seed is attempted
                // again by the next test's constructor.
                seededHost = host;
            }
        }

        /// <summary>
        /// JavaScriptSerializer gives JSON objects as dictionaries, whole numbers that fit as int
        /// (hence the (int) casts below) and arrays as untyped collections; Rows casts the Data
        /// array of a grid answer to its row dictionaries.
        /// </summary>
        private static Dictionary<string, object> Json(string body) => new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(body);

        private static List<Dictionary<string, object>> Rows(string body) => ((IEnumerable)Json(body)["Data"]).Cast<Dictionary<string, object>>().ToList();

        /// <summary>
        /// Reads the unfiltered series list and picks the row with that ID, or null when the list
        /// omits it.
        /// </summary>
        private Dictionary<string, object> Series(long id) => Rows(host.Get("/ComunicacaoDeSeries/Read")).FirstOrDefault(r => (int)r["ID"] == id);

        /// <summary>
        /// Uses its own connection to the host's SQLite file; Convert.ToString turns both a query
        /// with no rows and a NULL result into an empty string, so "" and "0" mean different things
        /// in the asserts.
        /// </summary>
        private string Scalar(string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + host.DataFile))
            {
                connection.Open();
                using (var command = new SqliteCommand(sql, connection))
                    return Convert.ToString(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Posts one ids pair per series, so Comunicar(Senha, 10, 11, 14) sends ids=10, ids=11 and
        /// ids=14, followed by the fixture's user, the given password and tomorrow as the start
        /// date.
        /// </summary>
        private Dictionary<string, object> Comunicar(string password, params long[] ids) =>
            Json(host.Post("/ComunicacaoDeSeries/Comunicar", ids.Select(id => ("ids", id.ToString()))
                .Concat(new[] { ("username", ATHostFixture.Utilizador), ("password", password), ("dataInicioPrevUtiliz", Amanha) }).ToArray()));

        [Fact]
        public void IndexRendersTheSeriesGridAndTheRegistrationWindow()
        {
            // Only fragments are checked, so the rest of the page may change freely, but each
            // fragment's attribute order and spacing must match exactly.
            var page = host.Get("/ComunicacaoDeSeries/Index");

            Assert.Contains("data-read-url=\"/ComunicacaoDeSeries/Read\"", page);
            Assert.Contains("data-source=\"/ComunicacaoDeSeries/GetEstadosAT\"", page);
            Assert.Contains("<th data-field=\"CodigoFiscal\">", page);
            Assert.Contains("onclick=\"goToComunicar()\"", page);
            Assert.Contains($"id=\"dataInicioPrevUtiliz\" name=\"dataInicioPrevUtiliz\" type=\"date\" value=\"{Amanha}\"", page);
        }

        [Fact]
        public void AssistenteDeSeriesRendersTheWizardFormWithTheEstablishments()
        {
            var page = host.Get("/ComunicacaoDeSeries/AssistenteDeSeries");

            Assert.Contains("action=\"/ComunicacaoDeSeries/CriaSeries\"", page);
            Assert.Contains("data-read-url=\"/ComunicacaoDeSeries/ReadAssistenteSeries\"", page);
            Assert.Contains("data-parent-property=\"Series\"", page);
            // Polo is the seeded establishment 2; the other establishments are not checked.
            Assert.Contains("<option value=\"2\">Polo</option>", page);
            Assert.Contains("name=\"DataInicio\"", page);
        }

        [Fact]
        public void ATCUDRendersTheRollOverAndTheRegistrationForms()
        {
            var page = host.Get("/ComunicacaoDeSeries/ATCUD");

            Assert.Contains("action=\"/ComunicacaoDeSeries/CriaSeriesATCUD\"", page);
            Assert.Contains("action=\"/ComunicacaoDeSeries/ComunicarSeriesSeExistirem\"", page);
            Assert.Contains(">Utilizador AT</label>", page);
            Assert.Contains("name=\"password\" type=\"password\"", page);
        }

        [Fact]
        public void ReadListsTheSeriesOfTheATDocumentTypesWithTheirLastNumberWithinThePeriod()
        {
            // Series 13's Numerador is 3, the highest Num among its documents 500 and 501, while
            // series 10 has no documents and gives 0; DataFinal is set only for the series with an
            // end date.
            var rows = Rows(host.Get("/ComunicacaoDeSeries/Read"));

            Assert.Contains(rows, r => (string)r["Serie"] == "GT26");
            Assert.DoesNotContain(rows, r => (string)r["Serie"] == "RC26");
            var antiga = rows.Single(r => (int)r["ID"] == 13);
            Assert.Equal(3, antiga["Numerador"]);
            Assert.NotNull(antiga["DataFinal"]);
            Assert.Equal(0, rows.Single(r => (int)r["ID"] == 10)["Numerador"]);
            Assert.Null(rows.Single(r => (int)r["ID"] == 10)["DataFinal"]);

            // The period 2021-01-01 to 2025-06-30 drops FT20, which ended on 2020-12-31, and FT26,
            // which starts in 2026, and keeps FT25, which started on 2025-01-01.
            var periodo = Rows(host.Get("/ComunicacaoDeSeries/Read?dataInicial=2021-01-01&dataFinal=2025-06-30")).Select(r => (string)r["Serie"]).ToList();
            Assert.DoesNotContain("FT20", periodo);
            Assert.DoesNotContain("FT26", periodo);
            Assert.Contains("FT25", periodo);
        }

        [Fact]
        public void GetEstadosATListsTheStatesOfASeries()
        {
            // This action answers a bare JSON array rather than an object with Data, so it is
            // deserialized directly instead of through Json or Rows.
            var estados = new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(host.Get("/ComunicacaoDeSeries/GetEstadosAT"));

            Assert.Equal(new[] { "A" }, estados.Select(e => (string)e["Name"]));
        }

        [Fact]
        public void ReadAssistenteSeriesListsTheSeriesValidOnTheDateWithTheirEstablishmentAndEntity()
        {
            // On 2025-06-01 FTA24 (from 2024) and FS25 are valid, FT26 has not started and FT22
            // ended on 2022-12-31; FT25 carries the names of establishment 2, entity 1 and
            // document type 1, plus its own name as NomeSerieBase.
            var rows = Rows(host.Get("/ComunicacaoDeSeries/ReadAssistenteSeries?data=2025-06-01"));

            var series = rows.Select(r => (string)r["Serie"]).ToList();
            Assert.Contains("FTA24", series);
            Assert.Contains("FS25", series);
            Assert.DoesNotContain("FT26", series);
            Assert.DoesNotContain("FT22", series);
            var ft25 = rows.Single(r => (string)r["Serie"] == "FT25");
            Assert.Equal("Polo", ft25["Estabelecimento"]);
            Assert.Equal("Escola", ft25["Entidade"]);
            Assert.Equal("Fatura", ft25["TipoDocumento"]);
            Assert.Equal("Faturas 2025", ft25["NomeSerieBase"]);
        }

        [Fact]
        public void CriaSeriesCopiesTheChosenSeriesWithTheirWorkstationRowsAndSkipsSiglasThatExist()
        {
            // The second entry asks for FS25, a sigla series 21 already has, so it is skipped and
            // named in the message while only the first is created; establishment 3 and the dates
            // come from the form, and the copy count 3 comes from template 20.
            var result = Json(host.Post("/ComunicacaoDeSeries/CriaSeries",
                ("Series[0].ID", "20"), ("Series[0].refTipoDocumento", "1"), ("Series[0].refEntidade", "1"), ("Series[0].NovaSerie", "FT25B"), ("Series[0].NomeNovaSerie", "Faturas 2025 B"),
                ("Series[1].ID", "21"), ("Series[1].refTipoDocumento", "2"), ("Series[1].refEntidade", "1"), ("Series[1].NovaSerie", "FS25"),
                ("refEstabelecimento", "3"), ("DataInicio", "2027-01-01"), ("TemDataFim", "true"), ("DataFim", "2027-12-31")));

            Assert.True((bool)result["Ok"]);
            Assert.Contains("Foram criadas 1 séries.", (string)result["Message"]);
            Assert.Contains("FS25; ", (string)result["Message"]);
            // The ID is read in the same row so Skip(1) can leave out the value the database
            // assigns, and nova[0] can find the copied workstation rows, which should be template
            // 20's applications 1 and 2; FimActivo 1 follows TemDataFim.
            var nova = Scalar("SELECT TipoDocumentoSerieID || '|' || Nome || '|' || refTipoDocumento || '|' || refEstablecimento || '|' || Copias || '|' || FimActivo || '|' || date(DataFim) FROM tblTipoDocumentoSerie WHERE Sigla = 'FT25B'").Split('|');
            Assert.Equal(new[] { "Faturas 2025 B", "1", "3", "3", "1", "2027-12-31" }, nova.Skip(1));
            Assert.Equal("1,2", Scalar($"SELECT group_concat(refAplicacao) FROM (SELECT refAplicacao FROM tblTipoDocumentoSeriePostoAplicacao WHERE refTipoDocumentoSerie = {nova[0]} ORDER BY refAplicacao)"));
        }

        [Fact]
        public void CriaSeriesRefusesWithoutSeriesOrEstablishmentAndKeepsNothingWhenATemplateIsMissing()
        {
            // A post with no Series entries and one without refEstabelecimento each get their own
            // message.
            Assert.Equal("Não existem séries selecionadas.", Json(host.Post("/ComunicacaoDeSeries/CriaSeries", ("refEstabelecimento", "1"), ("DataInicio", "2027-01-01")))["Message"]);
            Assert.Equal("Tem de selecionar um estabelecimento.", Json(host.Post("/ComunicacaoDeSeries/CriaSeries", ("Series[0].ID", "20"), ("Series[0].NovaSerie", "X1"), ("DataInicio", "2027-01-01")))["Message"]);

            // Template 999 does not exist, so the whole request fails, and FT25C, whose template
            // 20 exists, is not kept either; the count of 0 shows nothing from the first entry
            // remains.
            var result = Json(host.Post("/ComunicacaoDeSeries/CriaSeries", ("Series[0].ID", "20"), ("Series[0].NovaSerie", "FT25C"), ("Series[1].ID", "999"), ("Series[1].NovaSerie", "FT25D"),
                ("refEstabelecimento", "1"), ("DataInicio", "2027-01-01")));

            Assert.False((bool)result["Ok"]);
            Assert.Equal("Série inválida.", result["Message"]);
            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM tblTipoDocumentoSerie WHERE Sigla IN ('FT25C', 'FT25D')"));
        }

        [Fact]
        public void CriaSeriesWithABlankSiglaSkipsTheEntryAsTheTemplatesSiglaExists()
        {
            // An empty NovaSerie makes the entry use template 20's sigla FT25, which exists, so
            // the entry is skipped: the message names FT25 and the count of FT25 stays 1.
            var result = Json(host.Post("/ComunicacaoDeSeries/CriaSeries",
                ("Series[0].ID", "20"), ("Series[0].refTipoDocumento", "1"), ("Series[0].refEntidade", "1"), ("Series[0].NovaSerie", ""),
                ("refEstabelecimento", "3"), ("DataInicio", "2027-01-01")));

            Assert.True((bool)result["Ok"]);
            Assert.Contains("FT25; ", (string)result["Message"]);
            Assert.Equal("1", Scalar("SELECT COUNT(*) FROM tblTipoDocumentoSerie WHERE Sigla = 'FT25'"));
        }

        [Fact]
        public void CriaSeriesATCUDCreatesThe2023SeriesOfSeriesEndingIn2022WithoutOneAndLinksTheSimplifiedToTheInvoiceSeries()
        {
            // FT22 gets FT2223 (its sigla plus 23), starting 2023-01-01 with no end, in
            // establishment 3, and with its workstation row for application 3; NC22 gets no
            // NC2223. In the last query SQLite gives the date comparison as 1 when true.
            var result = Json(host.Post("/ComunicacaoDeSeries/CriaSeriesATCUD"));

            Assert.True((bool)result["Ok"]);
            var nova = Scalar("SELECT TipoDocumentoSerieID || '|' || Nome || '|' || refEstablecimento || '|' || date(DataInicio) || '|' || FimActivo FROM tblTipoDocumentoSerie WHERE Sigla = 'FT2223'").Split('|');
            Assert.Equal(new[] { "Faturas 2022 23", "3", "2023-01-01", "0" }, nova.Skip(1));
            Assert.Equal("3", Scalar($"SELECT refAplicacao FROM tblTipoDocumentoSeriePostoAplicacao WHERE refTipoDocumentoSerie = {nova[0]}"));
            Assert.Equal("0", Scalar("SELECT COUNT(*) FROM tblTipoDocumentoSerie WHERE Sigla = 'NC2223'"));
            // linked to an invoice series of its establishment and entity starting in 2023 or later
            Assert.Equal("1|3|1", Scalar("SELECT l.refTipoDocumento || '|' || l.refEstablecimento || '|' || (date(l.DataInicio) >= '2023-01-01') FROM tblTipoDocumentoSerie s JOIN tblTipoDocumentoSerie l ON l.TipoDocumentoSerieID = s.refSerieNaoSimplificada WHERE s.Sigla = 'FS2223'"));
        }

        [Fact]
        public void CriaSeriesATCUDReportsADatabaseErrorAsAnErrorAndKeepsNothing()
        {
            // Adds a series ending in 2022 in establishment 4 whose workstation row has
            // application 99, plus a trigger that aborts any insert of such a row, so copying that
            // row for FTX2223 raises the SQLite error disco cheio.
            host.Sql(@"
                INSERT INTO tblTipoDocumentoSerie (TipoDocumentoSerieID, Nome, Sigla, refTipoDocumento, refEntidade, refEstablecimento, DataInicio, FimActivo, DataFim, Activa, deleted, Copias, Demo) VALUES
                    (50, 'Faturas Anexo 2022', 'FTX22', 1, 1, 4, '2022-01-01 00:00:00', 1, '2022-12-31 00:00:00', 1, 0, 1, 0);
                INSERT INTO tblTipoDocumentoSeriePostoAplicacao (refAplicacao, refPosto, refTipoDocumentoSerie, Tipo) VALUES (99, 9, 50, 1);
                CREATE TRIGGER recusa_posto BEFORE INSERT ON tblTipoDocumentoSeriePostoAplicacao WHEN NEW.refAplicacao = 99 BEGIN SELECT RAISE(ABORT, 'disco cheio'); END;");
            try
            {
                var result = Json(host.Post("/ComunicacaoDeSeries/CriaSeriesATCUD"));

                // The message carries the trigger's text and no FTX2223 series remains, so the
                // failure leaves no half-made series.
                Assert.False((bool)result["Ok"]);
                Assert.Contains("disco cheio", (string)result["Message"]);
                Assert.Equal("0", Scalar("SELECT COUNT(*) FROM tblTipoDocumentoSerie WHERE Sigla = 'FTX2223'"));
            }
            finally
            {
                // Runs even when an assertion fails, so later tests that create series from 2022
                // ones find the seeded data without the trigger or series 50.
                host.Sql("DROP TRIGGER recusa_posto; DELETE FROM tblTipoDocumentoSeriePostoAplicacao WHERE refTipoDocumentoSerie = 50; DELETE FROM tblTipoDocumentoSerie WHERE TipoDocumentoSerieID = 50;");
            }
        }

        [Fact]
        public void ComunicarRegistersTheSeriesStoresTheirValidationCodesAndRefusesThemASecondTime()
        {
            // Series 10, 11 and 14 (FT26, FS26, GT26) are open and have no code yet.
            var result = Comunicar(ATHostFixture.Senha, 10, 11, 14);

            Assert.True((bool)result["Ok"], (string)result["Message"]);
            Assert.Equal("3 comunicada(s) à AT com sucesso.", result["Message"]);
            // For GT26 the replacement service received document type GT, class MG, series type N,
            // first number 1, processing PI and tomorrow as its start date.
            var guia = host.At.Series.Single(s => s.serie == "GT26");
            Assert.Equal(new[] { "GT", "MG", "N", "1", "PI", Amanha }, new[] { guia.tipoDoc, guia.classeDoc, guia.tipoSerie, guia.numInicialSeq, guia.meioProcessamento, guia.dataInicioPrevUtiliz });
            // estado=0 lists the registered series: each of the three holds the code the service
            // issued and an empty UltimoErro, while 16, which was not sent, is absent.
            var registadas = Rows(host.Get("/ComunicacaoDeSeries/Read?estado=0"));
            foreach (var id in new[] { 10, 11, 14 })
            {
                var serie = registadas.Single(r => (int)r["ID"] == id);
                Assert.Equal(host.At.Series.Single(s => s.serie == (string)serie["Serie"]).codValidacaoSerie, serie["CodigoFiscal"]);
                Assert.Equal("", serie["UltimoErro"]);
            }
            Assert.DoesNotContain(registadas, r => (int)r["ID"] == 16);

            // Series 10 now has a code, so a second attempt gets the same refusal as series 13,
            // whose period has ended.
            var outraVez = Comunicar(ATHostFixture.Senha, 10);

            Assert.False((bool)outraVez["Ok"]);
            Assert.Equal("As séries selecionadas não são passíveis de comunicar à AT.", outraVez["Message"]);
        }

        [Fact]
        public void ComunicarStoresTheRefusalOfASeriesAlreadyRegisteredAtTheAuthority()
        {
            // The service already holds FT2022 from its data file and refuses it; the refusal text
            // is stored in UltimoErro and CodigoFiscal stays null.
            var result = Comunicar(ATHostFixture.Senha, 15);

            Assert.False((bool)result["Ok"]);
            Assert.Equal("Nenhuma série foi comunicada à AT.", result["Message"]);
            var serie = Series(15);
            Assert.Equal("A série FT2022 já se encontra registada.", serie["UltimoErro"]);
            Assert.Null(serie["CodigoFiscal"]);
        }

        [Fact]
        public void ComunicarWithAWrongPasswordReportsTheError()
        {
            // The error is stored on series 16, and the service records no NC26.
            var result = Comunicar("errada", 16);

            Assert.False((bool)result["Ok"]);
            Assert.Equal("Nenhuma série foi comunicada à AT.", result["Message"]);
            Assert.Contains("utilizador ou senha inválidos", (string)Series(16)["UltimoErro"]);
            Assert.DoesNotContain(host.At.Series, s => s.serie == "NC26");
        }

        [Fact]
        public void ComunicarRefusesMissingCredentialsNoSeriesOrAPastDate()
        {
            // An empty password, no ids, a start date in the past and an ended series each get
            // their own message.
            Assert.Equal("Não preencheu as credenciais de acesso à AT.", Json(host.Post("/ComunicacaoDeSeries/Comunicar", ("ids", "16"), ("username", ATHostFixture.Utilizador), ("password", ""), ("dataInicioPrevUtiliz", Amanha)))["Message"]);
            Assert.Equal("Não foram selecionadas séries a comunicar à AT.", Json(host.Post("/ComunicacaoDeSeries/Comunicar", ("username", ATHostFixture.Utilizador), ("password", ATHostFixture.Senha), ("dataInicioPrevUtiliz", Amanha)))["Message"]);
            Assert.StartsWith("A data a partir da qual", (string)Json(host.Post("/ComunicacaoDeSeries/Comunicar", ("ids", "16"), ("username", ATHostFixture.Utilizador), ("password", ATHostFixture.Senha), ("dataInicioPrevUtiliz", "2020-01-01")))["Message"]);
            Assert.Equal("As séries selecionadas não são passíveis de comunicar à AT.", Json(host.Post("/ComunicacaoDeSeries/Comunicar", ("ids", "13"), ("username", ATHostFixture.Utilizador), ("password", ATHostFixture.Senha), ("dataInicioPrevUtiliz", Amanha)))["Message"]);
        }

        [Fact]
        public void ComunicarSeriesSeExistiremRegistersTheSeriesWithoutCodeValidOnTheFifthOfJanuary2023()
        {
            // No ids are posted. On 2023-01-05 FTA23, started on 2023-01-01, is valid and gets a
            // code, while FTA24 (from 2024) and NC26 (from 2026) are not yet valid and get none.
            var result = Json(host.Post("/ComunicacaoDeSeries/ComunicarSeriesSeExistirem", ("username", ATHostFixture.Utilizador), ("password", ATHostFixture.Senha), ("dataInicioPrevUtiliz", Amanha)));

            Assert.True((bool)result["Ok"], (string)result["Message"]);
            Assert.Equal(host.At.Series.Single(s => s.serie == "FTA23").codValidacaoSerie, Series(40)["CodigoFiscal"]);
            Assert.Null(Series(41)["CodigoFiscal"]);
            Assert.Null(Series(16)["CodigoFiscal"]);
        }
    }
}
