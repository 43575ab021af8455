/*
 * Describes one page of employee records together with paging counters (count, page, pageSize,
 * totalCount, totalPages) and a Links object. Each nested Employee holds personal and school
 * contact details, status flags, and optional identifiers and dates.
 */
using System;
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.ISams.Models
{
    public class RootEmployee
    {
        public int count { get; set; }
        public List<Employee> employees { get; set; }
        public int page { get; set; }
        public int pageSize { get; set; }
        public int totalCount { get; set; }
        public int totalPages { get; set; }
        /// <summary>
        /// The same Links type is used by RootStudentsObject and by its Student records.
        /// </summary>
        public Links _links { get; set; }

        public class Employee
        {
            public int id { get; set; }
            /// <summary>
            /// The nullable ids and dates (currentContractId, latestPhotoId, enrolmentDate,
            /// leavingDate) read as null when absent, unlike the bool flags, which default to
            /// false.
            /// </summary>
            public int? currentContractId { get; set; }
            /// <summary>
            /// dateOfBirth is a string, not a DateTime, so any date parsing is left to the caller.
            /// </summary>
            public string dateOfBirth { get; set; }
            public DateTime? enrolmentDate { get; set; }
            public string forename { get; set; }
            public string gender { get; set; }
            public bool isPartTime { get; set; }
            public bool isPersonalTutor { get; set; }
            public bool isTeachingStaff { get; set; }
            public int? latestPhotoId { get; set; }
            public DateTime? leavingDate { get; set; }
            public string maritalStatus { get; set; }
            public string middleNames { get; set; }
            /// <summary>
            /// nationalities and previousFamilyNames are lists of strings and stay null unless
            /// assigned.
            /// </summary>
            public List<string> nationalities { get; set; }
            public string personalAddress1 { get; set; }
            public string personalAddress2 { get; set; }
            public string personalAddress3 { get; set; }
            public string personalCountry { get; set; }
            public string personalCounty { get; set; }
            public string personalEmailAddress { get; set; }
            public string personalMobileNumber { get; set; }
            public string personalPostcode { get; set; }
            public string personalTelephoneNumber { get; set; }
            public string personalTown { get; set; }
            public string personGuid { get; set; }
            public string preferredName { get; set; }
            public List<string> previousFamilyNames { get; set; }
            public string schoolEmailAddress { get; set; }
            public string schoolInitials { get; set; }
            public string schoolMobileNumber { get; set; }
            public string schoolTelephoneNumber { get; set; }
            public string surname { get; set; }
            public string systemStatus { get; set; }
            public string title { get; set; }
        }

    }
}
