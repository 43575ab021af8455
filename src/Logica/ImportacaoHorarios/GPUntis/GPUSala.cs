/*
 * One room row of a timetable export, read by column position; ID is the room code that Import
 * matches against stored ExternalID values.
 */
using CsvHelper.Configuration.Attributes;
using SIGE.Business.Data;
using SIGE.Business.Types;
using System;

namespace IntegracoesDeDados.Logica.ImportacaoHorarios.GPUntis
{
	public class GPUSala : IImportItem
	{
		public string ID => SalaID;

		[Ignore]
		public Int64? SigeID { get; set; }
		//
		// Summary:
		//      Room.id
		// Example: "18"
		[Index(0)]
		public String SalaID { get; set; }

		//
		// Summary:
		//      Room.name
		// Example: "Q2_309"
		[Index(1)]
		public String Nome { get; set; }

	}
}
