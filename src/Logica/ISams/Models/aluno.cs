/*
 * Mirrors a person record in the API's lowercase field names: name forms, admission and boarding
 * status, enquiry, enrolment, registration, visit and leaving data, year groups, school
 * identifiers, languages and nationalities.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace IntegracoesDeDados.Logica.ISams.Models
{
    public class aluno
    {
        public string admissionStatus { get; set; }
        public string boardingStatus { get; set; }
        /// <summary>
        /// The dates here are non-nullable DateTime, so a date absent from the JSON stays
        /// DateTime.MinValue.
        /// </summary>
        public DateTime enquiryDate { get; set; }
        public DateTime enrolmentDate { get; set; }
        public int enrolmentYear { get; set; }
        public int enrolmentYearGroup { get; set; }
        public string forename { get; set; }
        public string fullName { get; set; }
        /// <summary>
        /// futureSchoolId is an int while schoolId below is a string, so the two cannot be compared
        /// directly.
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
        /// <summary>
        /// A list, so one record can hold several nationalities.
        /// </summary>
        public List<string> nationalities { get; set; }
        public string officialName { get; set; }
        /// <summary>
        /// personGuid is kept as a string, not parsed into a Guid.
        /// </summary>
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
}
