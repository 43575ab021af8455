/*
 * Checks the host's ESPAP grid endpoint, series list and index page over HTTP against documents it
 * inserts into the shared host's data file. The constructor seeds the rows once per fixture. Each
 * test then sends only GET requests, so the tests share that seeding and do not depend on each
 * other's order. Read always asks for March 2025, so the April document never appears.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using Xunit;

namespace IntegracoesDeDados.Tests
{
    [Collection("host")]
    public class ESPAPTests
    {
        /// <summary>
        /// seededHost remembers which fixture was filled. xUnit builds a new instance for every
        /// test but shares the fixture across the collection, and the inserts use fixed IDs, so
        /// they must run only once per host. The lock keeps two constructors from seeding at the
        /// same time.
        /// </summary>
        private static readonly object Seeded = new object();
        private static HostFixture seededHost;
        private readonly HostFixture host;

        public ESPAPTests(HostFixture host)
        {
            this.host = host;
            lock (Seeded)
            {
                if (seededHost == host)
                    return;
                // One request goes through this controller before the inserts, so the rows are
                // written after the host has served it once.
                host.Get("/ESPAP/GetNamedItemListSeries");
                // Four document types with one series each, and five documents. Only document 100
                // gets a tblEspapDocumento row, with state 1, a request id and a count of 2, which
                // the first test reads back as the exported row.
                host.Sql(@"
                    INSERT INTO tblTipoDocumento (TipoDocumentoID, Nome, Tipo) VALUES (1, 'Fatura', 2), (2, 'Fatura simplificada', 3), (3, 'Recibo', 6), (4, 'Nota de credito', 7);
                    INSERT INTO tblTipoDocumentoSerie (TipoDocumentoSerieID, Nome, refTipoDocumento) VALUES (10, 'FT A', 1), (11, 'FS A', 2), (12, 'RC A', 3), (13, 'NC A', 4);
                    INSERT INTO tblDocumento (DocumentoID, Data, Descricao, NIF, refTipoDocumentoSerie) VALUES
                        (100, '2025-03-01 00:00:00', 'FT A/1', '501', 10),
                        (101, '2025-03-05 10:30:00', 'FS A/1', '502', 11),
                        (102, '2025-03-03 00:00:00', 'RC A/1', '503', 12),
                        (103, '2025-04-10 00:00:00', 'FT A/2', '504', 10),
                        (104, '2025-03-02 00:00:00', 'NC A/1', '505', 13);
                    INSERT INTO tblEspapDocumento (refDocumento, Estado, IdentificacaoPedido, DataEstado, NumeroVezes) VALUES (100, 1, 'pedido-100', '2025-03-02 09:00:00', 2);");
                seededHost = host;
            }
        }

        /// <summary>
        /// query is appended to the fixed March period and must start with '&amp;'. The JSON object
        /// carries Data and Total.
        /// </summary>
        private Dictionary<string, object> Read(string query) =>
            new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(host.Get("/ESPAP/Read?dataInicio=2025-03-01&dataFim=2025-03-31" + query));

        private static List<Dictionary<string, object>> Rows(Dictionary<string, object> result) =>
            ((IEnumerable)result["Data"]).Cast<Dictionary<string, object>>().ToList();

        [Fact]
        public void ReadGivesTheDocumentsOfThePeriodAndOfTheESPAPTypesNewestFirstWithTheirESPAPState()
        {
            var rows = Rows(Read(""));

            // Newest first: 101 on the 5th, 104 on the 2nd, then 100 on the 1st. 102, the receipt
            // of the 3rd, is left out although it is in range, and 103 is in April.
            Assert.Equal(new[] { "FS A/1", "NC A/1", "FT A/1" }, rows.Select(r => (string)r["Documento"]));
            var exported = rows[2];
            Assert.Equal(100, (int)exported["ID"]);
            Assert.True((bool)exported["Exportado"]);
            Assert.True((bool)exported["Estado"]);
            Assert.Equal("pedido-100", exported["IdentificacaoPedido"]);
            Assert.Equal(2, exported["NumeroVezes"]);
            Assert.NotNull(exported["DataEstado"]);
            // FS A/1 has no tblEspapDocumento row, so it is not exported and its count is null.
            Assert.False((bool)rows[0]["Exportado"]);
            Assert.Null(rows[0]["NumeroVezes"]);
        }

        [Fact]
        public void ReadWithASeriesGivesOnlyThatSeries()
        {
            Assert.Equal(new[] { "FT A/1" }, Rows(Read("&refTipoDocumentoSerie=10")).Select(r => (string)r["Documento"]));
            // Choosing series 12 explicitly returns the receipt that the unfiltered read leaves
            // out.
            Assert.Equal(new[] { "RC A/1" }, Rows(Read("&refTipoDocumentoSerie=12")).Select(r => (string)r["Documento"]));
        }

        [Fact]
        public void ReadPagesAsTheGridAsks()
        {
            // Three March rows at two per page: page 2 holds only the third, FT A/1, while Total
            // still counts all three.
            var result = Read("&page=2&pageSize=2");

            Assert.Equal(3, result["Total"]);
            Assert.Equal(new[] { "FT A/1" }, Rows(result).Select(r => (string)r["Documento"]));
        }

        [Fact]
        public void ReadFiltersAndSortsAsTheGridAsks()
        {
            // 'fs' and 'ft' match FS A/1 and FT A/1 in lower case. The NIF 502 clause then drops
            // FS A/1, leaving one row.
            var result = Read("&sort=Documento-desc&filter=(Documento~contains~'fs'~or~Documento~contains~'ft'~or~Exportado~eq~true)~and~NIF~neq~'502'");

            Assert.Equal(1, result["Total"]);
            Assert.Equal(new[] { "FT A/1" }, Rows(result).Select(r => (string)r["Documento"]));
            // Exportado picks FT A/1 and NIF 505 picks NC A/1. Descending by name puts NC before
            // FT.
            Assert.Equal(new[] { "NC A/1", "FT A/1" }, Rows(Read("&sort=Documento-desc&filter=Exportado~eq~true~or~NIF~eq~'505'")).Select(r => (string)r["Documento"]));
        }

        [Fact]
        public void GetNamedItemListSeriesGivesTheSeriesOfTheESPAPDocumentTypes()
        {
            var items = new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(host.Get("/ESPAP/GetNamedItemListSeries"));

            // Names are sorted here, so the endpoint's own order is not checked. RC A, the receipt
            // series, is expected to be absent.
            Assert.Equal(new[] { "FS A", "FT A", "NC A" }, items.Select(i => (string)i["Name"]).OrderBy(n => n));
            Assert.Contains(items, i => (int)i["ID"] == 10);
        }

        [Fact]
        public void IndexRendersTheGridWithItsFiltersAndColumns()
        {
            var page = host.Get("/ESPAP/Index");

            Assert.Contains("<h2>Movimentos_eSPap</h2>", page);
            Assert.Contains("data-read-url=\"/ESPAP/Read\"", page);
            Assert.Contains("name=\"dataInicio\"", page);
            Assert.Contains("data-source=\"/ESPAP/GetNamedItemListSeries\"", page);
            Assert.Contains(">eSPap_GUID</th>", page);
            Assert.Contains("id=\"enviar-documentos-espap-button\"", page);
        }
    }
}
