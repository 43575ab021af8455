/*
 * Sends new room access records to an external presence service, one SOAP call per access, and
 * remembers how far it got. The query selects accesses at points with a non-empty code, after the
 * id saved in the config parameter DigitalisUltimoUtilizadoAcessoID or, when none is saved, from
 * the start of the previous day. The user's DOCustomUtilizador row decides the kind of call: a
 * teacher code sends a teacher presence, otherwise a student code sends a student presence.
 * Problems go both to NLog and to the given task execution's log, and the id of the last access
 * reached is saved back for the next run.
 */
namespace IntegracoesDeDados.Logica.Digital

{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IntegracoesDeDados.SIGES;
    using MicroIO.Core.Extensions;
    using Newtonsoft.Json;
    using NLog;
    using SIGE.Business.Apps;
    using SIGE.Business.Data;
    using SIGE.Business.Enums;

    public class PresencasHelpers
    {
        private Logger Log = NLog.LogManager.GetCurrentClassLogger();
        public void EnvioPresencas(DOScheduleTaskExecutions taskExecution)
        {
            // The security header holds the configured token as its single Text entry and is
            // attached to the client below.
            var header = new @string();
            string url = App.Parametros.Integracao.DigitalisEndereco;
            header.Text = new string[]
                              {
                                  App.Parametros.Integracao.DigitalisToken
                              };

            var client = new PresencasService();
            client.Url = url;
            client.tokenSeguranca = header;

            // Returns null when no value is stored, which selects the date-based start below.
            var id = DOConfigParam.GetValue<long>("DigitalisUltimoUtilizadoAcessoID");
            // Ascending id order is needed because the last id reached in the loop is saved as the
            // resume point.
            var query = App.DB2.Query<DOUtilizadorAcesso>()
                        .InnerJoin<DOAcessoPonto>("tblAcessoPonto.AcessoPontoID = tblUtilizadorAcesso.refPontoAcesso")
                        .Where("len(tblAcessoPonto.Codigo) > 0")
                        .OrderBy("UtilizadorAcessoID");

            if (id.HasValue)
                query.Where("UtilizadorAcessoID > @ID ").Parameters(new { ID = id.Value });
            else
                query.Where("Data > @Data ").Parameters(new { Data = DateTime.Now.Date.AddDays(-1) });

            var acessos = query.ToList();

            // Stays 0 when no access reaches the end of the loop body, and then nothing is saved.
            var lastUserAccessId = 0L;
            
            foreach (var acesso in acessos)
            {
                // Accesses without a user are skipped and do not move the resume point.
                if (!acesso.refUtilizador.HasValue)
                {
                    continue;
                }

                var customUtilizador = DOCustomUtilizador.GetByUtilizadorID(acesso.refUtilizador.Value);
                if (customUtilizador == null)
                {
                    Log.Warn("Utilizador sem informação na DOCustomUtilizador: " + acesso.UtilizadorAcessoID);
                    continue;
                }

                // The access point row supplies the room code; the join already required a
                // non-empty code, but it may still fail to parse as a number.
                var acessoPonto = App.DB2.FindByKey<DOAcessoPonto>(acesso.refPontoAcesso);
                // A teacher code takes precedence: a user with both a teacher and a student code
                // is sent only as a teacher.
                if (! string.IsNullOrEmpty(customUtilizador.CodigoDocente))
                {
                    // Both the teacher and room codes must parse as long; otherwise the access is
                    // logged as an error and skipped.
                    if (!long.TryParse(customUtilizador.CodigoDocente, out var codigoFuncionario) || !long.TryParse(acessoPonto.Codigo, out var codigoSala))
                    {
                        Log.Warn("Código de docente ou de sala não numérico no acesso " + acesso.UtilizadorAcessoID);
                        taskExecution.NewLog($"Código não numérico no registo de {customUtilizador.CodigoDocente} de {acesso.Data} na sala {acessoPonto.Codigo}", "Acesso de docente", ScheduleLogTipo.Erro);
                        continue;
                    }

                    // Each Specified flag is set to true because the SOAP serializer leaves out
                    // value-type fields whose Specified flag is false. A null access date becomes
                    // DateTime.MinValue.
                    var record = new executaInserirPresencaDocente()
                                     {
                                         codigoFuncionario = codigoFuncionario,
                                         codigoFuncionarioSpecified = true,
                                         codigoSala = codigoSala,
                                         codigoSalaSpecified = true,
                                         dataHoraPresenca = acesso.Data.GetValueOrDefault(),
                                         dataHoraPresencaSpecified = true
                                     };

                    Log.Debug("Enviar acesso de Docente " + acesso.UtilizadorAcessoID + " > " + JsonConvert.SerializeObject(record));
                    try
                    {
                        var response = client.executaInserirPresencaDocente(record);

                        // A false return is logged and skipped, and the loop goes on with the next
                        // access.
                        if (!response.@return)
                        {
                            Log.Warn("Erro ao enviar o acesso " + acesso.UtilizadorAcessoID);
                            taskExecution.NewLog($"Erro ao enviar registo de {record.codigoFuncionario} de {record.dataHoraPresenca} na sala {record.codigoSala}", "Acesso de docente", ScheduleLogTipo.Erro);
                            continue;
                        }
                        else
                        {
                            Log.Debug("Sucesso no enviar do o acesso " + acesso.UtilizadorAcessoID);
                        }
                    }
                    catch (Exception ex)
                    {
                        taskExecution.NewLog(ex.Message, "Acesso de docente", ScheduleLogTipo.Incompleto);
                        Log.Warn(ex.Message);
                        Log.Error(ex);
                        // An exception ends the whole run and is logged as incomplete; since the
                        // resume point was not moved past this access, the next run picks it up
                        // again.
                        break;
                    }
                }
                else if (!string.IsNullOrEmpty(customUtilizador.CodigoAluno))
                {
                    // A null course code is parsed as 0 instead of being rejected, while an empty
                    // one still fails to parse.
                    if (!long.TryParse(customUtilizador.CodigoCurso ?? "0", out var codigoCurso) || !long.TryParse(customUtilizador.CodigoAluno, out var codigoAluno) || !long.TryParse(acessoPonto.Codigo, out var codigoSala))
                    {
                        Log.Warn("Código de aluno, de curso ou de sala não numérico no acesso " + acesso.UtilizadorAcessoID);
                        taskExecution.NewLog($"Código não numérico no registo de {customUtilizador.CodigoAluno} de {acesso.Data} na sala {acessoPonto.Codigo}", "Acesso de aluno", ScheduleLogTipo.Erro);
                        continue;
                    }

                    // Follows the same Specified rule as the teacher record, with the course and
                    // student codes in place of the teacher code.
                    var record = new executaInserirPresenca()
                                     {
                                         codigoCurso = codigoCurso,
                                         codigoCursoSpecified = true,
                                         codigoAluno = codigoAluno,
                                         codigoAlunoSpecified = true,
                                         codigoSala = codigoSala,
                                         codigoSalaSpecified = true,
                                         dataHoraPresenca = acesso.Data.GetValueOrDefault(),
                                         dataHoraPresencaSpecified = true
                                     };

                    Log.Debug("Enviar de aluno " + acesso.UtilizadorAcessoID + " > " + JsonConvert.SerializeObject(record));
                    try
                    {
                        var response = client.executaInserirPresenca(record);
                        if (!response.@return)
                        {
                            taskExecution.NewLog($"Erro ao enviar registo de {record.codigoAluno} de {record.dataHoraPresenca} na sala {record.codigoSala}", "Acesso de aluno", ScheduleLogTipo.Erro);
                            Log.Warn("Erro ao enviar o acesso " + acesso.UtilizadorAcessoID);
                            continue;
                        }
                        else
                        {
                            Log.Debug("Sucesso no enviar do o acesso " + acesso.UtilizadorAcessoID);
                        }
                    }
                    catch (Exception ex)
                    {
                        taskExecution.NewLog(ex.Message, "Acesso de aluno", ScheduleLogTipo.Incompleto);
                        Log.Warn(ex.Message);
                        Log.Error(ex);
                        // As with teachers, an exception stops the run and leaves this access for
                        // the next one.
                        break;
                    }
                }

                // Reached after a successful send and also when the user has neither a teacher nor
                // a student code, so such accesses move the resume point without being sent.
                lastUserAccessId = acesso.UtilizadorAcessoID;
            }

            // Nothing is written when no access reached the end of the loop, so the stored value,
            // or the date fallback, applies again on the next run.
            if (lastUserAccessId > 0)
                DOConfigParam.SaveParam("DigitalisUltimoUtilizadoAcessoID", lastUserAccessId.ToString());
        }

    }
}
