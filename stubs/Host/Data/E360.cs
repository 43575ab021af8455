// Stand-in for the host's data objects that the E360 integration reads and writes: the members it
// calls, over the host's tables (tblUtilizador, tblTurma, tblHorario, tblEscaloes, ...).
using System;
using System.Collections.Generic;
using System.Linq;
using MicroIO.Core.DataObjects;
using SIGE.Business.Apps;
using SIGE.Business.Enums;

namespace SIGE.Business.Data
{
    [Table("tblIntegracaoE360SyncConfig")]
    public partial class DOIntegracaoE360SyncConfig
    {
        public long ID { get; set; }
        public bool IntegracaoAtiva { get; set; }
        public bool Horarios { get; set; }
        public bool RegrasAcesso { get; set; }
        public bool Utilizadores { get; set; }

        /// <summary>The integration's settings row (null before the first save).</summary>
        public static DOIntegracaoE360SyncConfig Get() =>
            App.DB2.Query<DOIntegracaoE360SyncConfig>().OrderBy("tblIntegracaoE360SyncConfig.ID").FirstOrDefault();
    }

    public partial class DOEscaloes
    {
        /// <summary>The key under the name of its column.</summary>
        [NotMapped]
        public long EscalaoID { get => ID; set => ID = value; }
        public string Nome { get; set; }
        public string E360ID { get; set; }
        public string SIGAID { get; set; }
        public string ExternalID { get; set; }
        public bool deleted { get; set; }

        public static DOEscaloes GetByE360ID(string e360ID) =>
            App.DB2.FirstOrDefault<DOEscaloes>("tblEscaloes.deleted = 0 AND tblEscaloes.E360ID = @e360ID", new { e360ID });

        public static DOEscaloes GetEscalaoByName(string nome) =>
            App.DB2.FirstOrDefault<DOEscaloes>("tblEscaloes.deleted = 0 AND tblEscaloes.Nome = @nome", new { nome });
    }

    public partial class DOUtilizador
    {
        /// <summary>The key under the host's other name for it.</summary>
        [NotMapped]
        public long UtilizadorID { get => ID; set => ID = value; }
        public string Nome { get; set; }
        public string Codigo { get; set; }
        public string E360ID { get; set; }
        public long Processo { get; set; }
        public UtilizadorGrupoTipos Tipo { get; set; }
        public long? refUtilizadorGrupo { get; set; }
        public Sexos Sexo { get; set; }
        public string Morada { get; set; }
        public string CodigoPostal { get; set; }
        public string CodigoPostalExtencao { get; set; }
        public string CodigoPostalDesignacao { get; set; }
        public string Localidade { get; set; }
        public string TelCasa { get; set; }
        public string Telemovel { get; set; }
        public string BI { get; set; }
        public DateTime? BIValidade { get; set; }
        public string EncEducacao { get; set; }
        public long? refRefeitorio { get; set; }

        public static DOUtilizador GetByE360ID(string e360ID) =>
            string.IsNullOrEmpty(e360ID) ? null : App.DB2.FirstOrDefault<DOUtilizador>("tblUtilizador.E360ID = @e360ID", new { e360ID });

        public static DOUtilizador GetByCodigo(string codigo) =>
            string.IsNullOrEmpty(codigo) ? null : App.DB2.FirstOrDefault<DOUtilizador>("tblUtilizador.Codigo = @codigo", new { codigo });

        public static DOUtilizador GetByNIF(string nif) =>
            string.IsNullOrEmpty(nif) ? null : App.DB2.FirstOrDefault<DOUtilizador>("tblUtilizador.NContribuinte = @nif", new { nif });

        public static DOUtilizador GetByProcessoAndTipo(long processo, UtilizadorGrupoTipos tipo) =>
            App.DB2.FirstOrDefault<DOUtilizador>("tblUtilizador.Processo = @processo AND tblUtilizador.Tipo = @tipo", new { processo, tipo });
    }

    public partial class DOUtilizadorGrupo
    {
        public UtilizadorGrupoTipos Tipo { get; set; }
        public long? refEscalao { get; set; }

        public static DOUtilizadorGrupo GetFirstByTipo(UtilizadorGrupoTipos tipo) =>
            App.DB2.Query<DOUtilizadorGrupo>().Where("tblUtilizadorGrupo.Tipo = @tipo").Parameters(new { tipo }).OrderBy("tblUtilizadorGrupo.ID").FirstOrDefault();
    }

    public partial class DOUtilizadorFiliacao
    {
        public long refUtilizador { get; set; }
        public string Pai { get; set; }
        public string MoradaPai { get; set; }
        public string CodigoPostalPai { get; set; }
        public string LocalidadePai { get; set; }
        public string EmailPai { get; set; }
        public string NIFPai { get; set; }
        public string TelefonePai { get; set; }
        public string TelemovelPai { get; set; }
        public string Mae { get; set; }
        public string MoradaMae { get; set; }
        public string CodigoPostalMae { get; set; }
        public string LocalidadeMae { get; set; }
        public string EmailMae { get; set; }
        public string NIFMae { get; set; }
        public string TelefoneMae { get; set; }
        public string TelemovelMae { get; set; }
    }

    public partial class DOUtilizadorAnoLectivo
    {
        public long refUtilizador { get; set; }
        public long refAnoLectivo { get; set; }
        public long? refEstabelecimento { get; set; }
        public long? refEscalao { get; set; }
        public bool UsaAcessoEscolar { get; set; }
        public bool AcessoAlmoco { get; set; }
        public bool AcessoLivre { get; set; }
        public bool AcessoUltimoTempo { get; set; }
        public bool UsaHorarioTurma { get; set; }

