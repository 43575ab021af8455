/*
 * One timetable placement row, read by column position: which class, teacher, subject and room
 * meet on a given weekday and period. SigeID is skipped by the CSV reader and set by Import after
 * a save.
 */
using CsvHelper.Configuration.Attributes;
using SIGE.Business.Data;
using SIGE.Business.Types;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace IntegracoesDeDados.Logica.ImportacaoHorarios.GPUntis
{
	public class GPUHorario : IImportItem
	{
		/// <summary>
		/// Composite key of class, day, period, subject and room: class "10", day 2, period 3,
		/// subject "2C" and room "18" give "10|2|3|2C|18". AulaID and ProfessorID are not part of
		/// it, so rows that differ only there share an ID and Import updates one entity.
		/// </summary>
		public string ID => string.Format("{0}|{1}|{2}|{3}|{4}", TurmaID, DiaSemana, TempoID, DisciplinaID, SalaID);
		
		[Ignore]
		public Int64? SigeID { get; set; }
		// Summary:
		//		SchedulerEvent.schedulerEventAttributeId (Ignore)
		[Index(0)]
		public String AulaID { get; set; }

		// Summary:
		//		SchedulerEvent.scheduler_eventStudentGroups.schedulerEventStudentGroupAttributeId (Ignore)
		[Index(1)]
		public String TurmaID { get; set; }

		// Summary:
		//		SchedulerEvent.scheduler_eventTeachers.schedulerEventTeacherId
		[Index(2)]
		public String ProfessorID { get; set; }

		//
		// Summary:
		//		SchedulerEvent.scheduler_eventSubjects.schedulerEventSubjectId
		[Index(3)]
		public String DisciplinaID { get; set; }

		//
		// Summary:
		//		SchedulerEvent.scheduler_eventRooms.schedulerEventRoomId
		[Index(4)]
		public String SalaID { get; set; }


		////////////////////////////////////////// horario

		//
		// Summary:
		//      SchedulerEvent.scheduler_eventPlacements.day
		[Index(5)]
		public int DiaSemana { get; set; }

		//
		// Summary:
		//      SchedulerEvent.scheduler_eventPlacements.schedulerPeriodId
		[Index(6)]
		public int TempoID { get; set; }

	}
}
