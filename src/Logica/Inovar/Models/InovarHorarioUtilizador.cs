using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.Inovar.Models
{
    /// <summary>
    /// A user's timetable for one school year.
    /// </summary>
    public class InovarHorarioUtilizador
    {
        /// <summary>
        /// ano letivo deste horário
        /// </summary>
        public int AnoLetivo { get; set; }

        /// <summary>
        /// Referência do utilizador
        /// </summary>
        public string UtilizadorExternalID { get; set; }

        /// <summary>
        /// Celula de horários deste utilizador,<br/>
        /// se for de um aluno, apenas tem as aulas desse mesmo aluno.<br/>
        /// se for de outro tipo de utilizador tem todas as aulas que esse utilizador é docente.<br/>
        ///  
        /// </summary>
        public List<InovarCelulaHorario> CelulaHorario { get; set; }
    }
}
