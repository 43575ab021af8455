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
        public string Codigo { get; set; }
        public string E360ID { get; set; }
        public long Processo { get; set; }
        public long? refUtilizadorGrupo { get; set; }

        public static DOUtilizador GetByE360ID(string e360ID) =>
            string.IsNullOrEmpty(e360ID) ? null : App.DB2.FirstOrDefault<DOUtilizador>("tblUtilizador.E360ID = @e360ID", new { e360ID });

        public static DOUtilizador GetByCodigo(string codigo) =>
            string.IsNullOrEmpty(codigo) ? null : App.DB2.FirstOrDefault<DOUtilizador>("tblUtilizador.Codigo = @codigo", new { codigo });
    }


    public partial class DOUtilizadorFiliacao
    {
        public string EmailPai { get; set; }
        public string EmailMae { get; set; }
    }

    public partial class DOAnoLectivo
    {
        public string Nome { get; set; }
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
        public static IEnumerable<DORegimeEnsino> GetAll() => App.DB2.Query<DORegimeEnsino>().ToList();
    }

    public partial class DOTurmaCiclo
    {
        public string E360ID { get; set; }
    }

    public partial class DOTurma
    {
        public string E360ID { get; set; }

        /// <summary>The classes of the active school year.</summary>
        public static IEnumerable<DOTurma> GetTurmasActivas() =>
            App.DB2.Query<DOTurma>().InnerJoin<DOAnoLectivo>("tblAnoLectivo.ID = tblTurma.refAnoLectivo").Where("tblAnoLectivo.Activo = 1").Columns("tblTurma.*").ToList();

        /// <summary>The classes the user is linked to.</summary>
        public static IEnumerable<DOTurma> GetTurmasByUtilizadorID(long utilizadorID) =>
            App.DB2.Query<DOTurma>().InnerJoin<DOTurmaUtilizador>("tblTurmaUtilizador.refTurma = tblTurma.ID")
                .Where("tblTurmaUtilizador.refUtilizador = @utilizadorID AND tblTurmaUtilizador.deleted = 0").Parameters(new { utilizadorID }).Columns("DISTINCT tblTurma.*").ToList();
    }

    public partial class DODisciplina
    {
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
