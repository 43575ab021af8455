using SIGE.Business.Data;
using System;
using System.CodeDom;
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.Inovar.Models
{
    /// <summary>
    /// One timetable slot on a weekday; room, subject and teachers may be null.
    /// </summary>
    public class InovarCelulaHorario
    {
        /// <summary>
        /// ExternalID da célula.
        /// </summary>
        public string ExternalID { get; set; }


        /// <summary>
        /// Hora de início
        /// </summary>
        public DateTime HoraInicio { get; set; }

        /// <summary>
        /// Hora de termo
        /// </summary>
        public DateTime HoraTermo { get; set; }

        /// <summary>
        /// O dia a que a célula corresponde
        /// </summary>
        public DayOfWeek Dia { get; set; }

        //Static Info (podem ser null)

        public InovarSala Sala { get; set; }
        public InovarDisciplina Disciplina { get; set; }
        public List<string> ProfessorExternalID { get; set; }

        /// <summary>
        /// Kind of slot.
        /// </summary>
        public InovarTipoHorario Tipo { get; set; }

        public string Descricao { get; set; }
    }
}
