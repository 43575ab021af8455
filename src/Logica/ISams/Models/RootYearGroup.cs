/*
 * Wraps a list of year groups. Each has a code and name, census and regional classification
 * strings, email and website addresses, and optional tutor, assistant tutor, starting age and
 * ncYear values.
 */
using System;
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.ISams.Models
{
    public class RootYearGroup
    {
        public List<YearGroup> yearGroups { get; set; }
    }
  

    public class YearGroup
    {
        /// <summary>
        /// Every numeric field and lastUpdated are nullable, so an absent value reads as null
        /// rather than 0.
        /// </summary>
        public int? assistantTutorId { get; set; }
        public int? averageStartingAge { get; set; }
        public string censusYearGroup { get; set; }
        public string code { get; set; }
        public string emailAddress { get; set; }
        public string iscEnglandWalesYearGroup { get; set; }
        public string iscIrelandYearGroup { get; set; }
        public string iscScotlandYearGroup { get; set; }
        public DateTime? lastUpdated { get; set; }
        public string name { get; set; }
        public int? ncYear { get; set; }
        public int? tutorId { get; set; }
        public string websiteAddress { get; set; }
    }
}
