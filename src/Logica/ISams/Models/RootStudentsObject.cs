/*
 * Describes one page of student records with the same paging counters and Links object as
 * RootEmployee. Student holds identity, enrolment, leaving, contact and residence data, mostly as
 * strings, plus a list of home addresses and an integer year group. The nested Embedded class
 * offers a second place for a student list, but nothing here connects it to the students property.
 */
using System;
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.ISams.Models
{
    public class RootStudentsObject
    {
        public int count { get; set; }
        public int page { get; set; }
        public int pageSize { get; set; }
        public int totalCount { get; set; }
        public int totalPages { get; set; }
        public Links _links { get; set; }

        public List<Student> students { get; set; }


        public class Embedded
        {
            public List<Student> students { get; set; }
        }

        public class Student
        {
            public int id { get; set; }
            /// <summary>
            /// academicHouse is typed as object, as is each entry of languages, so their contents
            /// keep whatever runtime type was assigned and must be cast by the reader.
            /// </summary>
            public object academicHouse { get; set; }
            public string birthCounty { get; set; }
            public string birthplace { get; set; }
            public string boardingHouse { get; set; }
            public string boardingStatus { get; set; }
            /// <summary>
            /// Dates such as dob, enrolmentDate and leavingDate are strings here. lastUpdated, by
            /// contrast, is a non-nullable DateTime that reads as DateTime.MinValue when unset.
            /// </summary>
            public string dob { get; set; }
            public string enrolmentDate { get; set; }
            public string enrolmentTerm { get; set; }
            public string enrolmentYear { get; set; }
            public string ethnicity { get; set; }
            public string familyId { get; set; }
            public string forename { get; set; }
            public string formGroup { get; set; }
            public string fullName { get; set; }
            public string futureSchoolId { get; set; }
            public string gender { get; set; }
            public List<Adress> homeAddresses { get; set; }
            public List<object> languages { get; set; }
            public DateTime lastUpdated { get; set; }
            public string latestPhotoId { get; set; }
            public string leavingDate { get; set; }
            public string leavingReason { get; set; }
            public string leavingYearGroup { get; set; }
            public string middlenames { get; set; }
            public string mobileNumber { get; set; }
            public List<string> nationalities { get; set; }
            public string officialName { get; set; }
            public string personalEmailAddress { get; set; }
            public string personGuid { get; set; }
            public string preferredName { get; set; }
            public string previousName { get; set; }
            public string religion { get; set; }
            public string residentCountry { get; set; }
            public string schoolCode { get; set; }
            public string schoolEmailAddress { get; set; }
            public string schoolId { get; set; }
            public string surname { get; set; }
            public string title { get; set; }
            public string tutorEmployeeId { get; set; }
            public string uniquePupilNumber { get; set; }
            /// <summary>
            /// yearGroup is a plain int, so a missing value reads as 0 and cannot be told apart
            /// from a real year group 0.
            /// </summary>
            public int yearGroup { get; set; }
            public Links _links { get; set; }
        }
    }
}
