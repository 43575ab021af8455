/*
 * Writes incoming Aluno and Turma data into SIGE records through App.DB2. GravarUtilizador finds
 * or creates a DOUtilizador, copies the Aluno onto it, saves it, runs Init, makes sure a year link
 * exists and passes the parents to GravarFiliacao. GravarTurma finds or creates a DOTurma,
 * resolves its ciclo, director, estabelecimento and regime, saves it and links a user. Each opens
 * a TransactionScope and calls Complete only after every step returned Ok, so an early return
 * disposes the scope uncompleted and aborts its transaction.
 */
using IntegracoesDeDados.Logica.ISams.DTOs;
using IntegracoesDeDados.Logica.ISams.DTOs.Rest;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using SIGE.Business.Apps;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System.Linq;
using System.Web;

using System.Transactions;
using IntegracoesDeDados.Logica.ISams.Rest;
using SIGE.Business.BusinessObjects;
using Log = MicroIO.Core.Logs.Log;
using IntegracoesDeDados.Logica.ISams.DTOs.Exceptions;

namespace IntegracoesDeDados.Logica.Isams
{
    public class SincronizarISamsService
    {
        public SincronizarISamsService()
        {

        }
        public async void IportarAlunos(int idAnoLectivo, bool importaHorarios)
        {
            
        }

        public async void ImportarFuncionarios()
        {   

        }

        /// <summary>
        /// Returns the first failing Result unchanged, or Result.NewOk with an empty message after
        /// every step succeeded.
        /// </summary>
        private static Result GravarUtilizador(Logica.ISams.DTOs.Aluno aluno, long _idAnoLetivoAtivo, bool importarHorarios)
        {

            using (TransactionScope scope = App.DB2.GetTransationScope())
            {
                // Lookup order is ExternalID, then Processo, then a new DOUtilizador; a user found
                // by Processo gets this ExternalID written below, so later imports find it by
                // ExternalID.
                var utilizadorSige = DOUtilizador.GetByExternalID(aluno.ExternalID) ?? DOUtilizador.GetByProcesso(aluno.Processo) ?? new DOUtilizador();

  
                // Only an existing user, one with a positive ID, gets its year link loaded or
                // prepared here, because a new one has no ID for refUtilizador yet.
                if(utilizadorSige.ID > 0)
                {
                    var userALSIGE = DOUtilizadorAnoLectivo.GetByAnoLectivo(utilizadorSige.ID, _idAnoLetivoAtivo);
                    if (userALSIGE == null)
                    {
                        userALSIGE = new DOUtilizadorAnoLectivo()
                        {
                            refAnoLectivo = _idAnoLetivoAtivo,
                            refUtilizador = utilizadorSige.ID
                        };
                    }

                    utilizadorSige.UtilizadorAnoLetivo = userALSIGE;
                }

                /* Update Utilizador */
                utilizadorSige.Processo = aluno.Processo;
                utilizadorSige.ExternalID = aluno.ExternalID;
                // Estado and Tipo are overwritten on each import, so an existing user is set to
                // Ativo and AlunoMaiorIdade whatever it held before.
                utilizadorSige.Estado = UtilizadorEstados.Ativo;
                utilizadorSige.Telemovel = aluno.Telemovel;
                utilizadorSige.Tipo = UtilizadorGrupoTipos.AlunoMaiorIdade;
                // Only the exact string "F" gives Female; "f", an empty string or null all give
                // Male.
                utilizadorSige.Sexo = aluno.Sexo == "F" ? Sexos.Female : Sexos.Male;
                utilizadorSige.CodigoPostal = aluno.CodigoPostal;
                utilizadorSige.CodigoPostalExtencao = aluno.CodigoPostalExtensao;
                utilizadorSige.CodigoPostalDesignacao = aluno.CodigoPostalLocalidade;
                utilizadorSige.DataNascimento = aluno.DataNascimento;
                utilizadorSige.EmailUtilizador = aluno.Email;
                utilizadorSige.Morada = aluno.Morada;
                utilizadorSige.Nacionalidade = aluno.Nacionalidade;
                utilizadorSige.Naturalidade = aluno.Naturalidade;
                utilizadorSige.NContribuinte = aluno.NContribuinte;
                utilizadorSige.Nome = aluno.Nome;
                utilizadorSige.NomeCompleto = aluno.NomeCompleto;

                var result = App.DB2.Save<DOUtilizador>(utilizadorSige).ToResult();

                if (!result.Ok) return result;

                result = App.DB2.Save<DOUtilizadorAnoLectivo>(utilizadorSige.UtilizadorAnoLetivo);
                if (!result.Ok) return result;

                result = utilizadorSige.Init();
                if (!result.Ok) return result;

                /* Registar o UtilizaodrAnoLetivo se não exister */
                if (DOUtilizadorAnoLectivo.GetByAnoLectivo(utilizadorSige.ID, _idAnoLetivoAtivo) == null)
                {
                    // A new user had no year link built above; now that it is saved, the link is
                    // created with its ID. An existing user's link saved above is found, so this
                    // is skipped.
                    result = App.DB2.Save<DOUtilizadorAnoLectivo>(new DOUtilizadorAnoLectivo()
                    {
                        refAnoLectivo = _idAnoLetivoAtivo,
                        refUtilizador = utilizadorSige.ID
                    }).ToResult();

                    if (!result.Ok) return result;
                }

                // Parents are written inside the same scope, so a failed filiation save also
                // undoes the user writes.
                result = GravarFiliacao(utilizadorSige, aluno);
                if (!result.Ok) return result;

                scope.Complete();
            
            }

            return Result.NewOk("");
        }

