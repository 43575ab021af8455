/*
 * Models a timetable. RootTimetable groups lists of availability entries, forms, meetings, sets
 * and tutorials with a timetable id and an employee title and surname. Each entry carries an
 * integer periodId, and most also carry a room id and code. Tutorial lists its staff as Employeee
 * records with id, surname and title. RootTimeTableAluno reuses Availability, Form, Set and
 * Tutorial.
 */
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.ISams.Models
{
    public class Availability
    {
        public int id { get; set; }
        public bool available { get; set; }
        public string name { get; set; }
        public int periodId { get; set; }
        public string type { get; set; }
    }

    public class Form
    {
        public string code { get; set; }
        public int periodId { get; set; }
        public string roomCode { get; set; }
        public int roomId { get; set; }
        public int scheduleId { get; set; }
        public string subjectCode { get; set; }
        public int subjectId { get; set; }
        public string timetableCode { get; set; }
        public int year { get; set; }
        public string yearCode { get; set; }
        public string yearName { get; set; }
        /// <summary>
        /// Form keeps employeeId and its other ids as plain ints, so a missing value reads as 0.
        /// </summary>
        public int employeeId { get; set; }
        public string employeeSurname { get; set; }
        public string employeeTitle { get; set; }
    }

    public class Meeting
    {
        public int id { get; set; }
        public string displayName { get; set; }
        public int groupId { get; set; }
        public int periodId { get; set; }
        public string roomCode { get; set; }
        public int roomId { get; set; }
        public string type { get; set; }
    }

    public class Set
    {
        /// <summary>
        /// Unlike in Form, most ids in Set are nullable, so a set entry may lack an id, room,
        /// schedule, subject or employee. periodId and year stay plain ints that default to 0.
        /// </summary>
        public int? id { get; set; }
        public string code { get; set; }
        public int periodId { get; set; }
        public string roomCode { get; set; }
        public int? roomId { get; set; }
        public int? scheduleId { get; set; }
        public string subjectCode { get; set; }
      public int? subjectId { get; set; }
        public int year { get; set; }
        public string yearCode { get; set; }
        public string yearName { get; set; }
        public int? employeeId { get; set; }
    }

    public class Employeee
    {
        public int id { get; set; }
        public string surname { get; set; }
        public string title { get; set; }
    }

    public class Tutorial
    {
        public int id { get; set; }
        public string code { get; set; }
        public List<Employeee> employees { get; set; }
        public string name { get; set; }
        public int periodId { get; set; }
        public string roomCode { get; set; }
        public int roomId { get; set; }
    }

    public class RootTimetable
    {
        /// <summary>
        /// None of these lists is initialised here, so each stays null until assigned.
        /// </summary>
        public List<Availability> availability { get; set; }
        public string employeeSurname { get; set; }
        public string employeeTitle { get; set; }
        public List<Form> forms { get; set; }
        public List<Meeting> meetings { get; set; }
        public List<Set> sets { get; set; }
        public int timetableId { get; set; }
        public List<Tutorial> tutorials { get; set; }
    }
}
