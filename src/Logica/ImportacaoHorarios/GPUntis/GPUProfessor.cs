/*
 * One teacher row of a timetable export, read by column position. ID is the teacher code used for
 * ExternalID matching, and DataNascimento stays raw text with no date parsing when read.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;
using CsvHelper.Configuration.Attributes;
using SIGE.Business.Types;

namespace IntegracoesDeDados.Logica.ImportacaoHorarios.GPUntis
{
	public class GPUProfessor : IImportItem
	{
		public string ID => ProfessorID;

		[Ignore]
		public Int64? SigeID { get; set; }
		// Summary:
		//		Teacher.id
		[Index(0)]
		public String ProfessorID { get; set; }
		[Index(1)]
		public String Nome { get; set; }

		// Summary:
		//		Teacher.SID
		[Index(2)]
		public String NProcesso { get; set; }

		[Index(3)]
		public String DataNascimento { get; set; }
	

	}
}
