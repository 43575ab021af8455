// Stand-in for the host's data objects that the Inovar integration reads and writes: users, their
// school-year rows, groups, parents and photos, classes, timetables, subjects and rooms, schools,
// escalões, and the tables of the integration's own settings. Only the members the integration
// calls; each maps to the host's table (tbl + name) with the key column its SQL uses.
using System;
using System.Collections.Generic;
using System.Linq;
using MicroIO.Core.DataObjects;
using MicroIO.Core.Types;
using SIGE.Business.Apps;
using SIGE.Business.Enums;

namespace SIGE.Business.Data
{
    public partial class DOAnoLectivo
    {
        /// <summary>The year the school year starts in.</summary>
        public int? Ano { get; set; }
        public bool Activo { get; set; }

        public static DOAnoLectivo GetAnoLectivoActivo() =>
            App.DB2.FirstOrDefault<DOAnoLectivo>("tblAnoLectivo.Activo = 1");

        public static long GetIDAnoLectivoActivo() => GetAnoLectivoActivo()?.ID ?? 0;

        public static Result<DOAnoLectivo> GetOrCreateByInicio(int anoInicio)
        {
            var ano = App.DB2.FirstOrDefault<DOAnoLectivo>("tblAnoLectivo.Ano = @anoInicio", new { anoInicio }) ?? new DOAnoLectivo { Ano = anoInicio };
            var result = ano.ID == 0 ? App.DB2.Save(ano) : Result<long>.NewOk(ano.ID, "");
            return result.Ok ? Result<DOAnoLectivo>.NewOk(ano, "") : Result<DOAnoLectivo>.Error(result.Message);
        }
    }

    public partial class DOUtilizador
    {
        private DOImagem imagem;

        [NotMapped]
        public long UtilizadorID { get => ID; set => ID = value; }
        public UtilizadorGrupoTipos? Tipo { get; set; }
        public string Nome { get; set; }
        public long? refImagem { get; set; }
        public DateTime? DataIncricao { get; set; }
        public string Telemovel { get; set; }
        public Sexos Sexo { get; set; }
        public string BI { get; set; }
        public string BIArquivo { get; set; }
        public int? TipoDocumentoIdentificacao { get; set; }
        public DateTime? BIDataEmissao { get; set; }
        public DateTime? BIValidade { get; set; }
        public string CodigoPostal { get; set; }
        public string CodigoPostalExtencao { get; set; }
        public string CodigoPostalDesignacao { get; set; }
        public string EncEducacao { get; set; }
        public string Email { get; set; }
        public string TelCasa { get; set; }
        public string EENIF { get; set; }
        public string Morada { get; set; }
        public string Localidade { get; set; }
        public string Nacionalidade { get; set; }
        public string Naturalidade { get; set; }
        public long? refRefeitorio { get; set; }
        public long? refUtilizadorClasse { get; set; }

        /// <summary>The user's photo (row refImagem of tblImagem).</summary>
        public DOImagem Imagem
        {
            get => imagem ?? (imagem = refImagem.HasValue ? App.DB2.FindByKey<DOImagem>(refImagem.Value) : null);
            set => imagem = value;
        }

        public DOUtilizadorAnoLectivo UtilizadorAnoLetivo { get; set; }

        public IEnumerable<DOUtilizadorFiliacao> UtilizadorFiliacaoUtilizadors =>
            App.DB2.Query<DOUtilizadorFiliacao>().Where("tblUtilizadorFiliacao.refUtilizador = @id").Parameters(new { id = ID }).OrderBy("tblUtilizadorFiliacao.ID").ToList();

        public IEnumerable<DOTurmaUtilizador> TurmaUtilizadorUtilizadors =>
            App.DB2.Query<DOTurmaUtilizador>().Where("tblTurmaUtilizador.refUtilizador = @id AND tblTurmaUtilizador.deleted = 0").Parameters(new { id = ID }).ToList();

        public static DOUtilizador GetByExternalID(string externalID) =>
            App.DB2.FirstOrDefault<DOUtilizador>("tblUtilizador.ExternalID = @externalID", new { externalID });

