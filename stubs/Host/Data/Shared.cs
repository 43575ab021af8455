// Stand-in for the host's data objects that several areas of the plug-in use: each is declared here
// with its table and key; the members each area uses are in the partial declarations beside it
// (Data/<Area>.cs).
using MicroIO.Core.DataObjects;

namespace SIGE.Business.Data
{
    public partial class DOUtilizador
    {
        public long ID { get; set; }
    }

    public partial class DOScheduleTasks
    {
        public long ID { get; set; }
    }

    public partial class DOScheduleTaskExecutions
    {
        public long ID { get; set; }
    }

    public partial class DOScheduleLog
    {
        public long ID { get; set; }
    }

    public partial class DOSchedulePeriodicity
    {
        public long ID { get; set; }
    }

    public partial class DOAno
    {
        public long ID { get; set; }
    }

    public partial class DOAnoLectivo
    {
        public long ID { get; set; }
    }

    public partial class DOTurma
    {
        public long ID { get; set; }
    }

    public partial class DOTurmaCiclo
    {
        public long ID { get; set; }
    }

    public partial class DOTurmaUtilizador
    {
        public long ID { get; set; }
    }

    public partial class DOEscola
    {
        public long ID { get; set; }
    }

    public partial class DODisciplina
    {
        public long ID { get; set; }
    }

    public partial class DOHorario
    {
        public long ID { get; set; }
    }

    public partial class DORegimeEnsino
    {
        public long ID { get; set; }
    }

    public partial class DOUtilizadorGrupo
    {
        public long ID { get; set; }
    }

    public partial class DOUtilizadorFiliacao
    {
        public long ID { get; set; }
    }

    public partial class DOUtilizadorAnoLectivo
    {
        public long ID { get; set; }
    }

    public partial class DORefeitorio
    {
        public long ID { get; set; }
    }

    [Table("tblEscaloes")]
    public partial class DOEscaloes
    {
        [Key("EscalaoID")]
        public long ID { get; set; }
    }
}
