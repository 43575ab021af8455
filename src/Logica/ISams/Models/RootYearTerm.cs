/*
 * Models a nested timetable structure. StuturesTimetableWeek holds weeks, each TimetableWeek holds
 * days and divisions, each TimetableDay holds periods and terms, and each Term lists its dates.
 * Weeks, days and periods each carry an ordinal, a short name and lastUpdated, and none of the
 * types has behaviour.
 */
using System;
using System.Collections.Generic;

namespace IntegracoesDeDados.Logica.ISams.Models
{
    public class Period
    {
        public int id { get; set; }
        public string author { get; set; }
        /// <summary>
        /// startTime and endTime are strings, not TimeSpan values, so any time arithmetic on a
        /// period needs parsing first.
        /// </summary>
        public string endTime { get; set; }
        public DateTime lastUpdated { get; set; }
        public string name { get; set; }
        public int ordinal { get; set; }
        public string shortName { get; set; }
        public string startTime { get; set; }
    }

    /// <summary>
    /// Date has a property also named date. C# names are case sensitive, so inside the class Date
    /// means the type and date means the property.
    /// </summary>
    public class Date
    {
        public DateTime date { get; set; }
        public int week { get; set; }
        public int weekDay { get; set; }
        public int year { get; set; }
    }

    public class Term
    {
        public int id { get; set; }
        public int academicYear { get; set; }
        public List<Date> dates { get; set; }
        public DateTime endDate { get; set; }
        public string name { get; set; }
        public DateTime startDate { get; set; }
    }

    public class TimetableDay
    {
        public int id { get; set; }
        public bool active { get; set; }
        public string author { get; set; }
        public DateTime lastUpdated { get; set; }
        public string name { get; set; }
        public int number { get; set; }
        public int ordinal { get; set; }
        public List<Period> periods { get; set; }
        public string shortName { get; set; }
        public List<Term> terms { get; set; }
    }

    public class TimetableWeek
    {
        public int id { get; set; }
        public bool active { get; set; }
        public string author { get; set; }
        /// <summary>
        /// Division is the model declared in Division.cs.
        /// </summary>
        public List<Division> divisions { get; set; }
        public DateTime lastUpdated { get; set; }
        public string name { get; set; }
        public int ordinal { get; set; }
        public string shortName { get; set; }
        public bool showTimetable { get; set; }
        public List<TimetableDay> timetableDays { get; set; }
    }

    public class StuturesTimetableWeek
    {
        public List<TimetableWeek> timetableWeeks { get; set; }
    }
}