        public static DOUtilizadorAnoLectivo GetByAnoLectivo(long utilizadorID, long anoLectivoID) =>
            App.DB2.FirstOrDefault<DOUtilizadorAnoLectivo>("tblUtilizadorAnoLectivo.refUtilizador = @utilizadorID AND tblUtilizadorAnoLectivo.refAnoLectivo = @anoLectivoID", new { utilizadorID, anoLectivoID });
    }

    public partial class DOEstablecimento
    {
        /// <summary>The school's code in the ministry's registry (MISI).</summary>
        public int? IDMISI { get; set; }
        public long? refRefeitorioDefault { get; set; }

        public static List<DOEstablecimento> GetAll() => App.DB2.Query<DOEstablecimento>().OrderBy("tblEstablecimento.ID").ToList();
    }

    public partial class DOAnoLectivo
    {
        public string Nome { get; set; }
        public bool Activo { get; set; }

        public static DOAnoLectivo GetAnoLectivoActivo() =>
            App.DB2.Query<DOAnoLectivo>().Where("tblAnoLectivo.Activo = 1").OrderBy("tblAnoLectivo.ID DESC").FirstOrDefault();
    }

    public partial class DOEscola
    {
        public string Nome { get; set; }
        /// <summary>The school group's code.</summary>
        public string CodigoEscolar { get; set; }

        public static DOEscola Get() => App.DB2.Query<DOEscola>().OrderBy("tblEscola.ID").FirstOrDefault();
    }

    public partial class DORegimeEnsino
    {
        public string Nome { get; set; }

        public static IEnumerable<DORegimeEnsino> GetAll() => App.DB2.Query<DORegimeEnsino>().ToList();
    }

    public partial class DOTurmaCiclo
    {
        public string Nome { get; set; }
        public string E360ID { get; set; }
    }

    public partial class DOAno
    {
        public string Nome { get; set; }
    }

    public partial class DOTurma
    {
        public string Nome { get; set; }
        public string E360ID { get; set; }
        public long refAno { get; set; }
        public string Ano { get; set; }
        public long refCiclo { get; set; }
        public long refEstablecimento { get; set; }
        public long refRegime { get; set; }
        public long refAnoLectivo { get; set; }

        /// <summary>The classes of the active school year.</summary>
        public static IEnumerable<DOTurma> GetTurmasActivas() =>
            App.DB2.Query<DOTurma>().InnerJoin<DOAnoLectivo>("tblAnoLectivo.ID = tblTurma.refAnoLectivo").Where("tblAnoLectivo.Activo = 1").Columns("tblTurma.*").ToList();

        /// <summary>The classes the user is linked to.</summary>
        public static IEnumerable<DOTurma> GetTurmasByUtilizadorID(long utilizadorID) =>
            App.DB2.Query<DOTurma>().InnerJoin<DOTurmaUtilizador>("tblTurmaUtilizador.refTurma = tblTurma.ID")
                .Where("tblTurmaUtilizador.refUtilizador = @utilizadorID").Parameters(new { utilizadorID }).Columns("DISTINCT tblTurma.*").ToList();
    }

    public partial class DOTurmaUtilizador
    {
        private DOTurma turma;
        private DOUtilizador utilizador;

        public long refTurma { get; set; }
        public long refUtilizador { get; set; }
        public long refAnoLectivo { get; set; }

        public DOTurma Turma { get => turma; set { turma = value; refTurma = value?.ID ?? 0; } }
        public DOUtilizador Utilizador { get => utilizador; set { utilizador = value; refUtilizador = value?.ID ?? 0; } }
    }

    public partial class DODisciplina
    {
        public string Nome { get; set; }
        public string Sigla { get; set; }
        public string E360ID { get; set; }
        public int CorBack { get; set; }
        public int CorText { get; set; }

        /// <summary>The subjects of the user's lessons.</summary>
        public static IEnumerable<DODisciplina> GetDisciplinasByUtilizadorID(long utilizadorID) =>
            App.DB2.Query<DODisciplina>().InnerJoin<DOHorario>("tblHorario.refDisciplina = tblDisciplina.ID")
                .Where("tblHorario.refUtilizador = @utilizadorID").Parameters(new { utilizadorID }).Columns("DISTINCT tblDisciplina.*").ToList();
    }

    public partial class DOHorario
    {
        private DODisciplina disciplina;

        public string E360ID { get; set; }
        public long refUtilizador { get; set; }
        public long refAnoLectivo { get; set; }
        public long refDisciplina { get; set; }
        public DayOfWeek DiaDaSemana { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }
        public HorarioTipos Tipo { get; set; }

        public DODisciplina Disciplina { get => disciplina; set { disciplina = value; refDisciplina = value?.ID ?? 0; } }

        public static DOHorario GetByE360ID(string e360ID) => App.DB2.FirstOrDefault<DOHorario>("tblHorario.E360ID = @e360ID", new { e360ID });

        /// <summary>The user's weekly lessons that fall on a day from <paramref name="de"/> to <paramref name="ate"/>.</summary>
        public static IEnumerable<DOHorario> GetByUtilizadorData(DOUtilizador utilizador, DateTime de, DateTime ate)
        {
            var dias = new HashSet<DayOfWeek>();
            for (var dia = de.Date; dia <= ate.Date && dias.Count < 7; dia = dia.AddDays(1))
                dias.Add(dia.DayOfWeek);
            return App.DB2.Query<DOHorario>().Where("tblHorario.refUtilizador = @id").Parameters(new { id = utilizador.ID }).ToList().Where(h => dias.Any(d => d == h.DiaDaSemana));
        }
    }
}