        /// <summary>
        /// Reuses the user's first filiation record or starts a new one and overwrites only the
        /// side whose parent is given: with only Mae set, the stored Pai columns keep their old
        /// values.
        /// </summary>
        public static Result GravarFiliacao(DOUtilizador utilizadorSige, Logica.ISams.DTOs.Aluno aluno)
        {
            var filiacaoUser = utilizadorSige.UtilizadorFiliacaoUtilizadors.FirstOrDefault() ?? new DOUtilizadorFiliacao();
            var pai = aluno.Pai;
            var mae = aluno.Mae;

            if(mae != null)
            {
                filiacaoUser.Mae = mae.Nome;
                filiacaoUser.CodigoPostalMae = mae.CodigoPostal;
                filiacaoUser.LocalidadeMae = mae.CodigoPostalLocalidade;
                filiacaoUser.MoradaMae = mae.Morada;
                filiacaoUser.NIFMae = mae.NContribuinte;
                filiacaoUser.TelefoneMae = mae.Telefone;
                filiacaoUser.TelemovelMae = mae.Telemovel;

            }

            if(pai != null)
            {
                filiacaoUser.Pai = pai.Nome;
                filiacaoUser.CodigoPostalPai = pai.CodigoPostal;
                filiacaoUser.LocalidadePai = pai.CodigoPostalLocalidade;
                filiacaoUser.MoradaPai = pai.Morada;
                filiacaoUser.NIFPai = pai.NContribuinte;
                filiacaoUser.TelefonePai = pai.Telefone;
                filiacaoUser.TelemovelPai = pai.Telemovel;
            }

            // The record is saved when either parent is present; with neither, nothing is written
            // and Ok is returned.
            if (pai != null || mae != null)
            {
                // Ties a newly created record to this user; a reused record already came from this
                // user's list.
                filiacaoUser.refUtilizador = utilizadorSige.ID;
                return App.DB2.Save<DOUtilizadorFiliacao>(filiacaoUser);
            }
            else
            {
                return Result.NewOk("");
            }
        }


        /// <summary>
        /// Finds the DOTurma by ExternalID or starts a new one, fills and saves it and, when
        /// utilizador is given, links that user for idAnoLetivo; returns the first failing Result
        /// or Result.NewOk with an empty message.
        /// </summary>
        public static Result GravarTurma(long idAnoLetivo, Logica.ISams.DTOs.Turma turma, DOUtilizador utilizador)
        {
            using (TransactionScope scope = App.DB2.GetTransationScope())
            {
                var turmaSIGE = DOTurma.GetByExternalID(turma.ExternalID) ?? new DOTurma();
                // The same Ciclo text is passed as both arguments; a failure returns before the
                // Turma is saved.
                var ciclo = DOTurmaCiclo.GetOrCreate(turma.Ciclo, turma.Ciclo);
                if (!ciclo.Ok) return ciclo.ToResult();

                turmaSIGE.refCiclo = ciclo.Value.ID;

                turmaSIGE.refAnoLectivo = idAnoLetivo;



                // DiretorTurma is matched as a NIF among Docentes users only; with no match
                // refDirectorTurma keeps its previous value.
                var dt = DOUtilizador.GetByTipoAndNIF(UtilizadorGrupoTipos.Docentes, turma.DiretorTurma);

                if(dt != null)
                {
                    turmaSIGE.refDirectorTurma = dt.ID;
                }

                var estabelecimento = DOEstablecimento.GetByIDMisi(turma.Estabelecimento);
                if(estabelecimento == null)
                {
                    return Result.Error("Estabelecicmento com o ID misi " + turma.Estabelecimento.ToString() + " não econtrado");
                }
                turmaSIGE.Establecimento = estabelecimento;
                
                turmaSIGE.ExternalID = turma.ExternalID;
                turmaSIGE.Nome = turma.Nome;

                // The regime is looked up by name, created through GetOrCreateByName; on failure
                // only its Message is passed on.
                var regime = DORegimeEnsino.GetOrCreateByName(turma.Regime);
                if (!regime.Ok) return Result.Error(regime.Message);
                turmaSIGE.Regime = regime.Value;


                var result = App.DB2.Save<DOTurma>(turmaSIGE).ToResult();
                if (!result.Ok) return result;

                // A null utilizador saves only the Turma; otherwise the link is written only when
                // none of the user's GetTurmas has this ID, so importing the same Turma again adds
                // no duplicate.
                if (utilizador != null && !utilizador.GetTurmas().Any(p => p.ID == turmaSIGE.ID))
                {
                    result = App.DB2.Save<DOTurmaUtilizador>(new DOTurmaUtilizador()
                    {
                        Turma = turmaSIGE,
                        Utilizador = utilizador,
                        refAnoLectivo = idAnoLetivo
                    }).ToResult();

                    if (!result.Ok) return result;
                }

                scope.Complete();
            }

            return Result.NewOk("");
        }

    }
}
