/*
 * Pulls students, then teachers and researchers, then staff from a card web service and upserts
 * each person locally as a user with a profile record, a school-year link, a group and a card. It
 * also stores a resized photo for each person. ImportarUtilizadores caches the school year,
 * establishment, canteen, tier and group list in fields and opens a task-execution log. The three
 * import methods and GravarUtilizador read that state, so they depend on ImportarUtilizadores
 * running first. Ferias and RegistoPonto are separate lookups that only build a client and
 * deserialize the reply.
 */
using IntegracoesDeDados.Logica.IntegracaoSincronizacao;
using IntegracoesDeDados.Logica.NorlaRio.DTOs;
using IntegracoesDeDados.NorlaRio;
using MicroIO.Core.Extensions;
using MicroIO.Core.Types;
using MicroIO.Core.Utils;
using NLog;
using SIGE.Business.Data;
using SIGE.Business.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace IntegracoesDeDados.Logica.NorlaRio
{
    public class NorlaRioService
    {
        /// <summary>
        /// Each message goes to NLog and, through LogMessage or Error, also to the task-execution
        /// log.
        /// </summary>
        NLog.Logger Log = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Group cache loaded once per run. GravarUtilizador appends any group it creates, so later
        /// people in the same run reuse that group instead of saving another one with the same
        /// name.
        /// </summary>
        List<DOUtilizadorGrupo> UtilizadorGrupos;
        private long AnoLetivoID;
        private long EstabelecimentoID;
        private long RefeitorioID;
        private long EscalaoID;
        /// <summary>
        /// Opened by ImportarUtilizadores, and every LogMessage and Error call during the run
        /// writes to it.
        /// </summary>
        private DOScheduleTaskExecutions _tarefaSincronizacao;
        /// <summary>
        /// Builds a new client with a fixed endpoint and network credentials on every call. The
        /// import run shares one instance across its three steps, so settings changed on it, such
        /// as Timeout, carry over from one step to the next.
        /// </summary>
        private CartaoIMS_WS InitService()
        {
            var service = new CartaoIMS_WS();
            service.Url = "https://servicos.example/cartao/Servico.asmx";
            service.Credentials = new NetworkCredential("USERNAME", "PASSWORD");

            return service;
        }



        /// <summary>
        /// Runs students, then teachers and researchers, then staff, in that order. Each step
        /// catches its own errors, so a failure in one still lets the next run; the message reports
        /// the count each reached, and the result is an error when any step failed.
        /// </summary>
        public Result ImportarUtilizadores()
        {
            var service = InitService();

            // These values must be loaded before any import step, because GravarUtilizador stamps
            // them onto every saved user, card and school-year link.
            AnoLetivoID = DOAnoLectivo.GetIDAnoLectivoActivo();
            UtilizadorGrupos = DOUtilizadorGrupo.GetGruposActivos().ToList();
            EstabelecimentoID = DOEstablecimento.GetAtual().ID;
            RefeitorioID = DORefeitorio.GetFirstID();
            EscalaoID = SIGE.Business.Apps.App.Parametros.Gerais.GestorUserEscalaoDefault.ID;

            _tarefaSincronizacao = IntegracaoSincronizacaoHelper.BeginTaskExecutions("ImportarUtilizadoresNorlaRio", false);
            LogMessage(_tarefaSincronizacao, "A iniciar importação de alunos");

            var resultAlunos = ImportarAlunos(service);
            var resultDocentes = ImportarDocentesInvertigadores(service);
            var resultColaboradores = ImportarColaboradores(service);

            // For example, 120 students, a teacher step that failed at once and 35 staff produce
            // "Alunos: 120 | Docentes: 0 | Colaboradores: 35", returned as an error.
            string mensagem = $"Alunos: {resultAlunos.Value} | Docentes: {resultDocentes.Value} | Colaboradores: {resultColaboradores.Value}";
            if (!resultAlunos.Ok || !resultDocentes.Ok || !resultColaboradores.Ok)
                return Result.Error(mensagem);
            return Result.NewOk(mensagem);
        }


        /// <summary>
        /// Fetches the whole student listing in one call, then saves each student in turn. Any
        /// exception ends the loop and is returned as an error that still carries the count reached
        /// so far.
        /// </summary>
        private Result<int> ImportarAlunos(CartaoIMS_WS service)
        {
            var total = 0;
            try
            {
                // This is 180000 ms, or three minutes. It stays on the shared client, so the
                // teacher and staff listing calls later in the run use it too.
                service.Timeout = 180000;
                var response = service.Listagem_dados_alunos_geral();

                Alunos result = XmlToObject<Alunos>(response);
                LogMessage(_tarefaSincronizacao, $"{result.Lista.Count} alunos para processar");

                foreach (var alunoIMS in result.Lista)
                {
                    var utilizadorNova = new UtilizadorNova()
                    {
                        IdIndividuo = alunoIMS.IdIndividuo,
                        NomeCompleto = alunoIMS.NomeCompleto,
                        NumeroProcesso = alunoIMS.NumeroAluno,
                        NContribuinte = alunoIMS.NContribuinte,
                        UserName = alunoIMS.UserName,
                        Email = alunoIMS.Email,
                        Telemovel = alunoIMS.Telemovel,
                        NumeroCartao = alunoIMS.CDAluno,
                        Validade = alunoIMS.Validade,
                        Morada = alunoIMS.Morada,
                        CodigoPostal = alunoIMS.CodigoPostal,
                        CodigoPostalExtensao = alunoIMS.CodigoPostalExtensao,
                        CodigoPostalLocalidade = alunoIMS.CodigoPostalLocalidade,
                        Curso = alunoIMS.NomeCursoEN,
                        Grupo = "Alunos"
                    };

                    // GravarUtilizador returns Ok whenever it returns at all. A failure inside it,
                    // such as a non-numeric student number, throws and ends the whole student step
                    // through the outer catch.
                    var resultUser = GravarUtilizador(UtilizadorGrupoTipos.Alunos, NorlaRioCartaoPerfil.Alunos, utilizadorNova);

                    var utilizador = resultUser.Value;
                    if (alunoIMS.TemFotografia == "S")
                    {
                        // Makes one extra service call per student who has a photo.
                        var responseFoto = service.Listagem_dados_fotografias_alunos_geral(alunoIMS.IdIndividuo);
                        if (responseFoto != null)
                        {
                            AlunoFotografias resultFoto = XmlToObject<AlunoFotografias>(responseFoto);

                            // Only the first row is used. An empty row list throws here, and the
                            // outer catch turns that into the end of the whole student step.
                            var fotoAux = resultFoto.Lista[0].Fotografia;
                            byte[] bytes = Convert.FromBase64String(fotoAux);
                            Image foto;

                            // The stream stays open while GravarFotografia runs, because a GDI+
                            // Image loaded with FromStream needs its stream for as long as the
                            // image is in use.
                            using (var ms = new System.IO.MemoryStream(bytes))
                            {
                                foto = Image.FromStream(ms);
                                GravarFotografia(utilizador, foto);
                            }
                        }
                    }

                    // criar conta no Paper Cut
                    if (utilizador.GetUtilizadorContaPaperCut() == null)
                        utilizador.CriarContaPaperCut();

                    // Counts a student only after the user and photo are saved, so the count
                    // matches the students fully processed.
                    total++;
                    LogMessage(_tarefaSincronizacao, $"{alunoIMS.IdIndividuo} - {alunoIMS.NomeCompleto}");
                }

                return Result.NewOk(total);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                Error(_tarefaSincronizacao, ex.Message);
                // Returns the partial count together with the error, which lets
                // ImportarUtilizadores report how far this step got.
                return Result.Error(total, ex.Message);
            }
        }

        /// <summary>
        /// Imports teachers and researchers from one listing. The Tipo value "S" selects the
        /// teacher group and profile, and any other value selects the researcher ones.
        /// </summary>
        private Result<int> ImportarDocentesInvertigadores(CartaoIMS_WS service)
        {
            var total = 0;
            try
            {
                LogMessage(_tarefaSincronizacao, "A iniciar importação de Docentes e Invertigadores");
                // No timeout is set here, so this call uses the three-minute value left on the
                // shared client by ImportarAlunos.
                var result = service.Listagem_dados_Pessoais_Fotografia_Docentes();

                Docentes docentes = XmlToObject<Docentes>(result);

                foreach (var docenteIMS in docentes.Lista)
                {
                    var utilizadorNova = new UtilizadorNova()
                    {
                        IdIndividuo = docenteIMS.IdIndividuo,
                        UserName = docenteIMS.UserName,
                        NomeCompleto = docenteIMS.Nome,
                        NumeroProcesso = docenteIMS.CDFUNCIONARIO.ToString(),
                        NContribuinte = docenteIMS.NContribuinte,
                        Email = docenteIMS.Email,
                        Telemovel = docenteIMS.Telemovel,
                        NumeroCartao = docenteIMS.IdIndividuo,
                        Morada = docenteIMS.Morada,
                        CodigoPostal = docenteIMS.CodigoPostal,
                        CodigoPostalExtensao = docenteIMS.CodigoPostalExtensao,
                        CodigoPostalLocalidade = docenteIMS.CodigoPostalLocalidade,
                        Cargo = docenteIMS.DescricaoEN,
                        Grupo = docenteIMS.Tipo == "S" ? "Docentes" : "Invertigadores"
                    };

                    // Because the card lookup in GravarUtilizador filters by profile, a person
                    // whose Tipo changes gets a second card instead of an update to the first.
                    var perfil = docenteIMS.Tipo == "S" ? NorlaRioCartaoPerfil.Docentes : NorlaRioCartaoPerfil.Investigadores;
                    var resultUser = GravarUtilizador(UtilizadorGrupoTipos.Docentes, perfil, utilizadorNova);
                    var utilizador = resultUser.Value;

                    // Copiar a Foto para o utilizador
                    if (!string.IsNullOrEmpty(docenteIMS.LinkFotografia))
                    {
                        using (WebClient webcl = new WebClient())
                        {
                            // A failed download or image decode is logged and skips to the next
                            // person. The user is already saved, but they are not counted and
                            // their progress line is not logged.
                            try
                            {
                                var data = webcl.DownloadData(docenteIMS.LinkFotografia);
                                Image foto;
                                using (MemoryStream mem = new MemoryStream(data))
                                {
                                    foto = Image.FromStream(mem);
                                    GravarFotografia(utilizador, foto);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex);
                                continue;
                            }

                        }
                    }

                    // Counts only people whose photo was absent or saved without error.
                    total++;
                    LogMessage(_tarefaSincronizacao, $"{docenteIMS.IdIndividuo} - {docenteIMS.NomeCompleto}");
                }


                return Result.NewOk(total);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                Error(_tarefaSincronizacao, ex.Message);
                return Result.Error(total, ex.Message);
            }
        }

        /// <summary>
        /// Imports staff with the same steps as teachers, under one fixed group and profile.
        /// </summary>
        private Result<int> ImportarColaboradores(CartaoIMS_WS service)
        {
            var total = 0;
            try
            {
                LogMessage(_tarefaSincronizacao, "A iniciar importação de Colaboradores");
                var result = service.Listagem_dados_colaboradores();

                Colaboradores colaboradores = XmlToObject<Colaboradores>(result);

                foreach (var colabIMS in colaboradores.Lista)
                {
                    var utilizadorNova = new UtilizadorNova()
                    {
                        IdIndividuo = colabIMS.IdIndividuo,
                        UserName = colabIMS.UserName,
                        NomeCompleto = colabIMS.Nome,
                        NumeroProcesso = colabIMS.CDFUNCIONARIO.ToString(),
                        NContribuinte = colabIMS.NContribuinte,
                        Email = colabIMS.Email,
                        Telemovel = colabIMS.Telemovel,
                        NumeroCartao = colabIMS.IdIndividuo,
                        Morada = colabIMS.Morada,
                        CodigoPostal = colabIMS.CodigoPostal,
                        CodigoPostalExtensao = colabIMS.CodigoPostalExtensao,
                        CodigoPostalLocalidade = colabIMS.CodigoPostalLocalidade,
                        Cargo = colabIMS.Cargo,
                        Grupo = "Colaboradores"
                    };

                    var resultUser = GravarUtilizador(UtilizadorGrupoTipos.Colaboradores, NorlaRioCartaoPerfil.Colaborador, utilizadorNova);
                    var utilizador = resultUser.Value;

                    // copiar a Foto para o utilizador
                    if (!string.IsNullOrEmpty(colabIMS.LinkFotografia))
                    {
                        // Unlike the teacher step, a photo failure here is only logged, so the
                        // person is still counted and logged below.
                        try
                        {
                            using (WebClient webcl = new WebClient())
                            {
                                var data = webcl.DownloadData(colabIMS.LinkFotografia);
                                Image foto;
                                using (MemoryStream mem = new MemoryStream(data))
                                {
                                    foto = Image.FromStream(mem);
                                    GravarFotografia(utilizador, foto);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }

                    total++;
                    LogMessage(_tarefaSincronizacao, $"{colabIMS.IdIndividuo} - {colabIMS.Nome}");
                }


                return Result.NewOk(total);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                Error(_tarefaSincronizacao, ex.Message);
                return Result.Error(total, ex.Message);
            }
        }


        /// <summary>
        /// Upserts one person, keyed by IdIndividuo stored as ExternalID, then ensures a profile
        /// record, a current school-year link, group membership and an active card exist for them.
        /// The user is saved first, because every record after it references utilizador.ID.
        /// </summary>
        private Result<DOUtilizador> GravarUtilizador(UtilizadorGrupoTipos tipo, NorlaRioCartaoPerfil perfil, UtilizadorNova utilizadorNova)
        {
            var utilizador = DOUtilizador.GetByExternalID(utilizadorNova.IdIndividuo.ToString());
            if (utilizador == null)
            {
                // Only new users get the active state, type and sign-up date. An existing user
                // keeps these values and has only the fields below overwritten.
                utilizador = new DOUtilizador()
                {
                    Estado = UtilizadorEstados.Ativo,
                    Tipo = tipo,
                    DataIncricao = DateTime.Now
                };
            }

            // Drops control characters before trimming, even ones that are also whitespace. For
            // example, "Ana\tSilva " becomes "AnaSilva", because the tab is removed rather than
            // kept as a space. A null name makes this line throw.
            var nome = new string(utilizadorNova.NomeCompleto.Where(c => !char.IsControl(c) && (char.IsLetterOrDigit(c) || char.IsPunctuation(c) || char.IsSeparator(c) || char.IsSymbol(c) || char.IsWhiteSpace(c))).ToArray()).Trim();
            // The same cleaned name is passed through SafeSubstring with 100 for Nome and 200 for
            // NomeCompleto.
            utilizador.Nome = nome.SafeSubstring(100);
            utilizador.NomeCompleto = nome.SafeSubstring(200);
            // An empty number leaves the previous Processo in place. A non-numeric value makes
            // long.Parse throw, which ends the caller's whole import step.
            if (!string.IsNullOrEmpty(utilizadorNova.NumeroProcesso))
                utilizador.Processo = long.Parse(utilizadorNova.NumeroProcesso);
            utilizador.EmailUtilizador = utilizadorNova.Email;
            utilizador.Telemovel = utilizadorNova.Telemovel;
            // A tax number that fails validation is not written, so a stored valid value survives
            // a bad update.
            if (Validation.ValidateNIF(utilizadorNova.NContribuinte))
                utilizador.NContribuinte = utilizadorNova.NContribuinte;
            utilizador.Morada = utilizadorNova.Morada.SafeSubstring(100);
            utilizador.CodigoPostal = utilizadorNova.CodigoPostal;
            utilizador.CodigoPostalExtencao = utilizadorNova.CodigoPostalExtensao;
            utilizador.CodigoPostalDesignacao = utilizadorNova.CodigoPostalLocalidade;
            utilizador.WindowsUserName = utilizadorNova.UserName;
            // ExternalID is the key that GetByExternalID matches on the next run, which keeps
            // repeated imports updating the same user.
            utilizador.ExternalID = utilizadorNova.IdIndividuo.ToString();
            utilizador.Codigo = utilizadorNova.IdIndividuo.ToString();
            utilizador.refRefeitorio = RefeitorioID;
            var result = SIGE.Business.Apps.App.DB2.Save(utilizador);

            utilizador.Init();

            // Each user has one profile record. Students get Curso written and everyone else gets
            // Cargo, while the other field keeps whatever it held before.
            var custom = DOCustomUtilizador.GetByUtilizadorID(utilizador.ID);
            if (custom == null)
            {
                custom = new DOCustomUtilizador();
                custom.refUtilizador = utilizador.ID;
            }

            if (tipo == UtilizadorGrupoTipos.Alunos)
                custom.Curso = utilizadorNova.Curso;
            else
                custom.Cargo = utilizadorNova.Cargo;

            var resultCustom = SIGE.Business.Apps.App.DB2.Save(custom);

            // Grava AnoLectivo do utilizador
            var anoLetivoResult = DOUtilizadorAnoLectivo.GetByAnoLectivo(utilizador.ID, AnoLetivoID);
            if (anoLetivoResult == null)
            {
                var anoLetivo = new DOUtilizadorAnoLectivo()
                {
                    refAnoLectivo = AnoLetivoID,
                    refUtilizador = utilizador.ID,
                    refEstabelecimento = EstabelecimentoID,
                    refEscalao = EscalaoID
                };

                var resultAnoLetivo = SIGE.Business.Apps.App.DB2.Save(anoLetivo);
            }



            // Looks the group up by exact name in the cached list, so "Docentes" and "docentes"
            // would count as two different groups.
            if (!string.IsNullOrEmpty(utilizadorNova.Grupo))
            {
                var grupo = UtilizadorGrupos.Find(o => o.Nome == utilizadorNova.Grupo);
                if (grupo == null)
                {
                    grupo = new DOUtilizadorGrupo()
                    {
                        Nome = utilizadorNova.Grupo,
                        Tipo = tipo,
                        Ativo = true
                    };
                    var resultGrupo = SIGE.Business.Apps.App.DB2.Save(grupo);
                    UtilizadorGrupos.Add(grupo);
                }

                var gruposUtilizadorActivos = DOUtilizadorGrupos.GetUtilizadorGruposByUtilizadorId(utilizador.ID).ToList();
                // The user joins this group only when they belong to no group at all. Someone
                // already in another group, for example a student now listed as staff, keeps their
                // old membership.
                if (gruposUtilizadorActivos.Count == 0)
                {
                    var utilizadorGrupo = new DOUtilizadorGrupos()
                    {
                        refUtilizador = utilizador.ID,
                        refUtilizadorGrupo = grupo.ID
                    };
                    var resultUserGrupo = SIGE.Business.Apps.App.DB2.Save(utilizadorGrupo);
                }

            }

            // Looks for an active card (Estado = 0) of this exact profile. Creation sets the
            // validity but not the cargo, and the update path refreshes both along with the number
            // and establishment, while leaving the card state and profile as they are.
            var cartao = SIGE.Business.Apps.App.DB2.Query<DOCartao>().Where("refUtilizador = @UtilizadorID AND NorlaRioPerfil = @Perfil AND Estado = 0").Parameters(new { UtilizadorID = utilizador.ID, Perfil = (int)perfil }).FirstOrDefault();
            if (cartao == null)
            {
                var resultCartao = SIGE.Business.Apps.App.DB2.Save(new DOCartao()
                {
                    CardNumber = utilizadorNova.NumeroCartao,
                    Estado = CartaoEstados.Ativo,
                    Tipo = CartaoTipos.Identificacao,
                    refUtilizador = utilizador.ID,
                    ValidadeActiva = false,
                    refEstablecimento = EstabelecimentoID,
                    NorlaRioPerfil = (int)perfil,
                    NorlaRioEstado = (int)NorlaRioEstadoTipos.Ativo,
                    NorlaRioValidade = utilizadorNova.Validade,
                    CardHash = "",
                    CardSign = ""
                });
            }
            else
            {
                cartao.CardNumber = utilizadorNova.NumeroCartao;
                cartao.refEstablecimento = EstabelecimentoID;
                cartao.ValidadeActiva = false;
                cartao.NorlaRioValidade = utilizadorNova.Validade;
                cartao.NorlaRioCargo = utilizadorNova.Cargo;
                SIGE.Business.Apps.App.DB2.Save(cartao);
            }

            // The save results above are not checked, so this always reports success with the
            // user.
            return Result.NewOk(utilizador);
        }

        /// <summary>
        /// Stores the photo on the user's image record, creating and linking one if needed. Returns
        /// whether the final save succeeded.
        /// </summary>
        private bool GravarFotografia(DOUtilizador utilizador, Image fotografia)
        {
            var result = false;

            DOImagem imagem;

            // resize da image
            Image img = fotografia;
            // Shrinks only images wider than 300 px and keeps the aspect ratio. For example,
            // 600x800 becomes 300x400, and 450x301 gives 200.67, cut to 200. Narrower images are
            // stored unchanged.
            if (fotografia.Width > 300)
            {
                var newWidth = 300.0;
                var newHeight = fotografia.Height / (double)fotografia.Width * newWidth;
                img = new Bitmap(fotografia, new Size((int)newWidth, (int)newHeight));
            }


            // A new image must be saved first to get its ID, and then the user is saved again to
            // point at it.
            if (utilizador.refImagem == null)
            {
                imagem = new DOImagem()
                {
                    Nome = utilizador.ExternalID,
                    Foto = img,
                    Tipo = ImagemTipos.Utilizador
                };
                var resultImagem = SIGE.Business.Apps.App.DB2.Save(imagem);

                if (resultImagem.Ok == false)
                    return false;

                utilizador.refImagem = imagem.ID;
                var resultUser = SIGE.Business.Apps.App.DB2.Save(utilizador);
                result = resultUser.Ok;
            }
            else
            {
                // Reuses the existing image record and replaces only its picture, so the record's
                // name and type stay as they were first saved.
                imagem = utilizador.Imagem;
                imagem.Foto = img;
                var resultImagem = SIGE.Business.Apps.App.DB2.Save(imagem);

                result = resultImagem.Ok;
            }

            return result;
        }
        /// <summary>
        /// Builds a new serializer on each call and reads straight from the XML node. The root
        /// element must match the target type's XmlRoot, such as NewDataSet, or deserialization
        /// throws InvalidOperationException.
        /// </summary>
        private static T XmlToObject<T>(XmlElement xml)
        {
            var serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(new XmlNodeReader(xml));
        }

        /// <summary>
        /// Writes the message to the task-execution log and to NLog at Debug level.
        /// </summary>
        private void LogMessage(DOScheduleTaskExecutions taskExecution, string mensagem)
        {
            IntegracaoSincronizacaoHelper.SaveScheduleLog(taskExecution, mensagem);
            Log.Debug(mensagem);

        }

        /// <summary>
        /// Same as LogMessage, but stored with the error log type and written to NLog at Error
        /// level.
        /// </summary>
        private void Error(DOScheduleTaskExecutions taskExecution, string mensagem)
        {
            IntegracaoSincronizacaoHelper.SaveScheduleLog(taskExecution, mensagem, ScheduleLogTipo.Erro);
            Log.Error(mensagem);
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the text and returns 64 uppercase hex characters.
        /// </summary>
        private static string ComputeSha256Hash(string rawData)
        {
            // Create a SHA256   
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // ComputeHash - returns byte array  
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));

                // Convert byte array to a string   
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // "X2" gives two uppercase, zero-padded digits per byte, so a byte of 10
                    // becomes "0A".
                    builder.Append(bytes[i].ToString("X2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Builds its own client and does not depend on the import state. Service or
        /// deserialization errors propagate to the caller instead of coming back as a Result error.
        /// </summary>
        public Result<Ferias> Ferias(string username)
        {
            var service = InitService();
            var response = service.Listagem_Ferias_Pessoas_Username(username);
            Ferias ferias = XmlToObject<Ferias>(response);

            return Result.NewOk(ferias);
        }

        /// <summary>
        /// Works like Ferias: a single service call with no error handling, and the result is
        /// always Ok when no exception is thrown.
        /// </summary>
        public Result<Picagens> RegistoPonto(string username)
        {
            var service = InitService();
            var response = service.Listagem_Picagens_Pessoas_username(username);
            Picagens result = XmlToObject<Picagens>(response);
            return Result.NewOk(result);
        }
        
    }

    /// <summary>
    /// Common shape that all three listings are mapped into before GravarUtilizador. The mapping
    /// differs by group, for example in the card number and in whether Curso or Cargo is filled.
    /// </summary>
    public class UtilizadorNova
    {
        public int IdIndividuo { get; set; } // id_individuo
        public string UserName { get; set; }
        public string NomeCompleto { get; set; }
        public string NumeroProcesso { get; set; }
        public string Email { get; set; }
        public string Telemovel { get; set; }
        public string NContribuinte { get; set; }
        /// <summary>
        /// Holds CD_ALUNO for students and IdIndividuo for teachers and staff. It becomes the
        /// card's CardNumber.
        /// </summary>
        public long NumeroCartao { get; set; } // cd_aluno
        public string Validade { get; set; }
        public string Morada { get; set; }
        public string CodigoPostal { get; set; }
        public string CodigoPostalExtensao { get; set; }
        public string CodigoPostalLocalidade { get; set; }
        public string Nacionalidade { get; set; }
        public string Grupo { get; set; }

        // Especifico Alunos
        public string Curso { get; set; } // NM_CURSO_EN

        // Especifico não alunos
        public string Cargo { get; set; }

    }
}