        public static DOUtilizador GetByNIF(string nif) =>
            App.DB2.FirstOrDefault<DOUtilizador>("tblUtilizador.NContribuinte = @nif", new { nif });

        public static DOUtilizador GetByProcessoAndTipo(long processo, UtilizadorGrupoTipos tipo) =>
            App.DB2.FirstOrDefault<DOUtilizador>("tblUtilizador.Processo = @processo AND tblUtilizador.Tipo = @tipo", new { processo, tipo = (int)tipo });

        public static DOUtilizador GetByTipoAndNIF(UtilizadorGrupoTipos tipo, string nif) =>
            App.DB2.FirstOrDefault<DOUtilizador>("tblUtilizador.NContribuinte = @nif AND tblUtilizador.Tipo = @tipo", new { nif, tipo = (int)tipo });

        /// <summary>Deletes the user's parent rows other than the one to keep.</summary>
        public static Result LimparFiliacoesRepetidas(long idUtilizador, long idFiliacaoAManter) =>
            App.DB2.Delete<DOUtilizadorFiliacao>("refUtilizador = @idUtilizador AND ID <> @idFiliacaoAManter", new { idUtilizador, idFiliacaoAManter });

        /// <summary>The user's classes of that school year (links not deleted).</summary>
        public List<DOTurma> GetTurmas(long idAnoLetivo) =>
            TurmasQuery().Where("tblTurmaUtilizador.refAnoLectivo = @idAnoLetivo").Parameters(new { idAnoLetivo }).ToList();

        public IEnumerable<DOTurma> GetTurmas() => TurmasQuery().ToList();

        private BaseQuery<DOTurma> TurmasQuery() =>
            App.DB2.Query<DOTurma>().InnerJoin<DOTurmaUtilizador>("tblTurmaUtilizador.refTurma = tblTurma.ID")
                .Where("tblTurmaUtilizador.refUtilizador = @idUtilizador AND tblTurmaUtilizador.deleted = 0").Parameters(new { idUtilizador = ID });

        /// <summary>The host's set-up of a saved user; the stand-in has nothing more to set up.</summary>
        public Result Init() => ID > 0 ? Result.NewOk("") : Result.Error("Utilizador não gravado");
    }

    public partial class DOUtilizadorAnoLectivo
    {
        public long refAnoLectivo { get; set; }
        public long refUtilizador { get; set; }
        public DateTime? DataSituacao { get; set; }
        public string Situacao { get; set; }
        public bool AlmocoDom { get; set; }
        public bool AlmocoSeg { get; set; }
        public bool AlmocoTer { get; set; }
        public bool AlmocoQua { get; set; }
        public bool AlmocoQui { get; set; }
        public bool AlmocoSex { get; set; }
        public bool AlmocoSab { get; set; }
        public bool AcessoAlmoco { get; set; }
        public bool SaidaAcompanhado { get; set; }
        public bool AcessoFuros { get; set; }
        public bool AcessoIntervalos { get; set; }
        public bool AcessoLivre { get; set; }
        public bool AcessoUltimoTempo { get; set; }
        public bool UsaAcessoEscolar { get; set; }
        public long? refEscalao { get; set; }
        public long? refEstabelecimento { get; set; }
        public long? refAcessoRegraEscolar { get; set; }
        public bool? UsaHorarioTurma { get; set; }

        public static DOUtilizadorAnoLectivo GetByAnoLectivo(long idUtilizador, long idAnoLectivo) =>
            App.DB2.FirstOrDefault<DOUtilizadorAnoLectivo>("tblUtilizadorAnoLectivo.refUtilizador = @idUtilizador AND tblUtilizadorAnoLectivo.refAnoLectivo = @idAnoLectivo", new { idUtilizador, idAnoLectivo });
    }

    public partial class DOUtilizadorGrupo
    {
        public UtilizadorGrupoTipos? Tipo { get; set; }
        public long? refEscalao { get; set; }

