/*
 * Calls the host's PaperCut handlers the way PaperCut does, with JSON bodies, on two hosts whose
 * settings differ. One finds users by the names seeded as WindowsUserName and charges their
 * normal, self-consumption or SIGA account. The other finds them by card serial and charges their
 * own PaperCut account. A shared base class seeds each host once with the print product and its
 * test class's rows, then offers helpers to post a call, read balance and credit, submit a job,
 * and read an account balance straight from SQLite. Seeded rows persist across a host's tests, so
 * each test that charges someone uses a user of its own.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Web.Script.Serialization;
using Mono.Data.Sqlite;
using Xunit;

namespace IntegracoesDeDados.Tests
{
    /// <summary>A host whose settings charge the user's normal account (the settings are read once, so
    /// each way of charging has a host of its own).</summary>
    [CollectionDefinition("papercut")]
    public class PaperCutCollection : ICollectionFixture<HostFixture> { }

    /// <summary>A host whose settings charge the user's own PaperCut account, found by card.</summary>
    [CollectionDefinition("papercut-own")]
    public class PaperCutOwnAccountCollection : ICollectionFixture<HostFixture> { }

    /// <summary>Calls the handlers as PaperCut does: JSON bodies with its own property names.</summary>
    public abstract class PaperCutCalls
    {
        /// <summary>
        /// Tracks the hosts already seeded. A test class is built anew for each test while its
        /// fixture lives for the whole collection, so without this set the seed would be inserted
        /// again. The lock guards it because xUnit may run the two collections in parallel.
        /// </summary>
        private static readonly HashSet<HostFixture> Seeded = new HashSet<HostFixture>();
        protected readonly HostFixture host;

        protected PaperCutCalls(HostFixture host, string seed)
        {
            this.host = host;
            lock (Seeded)
            {
                if (!Seeded.Add(host))
                    return;
                host.Get("/PaperCut/GetUsers");   // creates the host's tables; reads no PaperCut setting
                // Adds print product 7 and points ProdutoImpressao at it, then appends the test
                // class's own seed.
                host.Sql(@"
                    INSERT INTO tblProduto (ID, Descricao) VALUES (7, 'Impressao');
                    INSERT INTO corConfigParam (Chave, Valor) VALUES ('ProdutoImpressao', '7');" + seed);
            }
        }

        protected Dictionary<string, object> Call(string action, string json)
        {
            // Bodies are sent as application/json. A non-success status fails the test with the
            // action, the status code and the body.
            var response = host.Client.PostAsync("/PaperCut/" + action, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            var body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, $"{action}: {(int)response.StatusCode} {body}");
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(body);
        }

        protected static string User(string username) => $"{{\"user\":{{\"username\":\"{username}\"}},\"sharedAccount\":null}}";

        /// <summary>
        /// topUpAmount is inserted unquoted, so amount must be a JSON number such as 2.5 or -1;
        /// usage-type selects print or copy.
        /// </summary>
        protected Dictionary<string, object> Print(string username, string amount, string usageType = "print") =>
            Call("SetTransaction", $"{{\"user\":{{\"username\":\"{username}\"}},\"jobDetails\":{{\"server-name\":\"srv\",\"pages\":\"2\",\"usage-type\":\"{usageType}\",\"already-completed\":\"false\"}},\"orderID\":\"1\",\"topUpAmount\":{amount}}}");

        protected decimal Balance(string username)
        {
            var result = Call("GetBalance", User(username));
            Assert.True((bool)result["Ok"], (string)result["Message"]);
            return Convert.ToDecimal(((Dictionary<string, object>)result["Value"])["balance"]);
        }

        /// <summary>
        /// Unlike Balance, this reads availableCredit without checking Ok first.
        /// </summary>
        protected decimal Credit(string username) =>
            Convert.ToDecimal(((Dictionary<string, object>)Call("GetCredit", User(username))["Value"])["availableCredit"]);

        /// <summary>The balance of the user's account of that type (0 normal, 1 PaperCut, 2 self-consumption, 3 SIGA), or null.</summary>
        protected decimal? AccountBalance(long user, int tipo)
        {
            using (var connection = new SqliteConnection("Data Source=" + host.DataFile))
            {
                connection.Open();
                using (var command = new SqliteCommand($"SELECT Saldo FROM tblUtilizadorConta WHERE refUtilizador = {user} AND Tipo = {tipo}", connection))
                {
                    var value = command.ExecuteScalar();
                    // ExecuteScalar gives null when no row matches, which lets a test show that an
                    // account does not exist yet.
                    return value == null ? (decimal?)null : Convert.ToDecimal(value);
                }
            }
        }
    }

    [Collection("papercut")]
    public class PaperCutTests : PaperCutCalls
    {
        /// <summary>
        /// Users 3 (rui) and 4 (eva) are in groups 6 and 5, and 5 is the free-printing group. Users
        /// 5 to 7 have SIGA wallets of 20. User 8 (gil) also has a self-consumption account (Tipo
        /// 2) of 50. Only ana has a credit limit, of 5.
        /// </summary>
        public PaperCutTests(HostFixture host) : base(host, @"
            INSERT INTO corConfigParam (Chave, Valor) VALUES ('PaperCutCampoDeLigacao', 'LdapComputador'), ('PaperCutSaldoIntegrado', 'True'), ('GrupoImpressaoGratuita', '5');
            INSERT INTO tblUtilizadorGrupo (ID) VALUES (5), (6);
            INSERT INTO tblUtilizador (ID, NomeCompleto, WindowsUserName, LimiteCredito) VALUES
                (1, 'Ana', 'ana', 5), (2, 'Teo', 'teo', 0), (3, 'Rui', 'rui', 0), (4, 'Eva', 'eva', 0),
                (5, 'Sara', 'sara', 0), (6, 'Lia', 'lia', 0), (7, 'Ivo', 'ivo', 0), (8, 'Gil', 'gil', 0);
            INSERT INTO tblUtilizadorConta (refUtilizador, Tipo, Saldo) VALUES
                (1, 0, 10), (2, 0, 10), (3, 0, 1), (4, 0, 0), (5, 0, 2), (6, 0, 30), (7, 0, 2), (8, 0, 1), (8, 2, 50);
            INSERT INTO tblUtilizadorGrupos (refUtilizador, refUtilizadorGrupo) VALUES (4, 5), (3, 6);
            INSERT INTO tblSIGAUtilizador (refUtilizador, Saldo, TemWallet) VALUES (5, 20, 1), (6, 20, 1), (7, 20, 1);")
        { }

        [Fact]
        public void CanRunAnswersTheLicenceRefusal()
        {
            var result = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(host.Get("/PaperCut/CanRun"));

            Assert.False((bool)result["Ok"]);
            Assert.Equal("Unlicensed: PaperCut", result["Message"]);
        }

        [Fact]
        public void GetUsersGetUserAndLogExecutionPassTheLicenceCheckFirstAndAnswerItsRefusal()
        {
            // Even the constructor's seeding call to GetUsers gets this refusal, so that call only
            // prepares the host's tables.
            foreach (var path in new[] { "/PaperCut/GetUsers", "/PaperCut/GetUser?processo=1", "/PaperCut/LogExecution" })
            {
                var result = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(host.Get(path));

                Assert.False((bool)result["Ok"]);
                Assert.Equal("Sem licença PapperCut", result["Message"]);
                Assert.Null(result["Value"]);
            }
        }

        [Fact]
        public void GetBalanceGivesTheNormalBalanceOrTheSIGAWalletWhereItIsHigher()
        {
            // ana has no wallet, so 10; sara's wallet of 20 beats her 2; lia's 30 beats her wallet
            // of 20.
            Assert.Equal(10m, Balance("ana"));
            Assert.Equal(20m, Balance("sara"));
            Assert.Equal(30m, Balance("lia"));
        }

        [Fact]
        public void GetCreditGivesTheCreditLimitPlusTheBalance()
        {
            // ana's limit of 5 plus her balance of 10 gives 15.
            Assert.Equal(15m, Credit("ana"));
        }

        [Fact]
        public void AnUnknownUserIsNotFound()
        {
            Assert.Equal("Paper Cut: Call Balance, Erro: User not found", Call("GetBalance", User("ninguem"))["Message"]);
            Assert.Equal("Paper Cut: Call Credit, Erro: User not found", Call("GetCredit", User("ninguem"))["Message"]);
            Assert.Equal("User not found", Print("ninguem", "1")["Message"]);
        }

        [Fact]
        public void SetTransactionSellsThePrintJobAndTheNextBalanceIsLoweredByIt()
        {
            // For teo, 10 − 2.5 = 7.5. The Message is the sale's reference, VD/ followed by the
            // Value.
            var result = Print("teo", "2.5");

            Assert.True((bool)result["Ok"], (string)result["Message"]);
            Assert.Equal("VD/" + result["Value"], result["Message"]);
            Assert.Equal(7.5m, Balance("teo"));
        }

        [Fact]
        public void SetTransactionRefusesANegativeAmountAndAPrintOrCopyJobBeyondTheBalance()
        {
            // rui has 1 and no credit limit. The negative amount is refused as invalid, and 3
            // exceeds 1 for both print and copy, so the balance stays 1.
            Assert.Equal("Invalid amount", Print("rui", "-1")["Message"]);
            Assert.Equal("Insufficient Credit", Print("rui", "3")["Message"]);
            Assert.Equal("Insufficient Credit", Print("rui", "3", "copy")["Message"]);
            Assert.Equal(1m, Balance("rui"));
        }

        [Fact]
        public void SetTransactionChargesMembersOfTheFreePrintingGroupNothing()
        {
            // eva has 0 but is in group 5, so the job of 4 goes through and her balance stays 0.
            var result = Print("eva", "4");

            Assert.True((bool)result["Ok"], (string)result["Message"]);
            Assert.Equal(0m, Balance("eva"));
        }

        [Fact]
        public void SetTransactionChargesTheSIGAAccountWhenOnlyTheWalletCoversTheJob()
        {
            // ivo's normal 2 cannot cover 5, but his wallet of 20 can. The SIGA account (Tipo 3)
            // goes to −5, the normal stays 2, and the reported balance is 20 − 5 = 15.
            Assert.True((bool)Print("ivo", "5")["Ok"]);

            Assert.Equal(-5m, AccountBalance(7, 3));
            Assert.Equal(2m, AccountBalance(7, 0));
            Assert.Equal(15m, Balance("ivo"));
        }

        [Fact]
        public void SetTransactionChargesTheSelfConsumptionAccountWhenItCoversTheJob()
        {
            // gil's normal 1 is too little for 3, so his self-consumption account drops from 50 to
            // 47.
            Assert.True((bool)Print("gil", "3")["Ok"]);

            Assert.Equal(47m, AccountBalance(8, 2));
            Assert.Equal(1m, AccountBalance(8, 0));
        }
    }

    [Collection("papercut-own")]
    public class PaperCutOwnAccountTests : PaperCutCalls
    {
        /// <summary>
        /// Ana has an own account (Tipo 1) of 6 beside a normal account of 100. Rui has only a
        /// normal 50. Card 888 has Estado 1.
        /// </summary>
        public PaperCutOwnAccountTests(HostFixture host) : base(host, @"
            INSERT INTO corConfigParam (Chave, Valor) VALUES ('PaperCutCampoDeLigacao', 'NumeroCartao'), ('PaperCutContaPropria', 'True');
            INSERT INTO tblUtilizador (ID, NomeCompleto, LimiteCredito) VALUES (1, 'Ana', 5), (2, 'Rui', 5), (3, 'Eva', 0);
            INSERT INTO tblCartao (refUtilizador, Serial, Estado) VALUES (1, '00123456', 0), (2, '777', 0), (3, '888', 1);
            INSERT INTO tblUtilizadorConta (refUtilizador, Tipo, Saldo) VALUES (1, 0, 100), (1, 1, 6), (2, 0, 50);")
        { }

        [Fact]
        public void GetBalanceAndGetCreditGiveTheOwnPaperCutAccountOfTheActiveCardsHolder()
        {
            // Both calls give the own account's 6, not the normal 100 or the limit plus balance of
            // 11. Username 123456 finds the card with serial 00123456.
            Assert.Equal(6m, Balance("123456"));
            Assert.Equal(6m, Credit("123456"));
            // The holder of card 888 (Estado 1) is not found.
            Assert.Equal("Paper Cut: Call Balance, Erro: User not found", Call("GetBalance", User("888"))["Message"]);
        }

        [Fact]
        public void SetTransactionCreatesTheOwnAccountOnFirstUseAndChargesItForPrintsAndCopies()
        {
            // Rui has no own account before his first job.
            Assert.Null(AccountBalance(2, 1));

            Assert.True((bool)Print("777", "1.5")["Ok"]);
            Assert.True((bool)Print("777", "1", "copy")["Ok"]);

            // The new own account ends at 0 − 1.5 − 1 = −2.5, and the normal account stays at 50.
            Assert.Equal(-2.5m, Balance("777"));
            Assert.Equal(50m, AccountBalance(2, 0));
        }
    }
}
