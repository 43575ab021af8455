/*
 * Wraps a list of FormDescritions entries, each giving a code and an email address and referring
 * by integer id to a tutor, an assistant tutor, a second assistant tutor and a room.
 */
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.ISams.Models
{
  
    public class FormDescritions
    {
        public int assistantTutor { get; set; }
        public string code { get; set; }
        public string emailAddress { get; set; }
        public int nationalCurriculumYear { get; set; }
        public int roomId { get; set; }
        public int secondAssistantTutor { get; set; }
        public int tutorId { get; set; }
    }
    
    public class RootForms
    {
        public List<FormDescritions> forms { get; set; }
    }
}
