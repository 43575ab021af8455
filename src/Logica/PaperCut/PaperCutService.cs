/*
 * Answers PaperCut's balance, credit and charge calls from local user data, and builds the user
 * list to sync into PaperCut. Each call first resolves the caller through GetAccount, which uses
 * GetUser to match the username by the configured linking field. App.Parametros.Integracao
 * settings decide which balance counts: a dedicated PaperCut account, or the normal account, which
 * a larger SIGA wallet balance can replace. SetTransaction chooses the account to debit and books
 * the sale through Vender.
 */
using IntegracoesDeDados.Logica.PaperCut.Models;
using SIGE.Business;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Data2.Projections;
using SIGE.Business.Enums;
using SIGE.Business.Logica;
using SIGE.Business.Logica.Documentos.Bases;
using SIGE.Business.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MicroIO.Core.Extensions;
using Newtonsoft.Json;
using NLog;
using MicroIO.Core.Types;

namespace IntegracoesDeDados.Logica.PaperCut
{
    public class PaperCutService
    {
        private static Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// With PaperCutContaPropria the reply is the dedicated PaperCut balance. Otherwise it is
        /// the normal balance, replaced by the SIGA wallet balance when that is larger; for
        /// example, normal 5 and SIGA 8 give 8. No credit limit is added, unlike GetCredit.
        /// </summary>
        public static Result<BalanceResponse> GetBalance(UserData data)
        {
            Log.Debug("Paper Cut: Call balance, Parameters: "+ JsonConvert.SerializeObject(data));
            var account = GetAccount(data);
            
            // Null when no user matches the username under the configured linking field.
            if(account == null)
            {
                Log.Error("Paper Cut: Call Balance, Erro: User not found");
                return Result.Error<BalanceResponse>("Paper Cut: Call Balance, Erro: User not found");
            }

            DOUtilizador utilizador = account.User;
            decimal saldo = 0;
            if (App.Parametros.Integracao.PaperCutContaPropria)
            {
                saldo = utilizador.GetSaldoPaperCut();
            }
            else
            {
                saldo = utilizador.GetSaldoNormal();

                if (utilizador.TemWalletSIGA())
                {
                    var saldoSiga = utilizador.SIGA.GetSaldoCalculado();
                    if (saldoSiga > saldo)
                        saldo = saldoSiga;
                }
            }
            
            BalanceResponse response = new BalanceResponse() { balance = (double)saldo };

            Log.Debug("Paper Cut: Call balance, Ok: " + JsonConvert.SerializeObject(response));
            return Result.NewOk(response);
        }

        /// <summary>
        /// Available credit is the credit limit plus the balance, and the balance is chosen as in
        /// GetBalance. The limit (0 when LimiteCredito is unset) is added only when
        /// PaperCutContaPropria is off; for example, a limit of 10 and a balance of 5 give 15.
        /// </summary>
        public static Result<CreditResponse> GetCredit(UserData data)
        {
            Log.Debug("Paper Cut: Call Credit, Parameters: " + JsonConvert.SerializeObject(data));
            var account = GetAccount(data);

            if (account == null)
            {
                Log.Error("Paper Cut: Call Credit, Erro: User not found");
                return Result.Error<CreditResponse>("Paper Cut: Call Credit, Erro: User not found");
            }

            DOUtilizador utilizador = account.User;
            decimal saldo = 0;
            decimal limiteCredito = 0;
            if (App.Parametros.Integracao.PaperCutContaPropria)
            {
                saldo = utilizador.GetSaldoPaperCut();
            }
            else
            {
                limiteCredito = account.Credit;
                saldo = utilizador.GetSaldoNormal();

                if (utilizador.TemWalletSIGA())
                {
                    var saldoSiga = utilizador.SIGA.GetSaldoCalculado();
                    if (saldoSiga > saldo)
                        saldo = saldoSiga;
                }
            }

            CreditResponse response = new CreditResponse() { availableCredit = (double)(limiteCredito + saldo), unlimited = false };

            Log.Debug("Paper Cut: Call Credit, Ok: " + JsonConvert.SerializeObject(response));
            return Result.NewOk(response);
        }