        public static DOUtilizadorGrupo GetFirstByTipo(UtilizadorGrupoTipos tipo) =>
            App.DB2.Query<DOUtilizadorGrupo>().Where("tblUtilizadorGrupo.Tipo = @tipo").Parameters(new { tipo = (int)tipo }).OrderBy("tblUtilizadorGrupo.ID").FirstOrDefault();
    }

    public partial class DOUtilizadorGrupos
    {
        public static IEnumerable<DOUtilizadorGrupos> GetUtilizadorGruposByUtilizadorId(long idUtilizador) =>
            App.DB2.Query<DOUtilizadorGrupos>().Where("tblUtilizadorGrupos.refUtilizador = @idUtilizador").Parameters(new { idUtilizador }).ToList();
    }

    public partial class DOUtilizadorMyBrivoza
    {
        public long ID { get; set; }
        public long refUtilizador { get; set; }
        public string MyBrivozaID { get; set; }

        public static Dictionary<long, string> GetRefUtilizadorBrivozaIDHash() =>
            App.DB2.Query<DOUtilizadorMyBrivoza>().ToList().GroupBy(x => x.refUtilizador).ToDictionary(x => x.Key, x => x.First().MyBrivozaID);
    }

    public partial class DOUtilizadorFiliacao
    {
        public long refUtilizador { get; set; }
        public string Mae { get; set; }
        public string CodigoPostalMae { get; set; }
        public string LocalidadeMae { get; set; }
        public string MoradaMae { get; set; }
        public string NIFMae { get; set; }
        public string TelefoneMae { get; set; }
        public string TelemovelMae { get; set; }
        public string Pai { get; set; }
        public string CodigoPostalPai { get; set; }
        public string LocalidadePai { get; set; }
        public string MoradaPai { get; set; }
        public string NIFPai { get; set; }
        public string TelefonePai { get; set; }
        public string TelemovelPai { get; set; }
    }

    public partial class DOUtilizadorDisciplina
    {
        public long ID { get; set; }
        public long refUtilizador { get; set; }
        public long refDisciplina { get; set; }

        public static IEnumerable<long?> GetIDSDisciplinasByUtilizador(long idUtilizador) =>
            App.DB2.Query<DOUtilizadorDisciplina>().Where("tblUtilizadorDisciplina.refUtilizador = @idUtilizador").Parameters(new { idUtilizador }).ToList().Select(x => (long?)x.refDisciplina);
    }

    public partial class DOUtilizadorClasse
    {
        public long ID { get; set; }
    }

    public partial class DOImagem
    {
        public long ID { get; set; }
        public byte[] Foto { get; set; }
    }

    public partial class DOEstablecimento
    {
        public int? IDMISI { get; set; }
        public long? refRefeitorioDefault { get; set; }

        public static List<DOEstablecimento> GetAll() => App.DB2.Query<DOEstablecimento>().OrderBy("tblEstablecimento.ID").ToList();

        /// <summary>The establishment the session works in: here the first one.</summary>
        public static DOEstablecimento GetAtual() => App.DB2.Query<DOEstablecimento>().OrderBy("tblEstablecimento.ID").FirstOrDefault();

        public static bool ExistsByIDMisi(int idMisi) =>
            App.DB2.Query<DOEstablecimento>().Where("tblEstablecimento.IDMISI = @idMisi").Parameters(new { idMisi }).Any();
    }

    public partial class DORefeitorio
    {
        public string Nome { get; set; }
    }

    public partial class DOEscaloes
    {
        [NotMapped]
        public long EscalaoID { get => ID; set => ID = value; }
        public string Nome { get; set; }

        public static bool ExisteEscalao(long id) => App.DB2.FindByKey<DOEscaloes>(id) != null;

        public static List<DOEscaloes> GetAll() => App.DB2.Query<DOEscaloes>().OrderBy("tblEscaloes.EscalaoID").ToList();

        public static List<DOEscaloes> GetEscaloes() => GetAll();

