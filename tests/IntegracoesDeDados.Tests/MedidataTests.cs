/*
 * Runs the Medidata revenue integration end to end through the example host's HTTP actions, and
 * checks the results in the JSON answers and directly in the host's SQLite tables. xUnit builds a
 * new instance for each test. The constructor writes a data file for a Medidata service started
 * for that test, clears and reseeds last month's sales, and saves default settings that point at
 * that service, so every test starts from the same state. Helpers post the settings form, use POST
 * for the Criar actions and GET for the rest, unpack the JSON answers, and read one column of a
 * table in ID order. Dispose stops the service that test started.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using Xunit;

namespace IntegracoesDeDados.Tests
{
    /// <summary>
    /// In xUnit, the tests of the "medidata" collection share one HostFixture and do not run in
    /// parallel with one another.
    /// </summary>
    [CollectionDefinition("medidata")]
    public class MedidataCollection : ICollectionFixture<HostFixture> { }

    /// <summary>The Medidata integration through the example host, against the replacement of the
    /// Medidata service; each test starts from last month's sales below and a service of its own.</summary>
    [Collection("medidata")]
    public class MedidataTests : IDisposable
    {
        /// <summary>
        /// This is the first day of the current month minus one day, which is the last day of the
        /// previous month. Seeded documents 100 to 102 fall in that month, and the revenue document
        /// is expected under this date.
        /// </summary>
        private static readonly DateTime FimMesAnterior = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddDays(-1);
        private readonly HostFixture host;
        /// <summary>
        /// This is the service started by this test's constructor; Dispose stops it so the next
        /// test starts its own.
        /// </summary>
        private readonly Servers.Service service;
        /// <summary>
        /// StartServer returns this endpoint; Update saves it as MedidataEndereco, and EditView is
        /// expected to show it.
        /// </summary>
        private readonly string address;

        public MedidataTests(HostFixture host)
        {
            this.host = host;
            var dataFile = Path.GetTempFileName();
            // The service data accepts user integrador with password segredo, revenue type R01,
            // revenue classes 0701 to 0703 and payment type NUM. Tests send other values (R99,
            // 0799, XX, a wrong password) to make the service refuse one step.
            File.WriteAllText(dataFile, "{ \"Utilizadores\": { \"integrador\": \"segredo\" }, \"TiposReceita\": [ \"R01\" ], \"Classificacoes\": [ \"0701\", \"0702\", \"0703\" ], \"TiposPagamento\": { \"NUM\": \"Numerario\" } }");
            address = HostFixture.StartServer("medidata", dataFile, out service);
            host.Get("/Medidata/GetFamilias");
            var dia = FimMesAnterior.ToString("yyyy-MM-");
            host.Sql($@"
                DELETE FROM tblMedidataCDR; DELETE FROM tblMedidataCDRLinha; DELETE FROM tblMedidataCDRLinhaDocumentoLinha; DELETE FROM tblMedidataDRC;
                DELETE FROM tblMedidataCRR; DELETE FROM tblMedidataCRRLinha; DELETE FROM tblMedidataFamilia;
                DELETE FROM tblEntidade; DELETE FROM tblFamilia; DELETE FROM tblProduto; DELETE FROM tblDocumento; DELETE FROM tblDocumentoLinha;
                INSERT INTO tblEntidade (ID, Nome) VALUES (5, 'Refeitorio'), (6, 'Loja');
                INSERT INTO tblFamilia (ID, Nome) VALUES (1, 'Refeicoes'), (2, 'Bar'), (3, 'Papelaria');
                INSERT INTO tblProduto (ID, refFamilia) VALUES (10, 1), (11, 2), (12, 3);
                INSERT INTO tblDocumento (DocumentoID, Data, Status, refEntidade, TipoDocumentoTipo, Total) VALUES
                    (100, '{dia}01 00:00:00', 30, 5, 2, 7.38), (101, '{dia}15 12:30:00', 30, 5, 3, 1.23), (102, '{FimMesAnterior:yyyy-MM-dd} 18:00:00', 30, 5, 7, 2.46),
                    (103, '{DateTime.Now:yyyy-MM-}01 00:00:00', 30, 5, 2, 100), (104, '{dia}10 00:00:00', 10, 5, 2, 100), (105, '{dia}10 00:00:00', 30, 6, 2, 100);
                INSERT INTO tblDocumentoLinha (DocumentoLinhaID, refDocumento, Tipo, refProduto, Total, TaxaIva) VALUES
                    (1000, 100, 0, 10, 7.38, 23), (1001, 100, 1, 12, 0, 0), (1002, 101, 0, 11, 1.23, 23), (1003, 102, 0, 10, 2.46, 23),
                    (1004, 103, 0, 12, 100, 0), (1005, 104, 0, 12, 100, 0), (1006, 105, 0, 12, 100, 0);");
            // Saves the default settings, so each test starts with the integration on, entity 5,
            // revenue type R01, payment type NUM, and families 1 and 2 classed 0701 and 0702.
            Update();
        }

        /// <summary>
        /// xUnit disposes each test's instance after the test, while the HostFixture stays up for
        /// the whole collection.
        /// </summary>
        public void Dispose() => service.Dispose();

        /// <summary>Saves the settings through the settings form: families 1 and 2 get revenue classes, 3 none unless one is given.</summary>
        private string Update(string password = "segredo", string tipoReceita = "R01", string tipoPagamento = "NUM", string classeBar = "0702", string classePapelaria = "") =>
            host.Post("/Medidata/Update",
                ("MedidataIntegracaoAtiva", "true"), ("MedidataUtilizador", "integrador"), ("MedidataPassword", password),
                ("MedidataEndereco", address), ("MedidataTipoReceita", tipoReceita), ("MedidataUnidadeOrganica", "UO1"),
                ("MedidataTipoPagamentoReceita", tipoPagamento), ("MedidataTipoPagamentoEstorno", "NUM"), ("MedidataEntidadeIntegrada", "5"),
                ("MedidataPasswordAPI", "api"),
                ("MedidataFamilias[0].refFamilia", "1"), ("MedidataFamilias[0].ClassificacaoReceita", "0701"),
                ("MedidataFamilias[1].refFamilia", "2"), ("MedidataFamilias[1].ClassificacaoReceita", classeBar),
                ("MedidataFamilias[2].refFamilia", "3"), ("MedidataFamilias[2].ClassificacaoReceita", classePapelaria));

        /// <summary>
        /// Criar actions are posted because the host answers a GET to them with 404 (see the
        /// revenue test below); every other path is fetched with GET. The answer is read as a JSON
        /// object with Ok, Message and, for reads, Data.
        /// </summary>
        private Dictionary<string, object> Json(string path) => new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(
            path.StartsWith("/Medidata/Criar") ? host.Post(path) : host.Get(path));

        /// <summary>
        /// Casts the Data array of a read action's answer to a list of rows; an answer without Data
        /// fails here.
        /// </summary>
        private List<Dictionary<string, object>> Rows(string path) => ((IEnumerable)Json(path)["Data"]).Cast<Dictionary<string, object>>().ToList();

        /// <summary>
        /// Expects Ok false and a Message that begins with the given text; the prefix match lets
        /// the message continue past it.
        /// </summary>
        private void Refused(string path, string message)
        {
            var result = Json(path);
            Assert.False((bool)result["Ok"]);
            Assert.StartsWith(message, (string)result["Message"]);
        }

        private List<string> Column(string table, string column)
        {
            var rows = new List<string>();
            // Reads the SQLite file directly instead of through an action, so tests can see what
            // the host stored even when an action was refused.
            using (var connection = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + host.DataFile))
            {
                connection.Open();
                // column is pasted into the SELECT, so a test may pass an expression such as a
                // concatenation; each value comes back as a string.
                using (var command = new Mono.Data.Sqlite.SqliteCommand($"SELECT {column} FROM {table} ORDER BY ID", connection))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(Convert.ToString(reader.GetValue(0)));
            }
            return rows;
        }

        [Fact]
        public void UpdateSavesTheSettingsAndTheFamilyClassesThatEditViewAndGetFamiliasShow()
        {
            Assert.Contains("\"Ok\":true", Update(tipoReceita: "R01", tipoPagamento: "NUM"));

            var page = host.Get("/Medidata/EditView");
            Assert.Contains("name=\"MedidataUtilizador\" type=\"text\" value=\"integrador\"", page);
            Assert.Contains($"value=\"{address}\"", page);
            Assert.Contains("name=\"MedidataTipoReceita\" type=\"text\" value=\"R01\"", page);
            Assert.Contains("<option selected=\"selected\" value=\"5\">Refeitorio</option>", page);
            Assert.Contains("checked=\"checked\" id=\"MedidataIntegracaoAtiva\"", page);
            var familias = Rows("/Medidata/GetFamilias");
            // Papelaria shows an empty class because Update sends family 3 with an empty
            // ClassificacaoReceita by default.
            Assert.Equal(new[] { "Refeicoes:0701", "Bar:0702", "Papelaria:" }, familias.Select(f => f["Nome"] + ":" + f["ClassificacaoReceita"]));
        }

        [Fact]
        public void CriarDocumentoReceitaSendsLastMonthsSalesSummedPerRevenueClassOnceAndReadCDRShowsThem()
        {
            // Only a POST creates the documents: a GET, such as a link followed from another site, sends nothing.
            Assert.Equal(System.Net.HttpStatusCode.NotFound, host.Client.GetAsync("/Medidata/CriarDocumentoReceita").Result.StatusCode);
            // The refused GET stored no document.
            Assert.Empty(Column("tblMedidataCDR", "ID"));

            Assert.True((bool)Json("/Medidata/CriarDocumentoReceita")["Ok"]);

            // Filtering on the last day of the previous month alone finds the one document, so it
            // is dated that day. On the fresh tables it gets Numero 1, and the login appears
            // capitalised.
            var cdr = Assert.Single(Rows($"/Medidata/ReadCDR?dataInicio={FimMesAnterior:yyyy-MM-dd}&dataFim={FimMesAnterior:yyyy-MM-dd}"));
            Assert.Equal("Integrador", cdr["Login"]);
            Assert.Equal(FimMesAnterior.Year.ToString(), cdr["Ano"]);
            Assert.Equal(1, cdr["Numero"]);
            // A start date of today leaves it out.
            Assert.Empty(Rows($"/Medidata/ReadCDR?dataInicio={DateTime.Now:yyyy-MM-dd}"));
            var linhas = Rows("/Medidata/ReadCDRLinha");
            // These are the sums traced from the seed: 0701 nets 4.92 into 4.00 plus 0.92 VAT, and
            // 0702 gives 1.00 plus 0.23. The values arrive as text with a comma decimal separator.
            Assert.Equal(new[] { "1 0701 4,00 0,92 4,92", "2 0702 1,00 0,23 1,23" }, linhas.Select(l => $"{l["Linha"]} {l["ClassRec"]} {l["ValorLin"]} {l["ValorIva"]} {l["ValorTot"]}"));
            // One check record follows the lines, with Rstatus 0.
            Assert.Equal(new[] { "0" }, Column("tblMedidataDRC", "Rstatus"));
            // Each sent document line is linked to the revenue line it went into. The order 1000,
            // 1003, 1002 follows the classes: both 0701 lines come before the 0702 line.
            Assert.Equal(new[] { "1000", "1003", "1002" }, Column("tblMedidataCDRLinhaDocumentoLinha", "refDocumentoLinha"));

            // A second run for the same month is refused and adds no document.
            Refused("/Medidata/CriarDocumentoReceita", "Erro documento já exportado");
            Assert.Single(Column("tblMedidataCDR", "ID"));
        }

        [Fact]
        public void CriarDocumentoRecebimentoSendsTheReceiptOfTheRevenueLines()
        {
            // A receipt needs revenue lines, so the revenue document is created first.
            Json("/Medidata/CriarDocumentoReceita");

            var result = Json("/Medidata/CriarDocumentoRecebimento");

            Assert.True((bool)result["Ok"], (string)result["Message"]);
            Assert.Equal(new[] { "1" }, Column("tblMedidataCRR", "RNumeroRec"));
            // Each receipt line points at the revenue line with the same number and carries its
            // total. REPLACE turns a comma separator into a dot, so the expected text does not
            // depend on how the value was stored.
            Assert.Equal(new[] { "1 1 4.92", "2 2 1.23" }, Column("tblMedidataCRRLinha", "LinhaRec || ' ' || Linha || ' ' || REPLACE(ValorTot, ',', '.')"));
        }

        [Fact]
        public void ConsultarTipoPagamentoSignsInAndReadsThePaymentTypes()
        {
            // Succeeds only when signing in with the saved user and password works; the
            // wrong-password test below shows the refusal.
            Assert.True((bool)Json("/Medidata/ConsultarTipoPagamento")["Ok"]);
        }

        [Fact]
        public void ExportViewRendersTheGridsOfTheSentDocumentsAndTheirLines()
        {
            var page = host.Get("/Medidata/ExportView");

            // The grids load their rows from the same read actions that the other tests call
            // directly.
            Assert.Contains("data-read-url=\"/Medidata/ReadCDR\"", page);
            Assert.Contains("data-read-url=\"/Medidata/ReadCDRLinha\"", page);
            Assert.Contains("<th data-field=\"Login\">Operador</th>", page);
            Assert.Contains("name=\"dataInicio\"", page);
            Assert.Contains("<button type=\"button\" id=\"exportar-recebimento-button\" onclick=\"exportarRecebimento()\">Exportar Recebimento</button>", page);
            Assert.Contains("<button type=\"button\" id=\"exportar-receita-button\" onclick=\"exportarReceita()\">Exportar Receita</button>", page);
        }

        [Fact]
        public void AWrongPasswordIsReportedAndNothingIsSent()
        {
            // The saved password no longer matches the service's segredo, so sign-in fails before
            // any document is built.
            Update(password: "errada");

            Refused("/Medidata/ConsultarTipoPagamento", "Erro ao ligar ao serviço da Medidata");
            Refused("/Medidata/CriarDocumentoReceita", "Erro ao ligar ao serviço da Medidata");
            Refused("/Medidata/CriarDocumentoRecebimento", "Erro ao ligar ao serviço da Medidata");
            Assert.Empty(Column("tblMedidataCDR", "ID"));
        }

        [Fact]
        public void AHeaderTheServiceRefusesStoresNothingAndTheNextRunSends()
        {
            // R99 is not among the service's revenue types, so the header is refused. No CDR row
            // is stored, which is why the retry below is not refused as already exported.
            Update(tipoReceita: "R99");
            Refused("/Medidata/CriarDocumentoReceita", "Erro a criar cabeçalho de receita");
            Assert.Empty(Column("tblMedidataCDR", "ID"));

            Update();
            Assert.True((bool)Json("/Medidata/CriarDocumentoReceita")["Ok"]);
        }

        [Fact]
        public void ALineTheServiceRefusesStopsTheDocumentBeforeTheCheckKeepingTheLinesSentBefore()
        {
            // 0799 is not among the service's classes, so the 0702 line is refused after the 0701
            // line was accepted. The header and that first line stay stored, and no check record
            // is made.
            Update(classeBar: "0799");

            Refused("/Medidata/CriarDocumentoReceita", "Erro a criar linhas de receita");
            Assert.Single(Column("tblMedidataCDR", "ID"));
            Assert.Equal(new[] { "0701" }, Column("tblMedidataCDRLinha", "ClassRec"));
            Assert.Empty(Column("tblMedidataDRC", "ID"));
        }

        [Fact]
        public void ASoldProductWithoutRevenueClassAbortsAfterTheHeader()
        {
            host.Sql($"INSERT INTO tblDocumento (DocumentoID, Data, Status, refEntidade, TipoDocumentoTipo, Total) VALUES (106, '{FimMesAnterior:yyyy-MM-dd} 00:00:00', 30, 5, 2, 1);" +
                     "INSERT INTO tblDocumentoLinha (DocumentoLinhaID, refDocumento, Tipo, refProduto, Total, TaxaIva) VALUES (1007, 106, 0, 12, 1, 0);");

            // This is found after the header is stored, and no line gets stored.
            Refused("/Medidata/CriarDocumentoReceita", "Errogeral na integração medidata");
            Assert.Single(Column("tblMedidataCDR", "ID"));
            Assert.Empty(Column("tblMedidataCDRLinha", "ID"));
        }

        [Fact]
        public void AClassSoldAndCreditedByTheSameAmountIsLeftOutAndTheOtherClassesAreSentCheckedAndReceived()
        {
            // Giving Papelaria class 0703 makes documents 97 (a sale) and 98 (type 7, subtracted),
            // each of 1 on product 12, net to 0 in that class.
            Update(classePapelaria: "0703");
            host.Sql($"INSERT INTO tblDocumento (DocumentoID, Data, Status, refEntidade, TipoDocumentoTipo, Total) VALUES (97, '{FimMesAnterior:yyyy-MM-dd} 00:00:00', 30, 5, 2, 1), (98, '{FimMesAnterior:yyyy-MM-dd} 00:00:00', 30, 5, 7, 1);" +
                     "INSERT INTO tblDocumentoLinha (DocumentoLinhaID, refDocumento, Tipo, refProduto, Total, TaxaIva) VALUES (997, 97, 0, 12, 1, 0), (998, 98, 0, 12, 1, 0);");

            Assert.True((bool)Json("/Medidata/CriarDocumentoReceita")["Ok"]);
            Assert.True((bool)Json("/Medidata/CriarDocumentoRecebimento")["Ok"]);

            // Class 0703 is left out, yet the numbering starts at 2, so the left-out class still
            // uses up line number 1.
            Assert.Equal(new[] { "2 0701", "3 0702" }, Column("tblMedidataCDRLinha", "Linha || ' ' || ClassRec"));
            Assert.Equal(new[] { "0" }, Column("tblMedidataDRC", "Rstatus"));
            // The receipt lines keep the revenue line numbers 2 and 3, with the same totals as in
            // the default run.
            Assert.Equal(new[] { "2 4.92", "3 1.23" }, Column("tblMedidataCRRLinha", "Linha || ' ' || REPLACE(ValorTot, ',', '.')"));
        }

        [Fact]
        public void OnlyAPositiveNetIsSentAndAMonthWithoutSalesSendsNothing()
        {
            // With 100 and 101 deleted, only the credit 102 remains, so class 0701 nets −2.46 and
            // the run is refused. The lines of the deleted documents stay in tblDocumentoLinha but
            // are not counted.
            host.Sql("DELETE FROM tblDocumento WHERE DocumentoID IN (100, 101)");
            Refused("/Medidata/CriarDocumentoReceita", "Valor é negativo");

            host.Sql("DELETE FROM tblDocumento WHERE DocumentoID = 102");
            Assert.True((bool)Json("/Medidata/CriarDocumentoReceita")["Ok"]);
            // With no document left in the month, the run succeeds and sends nothing. The empty
            // table also shows that the refused run above stored no header.
            Assert.Empty(Column("tblMedidataCDR", "ID"));
        }

        [Fact]
        public void AReceiptNeedsRevenueLinesAndAPaymentTypeTheServiceKnows()
        {
            // No revenue document exists yet, so there are no lines to receive.
            Refused("/Medidata/CriarDocumentoRecebimento", "Sem linha de receita a processar");

            Json("/Medidata/CriarDocumentoReceita");
            // XX is not one of the service's payment types. An empty type is refused the same way,
            // and neither attempt leaves a receipt header.
            Update(tipoPagamento: "XX");
            Refused("/Medidata/CriarDocumentoRecebimento", "Erro a criar cabeçalho de recebimento");
            Update(tipoPagamento: "");
            Refused("/Medidata/CriarDocumentoRecebimento", "Erro a criar cabeçalho de recebimento");
            Assert.Empty(Column("tblMedidataCRR", "ID"));
        }
    }
}