        /// <summary>
        /// Charges TopUpAmount to the resolved user and returns the sale document's ID with its
        /// Descricao. Negative amounts are rejected. Any exception is logged and returned as an
        /// error carrying its message.
        /// </summary>
        public static Result<long> SetTransaction(Transaction data)
        {
            try
            {
                Log.Debug("Paper Cut: Call Transaction, Parameters: " + JsonConvert.SerializeObject(data));
                var account = GetAccount(data);
                DOUtilizador user = account?.User;

                if (account == null || account.User == null)
                {
                    Log.Error("Paper Cut: Call Transaction, Erro: User not found");
                    return Result.Error<long>("User not found");
                }

                // Default target: the normal account, used for a zero amount and whenever no
                // branch below replaces it.
                DOUtilizadorConta conta = user.GetUtilizadorContaNormal();
                decimal val = (decimal)data.TopUpAmount;

                if (val < 0)
                {
                    Log.Error("Paper Cut: Call Transaction, Erro: Invalid amount");
                    return Result.Error<long>("Invalid amount");
                }

                // Free printing still books a sale, but at 0. That also skips every balance check,
                // because the val > 0 block is never entered.
                if (TemImpressaoGatuita(user))
                {
                    val = 0;
                } 

                if (val > 0)
                {
                    if (App.Parametros.Integracao.PaperCutContaPropria)
                    {
                        // The dedicated PaperCut account is created on first use and read back
                        // after creation.
                        conta = user.GetUtilizadorContaPaperCut();

                        if (conta == null)
                        {
                            user.CriarContaPaperCut();
                            conta = user.GetUtilizadorContaPaperCut();
                        }
                    }
                    else if (App.Parametros.Integracao.PaperCutSaldoIntegrado && user.GetContaAutoconsumo() != null && user.GetContaAutoconsumo().GetSaldo() > val )
                    {
                        // Autoconsumo is used only when its balance is strictly greater than val.
                        // If the balance equals val, for example 2 and 2, the code falls through
                        // to the plan check.
                        conta = user.GetUtilizadorContaAutoConsumo();
                    }
                    else
                    {
                        var saldoPlano = conta.Plano.GetSaldo();

                        // The wallet is tried only when the plan balance is short, and it must
                        // cover val in full. For example, plan 1, wallet 3 and val 2 debit the
                        // SIGA account.
                        if (user.TemWalletSIGA() && saldoPlano < val)
                        {
                            var saldoSiga = user.SIGA.GetSaldoCalculado();
                            if (saldoSiga >= val)
                            {
                                saldoPlano = saldoSiga;
                                var rAccount = user.CriarContaSIGASeNaoExistir();
                                // If the SIGA account cannot be obtained, the charge fails without
                                // falling back to the plan.
                                if(!rAccount.Ok)
                                    return Result.Error<long>("Error in SIGA");
                                conta = rAccount.Value;
                            }
                        }
                        
                        // For example, plan 1 with no wallet and val 2 fails here.
                        if (saldoPlano < val)
                        {
                            Log.Debug("Paper Cut: Call Transaction, Error: Insufficient Credit");
                            return Result.Error<long>("Insufficient Credit");
                        }
                            
                    }
                }

                // The sale is booked on whichever account was chosen above.
                var venda = Vender(conta, val);
                if (!venda.Ok)
                {
                    Log.Error("Paper Cut: Call Transaction, message:"+ venda.Message);
                    return Result.Error<long>(venda.Message);
                }
                
                Log.Debug("Paper Cut: Call Transaction, Venda Ok");
                return Result.NewOk(venda.Value.ID, venda.Value.Descricao);
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Transaction");
                return Result.Error<long>(ex.Message);
            }
        }
        /// <summary>
        /// True when one of the user's groups has the configured free-printing group's ID; with no
        /// group configured, this is always false.
        /// </summary>
        private static bool TemImpressaoGatuita(DOUtilizador ut)
        {
            if (App.Parametros.Integracao.GrupoImpressaoGratuita == null)
                return false;

            return ut.Grupos.Any(p => p.ID == App.Parametros.Integracao.GrupoImpressaoGratuita.ID);
        }
        /// <summary>
        /// Builds a one-line sale of the configured printing product with quantity 1 and both price
        /// fields set to valor, then books it on conta. A zero valor still produces a document.
        /// </summary>
        private static ResultDocumento Vender(DOUtilizadorConta conta, decimal valor)
        {
            var item = new List<ItemVendaIV>
            {
                new ItemVendaIV
                {
                    id = App.Parametros.Integracao.ProdutoImpressao.ID,
                    price = valor,
                    quantity = 1,
                    pricePerUnit = valor
                }
            };

            return DocOperations.Venda(conta, item, null, "");
        }

