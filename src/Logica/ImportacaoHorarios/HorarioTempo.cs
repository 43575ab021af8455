using System;

namespace IntegracoesDeDados.Logica.ImportacaoHorarios
{
	/// <summary>
	/// One lesson period with its start and end time.
	/// </summary>
	public class HorarioTempo
	{
		/// <summary>
		/// ID is overwritten by AtribuirTempos, so the value passed here need not last.
		/// </summary>
		public HorarioTempo(int id, DateTime inicio, DateTime fim)
		{
			Inicio = inicio;
			Fim = fim;
			ID = id;
		}
		/// <summary>
		/// Label: ID
		/// Descrição: ID.
		/// </summary>
		public int ID { get; set; }

		/// <summary>
		/// Label: Inicio
		/// Descrição: Inicio.
		/// </summary>
		public DateTime Inicio { get; set; }

		/// <summary>
		/// Label: Fim
		/// Descrição: Fim.
		/// </summary>
		public DateTime Fim { get; set; }
	}
}
