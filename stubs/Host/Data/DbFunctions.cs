// Stand-in for the host's SQL fragment helpers, written for SQLite (dates stored as ISO text).
using System;

namespace MicroIO.Core.DataObjects
{
    public static class DbFunctions
    {
        /// <summary>The day of <paramref name="column"/> lies between the days of the two dates, both included.</summary>
        public static string BetweenDate(string column, DateTime inicio, DateTime fim) => $"date({column}) BETWEEN '{inicio:yyyy-MM-dd}' AND '{fim:yyyy-MM-dd}'";

        public static string DataMaiorOuIgual(string column, DateTime data) => $"date({column}) >= '{data:yyyy-MM-dd}'";

        /// <summary>The day of <paramref name="data"/> as SQL date text, for the caller to quote.</summary>
        public static string Data(DateTime data) => $"{data:yyyy-MM-dd}";

        public static string DataMenorOuIgual(string column, DateTime data) => $"date({column}) <= '{data:yyyy-MM-dd}'";
    }
}