        /// <summary>The escalão with that ID, else the one of that name, else a new one of that name.</summary>
        public static Result<DOEscaloes> GetOrCreateById(long id, string nome)
        {
            var escalao = App.DB2.FindByKey<DOEscaloes>(id)
                ?? App.DB2.FirstOrDefault<DOEscaloes>("tblEscaloes.Nome = @nome", new { nome })
                ?? new DOEscaloes { Nome = nome };
            var result = escalao.ID == 0 ? App.DB2.Save(escalao) : Result<long>.NewOk(escalao.ID, "");
            return result.Ok ? Result<DOEscaloes>.NewOk(escalao, "") : Result<DOEscaloes>.Error(result.Message);
        }
    }

    public partial class DOEscola
    {
        public string NIF { get; set; }

        /// <summary>The school the installation belongs to (the first row).</summary>
        public static DOEscola GetPricipal() => App.DB2.Query<DOEscola>().OrderBy("tblEscola.ID").FirstOrDefault() ?? new DOEscola();
    }

    public partial class DOAcessoRegra
    {
        public long ID { get; set; }
        [NotMapped]
        public long AcessoRegraID { get => ID; set => ID = value; }
    }

    public partial class DOTurma
    {
        [NotMapped]
        public long TurmaID { get => ID; set => ID = value; }
        public string Ano { get; set; }
        public string Nome { get; set; }
        public string ExternalID { get; set; }
        public long? refEstablecimento { get; set; }
        public long? refRegime { get; set; }
        public long refCiclo { get; set; }
        public long refAno { get; set; }
        public long refAnoLectivo { get; set; }
        public long? refDirectorTurma { get; set; }

        public DOEstablecimento Establecimento { set => refEstablecimento = value?.ID; }
        public DORegimeEnsino Regime { set => refRegime = value?.ID; }

        public static DOTurma GetByExternalID(string externalID) =>
            App.DB2.FirstOrDefault<DOTurma>("tblTurma.ExternalID = @externalID", new { externalID });

        public static DOTurma GetByExternalIDAnoNomeEstabelecimentoAnoLectivoAtual(string externalID, string ano, string nome, long idEstabelecimento) =>
            AnoNomeEstabelecimentoAnoLectivoAtual(ano, nome, idEstabelecimento).Where("tblTurma.ExternalID = @externalID").Parameters(new { externalID }).FirstOrDefault();

        public static DOTurma GetByAnoNomeEstabelecimentoAnoLectivoAtual(string ano, string nome, long idEstabelecimento) =>
            AnoNomeEstabelecimentoAnoLectivoAtual(ano, nome, idEstabelecimento).FirstOrDefault();

        private static BaseQuery<DOTurma> AnoNomeEstabelecimentoAnoLectivoAtual(string ano, string nome, long idEstabelecimento) =>
            App.DB2.Query<DOTurma>()
                .Where("tblTurma.Ano = @ano AND tblTurma.Nome = @nome AND tblTurma.refEstablecimento = @idEstabelecimento AND tblTurma.refAnoLectivo = @idAnoLectivo")
                .Parameters(new { ano, nome, idEstabelecimento, idAnoLectivo = DOAnoLectivo.GetIDAnoLectivoActivo() });

        /// <summary>The classes of the active school year, as the matching list offers them.</summary>
        public static List<NamedItem> GetTurmasActivasNamedItem() =>
            App.DB2.Query<DOTurma>().Where("tblTurma.refAnoLectivo = @id").Parameters(new { id = DOAnoLectivo.GetIDAnoLectivoActivo() }).OrderBy("tblTurma.Ano").OrderBy("tblTurma.Nome").ToList()
                .Select(x => new NamedItem { ID = x.ID, Name = x.Ano + " " + x.Nome }).ToList();
    }

    public partial class DOTurmaUtilizador
    {
        public long refTurma { get; set; }
        public long refUtilizador { get; set; }
        public long? refAnoLectivo { get; set; }
        public bool deleted { get; set; }

        public DOTurma Turma { set => refTurma = value.ID; }
        public DOUtilizador Utilizador { set => refUtilizador = value.ID; }
    }

    public partial class DOTurmaCiclo
    {
        public string Nome { get; set; }

