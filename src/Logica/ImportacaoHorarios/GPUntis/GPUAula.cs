using System;
using SIGE.Business.Data;
using System.Web;
using CsvHelper.Configuration.Attributes;
using SIGE.Business.Types;

namespace IntegracoesDeDados.Logica.ImportacaoHorarios.GPUntis
{
	/// <summary>
	/// One row of the lessons file; class and teacher columns may hold several IDs separated by
	/// commas.
	/// </summary>
	public class GPUAula : IImportItem
	{
		public string ID => AulaID;
		
		[Ignore]
		public Int64? SigeID { get; set; }
		//
		// Summary:
		//		Aula.ID
		// Example: "112"
		[Index(0)]
		public String AulaID { get; set; }
		//
		// Summary:
		//		Aula.classIds (pode ser vários separados por virgula)
		// Example: "10"
		[Index(1)]
		public String TurmaID { get; set; }

		//
		// Summary:
		//		Aula.teacherIds (pode ser vários separados por virgula)
		// Example: "22T"
		[Index(2)]
		public String ProfessorID { get; set; }

		//
		// Summary:
		//		Aula.subjectId
		// Example: "2C"
		[Index(3)]
		public String DisciplinaID { get; set; }

		// Summary:
		//		Aula.roomIds
		// Example: "18"
		[Index(4)]
		public String SalaID { get; set; }	 
		}
}
