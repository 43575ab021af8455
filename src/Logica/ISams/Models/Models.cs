/*
 * Nests the types of a timetable payload: TimeTable is the root, holding year data, a timetable ID
 * and lists of Availability, Form, Set, Tutorial and YearSchedule entries. Form, Set and
 * YearSchedule share the employee, period and room fields, and Form and Set also carry subject and
 * schedule references. Tutorial reuses RootEmployee.Employee for its employee list, so it follows
 * that type's shape.
 */
using System.Collections.Generic;
using System.Web;

namespace IntegracoesDeDados.Logica.ISams.Models
{
    /// <summary>
    /// Has no members of its own; it only encloses the nested types.
    /// </summary>
    public class Models
    {

        /// <summary>
        /// One named entry of some type with an available flag, tied to a period by periodId.
        /// </summary>
        public class Availability
        {
            public int id { get; set; }
            public bool available { get; set; }
            public string name { get; set; }
            public int periodId { get; set; }
            public string type { get; set; }
        }

        /// <summary>
        /// Unlike Set, a Form has no id and adds timetableCode.
        /// </summary>
        public class Form
        {
            public string code { get; set; }
            public int employeeId { get; set; }
            public string employeeSurname { get; set; }
            public string employeeTitle { get; set; }
            public bool hidden { get; set; }
            public int periodId { get; set; }
            public string roomCode { get; set; }
            public int roomId { get; set; }
            public int scheduleId { get; set; }
            public string subjectCode { get; set; }
            public int subjectId { get; set; }
            public string timetableCode { get; set; }
        }

        /// <summary>
        /// Same fields as Form except that it has an id and no timetableCode.
        /// </summary>
        public class Set
        {
            public int id { get; set; }
            public string code { get; set; }
            public int employeeId { get; set; }
            public string employeeSurname { get; set; }
            public string employeeTitle { get; set; }
            public bool hidden { get; set; }
            public int periodId { get; set; }
            public string roomCode { get; set; }
            public int roomId { get; set; }
            public int scheduleId { get; set; }
            public string subjectCode { get; set; }
            public int subjectId { get; set; }
        }


        public class Tutorial
        {
            public int id { get; set; }
            public string code { get; set; }
            public List<RootEmployee.Employee> employees { get; set; }
            public string name { get; set; }
            public int periodId { get; set; }
            public string roomCode { get; set; }
            public int roomId { get; set; }
        }

        /// <summary>
        /// Carries a name, employee and room for one period, with no subject fields.
        /// </summary>
        public class YearSchedule
        {
            public int id { get; set; }
            public int employeeId { get; set; }
            public string employeeSurname { get; set; }
            public string employeeTitle { get; set; }
            public string name { get; set; }
            public int periodId { get; set; }
            public string roomCode { get; set; }
            public int roomId { get; set; }
        }

        /// <summary>
        /// The year appears three ways: a number, a code and a name.
        /// </summary>
        public class TimeTable
        {
            public List<Availability> availability { get; set; }
            public List<Form> forms { get; set; }
            public List<Set> sets { get; set; }
            public int timetableId { get; set; }
            public List<Tutorial> tutorials { get; set; }
            public int year { get; set; }
            public string yearCode { get; set; }
            public string yearName { get; set; }
            public List<YearSchedule> yearSchedules { get; set; }
        }
    }
}
