/*
 * Brings people, their classes and their weekly timetables from external records into the local
 * data objects. GravarUtilizador matches or creates a user and fills the user and its school-year
 * row in memory. It then saves them in one transaction scope and calls GravarTurmasUtilizador and
 * GravarFiliacao inside that same scope. GravarTurma and GravarHorario are separate entry points
 * that open their own scopes. Class lookups share one static helper cache, and establishment
 * lookups share a static dictionary filled by LoadEstabelecimentos. Only GravarUtilizador catches
 * exceptions; the other save methods report expected failures as an Error Result and let
 * exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using MicroIO.Core.Types;
using System.Transactions;
using IntegracoesDeDados.Logica.Inovar.Models;
using SIGE.Business.Helpers;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Extensions;
using MicroIO.Core.Utils;

namespace IntegracoesDeDados.Logica.Inovar
{
    /// <summary>
    /// Imports users, classes and timetables from the external system. Its caches are static and
    /// survive across calls: establishments load once when the dictionary is empty, MyBrivoza IDs
    /// load once on first use, and classes stay in the helper's cache keyed by ExternalID.
    /// </summary>
    public class SincronizarInovarService
    {
        /// <summary>
        /// Receives the exceptions caught in GravarUtilizador.
        /// </summary>
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Both GravarTurmasUtilizador and GravarTurma use this instance, so a class that one of
        /// them adds to the cache is found by ExternalID in the other.
        /// </summary>
        private static SincronizarInovarTurmasHelper _turmasHelper = new SincronizarInovarTurmasHelper();
        
        /// <summary>
        /// Keyed by establishment ID. GravarUtilizador reads it directly without loading it, so
        /// callers that pass refEstabelecimento must first fill it through LoadEstabelecimentos or
        /// TryGetEstabelecimento; otherwise the establishment branch there is skipped.
        /// </summary>
        private static IDictionary<long, DOEstablecimento> estabelecimentos = new Dictionary<long, DOEstablecimento>();
        /// <summary>
        /// Loaded lazily on first use and never reloaded here; the IDs saved since are added to it.
        /// </summary>
        private static Dictionary<long, string> _brivozaIDs;

        /// <summary>
        /// Creates or updates one user from an external record. It saves the user, the school-year
        /// row, the group, classes, MyBrivoza and parents in a single transaction. Any failing
        /// step returns an Error before Complete, so everything rolls back. Exceptions are logged
        /// and returned as an Error, never thrown.
        /// </summary>
        public static Result<DOUtilizador> GravarUtilizador(InovarUtilizador aluno, DOUtilizador utilizadorSige, long idAnoLetivo, long? refEstabelecimento, long? refEscalaoASE, DOUtilizadorGrupo utilizadorGrupo, bool updateAutorizacaoSaidas, InovarSyncConfigHelper configHelper, string turmaExternalID = null)
        {
            try
            {
                // When no level is passed, the group's level is used, then the general default
                // level; both can be missing, leaving it null.
                if (refEscalaoASE == null)
                {
                    refEscalaoASE = utilizadorGrupo?.refEscalao ??
                        SIGE.Business.Apps.App.Parametros.Gerais.GestorUserEscalaoDefault?.ID;
                }

                //ver se o utilizador existe e associar a utilizadorSige
                if (utilizadorSige == null)
                    utilizadorSige = DOUtilizador.GetByExternalID(aluno.ExternalID);

                // External types outside the known five map to the value -1000, which equals none
                // of the named local types.
                UtilizadorGrupoTipos tipoUtilizadorSige =  TipoUtilizadorInovarParaTipoUtilizadorSige(aluno.TipoUtilizador);

                // Taken before the NIF and process fallback, so a user found only by NIF or
                // process still counts as new for the process and type update below.
                var utilizadorExistia = utilizadorSige != null;

                // A record counts as enrolled with at least one class or an enrolled situation;
                // for example, an empty class list and a null situation give false.
                var estaMatriculado = (aluno.Turmas != null && aluno.Turmas.Any()) || aluno.SituacaoAluno?.IsMatriculado == true;

                // With this option on, students without classes or status are treated as enrolled
                // and so can be matched and created.
                if (configHelper.CriarAlunosSemTurma)
                    estaMatriculado = true;

                //se não encontrar por external id tenta o NIF e o processo sem considerar o external id
                //tem que verificar o tipo do utilizador igual ao importado e se não tem external id
                //só considera este utilizador se não estiver repetido
                if (utilizadorSige == null)
                {
                    // Non-students are always looked up by NIF and process; students only when
                    // they count as enrolled.
                    if (aluno.TipoUtilizador != InovarTipoUtilizador.Aluno || estaMatriculado)
                    {
                        //valida formato NIF
                        var isNIFValido = !string.IsNullOrWhiteSpace(aluno.NContribuinte) &&
                                          aluno.NContribuinte != "999999990" &&
                                          aluno.NContribuinte.ValidateNIF();

                        // Blank values, the value 999999990 and values failing ValidateNIF are not
                        // used for lookup.
                        if (isNIFValido)
                        {
                            // This lookup ignores the user type; the type check happens later in
                            // TipoIgual.
                            utilizadorSige = DOUtilizador.GetByNIF(aluno.NContribuinte);
                        }

                        //se não achar por NIF tenta por processo
                        if (utilizadorSige == null && aluno.Processo > 0)
                            utilizadorSige = DOUtilizador.GetByProcessoAndTipo(aluno.Processo, tipoUtilizadorSige);
                    }
                }

                // Still null means no match by ExternalID, NIF or process.
                if (utilizadorSige == null)
                {
                    //se for aluno e não estiver matrículado não devemos criar um novo utilizador para ele
                    //esta chamada tem que ser depois do GetByNIF e GetByProcesso para vir logo nulo quando o aluno
                    //é simplesmente eliminado do ficheiro sem passar a alumni
                    if (aluno.TipoUtilizador == InovarTipoUtilizador.Aluno && !estaMatriculado)
                    {
                        return Result.Error<DOUtilizador>("Não está matriculado no ano letivo corrente.");
                    }

                    // A new user gets the current local time as registration date; its ID stays 0
                    // until it is saved, which TipoIgual relies on.
                    utilizadorSige = new DOUtilizador
                    {
                        DataIncricao = DateTime.Now
                    };
                }

                //turmas serão verificadas mais tarde, ao mapear os dados
                var turmasExistentes = new List<DOTurma>();

                // Only a stored user can have classes to compare; for a new user the list stays
                // empty, so GravarTurmasUtilizador adds every incoming class.
                if (utilizadorSige.UtilizadorID > 0)
                    turmasExistentes = utilizadorSige.GetTurmas(idAnoLetivo);
                
                // Refuses to turn a stored student into a non-student; for example, a stored
                // professor receiving a student record passes.
                if (!TipoIgual(utilizadorSige, aluno))
                {
                    return
                        Result.Error<DOUtilizador>(
                            "Tipo do utilizador sige não corresponde ao tipo do utilizador inovar.");
                }


                //Update - Só alterar caso esteja vazio. Ex: Caso sejam dois agregado familiares e num dos agregados tenha dois alunos inscritos com pai e mãe iguais, s
                if (!utilizadorExistia || utilizadorSige.Processo == 0)
                {
                    //dezembro de 2018: caso seja integração de aluno, remove a validação do processo deste import.
                    if (aluno.Processo > 0)
                    {
                        // A zero or negative process in the record leaves the stored process
                        // unchanged.
                        utilizadorSige.Processo = aluno.Processo;
                    }
                    // The type is written only in this branch, so an existing user with a nonzero
                    // process keeps its stored type, within what TipoIgual allows.
                    utilizadorSige.Tipo = tipoUtilizadorSige;
                }

                // A blank Windows user name keeps the stored one.
                if (!string.IsNullOrWhiteSpace(aluno.WindowsUserName))
                {
                    utilizadorSige.WindowsUserName = aluno.WindowsUserName;
                }

                // These fields are overwritten from the record on every sync, without checking for
                // empty values.
                utilizadorSige.ExternalID = aluno.ExternalID;
                utilizadorSige.Estado = UtilizadorEstados.Ativo;
                utilizadorSige.Telemovel = aluno.Telemovel;
                // Only F maps to female. Any other value, including unexpected codes, becomes
                // male.
                utilizadorSige.Sexo = aluno.Sexo == InovarSexo.F ? Sexos.Feminino : Sexos.Masculino;

                // Spaces are removed before truncation. For example, '1234 5678 9ZZ1' has 14
                // characters and becomes '123456789ZZ1', which has 12. An empty value keeps the
                // stored one.
                if (!string.IsNullOrEmpty(aluno.BI))
                {
                    utilizadorSige.BI = aluno.BI.Replace(" ", "");
                    if (utilizadorSige.BI.Length > 12)
                        utilizadorSige.BI = utilizadorSige.BI.Substring(0, 12);
                }
                // Unlike BI, this is overwritten even when empty.
                utilizadorSige.BIArquivo = aluno.BIArquivo;
                // A missing type becomes 0 and is ignored, as is any value not defined in
                // TipoDocumentoIdentificacao; the stored type is then kept.
                var tipoDoc = aluno.TipoBI.GetValueOrDefault(0);
                if (tipoDoc > 0 && Enum.IsDefined(typeof(TipoDocumentoIdentificacao), tipoDoc))
                {
                    utilizadorSige.TipoDocumentoIdentificacao = tipoDoc;
                }
                // EDataValida treats DateTime.MinValue and any year up to 1900 as absent, so the
                // stored date stays.
                if (EDataValida(aluno.BIDataEmissao))
                    utilizadorSige.BIDataEmissao = aluno.BIDataEmissao;
                if (EDataValida(aluno.BIDataValidade))
                    utilizadorSige.BIValidade = aluno.BIDataValidade;

                // The postal code and its extension pass through SafeSubstring with limits of 6
                // and 5.
                utilizadorSige.CodigoPostal = aluno.CodigoPostal.SafeSubstring(6);
                utilizadorSige.CodigoPostalExtencao = aluno.CodigoPostalExtensao.SafeSubstring(5);
                utilizadorSige.CodigoPostalDesignacao = aluno.CodigoPostalLocalidade;

                if (EDataValida(aluno.DataNascimento))
                    utilizadorSige.DataNascimento = aluno.DataNascimento;
                
                // EmailUtilizador always takes the record's own email, whatever the type.
                utilizadorSige.EmailUtilizador = aluno.Email;

                // Tests the type now on the user, not the record's type; for an existing user
                // whose type was not rewritten above, this is the stored type.
                if (utilizadorSige.Tipo == UtilizadorGrupoTipos.Aluno)
                {
                    if (aluno.EncarregadoEducacao != null)
                    {
                        // For students these fields hold the guardian's data. Without a guardian
                        // they keep stored values, except Telemovel, which was already set to the
                        // student's own number above.
                        utilizadorSige.EncEducacao = aluno.EncarregadoEducacao.Nome;
                        utilizadorSige.Email = aluno.EncarregadoEducacao.Email;

                        //No caso de aluno este telemóvel é referente ao EE.
                        utilizadorSige.Telemovel = aluno.EncarregadoEducacao.Telemovel;

                        utilizadorSige.TelCasa = aluno.EncarregadoEducacao.Telefone;
                        utilizadorSige.EENIF = aluno.EncarregadoEducacao.NContribuinte;
                    }
                }
                else
                {
                    // Non-students end up with the same address in Email and EmailUtilizador.
                    utilizadorSige.Email = aluno.Email;
                }

                // Address and locality pass through SafeSubstring with limits of 100 and 50.
                utilizadorSige.Morada = aluno.Morada.SafeSubstring(100);
                utilizadorSige.Localidade = aluno.Localidade.SafeSubstring(50);
                utilizadorSige.Nacionalidade = aluno.Nacionalidade;
                utilizadorSige.Naturalidade = aluno.Naturalidade;
                // The NIF is stored as received, even when it failed the format check used only
                // for lookup.
                utilizadorSige.NContribuinte = aluno.NContribuinte;
                utilizadorSige.Nome = aluno.Nome;
                utilizadorSige.NomeCompleto = aluno.NomeCompleto;
                
                //cria ou alterar o utilizadoranolectivo
                var utilizadorAnoLectivo = DOUtilizadorAnoLectivo.GetByAnoLectivo(utilizadorSige.ID, idAnoLetivo);
                // A missing row is created for idAnoLetivo; its refUtilizador is set only after
                // the user is saved.
                if (utilizadorAnoLectivo == null)
                {
                    utilizadorAnoLectivo = new DOUtilizadorAnoLectivo() { refAnoLectivo = idAnoLetivo };
                }

                if (aluno.TipoUtilizador == InovarTipoUtilizador.Aluno)
                {
                    //só actualiza a situação se tiver alguma e se for mais recente que a situação actual do aluno!
                    if (aluno.SituacaoAluno != null)
                    {
                        // The situation changes only when the row has no date or the stored date's
                        // day is strictly earlier than the record's date; a record with the same
                        // day and no time part keeps the stored situation.
                        if (!utilizadorAnoLectivo.DataSituacao.HasValue || utilizadorAnoLectivo.DataSituacao.Value.Date < aluno.SituacaoAluno.Data)
                        {
                            utilizadorAnoLectivo.Situacao = aluno.SituacaoAluno.Situacao;
                            utilizadorAnoLectivo.DataSituacao = aluno.SituacaoAluno.Data;
                        }
                    }

                    // With the flag off, all exit authorizations on the row stay as they are.
                    if (updateAutorizacaoSaidas)
                    {
                        utilizadorAnoLectivo.AlmocoDom = aluno.AutorizaSaidaAlmocoDom;
                        utilizadorAnoLectivo.AlmocoSeg = aluno.AutorizaSaidaAlmocoSeg;
                        utilizadorAnoLectivo.AlmocoTer = aluno.AutorizaSaidaAlmocoTer;
                        utilizadorAnoLectivo.AlmocoQua = aluno.AutorizaSaidaAlmocoQua;
                        utilizadorAnoLectivo.AlmocoQui = aluno.AutorizaSaidaAlmocoQui;
                        utilizadorAnoLectivo.AlmocoSex = aluno.AutorizaSaidaAlmocoSex;
                        utilizadorAnoLectivo.AlmocoSab = aluno.AutorizaSaidaAlmocoSab;
                        // Lunch access is true if any single day allows leaving; for example, only
                        // Wednesday true gives true.
                        utilizadorAnoLectivo.AcessoAlmoco = aluno.AutorizaSaidaAlmocoDom || aluno.AutorizaSaidaAlmocoSeg
                                                            || aluno.AutorizaSaidaAlmocoTer || aluno.AutorizaSaidaAlmocoQua
                                                            || aluno.AutorizaSaidaAlmocoQui || aluno.AutorizaSaidaAlmocoSex
                                                            || aluno.AutorizaSaidaAlmocoSab;
                        utilizadorAnoLectivo.SaidaAcompanhado = aluno.SaidaAcompanhado;
                        utilizadorAnoLectivo.AcessoFuros = aluno.SaidaFuros;
                        utilizadorAnoLectivo.AcessoIntervalos = aluno.SaidaIntervalos;
                        utilizadorAnoLectivo.AcessoLivre = aluno.SaidaLivre;
                        utilizadorAnoLectivo.AcessoUltimoTempo = aluno.SaidaUltimoTempo;
                    }
                }

                //só alterar se estiver vazio, senão são alterados os dos alunos que o gestor já processou no gestor de refeições
                //e alunos vão perder as marcaçãoes e apoios jà puxar do mês 

                //caso seja aluno só é possível alterar o escalão caso configurado no config de sincronizações
                if (utilizadorAnoLectivo.refEscalao == null || configHelper.Config.Escaloes && aluno.TipoUtilizador == InovarTipoUtilizador.Aluno)
                {
                    // Because && binds tighter than ||, the level is set when the row has none, or
                    // when the Escaloes option is on and the record is a student. In the second
                    // case a null refEscalaoASE clears the stored level, and non-students keep an
                    // existing one.
                    utilizadorAnoLectivo.refEscalao = refEscalaoASE;
                }


                // estabMudou drives both the establishment assignment and the access-rule choice
                // further down.
                bool estabMudou = false;
                DOEstablecimento estab = null;

                // An ID that is not in the cached dictionary is ignored, leaving estab null and
                // the row's establishment untouched.
                if (refEstabelecimento != null)
                {
                    //valida existência estabelecimento
                    if (estabelecimentos.TryGetValue(refEstabelecimento.Value, out estab))
                    {
                        // A non-student whose establishment differs never changes. A student
                        // changes when no class ExternalID was passed, or when the passed one is
                        // among the record's classes. For example, turmaExternalID 'T2' with only
                        // class 'T1' in the record leaves it unchanged.
                        if (utilizadorAnoLectivo.refEstabelecimento == null)
                        {
                            //caso ainda não tivesse nenhum associado à ficha da pessoa mete o do ficheiro
                            estabMudou = true;
                        }
                        else if (aluno.TipoUtilizador == InovarTipoUtilizador.Aluno &&
                            utilizadorAnoLectivo.refEstabelecimento != refEstabelecimento)
                        {
                            //caso seja aluno e o estabelecimento seja diferente do já associado
                            //devemos ver se a turma da linha já tem ou não estabelecimento
                            //caso ainda não haja estabelecimentos devemos associar, pois é a primeira vez que vamos ver a turma
                            //caso já haja estabelecimentos não devemos associar, pois pode ser a segunda ou terceira vez que e vai ver a turma
                            //e associar ao estabelecimento onde a turma não existe dá erro
                            estabMudou = string.IsNullOrWhiteSpace(turmaExternalID) ||
                                aluno.Turmas?.Any(x => x.ExternalID == turmaExternalID) == true;
                        }

                        //uma vez que no ficheiro não havia estaelecimento não deve ser posto na ficha
                        //caso fique a null apareceria obrigado ao estabelecimento ao editar a ficha.
                        if (estabMudou)
                        {
                            utilizadorAnoLectivo.refEstabelecimento = refEstabelecimento;
                        }

                        //caso esteja vazio mete o default do estabelecimento de preferência
                        if (estabMudou || utilizadorSige.refRefeitorio == null)
                        {
                            // estab is not null here because TryGetValue succeeded. Its default
                            // canteen may itself be null, which the general fallback below then
                            // replaces.
                            utilizadorSige.refRefeitorio = estab.refRefeitorioDefault;
                        }
                    }
                }

                //associa regras de acesso em algumas situações
                if (aluno.TipoUtilizador == InovarTipoUtilizador.Aluno)
                {
                    // Students always use school access; only the rule reference varies.
                    utilizadorAnoLectivo.UsaAcessoEscolar = true;
                    // A rule is looked up only when the establishment was found in the cache.
                    long? refRegraAcessoEstab = estab != null ? configHelper.GetRefRegraAcessoEstabelecimento(estab.ID) : null;

                    // On an establishment change, an existing rule is replaced only if the new
                    // establishment has one. Otherwise a rule is filled only when empty,
                    // preferring the establishment's rule over the configured student rule.
                    if (estabMudou)
                    {
                        if (refRegraAcessoEstab != null)
                            utilizadorAnoLectivo.refAcessoRegraEscolar = refRegraAcessoEstab;
                    }
                    else if (utilizadorAnoLectivo.refAcessoRegraEscolar == null)
                    {
                        if (refRegraAcessoEstab != null)
                            utilizadorAnoLectivo.refAcessoRegraEscolar = refRegraAcessoEstab;
                        else if (configHelper.Config.AlunosRegraAcesso != null)
                            utilizadorAnoLectivo.refAcessoRegraEscolar = configHelper.Config.AlunosRegraAcesso;
                    }
                }
                else
                { 
                    //elabore, entrão o perfil e regras de acesso default
                    if (SIGE.Business.Apps.App.Parametros.Acessos.RegraAcessosDefault != null)
                    {
                        // For non-students a configured default rule overwrites any rule already
                        // on the row.
                        utilizadorAnoLectivo.UsaAcessoEscolar = true;
                        utilizadorAnoLectivo.refAcessoRegraEscolar = SIGE.Business.Apps.App.Parametros.Acessos.RegraAcessosDefault.ID;

                        if (aluno.TipoUtilizador != InovarTipoUtilizador.Aluno)
                            utilizadorAnoLectivo.AcessoLivre = true;
                    }

                    // The adult class is assigned only when the user has none.
                    if (SIGE.Business.Apps.App.Parametros.Gerais.ClasseUtilizadorAdultoDefault != null
                      && utilizadorSige.refUtilizadorClasse == null)
                        utilizadorSige.refUtilizadorClasse = SIGE.Business.Apps.App.Parametros.Gerais.ClasseUtilizadorAdultoDefault.ID;
                }

                //caso o utilizador ainda não tenha um refeitorio atribuido vai buscar o default do ESB.
                if (utilizadorSige.refRefeitorio == null)
                {
                    // The general default canteen applies only when neither the establishment nor
                    // the stored user supplied one; any exception here is caught below and
                    // returned as an Error.
                    utilizadorSige.refRefeitorio = SIGE.Business.Apps.App.Parametros.Gerais.RefeitorioDefault.ID;
                }
                // Everything before this scope only changed objects in memory; each early return
                // below leaves without Complete.
                using (TransactionScope transaction = SIGE.Business.Apps.App.DB2.GetTransationScope())
                {
                    // The user is saved first so that its ID exists for the rows that reference
                    // it.
                    var resGravacao = SIGE.Business.Apps.App.DB2.Save(utilizadorSige).ToResult();

                    if (!resGravacao.Ok)
                    {
                        return Result.Error<DOUtilizador>(resGravacao.Message);
                    }

                    // A failing Init aborts the save like any other failed step.
                    var initRes = utilizadorSige.Init();

                    if (!initRes.Ok)
                    {
                        return Result.Error<DOUtilizador>(initRes.Message);
                    }

                    // Set only now, because a new user's ID comes from the save above.
                    utilizadorAnoLectivo.refUtilizador = utilizadorSige.ID;

                    resGravacao = SIGE.Business.Apps.App.DB2.Save(utilizadorAnoLectivo);

                    if (!resGravacao.Ok)
                    {
                        return Result.Error<DOUtilizador>(resGravacao.Message);
                    }

                    //caso seja adulto e tenha o grupo default grava o grupo utilizadores caso ele ainda não o tenha
                    if (utilizadorGrupo != null)
                    {
                        // The group is added only when the user has no groups at all; a user
                        // already in another group gets nothing added.
                        var gruposAtuais = DOUtilizadorGrupos.GetUtilizadorGruposByUtilizadorId(utilizadorSige.ID).ToList();

                        if (gruposAtuais.Count == 0)
                        {
                            DOUtilizadorGrupos utilizadorGrupos = new DOUtilizadorGrupos
                            {
                                refUtilizador = utilizadorSige.ID,
                                refUtilizadorGrupo = utilizadorGrupo.ID
                            };
                            SIGE.Business.Apps.App.DB2.Save(utilizadorGrupos);
                        }
                    }

                    //se for aluno pode ter turmas adiciona à turma
                    if (aluno.TipoUtilizador == InovarTipoUtilizador.Aluno)
                    {
                        // turmasExistentes was read before this save from the user as found, so
                        // the class diff uses the state at the start of this sync.
                        resGravacao = GravarTurmasUtilizador(idAnoLetivo, aluno.Turmas, utilizadorSige, configHelper, turmasExistentes);

                        if (!resGravacao.Ok)
                        {
                            return Result.Error<DOUtilizador>(resGravacao.Message);
                        }

                        // An ID saved here is added to the cache, so a second record for the same
                        // user in this run or a later one does not save it again.
                        if (!string.IsNullOrWhiteSpace(aluno.MyBrivozaID) && !TemBrivozaID(utilizadorSige.UtilizadorID))
                        {
                            // Linked by UtilizadorID, the same key TemBrivozaID checks.
                            DOUtilizadorMyBrivoza uMybrivoza = new DOUtilizadorMyBrivoza()
                            {
                                refUtilizador = utilizadorSige.UtilizadorID,
                                MyBrivozaID = aluno.MyBrivozaID
                            };
                            var resBrivoza = SIGE.Business.Apps.App.DB2.Save(uMybrivoza);
                            if (!resBrivoza.Ok)
                            {
                                return Result.Error<DOUtilizador>(resBrivoza.Message);
                            }
                            // The cache is not null here, because TemBrivozaID loaded it in the
                            // condition above.
                            _brivozaIDs[utilizadorSige.UtilizadorID] = aluno.MyBrivozaID;
                        }
                    }

                    // Runs for every user type, not only students.
                    resGravacao = GravarFiliacao(utilizadorSige, aluno);

                    if (!resGravacao.Ok)
                    {
                        return Result.Error<DOUtilizador>(resGravacao.Message);
                    }

                    // Attached so the caller receives the saved school-year row with the user.
                    utilizadorSige.UtilizadorAnoLetivo = utilizadorAnoLectivo;

                    transaction.Complete();

                    return Result.NewOk(utilizadorSige);
                }
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, becomes the Error message.
                Log.Error(ex);
                return Result.Error<DOUtilizador>(ex.ToString());
            }
        }

        /// <summary>
        /// Reuses the user's first stored filiation or a new one and copies each parent's fields
        /// when that parent is present. It saves only when both parents are given; with one or
        /// neither it returns Ok and nothing is written.
        /// </summary>
        private static Result GravarFiliacao(DOUtilizador utilizadorSige, InovarUtilizador aluno)
        {
            var filiacao = utilizadorSige.UtilizadorFiliacaoUtilizadors.FirstOrDefault() ??
                              new DOUtilizadorFiliacao();

            var pai = aluno.Pai;
            var mae = aluno.Mae;

            if (mae != null)
            {
                // Each field goes through SafeSubstring with the limit shown.
                filiacao.Mae = mae.Nome.SafeSubstring(150);
                filiacao.CodigoPostalMae = mae.CodigoPostal.SafeSubstring(150);
                filiacao.LocalidadeMae = mae.CodigoPostalLocalidade.SafeSubstring(50);
                filiacao.MoradaMae = mae.Morada.SafeSubstring(1000);
                filiacao.NIFMae = mae.NContribuinte.SafeSubstring(10);
                filiacao.TelefoneMae = mae.Telefone.SafeSubstring(50);
                filiacao.TelemovelMae = mae.Telemovel.SafeSubstring(50);
            }

            if (pai != null)
            {
                filiacao.Pai = pai.Nome.SafeSubstring(150);
                filiacao.CodigoPostalPai = pai.CodigoPostal.SafeSubstring(150);
                filiacao.LocalidadePai = pai.CodigoPostalLocalidade.SafeSubstring(50);
                filiacao.MoradaPai = pai.Morada.SafeSubstring(1000);
                filiacao.NIFPai = pai.NContribuinte.SafeSubstring(10);
                filiacao.TelefonePai = pai.Telefone.SafeSubstring(50);
                filiacao.TelemovelPai = pai.Telemovel.SafeSubstring(50);
            }

            if (pai != null && mae != null)
            {
                // Set only in the save path, which is what links a new filiation to the user.
                filiacao.refUtilizador = utilizadorSige.ID;

                var resFiliacao = SIGE.Business.Apps.App.DB2.Save(filiacao);
                // After a successful save, LimparFiliacoesRepetidas is given the kept filiation's
                // ID, so it runs on updates as well as inserts.
                if (resFiliacao.Ok)
                    DOUtilizador.LimparFiliacoesRepetidas(utilizadorSige.ID, filiacao.ID);

                return resFiliacao;
            }
            return Result.NewOk("");
        }

        /// <summary>
        /// Diffs the user's current classes against the incoming ones by ExternalID, soft-deletes
        /// the dropped links and adds the new ones. For example, existing {A, B} and incoming {B,
        /// C} remove A, add C and leave B untouched. A class not in the cache is found or created
        /// as in GravarTurma.
        /// </summary>
        private static Result GravarTurmasUtilizador(long idAnoLetivo, List<InovarTurma> turmas, DOUtilizador utilizador, InovarSyncConfigHelper configHelper, List<DOTurma> existentes)
        {
            List<DOTurma> remover = new List<DOTurma>();
            List<InovarTurma> guardar = new List<InovarTurma>();

            // With no current classes every incoming class is added, and null incoming becomes an
            // empty list.
            if (existentes == null || !existentes.Any())
            {
                guardar = turmas ?? new List<InovarTurma>();
            }
            else if (turmas == null || !turmas.Any())
            {
                // An empty or null incoming list removes all current classes.
                remover = existentes;
            }
            else
            {
                remover = existentes.FindAll(x => !turmas.Any(z => z.ExternalID == x.ExternalID));
                guardar = turmas.FindAll(x => !existentes.Any(z => z.ExternalID == x.ExternalID));
            }

            // Nothing to change returns before any scope is opened.
            if (!remover.Any() && !guardar.Any()) return Result.NewOk("");

            using (TransactionScope ts = SIGE.Business.Apps.App.DB2.GetTransationScope())
            {
                if (remover.Any())
                {
                    // The filter is built from numeric TurmaIDs and touches only this user's links
                    // that are not yet deleted.
                    var queryRemover = $"refUtilizador = {utilizador.UtilizadorID} AND deleted = 0 AND refTurma in ({string.Join(",", remover.Select(x => x.TurmaID).ToList())})";
                    SIGE.Business.Apps.App.DB2.SoftDelete<DOTurmaUtilizador>(queryRemover);
                }

                foreach (InovarTurma turma in guardar)
                {
                    //torna o processamento mais rápido, pois mantem um cache em memória das turmas
                    var turmaSIGE = _turmasHelper.TryGetFromCache(turma.ExternalID);

                    // On a cache miss, the record's establishment goes through the config mapping
                    // and then the establishment cache. An unmapped or unknown establishment fails
                    // the whole call.
                    if (turmaSIGE == null)
                    {
                        DOEstablecimento estab = null;

                        long? idEstab = configHelper.GetIdEstabelecimento(turma.Estabelecimento);

                        if (idEstab != null)
                        {
                            estab = TryGetEstabelecimento(idEstab.Value);
                        }

                        if (estab == null)
                        {
                            return Result.Error("Estabelecimento com o ID misi " + turma.Estabelecimento + " não encontrado.");
                        }

                        // An existing class is searched for this establishment before a new one is
                        // built. A class found here is not added to the cache; only newly saved
                        // classes are.
                        turmaSIGE = _turmasHelper.TryGetTurmaSige(turma, estab.ID);

                        if (turmaSIGE == null)
                        {
                            var rcicl = DOTurmaCiclo.GetCicloFromInovar(turma.Ciclo);
                            if (!rcicl.Ok)
                            {
                                return rcicl.ToResult();
                            }

                            turmaSIGE = new DOTurma();
                            turmaSIGE.refCiclo = rcicl.Value.ID;
                            turmaSIGE.Ano = turma.Ano;

                            // The year row is created on demand from the class year.
                            DOAno ano = DOAno.CreateOrReturn(turma.Ano);
                            turmaSIGE.refAno = ano.ID;
                            turmaSIGE.refAnoLectivo = idAnoLetivo;
                            // The director is matched by professor NIF; when none matches,
                            // refDirectorTurma stays unset.
                            DOUtilizador user = DOUtilizador.GetByTipoAndNIF(UtilizadorGrupoTipos.Professor,
                                turma.DiretorTurma);
                            if (user != null)
                            {
                                turmaSIGE.refDirectorTurma = user.ID;
                            }
                            turmaSIGE.Establecimento = estab;
                            turmaSIGE.ExternalID = turma.ExternalID;
                            turmaSIGE.Nome = turma.Nome;

                            // An unknown regime name is created rather than rejected.
                            var rregime = DORegimeEnsino.GetOrCreateByName(turma.Regime);
                            if (!rregime.Ok)
                            {
                                return Result.Error(rregime.Message);
                            }
                            turmaSIGE.Regime = rregime.Value;

                            var res = SIGE.Business.Apps.App.DB2.Save(turmaSIGE).ToResult();

                            if (!res.Ok)
                            {
                                return res;
                            }

                            // Cached only after a successful save, so later records with the same
                            // ExternalID reuse this class.
                            _turmasHelper.AddToCache(turma.ExternalID, turmaSIGE);
                        }
                    }

                    // Each failing link save returns before Complete, so none of this call's
                    // changes are kept.
                    var res2 = SIGE.Business.Apps.App.DB2.Save(new DOTurmaUtilizador
                    { 
                        Turma = turmaSIGE,
                        Utilizador = utilizador,
                        refAnoLectivo = idAnoLetivo
                    }).ToResult();
                    if (!res2.Ok)
                    {
                        return res2;
                    }
                }

                ts.Complete();

                return Result.NewOk("");
            }
        }

        /// <summary>
        /// Ensures the class exists through the same cache, establishment and creation chain as
        /// GravarTurmasUtilizador. When a user is given, it deletes that user's class links for the
        /// school year and links the user to this class. With a null user, only the class is
        /// ensured.
        /// </summary>
        public static Result GravarTurma(long idAnoLetivo, InovarTurma turma, DOUtilizador utilizador, InovarSyncConfigHelper configHelper)
        {
            using (TransactionScope ts = SIGE.Business.Apps.App.DB2.GetTransationScope())
            {
                //torna o processamento mais rápido, pois mantem um cache em memória das turmas
                var turmaSIGE = _turmasHelper.TryGetFromCache(turma.ExternalID);

                if (turmaSIGE == null)
                {
                    DOEstablecimento estab = null;

                    long? idEstab = configHelper.GetIdEstabelecimento(turma.Estabelecimento);

                    if (idEstab != null)
                    {
                        estab = TryGetEstabelecimento(idEstab.Value);
                    }

                    if (estab == null)
                    {
                        return Result.Error("Estabelecicmento com o ID misi " + turma.Estabelecimento + " não encontrado");
                    }

                    turmaSIGE = _turmasHelper.TryGetTurmaSige(turma, estab.ID);

                    if (turmaSIGE == null)
                    {
                        var rcicl = DOTurmaCiclo.GetCicloFromInovar(turma.Ciclo);
                        if (!rcicl.Ok)
                        {
                            return rcicl.ToResult();
                        }

                        turmaSIGE = new DOTurma();
                        turmaSIGE.refCiclo = rcicl.Value.ID;
                        turmaSIGE.Ano = turma.Ano;

                        DOAno ano = DOAno.CreateOrReturn(turma.Ano);
                        turmaSIGE.refAno = ano.ID;
                        turmaSIGE.refAnoLectivo = idAnoLetivo;
                        DOUtilizador user = DOUtilizador.GetByTipoAndNIF(UtilizadorGrupoTipos.Professor, turma.DiretorTurma);
                        if (user != null)
                        {
                            turmaSIGE.refDirectorTurma = user.ID;
                        }
                        turmaSIGE.Establecimento = estab;
                        turmaSIGE.ExternalID = turma.ExternalID;
                        turmaSIGE.Nome = turma.Nome;

                        var rregime = DORegimeEnsino.GetOrCreateByName(turma.Regime);
                        if (!rregime.Ok)
                        {
                            return Result.Error(rregime.Message);
                        }
                        turmaSIGE.Regime = rregime.Value;

                        var res = SIGE.Business.Apps.App.DB2.Save(turmaSIGE).ToResult();

                        if (!res.Ok)
                        {
                            return res;
                        }

                        _turmasHelper.AddToCache(turma.ExternalID, turmaSIGE);
                    }

                }

                // Deletes every link in the given school year, so afterwards the user is in at
                // most this class for that year.
                if (utilizador != null)
                {
                    //Alterado para despoletar processo apenas deixar turma do ano actual associada
                    utilizador.TurmaUtilizadorUtilizadors
                        .Where(p => p.refAnoLectivo == idAnoLetivo)
                        .ToList()
                        .ForEach(p => SIGE.Business.Apps.App.DB2.Delete(p));

                    // The link is saved only when the user's class list has no class with this ID.
                    if (!utilizador.GetTurmas().Any(p => p.ID == turmaSIGE.ID))
                    {
                        var resTurmaUtilizador = SIGE.Business.Apps.App.DB2.Save(new DOTurmaUtilizador
                        {
                            Turma = turmaSIGE,
                            Utilizador = utilizador,
                            refAnoLectivo = idAnoLetivo
                        }).ToResult();
                        if (!resTurmaUtilizador.Ok)
                        {
                            return resTurmaUtilizador;
                        }
                    }
                }
                ts.Complete();

                return Result.NewOk("");
            }
        }

        /// <summary>
        /// Reconciles one user's stored timetable rows with the record's cells. Each cell is
        /// matched to a stored row with the same day, start and end, by subject or by description.
        /// Matched rows are kept, unmatched cells become new rows, and stored rows left unmatched
        /// are deleted at the end. Room and teacher links of each row are reconciled along the way.
        /// </summary>
        public static Result GravarHorario(InovarHorarioUtilizador horarioUtilizador, DOUtilizador utilizador, bool atividades, bool apoios, SincronizarInovarHorariosHelper helper)
        {
            // A record with no cells returns Ok without deleting any stored rows.
            if (horarioUtilizador == null || horarioUtilizador.CelulaHorario == null || !horarioUtilizador.CelulaHorario.Any())
                return Result.NewOk("");
            
            if (utilizador == null)
            {
                return Result.Error("Utilizador não encontrado");
            }

            using (TransactionScope ts = SIGE.Business.Apps.App.DB2.GetTransationScope())
            {
                //aqui tem que ir o ano lectivo deste horario actualizado pois o da turma pode ser anterior!

                //verifica se existe  ano lectivo e cria-o caso não exista
                var anoLectivo = DOAnoLectivo.GetOrCreateByInicio(horarioUtilizador.AnoLetivo);
                if (!anoLectivo.Ok)
                {
                    return anoLectivo;
                }
                
                //se o utilizador usar horario de turma passa a usar o horario pessoal
                var uAno = DOUtilizadorAnoLectivo.GetByAnoLectivo(utilizador.ID, anoLectivo.Value.ID);

                if (uAno != null)
                {
                    // A null flag counts as true; the user is switched to a personal timetable
                    // through a targeted property update.
                    if (uAno.UsaHorarioTurma == null || uAno.UsaHorarioTurma.Value)
                    {
                        SIGE.Business.Apps.App.DB2.UpdateProperties<DOUtilizadorAnoLectivo>(new { UsaHorarioTurma = false },
                            uAno.ID);
                    }
                }
                
                // Only rows of the requested types are loaded, so only they can be matched or
                // deleted; for example, with atividades false, stored activity rows survive.
                List<long> tiposHorario = new List<long>
                {
                    (long) HorarioTipos.Normal
                };

                if (atividades)
                    tiposHorario.Add((long) HorarioTipos.Atividades);

                if (apoios)
                    tiposHorario.Add((long) HorarioTipos.Apoios);

                // Rows without a day of the week are excluded and never touched.
                var horariosBD =
                    SIGE.Business.Apps.App.DB2.Query<DOHorario>()
                        .Where(@"DiaDaSemana is not null AND refUtilizador =@idUser and 
                                    tblHorario.refAnoLectivo=@idAnoLetivo")
                        .Parameters(new {idUser = utilizador.ID, idAnoLetivo = anoLectivo.Value.ID})
                        .In("Tipo", tiposHorario)
                        .ToList();

                //valida se a disciplina já existe associada ao utilizador, caso nao exista gravamos
                var disciplinasUtilizador =
                    DOUtilizadorDisciplina.GetIDSDisciplinasByUtilizador(utilizador.ID).Select(x => x.Value).ToList();
                // The list of the user's subjects is updated in the loop, so a subject repeated in
                // several cells is linked once.
                foreach (var horario in horarioUtilizador.CelulaHorario)
                {
                    long? idDisciplinaSige = null;

                    // This query is deferred. It is evaluated by FirstOrDefault after earlier
                    // cells removed their matches, so two identical cells match two different
                    // stored rows.
                    var horarioBD = horariosBD.Where(x =>
                    x.DiaDaSemana == horario.Dia &&
                    x.Inicio != null && x.Inicio.Value == horario.HoraInicio &&
                    x.Fim != null && x.Fim == horario.HoraTermo);

                    DOHorario horarioBDEncontrado = null;

                    //caso a celula seja de uma aula, verifica se existe na aluna associada com a mesma disciplina
                    if (horario.Disciplina != null)
                    {
                        // A subject that cannot be resolved fails the whole timetable.
                        var ridDisciplina = helper.TryGetIdDisciplinaSige(horario.Disciplina);
                        if (!ridDisciplina.Ok)
                        {
                            return ridDisciplina;
                        }

                        idDisciplinaSige = ridDisciplina.Value;
                        // A stored row for the same slot but another subject does not match; it
                        // stays in horariosBD and is deleted at the end.
                        horarioBDEncontrado = horarioBD.FirstOrDefault(x => x.refDisciplina == idDisciplinaSige.Value);
                    }
                    else if (!string.IsNullOrWhiteSpace(horario.Descricao))
                    {
                        //compara se existe alguma aula ou apoio
                        horarioBDEncontrado = horarioBD.FirstOrDefault(x => x.Descricao == horario.Descricao);
                    }

                    // A cell with neither subject nor description matches nothing and always
                    // becomes a new row.
                    var linha = new DOHorario();

                    //caso existe apagamos do array, mantendo os que sobram para apagar
                    if (horarioBDEncontrado != null)
                    {
                        horariosBD.Remove(horarioBDEncontrado);
                        // A matched row keeps its type, day and times; only description and
                        // ExternalID are refreshed below.
                        linha = horarioBDEncontrado;
                        //se já existe vamos só confirmar que nao necessita de ser actualizada a linha
                    }
                    else
                    {
                        //senao a criamos
                        linha.refUtilizador = utilizador.ID;
                        linha.refAnoLectivo = anoLectivo.Value.ID;
                        // The type comes from the cell; the row's school year is the timetable's
                        // year, not a class's.
                        linha.Tipo = TipoHorarioInovarParaSige(horario.Tipo);
                        linha.DiaDaSemana = horario.Dia;
                        linha.Fim = horario.HoraTermo;
                        linha.Inicio = horario.HoraInicio;
                        //vai ver se é aula.. assim tem a disciplina associada
                        if (idDisciplinaSige != null)
                        {
                            linha.refDisciplina = idDisciplinaSige.Value;
                        }
                    }

                    //mantem estes dados sempre a actualizar para que estejam preenchidos caso exista horarios antigos sem a descrição
                    if (linha.Descricao != horario.Descricao || linha.ExternalID != horario.ExternalID)
                    {
                        // A matched row is written only when its description or ExternalID
                        // differs, so unchanged rows cause no save.
                        linha.Descricao = horario.Descricao;
                        linha.ExternalID = horario.ExternalID;

                        var horarioGravado = SIGE.Business.Apps.App.DB2.Save(linha);

                        if (!horarioGravado.Ok)
                        {
                            return horarioGravado;
                        }
                    }

                    // The subject link is added once per user, and the in-memory list is updated
                    // so later cells skip it.
                    if (idDisciplinaSige != null && !disciplinasUtilizador.Contains(idDisciplinaSige.Value))
                    {
                        var resDisciplina = SIGE.Business.Apps.App.DB2.Save(new DOUtilizadorDisciplina
                        {
                            refUtilizador = utilizador.ID,
                            refDisciplina = idDisciplinaSige.Value
                        });

                        if (!resDisciplina.Ok)
                        {
                            return resDisciplina;
                        }
                        disciplinasUtilizador.Add(idDisciplinaSige.Value);
                    }

                    // Loaded with this row's ID.
                    var horarioSala = DOHorarioSala.GetHorarioSalaByHorarioId(linha.ID).ToList();


                    // idSala 0 stands for no room in the comparisons below.
                    long idSala = 0;
                    //cria/valida ESB_HorarioSala para o horário
                    if (!string.IsNullOrWhiteSpace(horario.Sala?.Nome))
                    {
                        // A room that cannot be resolved fails the whole call; an Ok result with a
                        // null ID leaves idSala at 0, which is then used as the room reference.
                        var rsala = helper.TryGetIdSalaSige(horario.Sala);
                        if (!rsala.Ok)
                        {
                            return rsala;
                        }

                        var idesala = rsala.Value;
                        if (idesala != null)
                        {
                            idSala = (long) idesala;
                        }
                        // A link to this room is added only when the row does not already have
                        // one.
                        var hs = horarioSala.Find(o => o.refSala == idSala);

                        if (hs == null)
                        {
                            hs = new DOHorarioSala
                            {
                                refHorario = linha.ID,
                                refSala = idSala
                            };

                            var add = SIGE.Business.Apps.App.DB2.Save(hs);

                            if (!add.Ok)
                            {
                                return add;
                            }

                            horarioSala.Add(hs);
                        }
                    }

                    // The link for this cell's room gets its teachers reconciled. Every other link
                    // loses all its teachers and is then deleted. A cell without a room has idSala
                    // 0, so links to named rooms are removed.
                    foreach (var hsinovar in horarioSala)
                    {
                        List<long> usados = new List<long>();

                        // Read per room link, before any teacher is saved or deleted for it.
                        var professoresUsados = DOHorarioSalaProfessor.GetProfessoresHorarioBySala(hsinovar.ID, anoLectivo.Value.ID);
                        if (hsinovar.refSala == idSala)
                        {
                            foreach (var pext in horario.ProfessorExternalID ?? new List<string>())
                            {
                                // Teachers without a local match are skipped, not treated as
                                // errors.
                                var pint = helper.TryGetIdProfessorSige(pext);

                                if (pint == null)
                                    continue;

                                var horProf = professoresUsados.Find(p => p.refProfessor == pint.Value);

                                if (horProf == null)
                                {
                                    var rhp = SIGE.Business.Apps.App.DB2.Save(new DOHorarioSalaProfessor()
                                    {
                                        refProfessor = pint.Value,
                                        refHorarioSala = hsinovar.ID
                                    });
                                    if (!rhp.Ok)
                                    {
                                        return rhp;
                                    }
                                    // Both new and reused teacher links go into usados, so the
                                    // loop below keeps them.
                                    usados.Add(rhp.Value);
                                }
                                else
                                {
                                    usados.Add(horProf.ID);
                                }
                            }
                        }

                        // Teacher links on this room that the cell no longer names are deleted.
                        foreach (var q in professoresUsados)
                        {
                            if (!usados.Contains(q.ID))
                            {
                                SIGE.Business.Apps.App.DB2.Delete(q);
                            }
                        }

                        if (hsinovar.refSala != idSala)
                            SIGE.Business.Apps.App.DB2.Delete(hsinovar);
                    }
                }

                // Rows still in the list matched no cell and are deleted with their dependencies.
                horariosBD.ForEach(x => x.DeleteWithDependencies());

                ts.Complete();

            }

            return Result.NewOk("");
        }

        /// <summary>
        /// Loads the dictionary on first use and returns null for an ID it does not hold.
        /// </summary>
        internal static DOEstablecimento TryGetEstabelecimento(long id)
        {
            CheckLoadEstabelecimentos();

            if (estabelecimentos == null || !estabelecimentos.Any())
                return null;
            else if (estabelecimentos.ContainsKey(id))
                return estabelecimentos[id];
            else
                return null;
        }

        /// <summary>
        /// Reloads only while the dictionary is empty, so a database with no establishments
        /// triggers a reload on every call.
        /// </summary>
        internal static void CheckLoadEstabelecimentos()
        {
            if (estabelecimentos == null || !estabelecimentos.Any())
                LoadEstabelecimentos();
        }

        /// <summary>
        /// Clears before refilling, so it can also serve as a refresh; Dictionary.Add throws on a
        /// repeated ID.
        /// </summary>
        public static void LoadEstabelecimentos()
        {
            estabelecimentos.Clear();
            foreach (var p in DOEstablecimento.GetAll())
            {
                estabelecimentos.Add(p.ID, p);
            }
        }

        /// <summary>
        /// A user not yet saved (ID 0) accepts any type. Otherwise only a stored student receiving
        /// a non-student record is refused.
        /// </summary>
        public static bool TipoIgual(DOUtilizador utilizadorSige, InovarUtilizador inovarUtilizador)
        {
            if (utilizadorSige.ID == 0) return true;

            if (utilizadorSige.Tipo == UtilizadorGrupoTipos.Aluno && inovarUtilizador.TipoUtilizador != InovarTipoUtilizador.Aluno)
                return false;
            return true;
        }

        /// <summary>
        /// Maps each of the five external user types to the local type of the same name.
        /// </summary>
        public static UtilizadorGrupoTipos TipoUtilizadorInovarParaTipoUtilizadorSige(InovarTipoUtilizador tipoInovar)
        {
            switch (tipoInovar)
            {
                case InovarTipoUtilizador.Aluno:
                    return UtilizadorGrupoTipos.Aluno;
                case InovarTipoUtilizador.Professor:
                    return UtilizadorGrupoTipos.Professor;
                case InovarTipoUtilizador.Funcionario:
                    return UtilizadorGrupoTipos.Funcionario;
                case InovarTipoUtilizador.Visitante:
                    return UtilizadorGrupoTipos.Visitante;
                case InovarTipoUtilizador.Outro:
                    return UtilizadorGrupoTipos.Outro;
                default:
                    // Any other value yields the enum cast of -1000 instead of throwing.
                    return (UtilizadorGrupoTipos)(-1000);
            }
        }

        /// <summary>
        /// Inverse of the mapping above; a local type without an external counterpart gives null.
        /// </summary>
        public static InovarTipoUtilizador? TipoUtilizadorSigeParaTipoInovar(UtilizadorGrupoTipos tipoSige)
        {
            switch (tipoSige)
            {
                case UtilizadorGrupoTipos.Outro:
                    return InovarTipoUtilizador.Outro;
                case UtilizadorGrupoTipos.Aluno:
                    return InovarTipoUtilizador.Aluno;
                case UtilizadorGrupoTipos.Funcionario:
                    return InovarTipoUtilizador.Funcionario;
                case UtilizadorGrupoTipos.Professor:
                    return InovarTipoUtilizador.Professor;
                case UtilizadorGrupoTipos.Visitante:
                    return InovarTipoUtilizador.Visitante;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Actividades and Apoios map to their own types; every other value, including unknown
        /// ones, becomes Normal.
        /// </summary>
        public static HorarioTipos TipoHorarioInovarParaSige(InovarTipoHorario tipo)
        {
            if (tipo == InovarTipoHorario.Actividades)
                return HorarioTipos.Atividades;
            else if (tipo == InovarTipoHorario.Apoios)
                return HorarioTipos.Apoios;
            else
                return HorarioTipos.Normal;
        }

        /// <summary>
        /// Used to ignore placeholder dates: DateTime.MinValue (year 1) fails, as does any year up
        /// to 1900.
        /// </summary>
        private static bool EDataValida(DateTime dateTime)
        {
            return dateTime.Year > 1900;
        }

        /// <summary>
        /// Loads the map on first call only and never reloads it; later saves in GravarUtilizador
        /// add to it directly.
        /// </summary>
        private static bool TemBrivozaID(long idUtilizador)
        {
            if (_brivozaIDs == null)
            {
                _brivozaIDs = DOUtilizadorMyBrivoza.GetRefUtilizadorBrivozaIDHash();
            }
            return _brivozaIDs.ContainsKey(idUtilizador);
        }

    }
}