        /// <summary>The cycle of that name, created when it does not exist yet.</summary>
        public static Result<DOTurmaCiclo> GetCicloFromInovar(string ciclo)
        {
            if (string.IsNullOrWhiteSpace(ciclo))
                return Result<DOTurmaCiclo>.Error("Ciclo inválido");
            var item = App.DB2.FirstOrDefault<DOTurmaCiclo>("tblTurmaCiclo.Nome = @ciclo", new { ciclo }) ?? new DOTurmaCiclo { Nome = ciclo };
            var result = item.ID == 0 ? App.DB2.Save(item) : Result<long>.NewOk(item.ID, "");
            return result.Ok ? Result<DOTurmaCiclo>.NewOk(item, "") : Result<DOTurmaCiclo>.Error(result.Message);
        }
    }

    public partial class DOAno
    {
        public string Nome { get; set; }

        public static DOAno CreateOrReturn(string ano)
        {
            var item = App.DB2.FirstOrDefault<DOAno>("tblAno.Nome = @ano", new { ano }) ?? new DOAno { Nome = ano };
            if (item.ID == 0)
                App.DB2.Save(item);
            return item;
        }
    }

    public partial class DORegimeEnsino
    {
        public string Nome { get; set; }

        public static Result<DORegimeEnsino> GetOrCreateByName(string nome)
        {
            if (string.IsNullOrWhiteSpace(nome))
                return Result<DORegimeEnsino>.Error("Regime inválido");
            var item = App.DB2.FirstOrDefault<DORegimeEnsino>("tblRegimeEnsino.Nome = @nome", new { nome }) ?? new DORegimeEnsino { Nome = nome };
            var result = item.ID == 0 ? App.DB2.Save(item) : Result<long>.NewOk(item.ID, "");
            return result.Ok ? Result<DORegimeEnsino>.NewOk(item, "") : Result<DORegimeEnsino>.Error(result.Message);
        }

        public static string GetNameById(long id) => App.DB2.FindByKey<DORegimeEnsino>(id)?.Nome;
    }

    public partial class DOHorario
    {
        public long refUtilizador { get; set; }
        public long refAnoLectivo { get; set; }
        public HorarioTipos Tipo { get; set; }
        public DayOfWeek? DiaDaSemana { get; set; }
        public DateTime? Inicio { get; set; }
        public DateTime? Fim { get; set; }
        public long? refDisciplina { get; set; }
        public string Descricao { get; set; }
        public string ExternalID { get; set; }

        /// <summary>Deletes the row with its rooms and their teachers.</summary>
        public void DeleteWithDependencies()
        {
            foreach (var sala in DOHorarioSala.GetHorarioSalaByHorarioId(ID))
            {
                App.DB2.Delete<DOHorarioSalaProfessor>("refHorarioSala = @id", new { id = sala.ID });
                App.DB2.Delete(sala);
            }
            App.DB2.Delete(this);
        }
    }

    public partial class DODisciplina
    {
        public string Nome { get; set; }
        public string Sigla { get; set; }
        public string ExternalID { get; set; }

        /// <summary>The subject with that external ID, else with that short name and name, else a new one.</summary>
        public static Result<DODisciplina> GetOrCreateByNomeAndSigla(string sigla, string nome, string externalID)
        {
            var item = (string.IsNullOrWhiteSpace(externalID) ? null : App.DB2.FirstOrDefault<DODisciplina>("tblDisciplina.ExternalID = @externalID", new { externalID }))
                ?? App.DB2.FirstOrDefault<DODisciplina>("tblDisciplina.Sigla = @sigla AND tblDisciplina.Nome = @nome", new { sigla, nome })
                ?? new DODisciplina { Sigla = sigla, Nome = nome };
            item.ExternalID = externalID;
            var result = App.DB2.Save(item);
            return result.Ok ? Result<DODisciplina>.NewOk(item, "") : Result<DODisciplina>.Error(result.Message);
        }
    }

    public partial class DOSala
    {
        public long ID { get; set; }
        public string Nome { get; set; }
        public string ExternalID { get; set; }

