/*
 * One class row of a timetable export, read by column position, with helpers that split a class
 * name such as "10 D" into its year digits and its letter part.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using CsvHelper.Configuration.Attributes;
using QuabeLor.Core.Types;
using SIGE.Business.Types;

namespace IntegracoesDeDados.Logica.ImportacaoHorarios.GPUntis
{
	public class GPUTurma : IImportItem
	{
		//
		// Summary:
		//		Class.id
		// Example: "5"
		//		 

		private string _TurmaID;

		/// <summary>
		/// Starts empty, so Descricao falls back to TurmaID until a non-empty name is read.
		/// </summary>
		private string _Descricao = "";
		public string ID => TurmaID;


		[Ignore]
		public Int64? SigeID { get; set; }
		[Index( 0)]
		public String TurmaID { get; set; }
		
		//
		// Summary:
		//		Class.name
		// Example: "10 D"
		[Index(1)]
		public String Descricao { get => !String.IsNullOrEmpty(_Descricao) ? _Descricao : TurmaID; set => _Descricao = value; }

		[Index(2)]
		public String Ano { get; set; }

		public string GetAno()
		{
			// Ano wins when present; otherwise digits come from Descricao: "10 D" gives "10", and
			// a name with no digits gives "0".
			var testar = !string.IsNullOrEmpty(Ano) ? Ano : Descricao;
			return ImportarHorarios.OnlyNumbers(testar);
		}
		public String GetDescricao()
		{
			var res = "";
			for (int i = 0; i < Descricao.Length; i++)
			{
				// Drops digits and 'º' but keeps spaces, so "10 D" gives " D"; an all-digit name
				// is returned whole.
				if (!char.IsNumber(Descricao[i]) && Descricao[i] != 'º')
					res += Descricao[i];
			}
			if (String.IsNullOrEmpty(res))
				res = Descricao;
			return res;
		}

		public override string ToString()
		{
			return Descricao;
		}

	}

}