        /// <summary>
        /// Opens a schedule execution log under the key PaperCut, and requires a valid PaperCut
        /// licence before reading anything. A processo number limits the run to that one user.
        /// Otherwise PaperCutOrigemUtilizadores picks the users, and any origin other than
        /// LdapComputador or Atualizador yields an empty list.
        /// </summary>
        public static Result<UpdateUserData> GetUsers(long? processo = null)
        {
            var exec = DOScheduleTaskExecutions.NewExecutionByChave("PaperCut");
            exec.NewLog("Inicio","", ScheduleLogTipo.Info);
            try
            {
                var license = LicenseChecker.Instance.CheckPaperCut();
                if (!license.Ok)
                {
                    Log.Warn("Sem licença PapperCut");
                    return Result.Error<UpdateUserData>("Sem licença PapperCut");
                }

                var data = new UpdateUserData();
                data.PaperCutApiToken = App.Parametros.Integracao.PaperCutApiToken;
                data.PaperCutApiAddress = App.Parametros.Integracao.PaperCutApiAddress;
                data.PaperCutApiPort = App.Parametros.Integracao.PaperCutApiPort;
                data.OnlyUpdate = App.Parametros.Integracao.PaperCutOrigemUtilizadores == PaperCutTipoOrigemUtilizadores.LdapComputador;
                Log.Debug("PaperCutOrigemUtilizadores:" + App.Parametros.Integracao.PaperCutOrigemUtilizadores.ToString());
                var users = new List<DOUtilizador>();
                if (processo != null)
                {
                    var u = DOUtilizador.GetByProcesso(processo.Value);
                    users.Add(u);
                }
                else
                {
                    if (App.Parametros.Integracao.PaperCutOrigemUtilizadores == PaperCutTipoOrigemUtilizadores.LdapComputador)
                        users = GetUsersWidthWindowsUserName();
                    else if (App.Parametros.Integracao.PaperCutOrigemUtilizadores == PaperCutTipoOrigemUtilizadores.Atualizador)
                        users = GetUsersAtualizador();
                }
                Log.Debug("Utilizadores a procesar: " + users.Count.ToString());
                foreach (var u in users)
                {
                    // Card number, secondary card number and PIN are each derived by their own
                    // configured PaperCutTipoNumeroCartao.
                    var cardnumber = GetValorPorTipo(u, App.Parametros.Integracao.PaperCutNumeroCartao);
                    var secondaryCardNumber = GetValorPorTipo(u, App.Parametros.Integracao.PaperCutNumeroCartaoSecundario);
                    var cardPin = GetValorPorTipo(u, App.Parametros.Integracao.PaperCutPin);
                    // For example, 5 March 2001 gives 05032001.
                    var password = u.DataNascimento?.ToString("ddMMyyyy");

                    data.Users.Add(new UpdateUser()
                    {
                        FullName = u.NomeCompleto,
                        UserName = u.WindowsUserName,
                        CardNumber = cardnumber,
                        SecondaryCardNumber = secondaryCardNumber,
                        CardPin = cardPin,
                        Email = u.EmailUtilizador,
                        Password = password
                    });
                }

                return Result.NewOk(data);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Papercut");
                // The full exception text goes to the execution log and is also returned as the
                // error message.
                exec.NewLog(ex.ToString(), "Erro", ScheduleLogTipo.Info);
                return Result.Error<UpdateUserData>(ex.ToString());
            }
        }

