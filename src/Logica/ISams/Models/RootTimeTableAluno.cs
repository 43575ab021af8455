/*
 * Groups models for several result shapes. There is a paged list of Alumnus records, a list of
 * Subject entries, and RootTimeTableAluno, a year-level timetable that reuses Availability, Form,
 * Set and Tutorial from RootTimetable and adds YearSchedule entries plus a year code and name. The
 * types only carry data, with no methods or validation.
 */
using System;
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.ISams.Models
{
    public class Alumnus
    {
        public string admissionStatus { get; set; }
        public string boardingStatus { get; set; }
        /// <summary>
        /// Every date in Alumnus is a non-nullable DateTime, so an absent enquiry, visit or leaving
        /// date reads as DateTime.MinValue, not null.
        /// </summary>
        public DateTime enquiryDate { get; set; }
        public DateTime enrolmentDate { get; set; }
        public int enrolmentYear { get; set; }
        public int enrolmentYearGroup { get; set; }
        public string forename { get; set; }
        public string fullName { get; set; }
        /// <summary>
        /// futureSchoolId is an int here but a string in Student, so the two cannot be compared
        /// without conversion.
        /// </summary>
        public int futureSchoolId { get; set; }
        public string gender { get; set; }
        public string initials { get; set; }
        public List<string> languages { get; set; }
        public DateTime lastUpdated { get; set; }
        public DateTime leavingDate { get; set; }
        public string leavingReason { get; set; }
        public int leavingYear { get; set; }
        public int leavingYearGroup { get; set; }
        public string middlenames { get; set; }
        public List<string> nationalities { get; set; }
        public string officialName { get; set; }
        public string personGuid { get; set; }
        public string preferredName { get; set; }
        public DateTime registeredDate { get; set; }
        public string schoolCode { get; set; }
        public string schoolId { get; set; }
        public string surname { get; set; }
        public string title { get; set; }
        public DateTime visitDate { get; set; }
        public int yearGroup { get; set; }
    }

    /// <summary>
    /// RootAlumnus carries the same paging counters as the employee and student pages but has no
    /// Links object.
    /// </summary>
    public class RootAlumnus
    {
        public List<Alumnus> alumni { get; set; }
        public int count { get; set; }
        public int page { get; set; }
        public int pageSize { get; set; }
        public int totalCount { get; set; }
        public int totalPages { get; set; }
    }

    public class RootSubject
    {
        public List<Subject> subjects { get; set; }
    }
    public class Subject
    {
        public int id { get; set; }
        public bool active { get; set; }
        /// <summary>
        /// censusCode is typed as object, so its runtime type depends on what was assigned, and it
        /// must be cast before use.
        /// </summary>
        public object censusCode { get; set; }
        public string code { get; set; }
        public bool formSubject { get; set; }
        public bool hidden { get; set; }
        public string name { get; set; }
        public string reportingName { get; set; }
        public bool setSubject { get; set; }
    }

    /// <summary>
    /// Each YearSchedule entry names one employee, room and period, with all ids as plain ints.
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
    public class RootTimeTableAluno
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