        public static Result<DOSala> Create(string nome, string externalID)
        {
            var sala = new DOSala { Nome = nome, ExternalID = externalID };
            var result = App.DB2.Save(sala);
            return result.Ok ? Result<DOSala>.NewOk(sala, "") : Result<DOSala>.Error(result.Message);
        }
    }

    public partial class DOHorarioSala
    {
        public long ID { get; set; }
        public long refHorario { get; set; }
        public long refSala { get; set; }

        public static IEnumerable<DOHorarioSala> GetHorarioSalaByHorarioId(long idHorario) =>
            App.DB2.Query<DOHorarioSala>().Where("tblHorarioSala.refHorario = @idHorario").Parameters(new { idHorario }).ToList();
    }

    public partial class DOHorarioSalaProfessor
    {
        public long ID { get; set; }
        public long refProfessor { get; set; }
        public long refHorarioSala { get; set; }

        /// <summary>The teachers of a timetable row's room (rows of that school year).</summary>
        public static List<DOHorarioSalaProfessor> GetProfessoresHorarioBySala(long idHorarioSala, long idAnoLectivo) =>
            App.DB2.Query<DOHorarioSalaProfessor>()
                .InnerJoin<DOHorarioSala>("tblHorarioSala.ID = tblHorarioSalaProfessor.refHorarioSala")
                .InnerJoin<DOHorario>("tblHorario.ID = tblHorarioSala.refHorario")
                .Where("tblHorarioSalaProfessor.refHorarioSala = @idHorarioSala AND tblHorario.refAnoLectivo = @idAnoLectivo")
                .Parameters(new { idHorarioSala, idAnoLectivo }).ToList();
    }

    /// <summary>The Inovar integration's settings (one row).</summary>
    public partial class DOIntegracaoInovarSyncConfig
    {
        public long ID { get; set; }
        public bool Alunos { get; set; }
        public bool AutorizacoesSaida { get; set; }
        public bool AlunosFotos { get; set; }
        public long? AlunosRegraAcesso { get; set; }
        public bool Professores { get; set; }
        public bool ProfessoresFotos { get; set; }
        public int? ProfessoresPrefixoProcesso { get; set; }
        public bool Funcionarios { get; set; }
        public bool FuncionariosFotos { get; set; }
        public int? FuncionariosPrefixoProcesso { get; set; }
        public bool Horarios { get; set; }
        public bool HorariosAtividades { get; set; }
        public bool HorariosApoios { get; set; }
        public bool Escaloes { get; set; }
        public DateTime? DataSincronizacaoAlunos { get; set; }
        public DateTime? DataSincronizacaoProfessores { get; set; }
        public DateTime? DataSincronizacaoFuncionarios { get; set; }
        public DateTime? DataSincronizacaoHorarios { get; set; }
    }

    /// <summary>An Inovar school (MISI code) matched to an establishment.</summary>
    public partial class DOIntegracaoInovarEscola
    {
        public long ID { get; set; }
        public long refEstabelecimento { get; set; }
        public int IDMISI { get; set; }
        public string Nome { get; set; }
        public string AbreviaturaEscola { get; set; }
        public long? refRegraAcesso { get; set; }

        /// <summary>Drops the school's match (its row).</summary>
        public static Result DesassociaEstabelecimentoSigeInovar(long id) =>
            App.DB2.Delete<DOIntegracaoInovarEscola>("ID = @id", new { id });
    }

    /// <summary>An Inovar escalão name matched to an escalão.</summary>
    public partial class DOIntegracaoInovarEscalao
    {
        public long ID { get; set; }
        public long refEscalao { get; set; }
        public string EscalaoInovar { get; set; }
    }

    /// <summary>A school, cycle or class left out of the sync in a school year.</summary>
    public partial class DOIntegracaoInovarExcecao
    {
        public long ID { get; set; }
        public long refAnoLetivo { get; set; }
        public int Tipo { get; set; }
        public string IDExcecao { get; set; }
        public string Nome { get; set; }
    }
}