        /// <summary>
        /// Users with a non-empty WindowsUserName whose UPD falls after the start of the previous
        /// day, so a run at 10:00 covers about 34 hours. The query is not limited to active users,
        /// unlike GetUsersAtualizador.
        /// </summary>
        private static List<DOUtilizador> GetUsersWidthWindowsUserName()
        {
            return App.DB2.Query<DOUtilizador>()
                .Where("WindowsUserName is not null AND Len(WindowsUserName) > 0 and UPD > @DiaAnterior")
                .Parameters(new { DiaAnterior = DateTime.Now.AddDays(-1).Date })
                .ToList();
        }

        /// <summary>
        /// Active users, using the same previous-day UPD window.
        /// </summary>
        private static List<DOUtilizador> GetUsersAtualizador()
        {
            return DOUtilizador.GetUtilizadoresActivos()
                .Where("tblUtilizador.UPD > @DiaAnterior")
                .Parameters(new { DiaAnterior = DateTime.Now.AddDays(-1).Date })
                .ToList();
        }

        /// <summary>
        /// Only the user's first card supplies serials, so a user with no cards gets null or an
        /// empty string for serial types. Unknown types give an empty string.
        /// </summary>
        public static string GetValorPorTipo(DOUtilizador user, PaperCutTipoNumeroCartao tipo)
        {
            var cardnumber = "";
            var serialActivo = user.Cartoes.FirstOrDefault()?.Serial;
            switch (tipo)
            {
                case PaperCutTipoNumeroCartao.NumeroAtribuido:
                    cardnumber = user.CardNumber;
                    break;
                case PaperCutTipoNumeroCartao.NumeroProcesso:
                    cardnumber = user.Processo.ToString();
                    break;
                case PaperCutTipoNumeroCartao.SerialDecimal:
                    cardnumber = serialActivo;
                    break;
                case PaperCutTipoNumeroCartao.SerialInvertido:
                    // Reverses the order of the four two-character groups; for example, 12345678
                    // gives 78563412. Any other length gives an empty string.
                    if (!String.IsNullOrEmpty(serialActivo) && serialActivo.Length == 8)
                    {
                        cardnumber = serialActivo.Substring(6, 1) + serialActivo.Substring(7, 1) + serialActivo.Substring(4, 1) + serialActivo.Substring(5, 1) + serialActivo.Substring(2, 1) + serialActivo.Substring(3, 1) + serialActivo.Substring(0, 1) + serialActivo.Substring(1, 1);
                    }
                    break;
                case PaperCutTipoNumeroCartao.NumeroContribuinte:
                    cardnumber = user.NContribuinte;
                    break;
                default:
                    break;
            }

            return cardnumber;
        }

        /// <summary>
        /// Wraps the user with the normal balance, the credit limit (0 when unset) and unlimited
        /// set to false. A non-null sharedAccount changes only the AccountType.
        /// </summary>
        private static Models.Account GetAccount(UserData data)
        {
            DOUtilizador user = GetUser(data);

            if (user == null)
                return null;

            // Get user account
            if (data.sharedAccount == null)
            {
                return new Models.Account(user.GetSaldoNormal(), user.LimiteCredito.GetValueOrDefault(), false, AccountType.User, user);
            }
            else // Get shared account
            {
                return new Models.Account(user.GetSaldoNormal(), user.LimiteCredito.GetValueOrDefault(), false, AccountType.SharedAccount, user);
            }
        }

        /// <summary>
        /// LdapComputador matches the username as a Windows username, and NumeroCartao parses it as
        /// a 64-bit card number, which throws if it is not numeric. Any other setting returns null,
        /// and data.user must not be null.
        /// </summary>
        private static DOUtilizador GetUser(UserData data)
        {
            string utilizadorPapercut = data.user.username;
            DOUtilizador user = null;
            
            if (App.Parametros.Integracao.PaperCutCampoDeLigacao == PaperCutTipoCampoDeLigacao.LdapComputador)
                user = DOUtilizador.GetByWindowsUserName(utilizadorPapercut);
            else if (App.Parametros.Integracao.PaperCutCampoDeLigacao == PaperCutTipoCampoDeLigacao.NumeroCartao)
                user = DOUtilizador.GetUtilizadorActivoByCartao(Convert.ToInt64(utilizadorPapercut));
            
            return user;
        }
    }
}
