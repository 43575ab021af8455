/*
 * One subject row of a timetable export, read by column position; ID is the subject code that
 * Import matches to stored ExternalID values.
 */
using CsvHelper.Configuration.Attributes;
using SIGE.Business.Data;
using SIGE.Business.Types;
using System;

namespace IntegracoesDeDados.Logica.ImportacaoHorarios.GPUntis
{
	public class GPUDisciplina : IImportItem
	{
		public string ID => DisciplinaID;


		[Ignore]
		public Int64? SigeID { get; set; }
		//
		// Summary:
		//      Subject.id
		// Example: "2C"
		[Index(0)]
		public String DisciplinaID { get; set; }

		// Summary:
		//      Subject.name
		// Example: "Físico-Química"
		[Index(1)]
		public String Nome { get; set; }
	}
}
