/*
 * Describes one weekly Horario slot: start and end times, a DayOfWeek, the Disciplina and Sala,
 * the professors' external IDs and the AnoLetivo.
 */
using System;
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.ISams.DTOs
{
    public class Horario
    {
        public string ExternalID { get; set; }
        public DateTime HoraInicio { get; set; }
        public DateTime HoraTermo { get; set; }
        public DayOfWeek Dia { get; set; }
        public Disciplina Disciplina { get; set; }
        public Sala Sala { get; set; }
        /// <summary>
        /// A list, so one slot can name several professors.
        /// </summary>
        public List<string> ProfessorExternalID { get; set; }
        public int AnoLetivo { get; set; }
    }
}
