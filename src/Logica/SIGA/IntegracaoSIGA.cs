/*
 * Links local users to remote SIGA user IDs and keeps school meal data in step with the remote
 * service, using POST calls made through SIGAClient. It pulls bookings, cancellations and
 * attendances into local meal records, and it pushes meal consumptions, sales documents and
 * second-card request states back. Ativar and Desativar store the settings in DOConfigParam keys
 * and create or switch off the scheduled tasks that drive the sync methods. Long loops report a
 * percentage through Progress and text through ShowMessage and ShowError. They call
 * EnsureCancelation between items, so a cancelled token throws out of the loop. Scheduled
 * instances also post failures and totals through SendLog, and the two export methods use
 * in-memory flags so that each trigger hour runs one nested catch-up pass.
 */
using CsvHelper;
using IntegracoesDeDados.Logica.SIGA;
using IntegracoesDeDados.Logica.SIGA.Models;
using MicroIO.Core;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using MicroIO.Core.Utils;
using Newtonsoft.Json;
using NLog;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using SIGEBusiness.SIGA;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace IntegracoesDeDados.Logica.SIGA
{
    /// <summary>
    /// An instance holds the schedule flag, an optional cancellation token and the resend flags.
    /// ultimoEnvioMovimentos guards the extra daily and monthly movement exports only for as long
    /// as the same instance lives, because it is never stored anywhere.
    /// </summary>
    public class IntegracaoSIGA
    {
        /// <summary>
        /// ExportarMovimentos sets this just before it calls itself. The nested call sees it true
        /// after its own loop, clears it and returns before the schedule checks, so the recursion
        /// stops after one level.
        /// </summary>
        private bool resendMovimentos = false;

        /// <summary>
        /// Each event starts with an empty delegate, so raising it never needs a null check even
        /// when nothing subscribes. Progress receives the integer percentage computed by
        /// ReportProgress.
        /// </summary>
        public event Action<int> Progress = delegate { };
        public event Action<string> ShowMessage = delegate { };
        public event Action<string> ShowError = delegate { };
        NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        private DateTime ultimoEnvio = new DateTime(2000, 1, 1);
        /// <summary>
        /// ExportarMovimentos compares only the Hour of this value with the current hour. The
        /// starting value has Hour 0, so on a fresh instance the first scheduled run at 18h or 21h,
        /// or at 2h on day 1 of a month, always takes the catch-up branch.
        /// </summary>
        private DateTime ultimoEnvioMovimentos = new DateTime(2000, 1, 1);
        /// <summary>
        /// Plays the same role for ExportarRefeicoes as resendMovimentos does for
        /// ExportarMovimentos: it is set before the nested call and cleared by that call.
        /// </summary>
        private bool resendRefeicoes = false;
        /// <summary>
        /// True for scheduled runs. It decides whether most remote SendLog reports are sent and
        /// whether the daily and monthly catch-up exports run at all.
        /// </summary>
        bool isSchedule = false;
        /// <summary>
        /// Null when the caller wants no cancellation. EnsureCancelation then returns at once and
        /// the loops run to the end.
        /// </summary>
        private CancellationToken? cancelationToken = null;

        /// <summary>
        /// Both arguments are only stored. No remote call and no database access happens until one
        /// of the public methods runs.
        /// </summary>
        public IntegracaoSIGA(bool schedule = false, CancellationToken? cancellation = null)
        {
            isSchedule = schedule;
            cancelationToken = cancellation;
        }

        /// <summary>
        /// Throws OperationCanceledException once cancellation has been requested. Methods that
        /// wrap their loop in try/catch turn the throw into an error Result. ImportarFamilias has
        /// no catch, so it lets the exception reach its caller. ImportUserMeals also has no catch,
        /// so the throw lands in ImportarRefeicoes's catch.
        /// </summary>
        public void EnsureCancelation()
        {
            if (!cancelationToken.HasValue)
                return;


            if (cancelationToken.Value.IsCancellationRequested)
                cancelationToken.Value.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Stores the integration settings. When the active state changes, it then rebuilds the
        /// scheduled tasks and enables the SIGA actions for the administrator profile. It returns
        /// an error when no meal-type product exists, and any settings written before that check
        /// stay written.
        /// </summary>
        public Result Ativar(IvSigaParametrizacoes viewModel)
        {
            DOConfigParam.SaveParam("IntegracaoSIGAActiva", "1");
            DOConfigParam.SaveParam("UrlServicoEdubox", viewModel.UrlServicoEdubox);
            DOConfigParam.SaveParam("ClientKey", viewModel.ClientKey);
            DOConfigParam.SaveParam("ClientSecret", viewModel.ClientSecret);

            // Seeds the last-export mark only when the key is absent. Turning the integration on
            // again therefore never moves back the point where ExportarRefeicoes resumes.
            if (!DOConfigParam.GetByChave("UltimoEnvioRefeicoesSIGA").Any())
                DOConfigParam.SaveParam("UltimoEnvioRefeicoesSIGA", "01/09/2020");

            // GetProduto uses App.Parametros.Integracao.ProdutoMarcacao as the template for new
            // meal products and throws when it is empty. An unset view-model value is saved here
            // as the default of its type, as text.
            DOConfigParam.SaveParam("ProdutoMarcacao", viewModel.ProdutoRefeicaoBase.GetValueOrDefault().ToString());

            // Each flag is saved as "0" only when the view-model value is false, and as "1"
            // otherwise. The matching App.Parametros flags make ImportUserMeals accept units 1 and
            // 3, and make ObterPeriodoPorUnidadeExtra read the breakfast and snack lists.
            var importaPequenoAlmoco = viewModel.ImportarMarcacoesPequenoAlmoco == false ? "0" : "1";
            DOConfigParam.SaveParam("SIGAImportaPequenoAlmoco", importaPequenoAlmoco);

            var importaLanche = viewModel.ImportarMarcacoesLanche == false ? "0" : "1";
            DOConfigParam.SaveParam("SIGAImportaLanche", importaLanche);

            // The same view-model value also decides below whether the balance-import task is
            // scheduled, and it is one of two ways to get the documents task scheduled.
            var vendePorContaSIGA = viewModel.PermitirVendaProdutosComRecursoContaSiga == false ? "0" : "1";
            DOConfigParam.SaveParam("VendeProdutosPelaContaSIGA", vendePorContaSIGA);

            bool navegaiComPontosDeVendaNaEmenta = false;

            if (navegaiComPontosDeVendaNaEmenta)
            {
                if (DOTipoDocumentoSerie.GetSeriesByTipo(TiposDocumento.CarregamentoSocial).Count() <= 0)
                {
                    DOEntidade entLocal = null;

                    if (DOEntidade.GetAll().Count() == 1)
                        entLocal = DOEntidade.GetAll().FirstOrDefault();
                    else
                        entLocal = DOEntidade.GetAll().Find(p => p.Principal == true);

                    DOTipoDocumento tipo = DOTipoDocumento.GetAll().Find(p => p.Tipo == TiposDocumento.CarregamentoSocial);
                    if (tipo == null)
                        return Result.Error("O tipo de documento Carregamento Social não está configurado.");

                    DOTipoDocumentoSerie serie = new DOTipoDocumentoSerie()
                    {
                        FimActivo = 0,
                        Codigo = "CS",
                        DataInicio = App.DB2.DB.GetDate(),
                        Nome = "Carregamento social",
                        refEstablecimento = DOEstablecimento.GetFirstId(),
                        refEntidade = entLocal != null ? entLocal.ID : 0,
                        Sigla = "CS",
                        refTipoDocumento = tipo.ID,
                        Activa = true
                    };

                    serie.Insert();

                    DOTipoDocumentoSeriePostoAplicacao serieAplicacao = new DOTipoDocumentoSeriePostoAplicacao();

                    serieAplicacao.refTipoDocumentoSerie = serie.ID;
                    serieAplicacao.Tipo = TiposConfiguracaoSerie.WebApp;
                    serieAplicacao.Insert();
                }

                AtivaAction("CarregamentoSocialDocumento");
                AtivaAction("CarregamentoSocialFechoCaixa");

                if (viewModel.TodosOsPostos)
                    DOConfigParam.SaveParam("CarregamentoSocialSIGA", "1");
                else
                    DOConfigParam.SaveParam("CarregamentoSocialSIGA", "0");

                DOConfigParam.SaveParam("CarregamentoSocialCabecalho", viewModel.TituloDocumentos);

                DeletePostosAutorizados(DOConfigParam.GetRefPostosCarregamentoSocialSIGAAtivos("CarregamentoSocialSIGA", "1"));
                if (viewModel.PostosAutorizados != null && viewModel.PostosAutorizados.Any())
                    SavePostosAutorizados(viewModel.PostosAutorizados);
            }
            else
            {
                // Turns off the top-up flag and clears its header. It then deletes every
                // per-station CarregamentoSocialSIGA parameter that is currently set to "1".
                DOConfigParam.SaveParam("CarregamentoSocialSIGA", "0");
                DOConfigParam.SaveParam("CarregamentoSocialCabecalho", "");
                DeletePostosAutorizados(DOConfigParam.GetRefPostosCarregamentoSocialSIGAAtivos("CarregamentoSocialSIGA", "1"));
            }


            // The scheduling block runs only when the requested active state differs from the one
            // App.Parametros reports. Saving unchanged settings therefore leaves tasks, actions
            // and rights alone.
            if (viewModel.IntegracaoSIGAAtiva != App.Parametros.Integracao.IntegracaoSIGAActiva)
            {
                // At least one meal-type product must exist before any task is touched. Without
                // one the method returns here, after the parameters above have been saved.
                var defaultProducts = DOProduto.GetByTipoRefeicoes();
                var test = defaultProducts.FirstOrDefault();
                if (test == null)
                    return Result.Error("Não existe nenhum produto do tipo refeição criado.");

                // Each task key is first switched off and its periodicities are deleted. SetTask
                // then switches it on again and adds the named periodicities. The meal-import task
                // gets two periodicities, one for each start time given.
                ApagaPeriodicidade("RecepcaoRefeicoesSIGA");
                SetTask("Import refeicoes 8h", "SIGA - Recepção de refeições", "RecepcaoRefeicoesSIGA", 2, 1, new DateTime(2020, 01, 01, 8, 00, 00));
                SetTask("Import refeicoes 11h", "SIGA - Recepção de refeições", "RecepcaoRefeicoesSIGA", 2, 1, new DateTime(2020, 01, 01, 10, 30, 00));
                ApagaPeriodicidade("EnvioConsumosSIGA");
                SetTask("Envio consumos", "SIGA - Envio de consumos", "EnvioConsumosSIGA", 1, 1, new DateTime(2020, 01, 01, 0, 00, 00));
                ApagaPeriodicidade("EnvioDocumentosSIGA");

                // The documents task is scheduled again only when all stations or selling through
                // the SIGA account is allowed. Otherwise it stays switched off by the line above.
                if (viewModel.TodosOsPostos || viewModel.PermitirVendaProdutosComRecursoContaSiga)
                    SetTask("Envio Documentos", "SIGA - Envio de documentos", "EnvioDocumentosSIGA", 1, 1, new DateTime(2020, 01, 01, 0, 00, 00));

                ApagaPeriodicidade("SincronizacaoSIGAUtilizadores");
                SetTask("Ligação de utilizadores", "SIGA - Sincronização utilizadores", "SincronizacaoSIGAUtilizadores", 2, 1, new DateTime(2020, 01, 01, 4, 00, 00));
                ApagaPeriodicidade("RecepcaoSaldosSIGA");

                // The balance-import task comes back only when selling through the SIGA account is
                // allowed. Without it, ImportaSaldos no longer runs on a schedule.
                if (viewModel.PermitirVendaProdutosComRecursoContaSiga)
                    SetTask("Import saldos", "SIGA - Recepção saldos", "RecepcaoSaldosSIGA", 2, 1, new DateTime(2020, 01, 01, 23, 00, 00));

                // Makes each SIGA action available and grants it to the administrator profile.
                // Both helpers do nothing when the action name or the profile is not found.
                AtivaAction("SIGAImportFamilias");

                AtivaAction("SIGAImportSaldos");
                AtivaAction("SIGAExportDocumentos");
                AtivaAction("SIGAImportRefeicoes");
                AtivaAction("SIGAExportConsumos");
                ActivaSeguranca("SIGAImportFamilias");
                ActivaSeguranca("SIGAImportSaldos");
                ActivaSeguranca("SIGAExportDocumentos");
                ActivaSeguranca("SIGAImportRefeicoes");
                ActivaSeguranca("SIGAExportConsumos");
                ActivaSeguranca("SIGAImportFamilias");


            }


            return Result.NewOk("");
        }

        /// <summary>
        /// Clears the integration parameters and switches off every SIGA task key, deleting their
        /// periodicities. Actions and profile rights that Ativar enabled are left as they are.
        /// </summary>
        public void Desativar()
        {
            DOConfigParam.SaveParam("ProdutoMarcacao", "");
            DOConfigParam.SaveParam("IntegracaoSIGAActiva", "0");
            DOConfigParam.SaveParam("SIGAImportaPequenoAlmoco", "0");
            DOConfigParam.SaveParam("SIGAImportaLanche", "0");
            DOConfigParam.SaveParam("VendeProdutosPelaContaSIGA", "0");
            DOConfigParam.SaveParam("CarregamentoSocialSIGA", "0");
            DOConfigParam.SaveParam("CarregamentoSocialCabecalho", "");
            ApagaPeriodicidade("RecepcaoRefeicoesSIGA");
            ApagaPeriodicidade("EnvioConsumosSIGA");
            ApagaPeriodicidade("EnvioDocumentosSIGA");
            ApagaPeriodicidade("SincronizacaoSIGAUtilizadores");
            ApagaPeriodicidade("RecepcaoSaldosSIGA");
            ApagaPeriodicidade("RecepcaoFamiliasSIGA");
        }
        /// <summary>
        /// Looks only among active tasks, so a task that is already inactive keeps its
        /// periodicities. The task row itself is kept and only switched off.
        /// </summary>
        private void ApagaPeriodicidade(string chave)
        {
            var task = DOScheduleTasks.GetActiveTasks().Find(p => p.Chave == chave);
            if (task == null)
                return;

            task.Ativo = false;
            task.Update();

            List<DOSchedulePeriodicity> list = DOSchedulePeriodicity.GetByTask(task.ID);
            list.ForEach(p => p.Delete());

        }
        /// <summary>
        /// Fetches or creates the task by key and switches it on. A periodicity is inserted only
        /// when none with the same name exists, so calling this twice with the same arguments adds
        /// nothing. The int tipo is cast straight to SchedulePeriodicityTypes, and valor and inicio
        /// are stored as given.
        /// </summary>
        private void SetTask(string nome, string nometarefa, string chave, int tipo, int valor, DateTime inicio)
        {
            DOScheduleTasks task = DOScheduleTasks.GetOrCreateByChave(chave, nometarefa);
            if (task == null)
                return;

            task.Ativo = true;
            task.Update();

            var list = DOSchedulePeriodicity.GetByTask(task.ID);

            var item = list.Find(p => p.Name == nome);
            if (item != null)
                return;

            item = new DOSchedulePeriodicity();
            item.refScheduleTask = task.ID;
            item.Tipo = (SchedulePeriodicityTypes)tipo;
            item.Name = nome;
            item.Valor = valor;
            item.Inicio = inicio;
            item.Insert();
        }
        /// <summary>
        /// Marks the named action as available and saves it. An unknown name is ignored without an
        /// error.
        /// </summary>
        private void AtivaAction(string chave)
        {
            var action = DOsecAction.GetByName(chave);
            if (action != null)
            {
                action.Disponivel = true;
                App.DB2.Save(action);
            }
        }
        /// <summary>
        /// Inserts the Administrador right for the action only when it is missing, so a right
        /// already stored keeps its current values. Without an Administrador profile nothing
        /// happens.
        /// </summary>
        private void ActivaSeguranca(string chave)
        {
            var profile = DOsecProfile.GetByName("Administrador");
            if (profile != null)
            {

                DOsecProfileAction dbobject = DOsecProfileAction.GetByActionName(chave, profile.ID);
                if (dbobject == null)
                {
                    dbobject = new DOsecProfileAction();
                    dbobject.ActionName = chave;
                    dbobject.CanRun = 100000;
                    dbobject.Deleted = 0;
                    dbobject.PC = 0;
                    dbobject.refProfile = profile.ID;
                    dbobject.Insert();
                }
            }

        }

        /// <summary>
        /// Writes one CarregamentoSocialSIGA = "1" parameter for each station ID in the list,
        /// passing the nullable ID straight through.
        /// </summary>
        private void SavePostosAutorizados(List<long?> idsPostos)
        {
            foreach (long? item in idsPostos)
            {
                DOConfigParam.SaveParam("CarregamentoSocialSIGA", "1", item);
            }
        }

        /// <summary>
        /// Removes the station-level CarregamentoSocialSIGA parameter for each ID given. An empty
        /// list does nothing.
        /// </summary>
        private void DeletePostosAutorizados(List<long?> idsPostos)
        {
            foreach (long? item in idsPostos)
            {
                DOConfigParam.DeleteParam("CarregamentoSocialSIGA", item);
            }

        }

        /// <summary>
        /// Sends an empty payload with Ping status. The Result is discarded, so a failed ping stays
        /// silent.
        /// </summary>
        public void SendPing(string tipo)
        {
            SendLog<string>(tipo, "", "", Status.Ping);
        }

        /// <summary>
        /// Runs a full AssociacaoDeUtilizadores pass with its defaults, which covers only users not
        /// yet linked. It uses the pass's error count as the user-error figure in the totals
        /// payload. Any exception raised here is logged and swallowed.
        /// </summary>
        public void EnviaTotais()
        {
            try
            {

                var totais = TotaisSiga.Get();
                totais.Utilizadores.UtilizadorErros = AssociacaoDeUtilizadores().Value;
                SendLog("Totais", totais, "", Status.Totais);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Method:EnviaTotais");
            }

        }

        /// <summary>
        /// Links one user on demand. The full name must contain a space, otherwise no request is
        /// sent. On an Ok response with a non-zero remote ID, the link record is created or reset,
        /// the remote account is created if needed, and the balance is fetched when selling through
        /// the SIGA account is on. It returns the remote ID as text.
        /// </summary>
        public Result<string> AssociarUtilizador(DOUtilizador utilizador)
        {
            if (!utilizador.NomeCompleto.Contains(" "))
            {
                return Result<string>.Error("Utilizador só com um nome");
            }

            var response = new SIGAClient().Post<SIGAResponse<UserSIGAID>>(
                "SIGA/RequestUserInfo",
                UserInfoRequest.GetFromUtilizador(utilizador), -1);


            // A null response gives the user an error and saves nothing.
            if (response == null)
            {
                string info = $"{utilizador.Nome}: Sem Resposta";
                ShowError(info);
                Log.Error("Erro na Sincronização SIGA |Erro:" + info);
                return Result<string>.Error(info);
            }



            // An Ok code is not enough on its own. A missing response object or a remote ID of 0
            // also counts as failure and returns the service message.
            if (response.ResponseCode == SIGAResponseCode.Ok && response.ResponseObject != null && response.ResponseObject.IdUserSIGA != 0)
            {
                // Reuses the user's existing link record when there is one. Linking again
                // therefore overwrites the remote ID and resets balance, wallet and booking fields
                // instead of adding a row.
                var siga = utilizador.SIGA ?? new DOSIGAUtilizador();
                siga.refUtilizador = utilizador.ID;
                siga.IDSiga = response.ResponseObject.IdUserSIGA.ToString();
                siga.Saldo = 0;
                siga.TemWallet = false;
                siga.PodeMarcarRefeicoes = true;
                siga.NumeroRefeicoesANegativo = 0;
                Result<long> result = App.DB2.Save(siga);
                if (!result.Ok)
                {
                    ShowError(result.Message);
                    Log.Error("Method:AssociarUtilizador,{0}", result.Message);
                    return Result<string>.Error(result.Message);
                }

                // Runs only after the link record has been saved, so the account step can rely on
                // the stored link.
                utilizador.CriarContaSIGASeNaoExistir();

                if (App.Parametros.Integracao.VendeProdutosPelaContaSIGA)
                {
                    // A successful lookup with a value sets that balance and a wallet. A
                    // successful lookup with no value means no wallet and a balance of 0. A failed
                    // lookup leaves the values saved above, and the method still returns Ok.
                    var saldoContainer = siga.GetSaldoFromSIGA();
                    if (saldoContainer.Ok)
                    {
                        if (saldoContainer.Value.HasValue)
                        {
                            siga.Saldo = saldoContainer.Value.Value;
                            siga.TemWallet = true;
                        }
                        else
                        {
                            siga.Saldo = 0;
                            siga.TemWallet = false;
                        }
                        App.DB2.Save(siga);
                    }
                }


                return Result<string>.NewOk(siga.IDSiga, "");
            }
            else
            {
                return Result<string>.Error(response.ResponseMessage);
            }
        }

        public Result<int> AssociacaoDeUtilizadores(bool todos = false, bool apenasAlunosComTurma = false)
        {
            try
            {
                int total_erros = 0;
                ShowMessage("Importação iniciada");

                List<DOUtilizador> utilizadores;

                if (apenasAlunosComTurma)
                {
                    utilizadores = DOUtilizador.GetByAnoLectivoAndTurma(DOAnoLectivo.GetAnoLectivoActivo().ID).ToList();
                }
                else
                {
                    utilizadores = DOUtilizador.GetByAnoLectivo(DOAnoLectivo.GetAnoLectivoActivo().ID).ToList();
                }


                // num counts every visited user, skipped ones included, so progress reaches 100 at
                // the last user. Example: with 40 users, the 10th gives 100*10/40 = 25.
                var num = 0;

                foreach (DOUtilizador u in utilizadores)
                {
                    EnsureCancelation();
                    num++;
                    ReportProgress(utilizadores.Count, num);
                    if (u.SIGA != null && u.SIGA.ID != 0 && u.SIGA.GetIDSiga() != 0 && !todos)//Se o utilizador já tem a associação, salta para seguinte
                        continue;

                    // A user whose enrolment establishment has no MISI ID is skipped. It does not
                    // count as an error and GestaoErros is not touched.
                    if (u.UtilizadorAnoLetivo.Estabelecimento == null || u.UtilizadorAnoLetivo.Estabelecimento.IDMISI == 0)
                    {
                        ShowError($"{u.Nome}: Em Establecimento sem identificador MISI");
                        continue;
                    }

                    var response = new SIGAClient().Post<SIGAResponse<UserSIGAID>>(
                        "SIGA/RequestUserInfo",
                        UserInfoRequest.GetFromUtilizador(u), -1);


                    // A missing response and a rejected response are both counted and stored
                    // through GestaoErros before the loop moves to the next user.
                    if (response == null)
                    {
                        string info = $"{u.Nome}: Sem Resposta";
                        ShowError(info);
                        Log.Error("Erro na Sincronização SIGA |Erro:" + info);
                        GestaoErros(false, 1, u.ID, "", "Sem Resposta");
                        total_erros++;
                        continue;
                    }



                    if (response.ResponseCode != SIGAResponseCode.Ok || response.ResponseObject == null || response.ResponseObject.IdUserSIGA == 0)
                    {
                        string msg = u.Nome + ":" + response.ResponseMessage;
                        ShowError(msg);
                        Log.Error("Erro na Sincronização SIGA |Erro:" + msg);
                        GestaoErros(false, 1, u.ID, "", response.ResponseMessage);
                        total_erros++;
                        continue;
                    }

                    // The link record is reset the same way as in AssociarUtilizador. Here
                    // refUtilizador comes from UtilizadorID.
                    var siga = u.SIGA ?? new DOSIGAUtilizador();
                    siga.refUtilizador = u.UtilizadorID;
                    siga.IDSiga = response.ResponseObject.IdUserSIGA.ToString();
                    siga.Saldo = 0;
                    siga.TemWallet = false;
                    siga.PodeMarcarRefeicoes = true;
                    siga.NumeroRefeicoesANegativo = 0;
                    App.DB2.Save(siga);

                    // Só cria a conta de encarregado no siga se for necessário.
                    u.CriarContaSIGASeNaoExistir();

                    // A failed balance lookup adds to the error count. The user still reaches the
                    // success path below, which removes any stored error and shows Ok.
                    if (App.Parametros.Integracao.VendeProdutosPelaContaSIGA)
                    {
                        var saldoContainer = siga.GetSaldoFromSIGA();
                        if (saldoContainer.Ok)
                        {
                            if (saldoContainer.Value.HasValue)
                            {
                                siga.Saldo = saldoContainer.Value.Value;
                                siga.TemWallet = true;
                            }
                            else
                            {
                                siga.Saldo = 0;
                                siga.TemWallet = false;
                            }
                            App.DB2.Save(siga);
                        }
                        else
                        {
                            total_erros++;
                        }
                    }

                    // Success deletes any error row stored earlier for this user.
                    GestaoErros(true, 1, u.ID);

                    ShowMessage(u.Nome + ":Ok");
                }
                // Example: 3 failures give the text ending "(3 erros)", and the same 3 is the
                // Result value.
                string mensagemFinal = "Importação Terminada";
                if (total_erros > 0)
                    mensagemFinal = "Importação Terminada com erros (" + total_erros.ToString() + " erros)";
                ShowMessage(mensagemFinal);
                return Result<int>.NewOk(total_erros, mensagemFinal);
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
                Log.Error("Erro na Sincronização SIGA - Utilizadores" + ex.ToString());
                // Only scheduled runs report the exception remotely. Interactive runs show it
                // through ShowError only.
                if (isSchedule)
                    SendLog("Utilizadores", "", ex.Message, Status.Error);
                return Result<int>.Error(ex.Message);
            }
        }

        /// <summary>
        /// Fetches the SIGA units for the current establishment's MISI code and checks each local
        /// family against them by code. Before matching, empty codes are filled from a few known
        /// family names. Nothing is imported from the units: the method only writes family codes
        /// and reports matches. Without a MISI code it reports that and returns Ok.
        /// </summary>
        public Result ImportarFamilias()
        {
            ShowMessage("Importação iniciada");

            var estabelecimento = DOEstablecimento.GetAtual();
            int primeiroNumero = DOEstablecimento.PrimeiroNumero();

            if (estabelecimento.IDMISI.GetValueOrDefault() == 0)
            {
                ShowMessage("Estabelecimento: " + estabelecimento.Nome + " -  Sem identificador MISI atribuido");
                ReportProgress(0, 0);
                return Result.NewOk("");
            }

            // Holds units with distinct IdUnit values. The first occurrence wins and later
            // duplicates are dropped.
            List<FamiliaResponseObject> familias = new List<FamiliaResponseObject>();

            // Progress moves in three fixed steps: 100*1/3 gives 33, then 66, then 100.
            ReportProgress(3, 1);
            ShowMessage("Estabelecimento: " + estabelecimento.Nome);

            var response = new SIGAClient().Post<SIGAResponse<FamiliaResponseObject[]>>(
                "SIGA/GetUnits",
                new MISI() { MisiCode = estabelecimento.IDMISI.GetValueOrDefault() },
                -1);

            // On a non-Ok code the unit list stays empty, so every family below reports that it
            // has no matching unit.
            if (response.ResponseCode != SIGAResponseCode.Ok)
            {
                Log.Error(response.ResponseMessage, System.Diagnostics.EventLogEntryType.Error);
                ShowError(response.ResponseMessage);
            }
            else
            {
                ShowMessage("Unidades SIGA");

                foreach (var item in response.ResponseObject)
                {
                    if (familias.Find(u => u.IdUnit == item.IdUnit) == null)
                    {
                        ShowMessage(item.IdUnit + " - " + item.UnitName);
                        familias.Add(item);
                    }
                }
            }

            ReportProgress(3, 2);
            ShowMessage("Familias");
            foreach (var familia in App.DB2.Query<DOFamilia>().ToList())
            {
                EnsureCancelation();
                // Only families with an empty or "0" code are filled, and only for the listed
                // names; all others keep their code. Such a family is saved even when none of the
                // names matched.
                if (string.IsNullOrEmpty(familia.Codigo) || familia.Codigo == "0")
                {
                    if (familia.Nome == "Bar" || familia.Nome == "Bufete" || familia.Nome == "Vending")
                        familia.Codigo = "248";
                    if (familia.Nome == "Papelaria" || familia.Nome == "Reprografia")
                        familia.Codigo = "247";
                    if (familia.Nome == "refeições - almoço" || familia.Nome == "Refeições")
                        familia.Codigo = "2";

                    App.DB2.Save(familia);
                }

                // The match compares text: IdUnit is turned into a string and compared with the
                // family code. A code with leading zeros or spaces therefore does not match.
                var siga = familias.Find(u => u.IdUnit.ToString() == familia.Codigo);

                if (siga == null)
                    ShowMessage(familia.Nome + " - sem correspondencia a unidade SIGA");
                else
                    ShowMessage(familia.Nome + " - Unidade: " + siga.IdUnit + " - " + siga.UnitName);
            }

            ReportProgress(3, 3);
            ShowMessage("Importação terminada");
            return Result.NewOk("");
        }
        /// <summary>
        /// Maps a unit ID outside 1 to 3 to a meal period using comma-separated lists in the
        /// parameters. The lunch list is checked first and does not depend on any import flag. The
        /// snack and breakfast lists are read only when their import flag is on. Entries are
        /// trimmed before comparing, so with a list of "5, 7", unit 7 matches. No match returns
        /// null.
        /// </summary>
        private DOProdPeriodo ObterPeriodoPorUnidadeExtra(string unidade)
        {
            var unidadesAlmoco = App.Parametros.Integracao.SIGAUnidadesAlmoco;
            if (!string.IsNullOrEmpty(unidadesAlmoco))
            {
                string[] array = unidadesAlmoco.Split(',');
                if (array.ToList().Exists(o => o.Trim().Equals(unidade)))
                {
                    return DOProdPeriodo.GetByTipo(PeriodoTipos.Almoco);
                }

            }

            if (App.Parametros.Integracao.SIGAImportaLanche)
            {
                var unidadesLanche = App.Parametros.Integracao.SIGAUnidadesLanche;
                if (!string.IsNullOrEmpty(unidadesLanche))
                {
                    string[] array = unidadesLanche.Split(',');
                    if (array.ToList().Exists(o => o.Trim().Equals(unidade)))
                    {
                        return DOProdPeriodo.GetByTipo(PeriodoTipos.Lanche);
                    }
                }
            }

            if (App.Parametros.Integracao.SIGAImportaPequenoAlmoco)
            {
                var unidadesPequenoAlmoco = App.Parametros.Integracao.SIGAUnidadesPequenoAlmoco;
                if (!string.IsNullOrEmpty(unidadesPequenoAlmoco))
                {
                    string[] array = unidadesPequenoAlmoco.Split(',');
                    if (array.ToList().Exists(o => o.Trim().Equals(unidade)))
                    {
                        return DOProdPeriodo.GetByTipo(PeriodoTipos.PequenoAlmoco);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Applies one user's SIGA days to local meal rows. The unit picks the period, and units 1
        /// and 3 return an empty Ok result when their import flag is off. The remote ID must lead
        /// to a link record, an existing user and an enrolment, otherwise an error is returned
        /// before any day is handled. Each day then books, cancels, consumes or reverses a
        /// consumption, adding its quantity to the matching counter.
        /// </summary>
        public Result<RefeicaoResult> ImportUserMeals(UserMeal userMeal)
        {
            RefeicaoResult result = new RefeicaoResult();
            string message = "";
            DOProdPeriodo tipoPeriodo = null;

            switch (userMeal.IdUnit)
            {
                case 1:
                    if (!App.Parametros.Integracao.SIGAImportaPequenoAlmoco)//break fast
                        return Result.NewOk<RefeicaoResult>(result);
                    tipoPeriodo = DOProdPeriodo.GetByTipo(PeriodoTipos.PequenoAlmoco);
                    break;
                case 2:
                    tipoPeriodo = DOProdPeriodo.GetByTipo(PeriodoTipos.Almoco);
                    break;
                case 3:
                    if (!App.Parametros.Integracao.SIGAImportaLanche)//snack
                        return Result.NewOk<RefeicaoResult>(result);
                    tipoPeriodo = DOProdPeriodo.GetByTipo(PeriodoTipos.Lanche);
                    break;
                default:
                    var unidade = userMeal.IdUnit;
                    tipoPeriodo = ObterPeriodoPorUnidadeExtra(unidade.ToString());
                    break;
            }
            // Reached when an extra unit matches no configured list. The whole entry fails and
            // none of its days is applied.
            if (tipoPeriodo == null)
            {
                ShowError("Período de refeição não identidicada, unidade: " + userMeal.IdUnit.ToString());
                return Result<RefeicaoResult>.Error("Período de refeição não identidicada, unidade: " + userMeal.IdUnit.ToString());
            }

            var siga = DOSIGAUtilizador.GetByIDSiga(userMeal.IdUserSIGA.ToString());

            if (siga == null)
            {
                ShowError("Sem ligação ao SIGA " + userMeal.IdUserSIGA.ToString());
                return Result<RefeicaoResult>.Error("Sem ligação ao SIGA " + userMeal.IdUserSIGA.ToString());
            }

            var utilizador = DOUtilizador.GetById(siga.refUtilizador);

            if (utilizador == null)
            {
                ShowError("Utilizador apgado " + userMeal.IdUserSIGA.ToString());
                return Result<RefeicaoResult>.Error("Utilizador apgado " + userMeal.IdUserSIGA.ToString());
            }

            if (utilizador.UtilizadorAnoLetivo == null)
            {
                ShowError("Utilizador sem matricula " + utilizador.NomeCompleto);
                return Result<RefeicaoResult>.Error("Utilizador sem matricula " + utilizador.NomeCompleto);
            }

            // Days are handled in order. A day with no establishment or no dining hall stops the
            // remaining days with break. Other failures skip only that day with continue.
            foreach (var day in userMeal.Days)
            {
                EnsureCancelation();
                // May create a product. It throws when no base product is configured, and the
                // exception leaves this method and ends the caller's whole run.
                DOProduto produto = GetProduto(day.IdProduct, day.Product, userMeal.IdUnit);
                DateTime dia = DateTime.Parse(day.PickDay);
                DOEscaloes escalao = null;
                // Users who are not staff take the tier from their enrolment. Staff take it from
                // the SIGA tier ID or name, falling back to the enrolment tier when neither is
                // found.
                if (utilizador.Tipo != UtilizadorGrupoTipos.Funcionario)
                    escalao = DOEscaloes.ByID(utilizador.UtilizadorAnoLetivo.refEscalao.GetValueOrDefault());
                else
                    escalao = GetEscalao(day.IdEchelon, day.Echelon);

                if (escalao == null)
                    escalao = DOEscaloes.ByID(utilizador.UtilizadorAnoLetivo.refEscalao.GetValueOrDefault());


                // For one licence system ID, the enrolment establishment replaces the one found
                // from the day's MISI code.
                DOEstablecimento estabelecimento = DOEstablecimento.GetByIDMisi(day.MisiCode);
                if (DOLicenca.SysID().Trim().ToUpper() == "MITEZA")
                    estabelecimento = utilizador.UtilizadorAnoLetivo.Estabelecimento;

                if (estabelecimento == null)
                {
                    Log.Debug("Falta configurar o estabelecimento com o IDMISI: " + day.MisiCode.ToString());
                    message = "Falta configurar o estabelecimento com o IDMISI: " + day.MisiCode.ToString();
                    break;
                }
                // The dining hall defaults to the establishment's default one. Two licence system
                // IDs, or SIGAUsaRefeitorioDoUtilizador, use the user's own dining hall instead.
                long? key = estabelecimento.refRefeitorioDefault;
                if (DOLicenca.SysID().Trim().ToUpper() == "MITEZA" ||
                    DOLicenca.SysID().Trim().ToUpper() == "WELROZO" ||
                    App.Parametros.Integracao.SIGAUsaRefeitorioDoUtilizador)
                    key = utilizador.refRefeitorio;
                DORefeitorio refeitorio = App.DB2.FindByKey<DORefeitorio>(key);
                if (refeitorio == null)
                {
                    Log.Debug("Não existe refeitorio configurado em: " + estabelecimento.Nome);
                    message = "Não existe refeitorio configurado em: " + estabelecimento.Nome;
                    break;
                }

                List<DORefeitorio> refeitorios;

                // The hall list matters only when a new meal needs a menu schedule. GetAgenda puts
                // the schedule on the first hall and links the others to it.
                if (App.Parametros.Integracao.SIGAUmRefeitorioPorAgendamento)
                {
                    refeitorios = new List<DORefeitorio>();
                    refeitorios.Add(refeitorio);
                }
                else
                    refeitorios = DORefeitorio.All();

                DORefeicao refeicao = null;

                // With no SIGA booking identifier, the meal is found by date, user and period
                // among rows with something booked or consumed. Otherwise it is found by user and
                // the identifier stored on the row.
                if (day.IdProductQuantity == 0)
                {
                    refeicao = DORefeicao.GetRefeicoes(dia, dia, utilizador, null, null, tipoPeriodo)
                        .Where("(RefeicoesMarcadas > 0 or RefeicoesConsumidas > 0)").FirstOrDefault();
                }
                else
                {
                    refeicao = App.DB2.Query<DORefeicao>().Where("refUtilizador = @utilizadorID AND IndetificadorRefeicao = @identificadorRefeicao").Parameters(new { utilizadorID = utilizador.ID, identificadorRefeicao = day.IdProductQuantity }).FirstOrDefault();
                }

                // Checked after the lookup. A day without a tier is skipped without setting
                // message, so it does not make the result fail.
                if (escalao == null)
                {
                    Log.Debug("Não existe escalão para o utilizador: " + utilizador.NomeCompleto + " > " + utilizador.UtilizadorAnoLetivo.refEscalao.GetValueOrDefault().ToString());
                    ShowMessage("Não existe escalão para o utilizador: " + utilizador.NomeCompleto + " > " + utilizador.UtilizadorAnoLetivo.refEscalao.GetValueOrDefault().ToString());
                    continue;
                }

                if (day.PickDayType == PickDayType.Marcacao)
                {
                    // For an existing meal, fields are rewritten only when any of them differs or
                    // the unit is unset. The earliest booking history entry is then updated to the
                    // same product, quantity, hall and tier, or created if missing.
                    if (refeicao != null)
                    {
                        if (refeicao.refProduto != produto.ID ||
                            refeicao.Restricoes != day.FoodRestrictions ||
                            refeicao.refEscalao != escalao.EscalaoID ||
                            refeicao.RefeicoesMarcadas != day.Quantity ||
                            refeicao.refRefeitorio != refeitorio.ID ||
                            refeicao.refEstabelecimento != estabelecimento.ID ||
                            refeicao.UnidadeID == null)
                        {
                            refeicao.RefeicoesMarcadas = day.Quantity;
                            refeicao.refProduto = produto.ID;
                            refeicao.Restricoes = day.FoodRestrictions;
                            refeicao.refEscalao = escalao.EscalaoID;
                            refeicao.refEstabelecimento = estabelecimento.ID;
                            refeicao.refRefeitorio = refeitorio.ID;
                            refeicao.UnidadeID = userMeal.IdUnit;
                            App.DB2.Update(refeicao);

                            //Guardar no histórico a mudança para enviar para o SIGA
                            var refHistorico = DORefeicaoHistorico.GetHistoricoRefeicoes(refeicao.ID).Where("Tipo=" + ((int)RefeicaoTipos.Marcacao)).OrderBy(new string[] { "Data" }).FirstOrDefault();
                            if (refHistorico == null)
                            {
                                refHistorico = new DORefeicaoHistorico()
                                {
                                    refRefeicao = refeicao.ID,
                                    Data = DateTime.Now,
                                    Tipo = RefeicaoTipos.Marcacao,
                                    IsMulta = false,
                                    Origem = (int)RefeicaoOrigem.SIGA
                                };
                            }

                            refHistorico.refProduto = produto.ID;
                            refHistorico.Quantidade = day.Quantity;
                            refHistorico.refRefeitorio = refeitorio.ID;
                            refHistorico.refEscalao = escalao.EscalaoID;
                            App.DB2.Save(refHistorico);
                        }

                        // Shown for an existing meal whether or not anything changed.
                        ShowMessage("Utilizador: " + utilizador.Nome + ", já tem refeição marcada");
                    }
                    else
                    {
                        // Makes sure a menu schedule exists for this day, product, period and
                        // first hall before the meal row is added.
                        DORefeicaoAgenda refeicaoAgenda = GetAgenda(dia, produto, refeitorios, tipoPeriodo);
                        var turma = utilizador.GetTurma();
                        using (var trans = App.DB2.GetTransationScope())
                        {
                            // New meal with the day's quantity booked and nothing consumed. Class
                            // and cycle come from the user's current class when there is one, and
                            // the row also stores the SIGA booking identifier and unit.
                            refeicao = new DORefeicao(utilizador.ID, dia, escalao != null ? escalao.ID : (long?)null, refeitorio.ID, tipoPeriodo.ID, produto.ID, day.Quantity, 0, 0, false, 0, turma != null ? turma.refCiclo : (long?)null, turma != null ? turma.ID : (long?)null, utilizador.refUtilizadorClasse, day.FoodRestrictions, day.IdProductQuantity, estabelecimento.ID, userMeal.IdUnit);

                            Result<long> result2 = App.DB2.Save(refeicao);
                            // On a failed save the loop continues without calling trans.Complete,
                            // so the scope ends uncompleted for both the meal and its history.
                            if (!result2.Ok)
                            {
                                ShowError("Utilizador: " + utilizador.Nome + ", " + result2.Message);
                                message = "Utilizador: " + utilizador.Nome + ", " + result2.Message;
                                continue;
                            }

                            DORefeicaoHistorico refHistoric = new DORefeicaoHistorico(refeicao, null, RefeicaoTipos.Marcacao, day.Quantity, RefeicaoOrigem.SIGA);
                            result2 = App.DB2.Save(refHistoric);

                            if (!result2.Ok)
                            {
                                ShowError("Utilizador: " + utilizador.Nome + ", " + result2.Message);
                                message = "Utilizador: " + utilizador.Nome + ", " + result2.Message;
                                continue;
                            }

                            trans.Complete();
                            result.Marcadas += day.Quantity;


                            ShowMessage("Utilizador: " + utilizador.Nome + ", refeição marcada");
                        }
                    }
                }
                else if (day.PickDayType == PickDayType.AnulacaoMarcacao)
                {
                    // A cancellation needs at least the cancelled quantity booked. Example: with 2
                    // booked, cancelling 1 leaves 1 booked and adds 1 to RefeicoesAnuladas.
                    if (refeicao == null || refeicao.RefeicoesMarcadas < day.Quantity)
                    {
                        ShowMessage("Utilizador: " + utilizador.Nome + ", não existe refeicão para anular");
                        continue;
                    }
                    else
                    {
                        // Only a meal in the same hall, with the same unit or no unit, is
                        // cancelled. Otherwise the day passes with no message and no counter
                        // change.
                        if (refeicao.refRefeitorio == refeitorio.ID && (refeicao.UnidadeID == null || refeicao.UnidadeID == userMeal.IdUnit))
                        {
                            using (var trans = App.DB2.GetTransationScope())
                            {
                                DORefeicaoHistorico refHistoric = new DORefeicaoHistorico(refeicao, null, RefeicaoTipos.AnulacaoMarcacao, day.Quantity, RefeicaoOrigem.SIGA);
                                // The history row is saved first, and the meal is changed only if
                                // that save succeeded. A failure in either step leaves the scope
                                // uncompleted and skips the day.
                                Result<long> result2 = App.DB2.Save(refHistoric);
                                if (result2.Ok)
                                {
                                    refeicao.RefeicoesAnuladas += day.Quantity;
                                    refeicao.RefeicoesMarcadas = refeicao.RefeicoesMarcadas - day.Quantity;
                                    result2 = App.DB2.Save(refeicao);
                                }


                                if (!result2.Ok)
                                {
                                    Log.Error("GetRefeicoes,Desmarcar:" + result2.Message);
                                    ShowError("Utilizador: " + utilizador.Nome + "," + result2.Message);
                                    message = "Utilizador: " + utilizador.Nome + "," + result2.Message;
                                    continue;
                                }

                                trans.Complete();
                                result.Anuladas += day.Quantity;

                                ShowMessage("Utilizador: " + utilizador.Nome + ", Refeição anulada");
                            }
                        }

                    }
                }
                else if (day.PickDayType == PickDayType.Presenca)
                {
                    if (refeicao == null)
                    {
                        ShowMessage("Utilizador: " + utilizador.Nome + ", não existe refeicão para consumir");
                        continue;
                    }

                    // A meal whose consumed count already equals its booked count is skipped.
                    // ConsomeRefeicao then records the consumption and may refuse it with a failed
                    // Result.
                    if (refeicao.RefeicoesMarcadas == refeicao.RefeicoesConsumidas)
                    {
                        ShowMessage("Utilizador: " + utilizador.Nome + ", já tem a refeição consumida");
                        continue;
                    }

                    Result result2 = DORefeicao.ConsomeRefeicao(refeicao, day.Quantity, utilizador: utilizador, origem: RefeicaoOrigem.SIGA);
                    if (!result2.Ok)
                    {
                        ShowError("Utilizador: " + utilizador.Nome + "," + result2.Message);
                        message = "Utilizador: " + utilizador.Nome + "," + result2.Message;
                        continue;
                    }

                    result.Consumidas += day.Quantity;
                    ShowMessage("Utilizador: " + utilizador.Nome + ", refeição consumida");
                }
                else if (day.PickDayType == PickDayType.AnulacaoPresenca)
                {
                    // A reversal needs at least the requested quantity already consumed.
                    if (refeicao == null || refeicao.RefeicoesConsumidas < day.Quantity)
                    {
                        ShowMessage("Utilizador: " + utilizador.Nome + ", não existe consumo de refeicão para anular");
                        continue;
                    }

                    Result result2 = DORefeicao.AnulaConsumo(refeicao.ID, day.Quantity);
                    if (!result2.Ok)
                    {
                        Log.Error(result2.Message);
                        // This is the only per-day failure reported remotely, and only on
                        // scheduled runs, with the SIGA day as payload.
                        if (isSchedule)
                            SendLog(
                                "Refeições",
                                day,
                                "Erro ao anular consumo:" + result2.Message,
                                Status.Error);
                        message = "Erro ao anular consumo:" + result2.Message;
                        ShowError("Utilizador: " + utilizador.Nome + ", Consumo já anulado");
                        continue;
                    }

                    result.AnulacaoConsumo += day.Quantity;
                    ShowMessage("Utilizador: " + utilizador.Nome + ", Consumo anulado");
                }
            }

            // Ok is true only when no day set message. message keeps only the last such error,
            // because each new one overwrites the one before.
            return new Result<RefeicaoResult>()
            {
                Value = result,
                Message = message,
                Ok = string.IsNullOrEmpty(message)
            };
        }


        /// <summary>
        /// Pulls the day's bookings from SIGA for every establishment, or only for estab, and
        /// passes each user's entry to ImportUserMeals. In a multi-establishment setup without
        /// estab, the host station must belong to the headquarters establishment; otherwise the
        /// method stops with an Ok result that carries the reason. It returns one summary line per
        /// establishment. Any exception, including cancellation or a product that cannot be
        /// created, becomes an error Result.
        /// </summary>
        public Result ImportarRefeicoes(DateTime date, DOEstablecimento estab = null)
        {
            try
            {
                ShowMessage("Importação iniciada");
                Log.Debug("ImportarRefeicoes - Iniciada");

                // The host station is looked up by machine name. Its establishment decides below
                // whether this machine may run the import.
                var posto = DOPosto.GetByName(SystemUtils.GetHostName());
                if (estab == null && App.CheckIfMulti())
                {
                    if (posto == null || posto.Establecimento == null)
                    {
                        ShowError("O posto onde está a correr o serviço não tem estabelecimento configurado");
                        return Result.NewOk("O posto onde está a correr o serviço não tem estabelecimento configurado");
                    }
                    if (App.Parametros.Gerais.EstabelecimentoSede?.Numero != posto.Establecimento.Numero)
                    {
                        ShowError("configurar para correr no estabelecimento principal");
                        return Result.NewOk("configurar para correr no estabelecimento principal");
                    }

                }
                int marcadasSige = 0;
                int marcadasSiga = 0;
                string totalString = "";

                // Establishments are handled one by one. A failed fetch adds an error line to the
                // summary and moves on to the next one.
                foreach (DOEstablecimento estabelecimento in App.DB2.Query<DOEstablecimento>().ToList())
                {
                    EnsureCancelation();
                    if (estab != null && estabelecimento.ID != estab.ID)
                        continue;

                    if (estabelecimento.ID == 0)
                        continue;

                    // IDMISI becomes text here and is parsed back to an int for the request, so a
                    // missing ID reaches the request through that parse.
                    var idMisi = estabelecimento.IDMISI.ToString();

                    // PickDay is the date at midnight in the shown pattern. In a .NET custom
                    // format the trailing Z is copied as literal text, so the local date is sent
                    // without any time-zone conversion.
                    var refeicoesResponse = new SIGAClient().Post<Refeicoes>(
                        "SIGA/GetSchoolMeals",
                        new GetRefeicoesParameters()
                        {
                            MisiCode = Parser.Parse<int>(idMisi),
                            PickDay = date.Date.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")
                        },
                        -1);

                    if (refeicoesResponse == null)
                    {
                        totalString += string.Format("{0}: Erro a obter refeições do SIGA" + System.Environment.NewLine, estabelecimento.Nome);
                        if (isSchedule)
                            SendLog("Refeições", "", "Erro a obter refeições do SIGA", Status.Error);
                        ShowError(string.Format("{0}: Erro a obter refeições do SIGA", estabelecimento.Nome));
                        continue;
                    }

                    Log.Debug("ImportarRefeicoes - response code: " + refeicoesResponse.ResponseCode);
                    // Any code other than 1 fails the whole establishment for this day.
                    if (refeicoesResponse.ResponseCode != 1)
                    {
                        totalString += string.Format("{0}: Erro Refeições > {1} {2}", estabelecimento.Nome, refeicoesResponse.ResponseCode, refeicoesResponse.ResponseMessage) + System.Environment.NewLine;
                        if (isSchedule)
                            SendLog("Refeições", "", refeicoesResponse.ResponseMessage, Status.Error);
                        ShowError(string.Format("{0}: Erro Refeições > {1} {2}", estabelecimento.Nome, refeicoesResponse.ResponseCode, refeicoesResponse.ResponseMessage));
                        continue;
                    }
                    // This first pass only adds up booking quantities for the summary. The second
                    // pass does the import.
                    var marcadasNoSiga = 0;

                    foreach (UserMeal userMeal in refeicoesResponse.ResponseObject.ListUserMeals)
                        foreach (Day day in userMeal.Days)
                            if (day.PickDayType == PickDayType.Marcacao)
                                marcadasNoSiga += day.Quantity;

                    ShowMessage(estabelecimento.Nome + ", número de refeições marcadas no SIGA: " + marcadasNoSiga.ToString());

                    RefeicaoResult refeicaoTotal = new RefeicaoResult();
                    int erros = 0;
                    int iteration = 0;

                    foreach (UserMeal userMeal2 in refeicoesResponse.ResponseObject.ListUserMeals)
                    {
                        EnsureCancelation();
                        iteration++;
                        ReportProgress(refeicoesResponse.ResponseObject.ListUserMeals.Length, iteration);
                        // An entry that returns not-Ok counts as one error however many of its
                        // days failed. Counts from that entry are not added to the totals.
                        Result<RefeicaoResult> response = ImportUserMeals(userMeal2);
                        if (response.Ok)
                        {
                            refeicaoTotal.Marcadas += response.Value.Marcadas;
                            refeicaoTotal.Anuladas += response.Value.Anuladas;
                            refeicaoTotal.Consumidas += response.Value.Consumidas;
                            refeicaoTotal.AnulacaoConsumo += response.Value.AnulacaoConsumo;
                        }
                        else
                        {
                            erros++;
                        }
                    }
                    // Counts the meal rows returned for that date in this establishment, not their
                    // quantities, so it can differ from the SIGA sum even when every entry
                    // succeeded.
                    var marcadasNoSige = DORefeicao.GetRefeicoes(date, date).Where("refEstabelecimento = @estabelecimentoID").Parameters(new { estabelecimentoID = estabelecimento.ID }).ToList().Count();

                    string s = string.Format("{0}: Refeições marcadas: {1}, anuladas: {2}, Erros: {3}, Marcadas SIGA: {4}, Refeições marcadas no sige: {5}, ", estabelecimento.Nome, refeicaoTotal.Marcadas, refeicaoTotal.Anuladas, erros, marcadasNoSiga, marcadasNoSige);
                    totalString += s + System.Environment.NewLine;
                    ShowMessage(s);
                    marcadasSiga += marcadasNoSiga;
                    marcadasSige += marcadasNoSige;

                    // The per-establishment totals are posted on every run, scheduled or not.
                    var totais = TotaisRefeicoes.ByDay(date, estabelecimento.ID);
                    SendLog("Importação de refeição", new
                    {
                        Data = date.Date,
                        EstabelecimentoID = estabelecimento.IDMISI,
                        Nome = estabelecimento.Nome,
                        TotalMarcadasSIGE = totais.Marcadas,
                        TotalMarcadasSIGA = marcadasNoSiga

                    }, "", Status.Totais);

                }

                ShowMessage(string.Format("Importação Terminada: Total Refeicoes SIGE: {0}, Total Refeicoes SIGA: {1}", marcadasSige, marcadasSiga));
                return Result.NewOk(totalString);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                ShowMessage(ex.Message);
                return Result.Error(ex.Message);
            }
        }

        /// <summary>
        /// Resolves a tier by SIGA ID first, then by the upper-cased name. The exact name "sem
        /// escalão" maps to the NORMAL tier. Returns null when all three lookups fail.
        /// </summary>
        private DOEscaloes GetEscalao(int id, string nome)
        {
            var escalao = DOEscaloes.BySIGAID(id.ToString());
            if (escalao != null)
                return escalao;

            escalao = DOEscaloes.GetEscalaoByName(nome.ToUpper());
            if (escalao != null)
                return escalao;

            if (nome == "sem escalão")
            {
                escalao = DOEscaloes.GetEscalaoByName("NORMAL");
                if (escalao != null)
                    return escalao;
            }

            return null;
        }

        /// <summary>
        /// Refreshes the balance of every linked user from SIGA. Links whose user no longer exists
        /// are skipped. A returned value means a wallet with that balance and makes sure the remote
        /// account exists. No value resets the balance to 0 without a wallet, and a failed lookup
        /// changes nothing. Each user's save runs in its own scope.
        /// </summary>
        public Result ImportaSaldos()
        {
            try
            {
                ShowMessage("Importação iniciada");
                List<DOSIGAUtilizador> all = App.DB2.Query<DOSIGAUtilizador>().ToList();
                // Counts users found with a wallet. Scheduled runs send this number as the total
                // at the end.
                int totalSaldos = 0;

                var num = 0;


                foreach (DOSIGAUtilizador siga in all)
                {
                    EnsureCancelation();
                    num++;
                    ReportProgress(all.Count, num);
                    var u = DOUtilizador.GetById(siga.refUtilizador);
                    if (u == null)
                        continue;

                    var saldoContainer = siga.GetSaldoFromSIGA();

                    using (var trans = App.DB2.GetTransationScope())
                    {
                        if (saldoContainer.Ok)
                        {
                            if (saldoContainer.Value.HasValue)
                            {
                                siga.Saldo = saldoContainer.Value.Value;
                                siga.TemWallet = true;
                                App.DB2.Save(siga);
                                totalSaldos += 1;
                                u.CriarContaSIGASeNaoExistir();

                            }
                            else
                            {
                                siga.Saldo = 0;
                                siga.TemWallet = false;
                                App.DB2.Save(siga);
                            }

                            if (isSchedule)
                                SendLog("Saldos", UserInfoRequest.GetFromUtilizador(u), saldoContainer.Message, Status.Error);

                            trans.Complete();
                        }
                    }

                    // Shown for every existing user, whatever the lookup returned.
                    ShowMessage(u.Nome + ":Ok");

                }
                if (isSchedule)
                    SendLog("TotalSaldos", totalSaldos, "", Status.Totais);
                ShowMessage("Importação Terminada");
                return Result.NewOk("");
            }
            catch (Exception ex)
            {
                Log.Error("Erro na Sincronização SIGA - Utilizadores" + ex.ToString());
                if (isSchedule)
                    SendLog("Saldos", "", ex.Message, Status.Error);
                return Result.Error(ex.Message);
            }
        }


        /// <summary>
        /// Sends consumption and consumption-reversal history to SIGA as movements, starting at
        /// dataInicio or at the last export mark. Each record that SIGA accepts is stored in
        /// DOConsumosEnviados. The mark then moves to the moment this run began, so history written
        /// during the run is picked up next time. Scheduled runs also trigger one catch-up pass per
        /// trigger hour and send daily or monthly totals.
        /// </summary>
        public Result ExportarRefeicoes(DateTime? dataInicio = null)
        {
            try
            {
                ShowMessage("Exportação iniciada");

                var establecimentos = DOEstablecimento.GetAll();
                // With no stored mark, the export starts from a very early default, so everything
                // the history query returns is considered.
                DateTime? lastDate = DOConfigParam.GetValue<DateTime>("UltimoEnvioRefeicoesSIGA");
                DateTime lastSent = lastDate != null ? lastDate.Value : new DateTime(1900, 1, 1);
                DateTime startDate = dataInicio != null ? dataInicio.Value : lastSent;
                // Captured before the loop. This start time, not the end time, becomes the next
                // mark.
                DateTime dataAtual = DateTime.Now;

                List<DORefeicaoHistorico> refeicoes = DORefeicaoHistorico.GetConsumosEstabelecimentoAtualAfterDate(startDate);
                var total = 0;
                ShowMessage("Consumos por enviar:" + refeicoes.Count);
                var sent = 0;
                foreach (DORefeicaoHistorico refeicao in refeicoes)
                {
                    EnsureCancelation();
                    total++;
                    ReportProgress(refeicoes.Count, total);

                    // Records for meals before a fixed cutoff date are skipped. They end up in the
                    // final error tally.
                    if (refeicao.Refeicao.DataRefeicao < new DateTime(2023, 09, 01))
                        continue;


                    // A record without a user, a link or a remote ID is reported remotely with Log
                    // status on every run, scheduled or not.
                    if (refeicao.Refeicao.Utilizador == null || refeicao.Refeicao.Utilizador.SIGA == null || String.IsNullOrEmpty(refeicao.Refeicao.Utilizador.SIGA.IDSiga))
                    {
                        string erro = "";
                        if (refeicao.Refeicao.Utilizador == null)
                            erro = "Utilizador apagado: " + refeicao.Refeicao.ID.ToString();
                        else if (refeicao.Refeicao.Utilizador.SIGA == null)
                            erro = "Utilizador não está no SIGA: " + refeicao.Refeicao.Utilizador.Processo.ToString() + " - " + refeicao.Refeicao.Utilizador.NomeCompleto;
                        else
                            erro = "Utilizador sem ID SIGA: " + refeicao.Refeicao.Utilizador.Processo.ToString() + " - " + refeicao.Refeicao.Utilizador.NomeCompleto;

                        ShowMessage(erro);
                        SendLog("Consumos", UserInfoRequest.GetFromUtilizador(refeicao.Refeicao.Utilizador), erro, Status.Log);
                        continue;
                    }

                    DOEstablecimento estabelecimento = establecimentos.Find(o => o.ID == refeicao.Refeicao.refEstabelecimento);
                    // The meal's establishment must exist and have a MISI code. The message names
                    // the current station, not the establishment.
                    if (estabelecimento == null || estabelecimento.IDMISI.GetValueOrDefault() == 0)
                    {
                        string erro = "Estabelecimento não definido: " + App.Posto.Nome;
                        ShowError(erro);
                        SendLog("Consumos", "", erro, Status.Log);
                        continue;
                    }

                    // MovementPickType is 3 for Presenca records and 4 for any other record the
                    // query returns. DocumentId and CancelDocumentId stay 0 because no sales
                    // document is involved.
                    Movimento p = new Movimento()
                    {
                        IdUserSIGA = refeicao.Refeicao.Utilizador.SIGA.GetIDSiga(),
                        SchoolMISI = (int)estabelecimento.IDMISI,
                        TransactionDay = refeicao.Refeicao.DataRefeicao.GetValueOrDefault().ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                        DocumentId = 0,
                        MovementPickType = refeicao.Tipo == RefeicaoTipos.Presenca ? 3 : 4,
                        DocumentValue = refeicao.Refeicao.CustoRefeicao.GetValueOrDefault(),
                        CancelDocumentId = 0,
                    };

                    if (App.Parametros.Integracao.SIGAProjetoID > 0)
                        p.IdProjectSIGA = App.Parametros.Integracao.SIGAProjetoID;

                    // The unit comes from the meal's stored SIGA unit. Rows without one fall back
                    // to the period type, using the same numbers ImportUserMeals reads (1, 2, 3),
                    // and 2 for any other period.
                    var unidadeSiga = 2;//almoco

                    if (refeicao.Refeicao.UnidadeID != null)
                        unidadeSiga = refeicao.Refeicao.UnidadeID.Value;
                    else
                    {
                        switch (refeicao.Refeicao.Periodo.Tipo)
                        {
                            case PeriodoTipos.Almoco:
                                unidadeSiga = 2;
                                break;
                            case PeriodoTipos.Lanche:
                                unidadeSiga = 3;
                                break;
                            case PeriodoTipos.PequenoAlmoco:
                                unidadeSiga = 1;
                                break;
                        }
                    }

                    p.Products.Add(new MovimentoLinha
                    {
                        IdUnit = unidadeSiga,
                        ProductCode = refeicao.Produto.Codigo,
                        ProductDescription = refeicao.Tipo == RefeicaoTipos.Presenca ? "Consumo" : "Anulação consumo",
                        Quantity = (decimal)refeicao.Quantidade.GetValueOrDefault(),
                        ProductValue = refeicao.Refeicao.CustoRefeicao.GetValueOrDefault()
                    });

                    var response = new SIGAClient().Post<SIGAResponse<ConsumoResponseObject>>("SIGA/SendMovement", p, -1);

                    // A rejected record is only reported and is not stored as sent. The mark still
                    // moves past it at the end of the run.
                    if (response.ResponseCode != SIGAResponseCode.Ok)
                    {
                        string msg = "SendRefeicoes:" + response.ResponseMessage + " " + Enum.GetName(typeof(SIGAResponseCode), response.ResponseCode);

                        ShowError(msg);
                        Log.Debug(refeicao.Refeicao.Utilizador.Nome + " - " + msg);
                        if (isSchedule)
                            SendLog("Consumos", UserInfoRequest.GetFromUtilizador(refeicao.Refeicao.Utilizador), msg, Status.Error);
                    }
                    else
                    {
                        sent++;
                        ShowMessage(refeicao.Refeicao.Utilizador.Nome + " - Ok ");

                        // This row records that the history entry was sent, together with the
                        // database time.
                        DOConsumosEnviados ConsumosEnviados = new DOConsumosEnviados();
                        ConsumosEnviados.refRefeicaoHistorico = refeicao.ID;
                        ConsumosEnviados.Data = App.DB2.Now;
                        App.DB2.Save(ConsumosEnviados);
                    }
                }

                DOConfigParam endUpdate = DOConfigParam.GetByChave("UltimoEnvioRefeicoesSIGA").FirstOrDefault() ?? new DOConfigParam { Chave = "UltimoEnvioRefeicoesSIGA" };
                // Saves "yyyyMMddHHmmss" with a 24-hour "HH". GetValue<DateTime> has to parse this
                // same format on the next run.
                endUpdate.Valor = dataAtual.ToString("yyyyMMddHHmmss");
                App.DB2.Save(endUpdate);

                // Inside the nested catch-up call: clear the flag and return before the schedule
                // checks, so the recursion stops after one level. By this point the mark has
                // already been written.
                if (resendRefeicoes)
                {
                    resendRefeicoes = false;
                    return Result.NewOk("");
                }

                if (isSchedule)
                {
                    // Trace: a run at 18:10 whose stored mark was written at 17:xx reads
                    // lastSent.Hour as 17, so it sets the flag and exports the day again from
                    // midnight. The nested call rewrites the mark at 18:xx, so the next run within
                    // that hour reads 18 and skips.
                    if (App.DB2.Now.Hour == 18 ||
                        App.DB2.Now.Hour == 21)
                    {
                        if (lastSent.Hour != App.DB2.Now.Hour)
                        {
                            resendRefeicoes = true;
                            ExportarRefeicoes(App.DB2.Now.Date);

                            var totais = TotaisRefeicoes.ByDay(App.DB2.Now.Date);
                            int totalNaoEnviadosHoje = DORefeicaoHistorico.PorEnviarHoje();
                            int totalEnviadosHoje = DOConsumosEnviados.EnviadosHoje();
                            SendLog("Consumos dia", new
                            {
                                Data = App.DB2.Now,
                                TotalEnviados = totalEnviadosHoje,
                                TotalNaoEnviados = totalNaoEnviadosHoje,
                                TotalMarcadas = totais.Marcadas,
                                TotalConsumidas = totais.Consumidas,
                                TotalAnuladas = totais.Anuladas,
                            }, "", Status.Totais);

                        }
                    }
                    else if (App.DB2.Now.Day == 1 && App.DB2.Now.Hour == 2)
                    {
                        // At 2h on day 1 of a month, now minus two days falls in the previous
                        // month. The catch-up therefore restarts from the first day of that month,
                        // and the monthly totals are taken for it.
                        if (lastSent.Hour != App.DB2.Now.Hour)
                        {
                            var start = App.DB2.Now.AddDays(-2);
                            resendRefeicoes = true;
                            ExportarRefeicoes(new DateTime(start.Year, start.Month, 01));

                            var totais = TotaisRefeicoes.ByMes(start);

                            int totalNaoEnviadosMes = DORefeicaoHistorico.PorEnviarMes();
                            int totalEnviadosMes = DOConsumosEnviados.EnviadosMes();
                            SendLog("Consumos mensal", new
                            {
                                Data = App.DB2.Now,
                                TotalEnviados = totalEnviadosMes,
                                TotalNaoEnviados = totalNaoEnviadosMes,
                                TotalMarcadas = totais.Marcadas,
                                TotalConsumidas = totais.Consumidas,
                                TotalAnuladas = totais.Anuladas,
                            }, "", Status.Totais);

                        }
                    }
                }

                ShowMessage("Exportação Terminada");
                // The error figure counts every history record that was not sent, skipped ones
                // included.
                ShowMessage("Consumos enviados:" + sent.ToString() + ", erros:" + (refeicoes.Count - sent).ToString());
                return Result.NewOk("Consumos enviados:" + sent.ToString() + ", erros:" + (refeicoes.Count - sent).ToString());
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                ShowMessage(ex.Message);
                return Result.Error(ex.Message);
            }
        }


        /// <summary>
        /// Sends unsynchronised sales documents to SIGA as movements, with one line for each
        /// product line. Each accepted document is marked as synchronised, and the balance SIGA
        /// returns is stored. Rejected documents are flagged as not synchronised. Scheduled runs
        /// add a one-level catch-up pass at the trigger hours, guarded by the in-memory
        /// ultimoEnvioMovimentos.
        /// </summary>
        public Result ExportarMovimentos(DateTime? data = null)
        {
            try
            {
                ShowMessage("Exportação iniciada");
                // Only whether a date was given reaches the query, as a flag; the date value
                // itself is not passed on.
                List<DOSIGADocumento> naoSincronizados = DOSIGADocumento.GetNaoSincronizados(data.HasValue);

                int total = 0;
                int count = 0;

                ShowMessage("Documentos para enviar:" + naoSincronizados.Count);
                foreach (DOSIGADocumento documentSIGA in naoSincronizados)
                {
                    EnsureCancelation();
                    total++;
                    ReportProgress(naoSincronizados.Count, total);
                    // Documents whose user has no link are skipped and left exactly as they were.
                    if (documentSIGA.Documento.Utilizador.SIGA == null)
                        continue;

                    DODocumento documento = documentSIGA.Documento;
                    int mvtType = 0;

                    // Movement type by document type: CarregamentoSocial 3, PagamentoAntecipado 4,
                    // CompraVoucher 5, Funcionario 1, and ContaCorrente, Credito or Debito 2. Any
                    // other type keeps 0.
                    if (documento.TipoDocumentoTipo == TiposDocumento.CarregamentoSocial)
                        mvtType = 3;
                    else if (documento.TipoDocumentoTipo == TiposDocumento.PagamentoAntecipado)
                        mvtType = 4;
                    else if (documento.TipoDocumentoTipo == TiposDocumento.CompraVoucher)
                        mvtType = 5;
                    else if (documento.TipoDocumentoTipo == TiposDocumento.Funcionario)
                        mvtType = 1;
                    else if (documento.TipoDocumentoTipo == TiposDocumento.ContaCorrente || documento.TipoDocumentoTipo == TiposDocumento.Credito || documento.TipoDocumentoTipo == TiposDocumento.Debito)
                        mvtType = 2;

                    Movimento p = new Movimento()
                    {
                        IdUserSIGA = documento.Utilizador.SIGA.GetIDSiga(),
                        SchoolMISI = documento.Posto.Establecimento.IDMISI.GetValueOrDefault(),
                        TransactionDay = documento.Data.GetValueOrDefault().ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                        DocumentId = documento.ID,
                        MovementType = mvtType,
                        DocumentValue = documento.Total.GetValueOrDefault(),
                        CancelDocumentId = 0,
                    };

                    if (App.Parametros.Integracao.SIGAProjetoID > 0)
                        p.IdProjectSIGA = App.Parametros.Integracao.SIGAProjetoID;

                    //Restringir a extornos, se for o documento extornado já estiver sincronizado documos add, se não envia extorno e sincroniza documento
                    if (documento.IsExtorno())
                    {
                        p.CancelDocumentId = documento.refDocumentoExtorno;
                        DOSIGADocumento siga = App.DB2.Query<DOSIGADocumento>().Where("refDocumento = @DocumentoID").Parameters(new { DocumentoID = documento.refDocumentoExtorno }).FirstOrDefault();

                        // When the original is still unsynchronised, this reversal is flagged as
                        // not synchronised and skipped, so it waits for a later run. When the
                        // original is unknown or already synchronised, the reversal is sent with
                        // CancelDocumentId set.
                        if (siga != null && !siga.Sincronizado.GetValueOrDefault())
                        {
                            App.DB2.UpdateProperties<DOSIGADocumento>(new { Sincronizado = false }, documentSIGA.ID);
                            continue;
                        }
                    }

                    foreach (DODocumentoLinha docLinha in documento.DocumentoLinhaDocumentos)
                    {
                        EnsureCancelation();
                        // Only product lines with a product become movement lines. A document
                        // without any is still sent, with an empty product list.
                        if (docLinha.Tipo != DocumentoLinhaTipos.Produto && docLinha.Tipo != DocumentoLinhaTipos.ProdutoReferenciaInterna)
                            continue;

                        if (docLinha.Produto == null)
                            continue;

                        var unidadeSiga = 250;

                        // && binds tighter than ||, so the test reads (PagamentoAntecipado and
                        // IsDocumentoCaucao) or (CompraVoucher and IsDocumentorDevolucaoCaucao).
                        // Lines that pass it use unit 421.
                        if (documento.TipoDocumentoTipo == TiposDocumento.PagamentoAntecipado && documento.IsDocumentoCaucao() || documento.TipoDocumentoTipo == TiposDocumento.CompraVoucher && documento.IsDocumentorDevolucaoCaucao())
                        {
                            unidadeSiga = 421;
                        }
                        else
                        {
                            // Otherwise a positive numeric family code becomes the unit. Empty,
                            // zero, negative or non-numeric codes keep 250. Example: code "248"
                            // gives 248, and "0" gives 250.
                            if (!string.IsNullOrEmpty(docLinha.Produto.Familia.Codigo))
                            {
                                int familiaID;
                                if (Int32.TryParse(docLinha.Produto.Familia.Codigo, out familiaID))
                                    if (familiaID > 0)
                                        unidadeSiga = familiaID;
                            }
                        }

                        // ProductValue is TotalIva plus TotalSemIva. The exemption reason and code
                        // are sent only when IvaTaxa is 0, and as empty strings otherwise.
                        p.Products.Add(new MovimentoLinha
                        {
                            IdUnit = unidadeSiga,
                            ProductCode = docLinha.Produto.Codigo,
                            Quantity = (decimal)docLinha.Quant,
                            ProductDescription = docLinha.Descricao,
                            ProductValue = docLinha.TotalIva.GetValueOrDefault() + docLinha.TotalSemIva.GetValueOrDefault(),
                            UnitPrice = docLinha.Totais.PrecoUnitario1ComIva,
                            TaxValue = docLinha.Totais.TotalIva,
                            TaxCode = (int)docLinha.IvaTipoCodigo.Value,
                            TaxPercentage = (decimal)docLinha.IvaTaxa.Value,
                            TaxExemptionReason = (docLinha.IvaTaxa == 0 ? docLinha.MotivoIva : ""),
                            TaxExemptionCode = (docLinha.IvaTaxa == 0 ? docLinha.MotivoCodigoIva : ""),
                        });
                    }

                    var response = new SIGAClient().Post<SIGAResponse<ConsumoResponseObject>>("SIGA/SendMovement", p, -1);

                    // A null response keeps the document flagged as not synchronised. It is
                    // reported remotely on every run, not only on scheduled ones.
                    if (response == null)
                    {
                        string msg = "SendMovimentos: Falha no envio para o SIGA";
                        Log.Debug(msg);
                        ShowError(documento.Utilizador.Nome + " : " + documento.Descricao + " - Falha no envio para o SIGA");
                        SendLog("Movimentos - erro", UserInfoRequest.GetFromUtilizador(documento.Utilizador), msg, Status.Error);
                        App.DB2.UpdateProperties<DOSIGADocumento>(new { Sincronizado = false }, documentSIGA.ID);
                        continue;
                    }

                    if (response.ResponseCode != SIGAResponseCode.Ok)
                    {
                        string msg = "SendMovimentos:" + response.ResponseMessage + " " + Enum.GetName(typeof(SIGAResponseCode), response.ResponseCode);

                        Log.Debug(msg);
                        ShowError(documento.Utilizador.Nome + " : " + documento.Descricao + " - " + response.ResponseMessage);

                        SendLog("Movimentos - erro", UserInfoRequest.GetFromUtilizador(documento.Utilizador), msg, Status.Error);
                        App.DB2.UpdateProperties<DOSIGADocumento>(new { Sincronizado = false }, documentSIGA.ID);
                    }
                    else
                    {
                        // EmEnvio is cleared in the same save as the sync flag and the sync time.
                        documentSIGA.DataSincronizacao = App.DB2.Now;
                        documentSIGA.Sincronizado = true;
                        documentSIGA.EmEnvio = false;
                        App.DB2.Save(documentSIGA);

                        // The balance in the response replaces the stored one, and the user is
                        // marked as having a wallet.
                        DOSIGAUtilizador siga = DOSIGAUtilizador.GetByIDUtilizador(documentSIGA.Documento.Utilizador.ID);
                        siga.TemWallet = true;
                        siga.Saldo = response.ResponseObject.Balance;
                        App.DB2.Save(siga);

                        count++;
                        ShowMessage(documento.Utilizador.Nome + " : " + documento.Descricao + " - Ok");
                    }
                }

                // Inside the nested catch-up call: clear the flag and return early. This also
                // skips the update of ultimoEnvioMovimentos below.
                if (resendMovimentos)
                {
                    resendMovimentos = false;
                    return Result.NewOk("");
                }

                if (isSchedule)
                {
                    // Uses the same trigger hours as ExportarRefeicoes. The guard, however, is
                    // this instance's in-memory time of its last full run, not a stored parameter,
                    // so a new instance runs the catch-up again within the same hour.
                    if (App.DB2.Now.Hour == 18 || App.DB2.Now.Hour == 21)
                    {
                        if (ultimoEnvioMovimentos.Hour != App.DB2.Now.Hour)
                        {
                            resendMovimentos = true;
                            ExportarMovimentos(App.DB2.Now.Date);
                            var totais = DOSIGADocumento.GetTotaisSincronizadosHoje();
                            SendLog("Movimentos dia", new
                            {
                                Data = App.DB2.Now,
                                TotalEnviados = totais.Key,
                                TotalDinheiroMovimentos = totais.Value,
                                TotalNaoEnviados = DOSIGADocumento.GetTotaisNaoSincronizados()
                            }, "", Status.Totais);

                        }
                    }
                    else if (App.DB2.Now.Day == 1 && App.DB2.Now.Hour == 2)
                    {
                        if (ultimoEnvioMovimentos.Hour != App.DB2.Now.Hour)
                        {
                            var start = App.DB2.Now.AddDays(-2);
                            resendMovimentos = true;
                            ExportarMovimentos(new DateTime(start.Year, start.Month, 1));

                            var totais = DOSIGADocumento.GetTotaisSincronizadosMes();

                            SendLog("Movimentos mes", new
                            {
                                Data = App.DB2.Now,
                                TotalEnviados = totais.Key,
                                TotalDinheiroMovimentos = totais.Value,
                                TotalNaoEnviados = DOSIGADocumento.GetTotaisNaoSincronizados()
                            }, "", Status.Totais);

                        }

                    }


                }

                // Only the outer call reaches this line, after its catch-up and totals, so the
                // next run in this hour on the same instance skips the catch-up.
                ultimoEnvioMovimentos = App.DB2.Now;

                ShowMessage("Exportação Terminada");
                // The error figure counts every document not accepted, including those skipped for
                // having no link or a pending original.
                ShowMessage("Documentos enviados:" + count.ToString() + ", Erros:" + (naoSincronizados.Count - count).ToString());
                return Result.NewOk("Documentos enviados:" + count.ToString() + ", Erros:" + (naoSincronizados.Count - count).ToString());
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                ShowMessage(ex.Message);
                return Result.Error(ex.Message);
            }
        }


        /// <summary>
        /// Reports the state of pending second-card requests to SIGA in one batch. Requests whose
        /// user has no enrolment in the active year, or whose establishment has no MISI code, are
        /// left out of the batch. With nothing pending it returns Ok without making a call.
        /// </summary>
        public Result CartaoSegundaViaAtualizarEstado()
        {

            List<DOSIGACartaoSegundaVia> pedidosCartoes = DOSIGACartaoSegundaVia.GetPedidosDeCartoesEEPorSincronizar();

            if (pedidosCartoes.Count == 0)
                return Result.NewOk("");

            DTO_SIGA_UpdateRequestManagement_collection request = new DTO_SIGA_UpdateRequestManagement_collection();
            request.List_DTO_SIGA_UpdateRequestManagement = new List<DTO_SIGA_UpdateRequestManagement>();

            // Read once, so every request is checked against the same active school year.
            long anoLectivoAtivoID = DOAnoLectivo.GetIDAnoLectivoActivo();
            foreach (DOSIGACartaoSegundaVia item in pedidosCartoes)
            {
                DOUtilizadorAnoLectivo requestUtilizadorAnoLetivo = DOUtilizadorAnoLectivo.GetByAnoLectivo(item.refUtilizador, anoLectivoAtivoID);

                if (requestUtilizadorAnoLetivo == null)
                    continue;

                DOEstablecimento establecimento = App.DB2.FindByKey<DOEstablecimento>(requestUtilizadorAnoLetivo.refEstabelecimento);

                if (establecimento == null || establecimento.IDMISI == null || establecimento.IDMISI == 0)
                    continue;

                request.List_DTO_SIGA_UpdateRequestManagement.Add(new DTO_SIGA_UpdateRequestManagement()
                {
                    segundaViaID = item.ID,
                    MISICODE = establecimento.IDMISI.ToString(),
                    IdRequestStatus = item.Estado
                });

            }

            SIGAResponse<bool> response = new SIGAClient().Post<SIGAResponse<bool>>(
                "SIGA/UpdateRequestsManagement",
                request, -1);


            // An Ok code with a false object returns an error with an empty message. When the
            // object is true, each request from the pending list gets EstadoEnviado = true.
            if (response.ResponseCode == SIGAResponseCode.Ok)
            {
                if (response.ResponseObject)
                {
                    foreach (DOSIGACartaoSegundaVia item in pedidosCartoes)
                    {
                        App.DB2.UpdateProperties<DOSIGACartaoSegundaVia>(new { EstadoEnviado = true }, item.ID);
                    }
                    return Result.NewOk("");
                }
                else
                    return Result.Error("");
            }
            else
                return Result.Error(response.ResponseMessage);
        }

        /// <summary>
        /// Posts value as JSON to a remote log endpoint, with the licence system ID, type, message,
        /// host name and numeric status in the query string. It waits for the reply for up to
        /// 180000 ms, which is 3 minutes. Any failure, including a non-success HTTP status, comes
        /// back as an error Result instead of an exception, so a logging call never breaks the run
        /// that made it.
        /// </summary>
        private Result<long> SendLog<T>(string tipo, T value, string message, Status status)
        {
            try
            {
                string url = $"http://updates.vendor.example/api/WSMain/AddLog?sysID={DOLicenca.SysID()}&tipo={tipo}&message={message}&posto={SystemUtils.GetHostName()}&Status={(int)status}";

                using (HttpClient http = new HttpClient())
                {
                    http.Timeout = TimeSpan.FromMilliseconds(180000);
                    HttpResponseMessage response = http.PostAsJsonAsync(url, value).Result;
                    response.EnsureSuccessStatusCode();
                    return response.Content.ReadAsAsync<Result<long>>().Result;
                }
            }
            catch (Exception ex)
            {
                return Result.Error<long>(ex.Message);
            }

        }

        /// <summary>
        /// Finds or creates the local product for a SIGA product, using the code REF_SIGA followed
        /// by the ID; ID 57 gives REF_SIGA57. A new product copies refIva, the plan profile and the
        /// first product group from the configured base product. It takes the family whose
        /// ExternalID equals the unit, or the base product's family, and is a service that does not
        /// control stock. Throws when no base product is set or the save fails.
        /// </summary>
        private DOProduto GetProduto(long id, string nome, int familiaExternalID)
        {
            DOProduto result = DOProduto.GetByCodigo("REF_SIGA" + id);
            if (result != null)
                return result;

            DOProduto baseProduto = App.Parametros.Integracao.ProdutoMarcacao;

            if (baseProduto == null)
                throw new Exception("Tem de preencher o parametro: Integrações > Produto Marcação");

            var p = new DOProduto();
            p.Descricao = nome;
            p.Codigo = "REF_SIGA" + id;
            p.DescricaoCompleta = nome;
            p.ExternalID = id.ToString();
            p.refIva = baseProduto.refIva;

            var familia = DOFamilia.ByExternalID(familiaExternalID.ToString());
            p.refFamilia = (familia != null) ? (long?)familia.ID : baseProduto.refFamilia;
            p.ControlaStock = false;
            p.Tipo = ProdutoTipos.Serviço;
            p.refProdutoPlanoProfile = baseProduto.refProdutoPlanoProfile;

            Result<long> r = App.DB2.Save(p);
            if (!r.Ok)
            {
                Log.Error(r.Message);
                throw new Exception(r.Message);
            }

            // Only the first product group of the base product is copied, and only after the new
            // product has been saved.
            if (baseProduto.ProdutoGruposProdutos.Count > 0)
                p.AddGrupo(baseProduto.ProdutoGruposProdutos.FirstOrDefault().ProdutoGrupo);

            return p;
        }

        /// <summary>
        /// Sends an integer percentage truncated toward zero. Example: max 3 and current 2 give
        /// 100*2/3 = 66.67, sent as 66.
        /// </summary>
        private void ReportProgress(int max, int current)
        {
            if (this.Progress != null)
            {
                Progress((int)((double)(100 * current) / (double)max));
            }
        }

        /// <summary>
        /// Returns the menu schedule for the date, the first hall, the period and the product. When
        /// none exists it creates one covering just that date, with Monday to Friday ticked. It
        /// needs a non-empty hall list and at least one DORefeicaoRegra. A new schedule belongs to
        /// the current establishment and uses the first rule.
        /// </summary>
        private DORefeicaoAgenda GetAgenda(DateTime data, DOProduto produto, List<DORefeitorio> refeitorios, DOProdPeriodo almoco)
        {
            DORefeitorio refeitorio = refeitorios.FirstOrDefault();

            DORefeicaoAgenda refeicaoagenda = DORefeicaoAgenda.GetEmenta(data, refeitorio.ID, almoco.ID, produto.ID);
            if (refeicaoagenda != null)
                return refeicaoagenda;

            refeicaoagenda = new DORefeicaoAgenda()
            {
                Inicio = data.Date,
                Fim = data.Date,
                refPeriodo = almoco.ID,
                refProduto = produto.ID,
                refEstabelecimento = DOEstablecimento.GetAtual().ID,
                refRefeicaoRegra = DORefeicaoRegra.GetAll().FirstOrDefault().ID,
                Seg = true,
                Ter = true,
                Qua = true,
                Qui = true,
                Sex = true,
                Ativo = true,
                refRefeitorio = refeitorio.ID
            };

            App.DB2.Save(refeicaoagenda);

            // Starts at 1 because the first hall is already set on the schedule itself. Every
            // other hall in the list gets its own link row.
            for (int i = 1; i < refeitorios.Count; i++)
            {
                DORefeicaoAgendaRefeitorio item = new DORefeicaoAgendaRefeitorio()
                {
                    Refeitorio = refeitorios[i],
                    refRefeicaoAgenda = refeicaoagenda.ID
                };

                refeicaoagenda.RefeicaoAgendaRefeitorioRefeicaoAgendas.Add(item);

                App.DB2.Save(item);
            }

            return refeicaoagenda;
        }

        /// <summary>
        /// Looks up the stored error row by type and user. A failure updates that row, or creates
        /// one, with the current time and message. A success deletes it, if there is one.
        /// </summary>
        private void GestaoErros(bool ok, int tipo, long refUtilizador, string assunto = null, string erro = null)
        {
            var erroDB = App.DB2.Query<DOSIGAErro>().Where("tipo = @tipo AND refUtilizador = @refUtilizador").Parameters(new { tipo = tipo, refUtilizador = refUtilizador }).FirstOrDefault();

            if (!ok)
            {
                if (erroDB == null)
                    erroDB = new DOSIGAErro() { refUtilizador = refUtilizador, tipo = 1, Assunto = assunto };

                erroDB.Data = DateTime.Now;
                erroDB.Erro = erro;
                App.DB2.Save(erroDB);
            }
            else if (erroDB != null)
                App.DB2.Delete(erroDB);
        }
    }
}
