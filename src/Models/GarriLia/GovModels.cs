/*
 * Plain data holders with no behaviour: Aluno carries identity fields keyed by Processo, and
 * HorarioUtilizador links a Processo value to a list of Calendario, each pairing a Turma with its
 * Horario slots of DiaSemana, HoraInicio and HoraFim.
 */
using System;
using System.Collections.Generic;

namespace IntegracoesDeDados.Models.GarriLia
{
    public class Aluno
    {
        public Aluno() { }
        public String Foto { get; set; }
        public String Nome { get; set; }
        public long Processo { get; set; }
        public DateTime DataNasc { get; set; }
        public String Nif { get; set; }
        public String Genero { get; set; }
    }

    public class HorarioUtilizador
    {
        public HorarioUtilizador() { }
        public long Processo { get; set; }
        /// <summary>
        /// The constructor leaves this null, so callers must assign a list before adding to it.
        /// </summary>
        public List<Calendario> Calendarios { get; set; } 
    }

    public class Calendario
    {
        public Calendario() { }
        /** Turma da Disciplina */
        public String Turma { get; set; }
        public List<Horario> Horario { get; set; }
    }

    public class Horario
    {
        public Horario() { }
        /** nome da disciplina */
        public String Disciplina { get; set; }
        public int DiaSemana { get; set; }
        public DateTime HoraInicio { get; set; }
        public DateTime HoraFim { get; set; }
    }
}
