/*
 * Pairs a stored class (TurmaSIGEID, a DOTurma key) with a class code and name from an external
 * timetable file. AtribuirAssociacaoTurmas saves each pair, using ID to find an existing stored
 * record.
 */
using QuabeLor.Pages.MVC;
using SIGE.Business.Business;
using SIGE.Business.Constants;
using SIGE.Business.Data;
using SIGE.Business.Modules;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace IntegracoesDeDados.Logica.ImportacaoHorarios
{
	public class AssociacaoTurma 
	{
		public Int64 ID { get; set; }
		[CForeignKey(typeof(DOTurma), null, "GetAnosTurmas")]
		public Int64 TurmaSIGEID { get; set; }
		public String TurmaSIGENome { get; set; }

		/// <summary>
		/// Label: ExternaID
		/// Descrição: ExternaID.
		/// </summary>
		public String TurmaExternaID { get; set; }

		/// <summary>
		/// Label: Externa_Nome
		/// Descrição: Externa_Nome.
		/// </summary>
		public String TurmaExternaNome { get; set; }
	}
}
